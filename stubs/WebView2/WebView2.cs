// Stand-in for the WebView2 browser control (package Microsoft.Web.WebView2), which drives the Edge
// runtime for Windows that these machines lack. It holds only the members that WebProcessor uses.
// A page is loaded with an HTTP GET of its address and runs no JavaScript. As with the real control,
// every event and every script result comes later, through the Windows Forms message loop.
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        private Uri source;
        private string markup = "";

        public CoreWebView2 CoreWebView2 { get; private set; }

        public event EventHandler CoreWebView2Ready;

        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

        public Uri Source
        {
            get { return source; }
            set
            {
                // The first Source initialises the control: it navigates there, then is ready.
                Load(value.AbsoluteUri);
                if (CoreWebView2 == null)
                {
                    CoreWebView2 = new CoreWebView2(this);
                    Post(() => CoreWebView2Ready?.Invoke(this, EventArgs.Empty));
                }
            }
        }

        /// <summary>
        /// Runs no script: whatever is asked, it completes with the loaded page's markup as a JSON
        /// string literal, which is what "document.documentElement.innerHTML;" gives. The result is
        /// posted from another thread a moment later, as the browser's process answers, so that
        /// the message loop empties and Application.DoEvents returns between two results.
        /// </summary>
        public Task<string> ExecuteScriptAsync(string script)
        {
            var result = new TaskCompletionSource<string>();
            string literal = JsonConvert.ToString(markup);
            Task.Delay(1).ContinueWith(delay => Post(() => result.SetResult(literal)));
            return result.Task;
        }

        internal void Load(string address)
        {
            // Navigations complete in the order they were asked, since the loop runs posts in order.
            Post(() =>
            {
                if (address == "about:blank")
                {
                    markup = "";
                }
                else
                {
                    WebClient client = new WebClient();
                    client.Encoding = Encoding.UTF8;
                    try
                    {
                        markup = client.DownloadString(address);
                    }
                    catch (WebException)
                    {
                        // A failed load leaves a blank page, as the real control does with its
                        // built-in error page turned off.
                        markup = "";
                    }
                }
                source = new Uri(address);
                NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs());
            });
        }

        private void Post(Action action)
        {
            if (!IsHandleCreated)
            {
                CreateHandle();
            }
            // Once disposed, the control delivers nothing more.
            if (!IsDisposed)
            {
                BeginInvoke((Action)(() => { if (!IsDisposed) action(); }));
            }
        }
    }
}

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2
    {
        private readonly WinForms.WebView2 view;

        internal CoreWebView2(WinForms.WebView2 view)
        {
            this.view = view;
            Settings = new CoreWebView2Settings();
        }

        public CoreWebView2Settings Settings { get; private set; }

        public void Navigate(string uri)
        {
            view.Load(uri);
        }
    }

    public class CoreWebView2Settings
    {
        public bool IsStatusBarEnabled { get; set; }
        public bool IsZoomControlEnabled { get; set; }
        public bool IsBuiltInErrorPageEnabled { get; set; }
        public bool AreDevToolsEnabled { get; set; }
        public bool IsWebMessageEnabled { get; set; }
        public bool AreDefaultContextMenusEnabled { get; set; }
        public bool AreHostObjectsAllowed { get; set; }
        public bool AreDefaultScriptDialogsEnabled { get; set; }
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
    }
}
