/*
 * Hosts a browser that loads the page given in Source and lets a bound ICommand take over one URL.
 * When a navigation's full URL equals InterceptURL, ignoring case, the navigation is cancelled and
 * Command runs with a null parameter. Other navigations proceed inside the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using WebBrowserEx.Windows.Forms;
using WebBrowserEx.Windows.WebBrowser;

namespace QBPOSShell.Presentation.WebBrowser
{
    public partial class InternalBrowser
    {
        public InternalBrowser()
        {
            InitializeComponent();
            browser.Navigating += BrowserNavigating;
        }

        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(string), typeof(InternalBrowser),
                                        new PropertyMetadata("",
                                                             SourcePropertyChanged));
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(InternalBrowser));
        public static readonly DependencyProperty InterceptURLProperty =
            DependencyProperty.Register("InterceptURL", typeof(string), typeof(InternalBrowser));

        private static void SourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // An empty or null Source leaves the current page, and a relative or malformed string
            // makes new Uri throw.
            if (!String.IsNullOrEmpty((String)e.NewValue))
            {
                var iPbrowser = d as InternalBrowser;
                iPbrowser.browser.Navigate(new Uri((string)e.NewValue));
            }
        }

        public string Source
        {
            get { return (String)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// This command can be used to make some action based on internal navigation to 
        /// InterceptURL value
        /// </summary>
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public string InterceptURL
        {
            get { return (string)GetValue(InterceptURLProperty); }
            set { SetValue(InterceptURLProperty, value); }
        }

        private void BrowserNavigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            // A missing InterceptURL or Command, or CanExecute returning false, lets the
            // navigation go ahead. The whole URL string is compared, so a differing trailing slash
            // or query string means no match.
            if (String.IsNullOrEmpty(InterceptURL) || Command == null || !String.Equals(e.Url.ToString(), InterceptURL, StringComparison.OrdinalIgnoreCase) ||
                !Command.CanExecute(null))
            {
                return;
            }
            // Cancelling keeps the intercepted URL from loading, and the command decides what
            // happens instead.
            e.Cancel = true;
            Command.Execute(null);
        }

    }
}
