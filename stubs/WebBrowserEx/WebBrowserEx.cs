// Stand-in for the WebBrowserEx control library: a WinForms control over System.Windows.Forms.WebBrowser
// that passes on its navigation events with the library's own argument types.
using System;
using System.Windows.Forms;
using WebBrowserNavigatingEventArgs = WebBrowserEx.Windows.WebBrowser.WebBrowserNavigatingEventArgs;
using WebBrowserDocumentCompletedEventArgs = WebBrowserEx.Windows.WebBrowser.WebBrowserDocumentCompletedEventArgs;

namespace WebBrowserEx.Windows.Forms
{
    public class WebBrowserEx : UserControl
    {
        private readonly System.Windows.Forms.WebBrowser _browser;

        public WebBrowserEx()
        {
            _browser = new System.Windows.Forms.WebBrowser { Dock = DockStyle.Fill };
            _browser.Navigating += (sender, e) =>
            {
                var args = new WebBrowserNavigatingEventArgs(e.Url);
                var handler = Navigating;
                if (handler != null)
                {
                    handler(this, args);
                }
                e.Cancel = args.Cancel;
            };
            _browser.DocumentCompleted += (sender, e) =>
            {
                var handler = DocumentCompleted;
                if (handler != null)
                {
                    handler(this, new WebBrowserDocumentCompletedEventArgs());
                }
            };
            Controls.Add(_browser);
        }

        public event EventHandler<WebBrowserNavigatingEventArgs> Navigating;

        public event EventHandler<WebBrowserDocumentCompletedEventArgs> DocumentCompleted;

        public bool ScrollBarsEnabled
        {
            get { return _browser.ScrollBarsEnabled; }
            set { _browser.ScrollBarsEnabled = value; }
        }

        public void Navigate(Uri url)
        {
            _browser.Navigate(url);
        }
    }
}

namespace WebBrowserEx.Windows.WebBrowser
{
    public class WebBrowserNavigatingEventArgs : EventArgs
    {
        public WebBrowserNavigatingEventArgs(Uri url)
        {
            Url = url;
        }

        public Uri Url { get; private set; }

        public bool Cancel { get; set; }
    }

    public class WebBrowserDocumentCompletedEventArgs : EventArgs
    {
    }
}
