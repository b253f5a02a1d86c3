/*
 * Wraps a browser control that loads the page set in Source inside itself, then sends later
 * navigations out of it. Once a document completes, a Navigating handler cancels each navigation
 * and hands http, https or mailto links to the system's default handler through Process.Start.
 * Setting Source detaches that handler first so the new page can load inside the control, and the
 * next completed document attaches it again. ScrollBarVisible passes its value to the browser's
 * scroll bar setting.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Interop;
using WebBrowserEx.Windows.Forms;
using WebBrowserEx.Windows.WebBrowser;

namespace QBPOSShell.Presentation.WebBrowser
{
    /// <summary>
    /// Interaction logic for IPDWebBrowser.xaml
    /// </summary>
    public partial class IPDWebBrowser
    {
        /// <summary>
        /// Set true at the first completed document and never reset here, so every later Source
        /// change detaches the handler before navigating.
        /// </summary>
        public bool EventsAttached;

        public IPDWebBrowser()
        {
            InitializeComponent();
            browser.DocumentCompleted += BrowserDocumentCompleted;
        }

        /// <summary>
        /// The default is an empty string, so no page loads until Source is set.
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof (string), typeof (IPDWebBrowser),
                                        new PropertyMetadata("",
                                                             SourcePropertyChanged));

        public static readonly DependencyProperty ScrollBarVisibleProperty =
            DependencyProperty.Register(
                "ScrollBarVisible",
                typeof (bool),
                typeof (IPDWebBrowser),
                new FrameworkPropertyMetadata(true, OnScrollBarVisibleChanged));


        private void BrowserDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Attached only after the first document completes, so the page given in Source loads
            // inside the control. Removed first, so repeated completions attach it only once.
            browser.Navigating -= BrowserNavigating;
            browser.Navigating += BrowserNavigating;
            EventsAttached = true;

        }

        private static void BrowserNavigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            // do not navigating inside webbrowser
            e.Cancel = true;
            var url = e.Url;
            // Null URLs and any other scheme, such as file, are cancelled and dropped without
            // opening anything.
            if (url == null ||
                !(url.Scheme == Uri.UriSchemeHttp || url.Scheme == Uri.UriSchemeHttps || url.Scheme == Uri.UriSchemeMailto))
            {
                return;
            }
            Process.Start(url.ToString());
        }


        private static void SourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var iPbrowser = d as IPDWebBrowser;
            // Detached so the new Source can load inside the control.
            if (iPbrowser.EventsAttached)
            {
                iPbrowser.browser.Navigating -= BrowserNavigating;
            }
            // An empty or null Source only detaches the handler and loads no page.
            if (!String.IsNullOrEmpty((String) e.NewValue))
            {
                // new Uri throws UriFormatException for a relative or malformed string.
                iPbrowser.browser.Navigate(new Uri((string) e.NewValue));
            }

        }

        public string Source
        {
            get { return (String) GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public bool ScrollBarVisible
        {
            get { return (bool)GetValue(ScrollBarVisibleProperty); }
            set { SetValue(ScrollBarVisibleProperty, value); }
        }

        private static void OnScrollBarVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var browser = (IPDWebBrowser)d;
            browser.OnScrollBarVisibleChanged(e);
        }

        /// <summary>
        /// Occurs when the <see cref="ScrollBarVisible"/> property changes.
        /// </summary>
        protected virtual void OnScrollBarVisibleChanged(DependencyPropertyChangedEventArgs e)
        {
            this.browser.ScrollBarsEnabled = (bool)e.NewValue;
        }
    }
}
