/*
 * Tests the library against a local Python copy of the site. xUnit builds one Site for the whole
 * test class and passes it to the constructor, so every test shares the same server, and Dispose
 * kills it after the class finishes. Expected results come from the Windows table and the Chunk
 * path, and each test builds its own Window or WebProcessor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using WindowSwap;
using Xunit;

namespace WindowSwap.Tests
{
    // Starts the site's replacement in stubs/window-swap on a free port and points Window at it.
    public class Site : IDisposable
    {
        public readonly string URL;
        private readonly Process server;

        public Site()
        {
            // Port 0 lets the OS pick a free loopback port, and the listener is stopped straight
            // away so the server process can bind that port itself.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Climbs four directories from the test build output to reach the stubs folder.
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/window-swap/server.py");
            // The script path is quoted so that spaces in it survive, and the port is the only
            // other argument.
            server = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\" " + port) { UseShellExecute = false });
            URL = "http://127.0.0.1:" + port;
            // This is set for the current process only, before the wait, so it is already in place
            // for any Window the tests create.
            Environment.SetEnvironmentVariable("WINDOWSWAP_URL", URL);
            // Polls up to 100 times with 100 ms pauses, about ten seconds, and the constructor
            // returns without raising if the server never answers.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    // The TcpClient constructor connects at once and throws SocketException while
                    // nothing is listening on the port.
                    new TcpClient("127.0.0.1", port).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            server.Kill();
        }
    }

    public class WindowSwapTests : IClassFixture<Site>
    {
        private const string Chunk = "/static/js/main.5f3a9c1e.chunk.js";
        /// <summary>
        /// The query keeps its ampersands encoded as &amp;amp;, and every expected address must
        /// match that text exactly.
        /// </summary>
        private const string Parameters = "&amp;quality=1080p&amp;loop=1&amp;autopause=0&amp;muted=1&amp;app_id=YOUR_VIMEO_APP_ID";
        // The windows of the main chunk: video id, location, author.
        private static readonly string[][] Windows =
        {
            new[] { "394110276", "Lisbon, Portugal", "Ana Sousa" },
            new[] { "401938817", "Kyoto, Japan", "Kenji & Mei" },
            new[] { "388205136", "Reykjavik, Iceland", "Sigrun" },
            new[] { "412664093", "Cape Town, South Africa", "Thabo M." },
        };
        private readonly Site site;

        public WindowSwapTests(Site site)
        {
            this.site = site;
        }

        private static void AssertAllWindows(List<WindowItem> items)
        {
            Assert.Equal(Windows.Length, items.Count);
            for (int i = 0; i < Windows.Length; i++)
            {
                Assert.Equal("https://player.vimeo.com/video/" + Windows[i][0] + "?autoplay=1" + Parameters, items[i].Video);
                Assert.Equal(Windows[i][1], items[i].Location);
                Assert.Equal(Windows[i][2], items[i].Author);
            }
        }

        [Fact]
        public void GetGeneratedHTMLReturnsThePageMarkupUnwrapped()
        {
            string html = new WebProcessor().GetGeneratedHTML(site.URL + "/window");

            Assert.StartsWith("<html><head><title>WindowSwap</title>", html);
            Assert.Contains("<iframe src=\"https://player.vimeo.com/video/", html);
            Assert.EndsWith("</body></html>", html);
            // A page without an iframe is read in full and unwrapped too, once the tries end.
            Assert.StartsWith("<html><head><title>/static/js/</title>", new WebProcessor().GetGeneratedHTML(site.URL + "/static/js/"));
        }

        [Fact]
        public void IsVimeoVideoTellsPlayerAddresses()
        {
            Window window = new Window();

            Assert.True(window.IsVimeoVideo("https://player.vimeo.com/video/394110276?autoplay=1"));
            Assert.False(window.IsVimeoVideo("https://www.youtube.com/embed/394110276"));
        }

        [Fact]
        public void GetWindowReadsTheShownWindow()
        {
            WindowItem item = new Window().GetWindow();

            // Matches the id followed by '?', so an id cannot match merely as the prefix of a
            // longer one, and Find returns null when no row fits.
            string[] shown = Array.Find(Windows, w => item.Video.StartsWith("https://player.vimeo.com/video/" + w[0] + "?"));
            Assert.NotNull(shown);
            // Unlike the GetAllWindows addresses, the shown window's query puts muted right after
            // autoplay.
            Assert.Equal("https://player.vimeo.com/video/" + shown[0] + "?autoplay=1&amp;muted=1&amp;quality=1080p&amp;loop=1&amp;autopause=0&amp;app_id=YOUR_VIMEO_APP_ID", item.Video);
            Assert.Equal(shown[1], item.Location);
            Assert.Equal(shown[2], item.Author);
        }

        [Fact]
        public void GetAllWindowsReadsTheUsedScript()
        {
            AssertAllWindows(new Window().GetAllWindows());
        }

        [Fact]
        public void GetAllWindowsReadsTheGivenScript()
        {
            AssertAllWindows(new Window().GetAllWindows(site.URL + Chunk));
        }

        [Fact]
        public void GetAllWindowsThrowsOnAScriptWithoutTheWindowList()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => new Window().GetAllWindows(site.URL + "/static/js/runtime-main.8b2d4e70.js"));
        }

        [Fact]
        public void GetStaticJavascriptUsedIsTheSecondScript()
        {
            // The script is expected here as a bare path, while GetStaticJavascriptList returns it
            // prefixed with the site address.
            Assert.Equal(Chunk, new Window().GetStaticJavascriptUsed());
        }

        [Fact]
        public void GetStaticJavascriptListKeepsTheMainChunkAlone()
        {
            Assert.Equal(new List<string> { site.URL + Chunk }, new Window().GetStaticJavascriptList());
        }

        [Fact]
        public void DecodeJSStringReplacesEscapes()
        {
            Assert.Equal("a\"b\n\tc/é\\x'", JsonHelper.DecodeJSString("a\\\"b\\n\\tc\\/\\u00e9\\\\\\x78\\'"));
            Assert.Equal("no escape", JsonHelper.DecodeJSString("no escape"));
        }
    }
}
