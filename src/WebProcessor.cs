using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace WindowSwap
{
    public class WebProcessor
    {
        private string GeneratedSource { get; set; }

        private string URL { get; set; }

        private bool NavigationCompleted { get; set; }

        public string GetGeneratedHTML(string url)
        {
            URL = url;
            // Resets per-call state that the wait loop and handlers rely on.
            NavigationCompleted = false;
            GeneratedSource = "";

            var webView = new Microsoft.Web.WebView2.WinForms.WebView2();
            webView.ClientSize = new System.Drawing.Size(1, 1);
            webView.Source = new Uri("about:blank", UriKind.Absolute);

            webView.CoreWebView2Ready += WebView_CoreWebView2Ready;
            webView.NavigationCompleted += WebView_NavigationCompletedAsync;

            // Wait for navigation to complete before returning.
            while (!NavigationCompleted)
            {
                // Pumps the message loop so the browser's events can run on this thread; without
                // it the wait never ends.
                Application.DoEvents();
            }

            webView.Dispose();
            webView = null;

            // Attempt to clear all browser memory footprint.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // The second collection reclaims objects released by the finalizers run in between.
            GC.Collect();

            return GeneratedSource;
        }

        private async void WebView_NavigationCompletedAsync(object sender,
            CoreWebView2NavigationCompletedEventArgs e)
        {
            // The initial about:blank load also raises this event, so only the page at URL is
            // read.
            var webView = (Microsoft.Web.WebView2.WinForms.WebView2)sender;

            // Skip navigation entirely if not to the expected URI.
            if (webView.Source != new Uri(URL))
                return;
            
            // Retry if iframe isn't found i.e. slow page loading or JavaScript not run
            // because the page wasn't ready. Tries are a quarter second apart; after ten, a page
            // without one, such as a script or a file listing, is read as it stands.
            int tries = 0;
            while (!GeneratedSource.Contains("iframe") && tries < 10)
            {
                if (tries++ > 0)
                {
                    await Task.Delay(250);
                }
                // ExecuteScriptAsync returns the result as a JSON string literal, quoted and
                // escaped, which the steps below unwrap.
                GeneratedSource = await webView.ExecuteScriptAsync("document.documentElement.innerHTML;");
            }

            GeneratedSource = Regex.Unescape(GeneratedSource);
            // Drops the opening quote of the JSON literal; the next line drops the closing one.
            GeneratedSource = GeneratedSource.Remove(0, 1);
            GeneratedSource = GeneratedSource.Remove(GeneratedSource.Length - 1, 1);
            GeneratedSource = GeneratedSource.Replace("\\", "");

            NavigationCompleted = true;
        }

        private void WebView_CoreWebView2Ready(object sender, EventArgs e)
        {
            var webView = (Microsoft.Web.WebView2.WinForms.WebView2)sender;

            webView.CoreWebView2.Settings.IsStatusBarEnabled = false;
            webView.CoreWebView2.Settings.IsZoomControlEnabled = false;
            webView.CoreWebView2.Settings.IsBuiltInErrorPageEnabled = false;
            webView.CoreWebView2.Settings.AreDevToolsEnabled = false;
            webView.CoreWebView2.Settings.IsWebMessageEnabled = false;
            webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            webView.CoreWebView2.Settings.AreHostObjectsAllowed = false;
            webView.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;

            // Navigating here applies the settings above before the target page loads.
            webView.CoreWebView2.Navigate(URL);
        }
    }
}
