/*
 * Shows a web page in a dialog window and watches each navigation. When a navigation targets the
 * destination address, it hands the current page's HTML document to event subscribers, then closes
 * the dialog with a true result.
 */
using mshtml;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace QBPOSShell.CloudSync.Authentication
{
    public partial class EmbeddedBrowser : Window
    {
        private readonly string _desturl;
        public EmbeddedBrowser(string url, string desturl)
        {
            InitializeComponent();
            browser.Navigate(url);
            browser.Navigating += new NavigatingCancelEventHandler(BrowserNavigating);
            _desturl = desturl;
        }

        void BrowserNavigating(object sender, NavigatingCancelEventArgs e)
        {                        
            // Matches the whole absolute address, ignoring case, so any extra query or fragment
            // means no match.
            if (!e.Uri.AbsoluteUri.Equals(_desturl, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // Navigating fires before the new page loads, so this is the page being left; it is
            // null if that document isn't an IHTMLDocument2.
            InvokeNavigatingToDestination(new NavigatingToDestinationEventArgs(browser.Document as IHTMLDocument2));
            DialogResult = true;
        }

        public event EventHandler<NavigatingToDestinationEventArgs> NavigatingToDestination;

        public void InvokeNavigatingToDestination(NavigatingToDestinationEventArgs e)
        {
            // The local copy stops a subscriber removed in the meantime from causing a call
            // through null.
            var handler = NavigatingToDestination;
            if (handler != null) handler(this, e);
        }
    }

    public class NavigatingToDestinationEventArgs : EventArgs
    {
        public IHTMLDocument2 IhtmlDocument2 { get; private set; }
        public NavigatingToDestinationEventArgs(IHTMLDocument2 ihtmlDocument2)
        {
            IhtmlDocument2 = ihtmlDocument2;
        }
    }
}
