/*
 * Scrapes the window-viewing site for video windows. GetWindow downloads the /window page once and
 * pulls the iframe video URL, the author span and the location span out of that same HTML with
 * regular expressions. GetAllWindows asks GetStaticJavascriptUsed for the page's second script
 * path, downloads that script, cuts a JavaScript array literal out of it and turns each entry into
 * a WindowItem. Vimeo URLs pass through AddVimeoParameters to get playback options. Every download
 * goes through WebProcessor.GetGeneratedHTML, and each method creates its own WebProcessor.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace WindowSwap
{
    public class Window
    {
        /// <summary>
        /// These addresses are computed when a Window is constructed, so a later change to
        /// WINDOWSWAP_URL only affects Window objects created afterwards.
        /// </summary>
        private string WindowSwapMainURL = SiteURL("");
        private string WindowSwapURL = SiteURL("/window");
        private string WindowSwapJavascriptURL = SiteURL("/static/js/");
        /// <summary>
        /// AddVimeoParameters appends this as the app_id parameter unless the URL already contains
        /// exactly "app_id=" followed by this value.
        /// </summary>
        private string AppID = "YOUR_VIMEO_APP_ID";

        // The site's address comes from the WINDOWSWAP_URL environment variable when it is set.
        private static string SiteURL(string path)
        {
            return (Environment.GetEnvironmentVariable("WINDOWSWAP_URL") ?? "https://window-swap.com") + path;
        }

        public WindowItem GetWindow()
        {
            WebProcessor wp = new WebProcessor();
            string rawHTML = wp.GetGeneratedHTML(WindowSwapURL);

            WindowItem wit = new WindowItem();

            wit.Video = GetVideo(rawHTML);

            wit.Author = GetAuthor(rawHTML);

            wit.Location = GetLocation(rawHTML);

            return wit;
        }

        public List<WindowItem> GetAllWindows()
        {
            List<WindowItem> items = new List<WindowItem>();

            WebProcessor wp = new WebProcessor();
            // Two downloads happen here: GetStaticJavascriptUsed fetches the /window page to find
            // the script path, and that path is appended to the site root to fetch the script
            // itself.
            string rawJavascript = wp.GetGeneratedHTML(WindowSwapMainURL + GetStaticJavascriptUsed());
            string regexPattern = @"\[(.*?)\]\)";
            // The lazy pattern captures the text between a '[' and the nearest following "])". The
            // fourth such match is taken as the window list, and with fewer than four matches the
            // indexer throws ArgumentOutOfRangeException.
            string jsonResults = Regex.Matches(rawJavascript, regexPattern)[3].Groups[1].Value;
            jsonResults = Regex.Unescape(jsonResults);
            jsonResults = "[" + jsonResults + "]";
            // Keys in the script are unquoted JavaScript identifiers, so each known key is quoted
            // to form JSON. For example, {id:7,url:"123"} becomes {"id":7,"url":"123"}. Only keys
            // directly after '{' or ',' are changed.
            jsonResults = jsonResults.Replace("{id:", "{\"id\":");
            jsonResults = jsonResults.Replace(",url:", ",\"url\":");
            jsonResults = jsonResults.Replace(",location:", ",\"location\":");
            jsonResults = jsonResults.Replace(",author:", ",\"author\":");

            var results = JsonConvert.DeserializeObject<dynamic>(JsonHelper.DecodeJSString(jsonResults));

            foreach (var result in results)
            {
                WindowItem wit = new WindowItem();
                // The query starts with "?autoplay=1" because AddVimeoParameters only appends
                // "&amp;"-joined pairs and never adds the "?".
                wit.Video = AddVimeoParameters("https://player.vimeo.com/video/" + result["url"] + "?autoplay=1");
                wit.Author = result["author"];
                // "&amp;" is replaced twice so that "&amp;amp;" collapses in two steps. For
                // example, "A &amp;amp; B" becomes "A &amp; B" and then "A & B".
                wit.Author = wit.Author.Replace("&amp;", "&");
                wit.Author = wit.Author.Replace("&amp;", "&");
                wit.Location = result["location"];

                items.Add(wit);
            }

            return items;
        }

        /// <summary>
        /// This function is overloaded in case you supply the Javascript URL. This is a good option if you are building your own customer website, so you don't need to be recompiled the package with the current javascript
        /// </summary>
        /// <param name="_WindowSwapJavascriptURL"></param>
        /// <returns></returns>
        public List<WindowItem> GetAllWindows(string _WindowSwapJavascriptURL)
        {
            List<WindowItem> items = new List<WindowItem>();

            WebProcessor wp = new WebProcessor();
            // This is the same parsing as the parameterless overload, but the script comes
            // straight from the caller's URL. Only one download is made, and
            // GetStaticJavascriptUsed is not called.
            string rawJavascript = wp.GetGeneratedHTML(_WindowSwapJavascriptURL);
            string regexPattern = @"\[(.*?)\]\)";
            string jsonResults = Regex.Matches(rawJavascript, regexPattern)[3].Groups[1].Value;
            jsonResults = Regex.Unescape(jsonResults);
            jsonResults = "[" + jsonResults + "]";
            jsonResults = jsonResults.Replace("{id:", "{\"id\":");
            jsonResults = jsonResults.Replace(",url:", ",\"url\":");
            jsonResults = jsonResults.Replace(",location:", ",\"location\":");
            jsonResults = jsonResults.Replace(",author:", ",\"author\":");

            var results = JsonConvert.DeserializeObject<dynamic>(JsonHelper.DecodeJSString(jsonResults));

            foreach (var result in results)
            {
                WindowItem wit = new WindowItem();
                wit.Video = AddVimeoParameters("https://player.vimeo.com/video/" + result["url"] + "?autoplay=1");
                wit.Author = result["author"];
                wit.Author = wit.Author.Replace("&amp;", "&");
                wit.Author = wit.Author.Replace("&amp;", "&");
                wit.Location = result["location"];

                items.Add(wit);
            }

            return items;
        }

        /// <summary>
        /// Appends to a URL that must already contain a '?'. For example, ".../video/42?autoplay=1"
        /// becomes
        /// ".../video/42?autoplay=1&amp;amp;quality=1080p&amp;amp;loop=1&amp;amp;autopause=0&amp;amp;muted=1&amp;amp;app_id="
        /// followed by AppID.
        /// </summary>
        private string AddVimeoParameters(string vimeoURL)
        {
            //Increased quality to 1080p for the video window
            vimeoURL += "&amp;quality=1080p";
            vimeoURL += "&amp;loop=1";
            vimeoURL += "&amp;autopause=0";
            // An existing muted=0 is flipped instead of a second muted parameter being added, so
            // the returned URL asks for muted playback in both branches.
            if (vimeoURL.Contains("muted=0"))
            {
                vimeoURL = vimeoURL.Replace("muted=0", "muted=1");
            }
            else
            {
                vimeoURL += "&amp;muted=1";
            }
            if (!vimeoURL.Contains("app_id="+AppID))
            {
                vimeoURL = vimeoURL + "&amp;app_id=" + AppID;
            }
            return vimeoURL;
        }
        
        public string GetStaticJavascriptUsed()
        {
            WebProcessor wp = new WebProcessor();
            string rawHTML = wp.GetGeneratedHTML(WindowSwapURL);
            string regexPattern = "<script src=\"(.*?)\">";
            // Takes the src of the second script tag on the page (index 1). Fewer than two script
            // tags makes the indexer throw, and GetAllWindows treats the value as a path below the
            // site root.
            string filestring = Regex.Matches(rawHTML, regexPattern)[1].Groups[1].Value;
            return filestring;
        }

        public List<string> GetStaticJavascriptList()
        {
            List<string> staticJS = new List<string>();

            WebProcessor wp = new WebProcessor();
            // Reads the listing served at /static/js/ and splits it into table-cell text between
            // "<td>" markers.
            string rawHTML = wp.GetGeneratedHTML(WindowSwapJavascriptURL);
            rawHTML = Regex.Unescape(rawHTML);
            string regexPattern = "<td>(.*?)<td>";
            foreach (Match item in Regex.Matches(rawHTML, regexPattern))
            {
                string cell = item.Groups[1].Value;
                // Keeps the main bundle only: the cell must mention "main." but must not be a
                // source map or the runtime-main chunk.
                if (cell.Contains("main.") && !cell.Contains(".js.map") && !cell.Contains("runtime-main"))
                {
                    // The cell's href is joined to the /static/js/ address, which gives a full URL
                    // that GetAllWindows(string) can take.
                    staticJS.Add(WindowSwapJavascriptURL + Regex.Match(cell, "<a href=\"(.*?)\">").Groups[1].Value);
                }
            }
            
            return staticJS;
        }

        private string GetVideo(string rawHTML)
        {
            string regexPattern = "<iframe src=\"(.+?)\"";
            // With no iframe, Groups[1].Value is an empty string. IsVimeoVideo rejects it, so an
            // empty Video is returned unchanged.
            string video = Regex.Match(rawHTML, regexPattern).Groups[1].Value;
            if (IsVimeoVideo(video))
            {
                video = AddVimeoParameters(video);
            }
            return video;
        }

        private string GetAuthor(string rawHTML)
        {
            string regexPattern = "<span id=\"author\">(.+?)</span>";
            return Regex.Match(rawHTML, regexPattern).Groups[1].Value.Replace("&amp;", "&").Replace("&amp;", "&");
        }

        private string GetLocation(string rawHTML)
        {
            // Matches the first text in the page that follows a quote, '>' and a space and runs up
            // to "</span>". The leading space is not captured.
            string regexPattern = "\"> (.+?)</span>";
            return Regex.Match(rawHTML, regexPattern).Groups[1].Value;
        }

        public bool IsVimeoVideo(string videoURL)
        {
            if (videoURL.Contains("https://player.vimeo.com/"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Result holder filled by Window. From GetWindow, any property is an empty string when the
    /// page lacks the matching element.
    /// </summary>
    public class WindowItem
    {
        public string Video { get; set; }
        public string Author { get; set; }
        public string Location { get; set; }

    }
}
