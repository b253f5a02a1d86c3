/*
 * Hosts a welcome page in a browser control, inside a window whose style bits are changed once it
 * has loaded. After loading, the window navigates to the start URL from WelcomeScreenVM at idle
 * priority. Later navigations are passed to the view model, and its NavigationResult decides
 * whether each one is cancelled and whether the window closes with a true DialogResult.
 */
using System;
using System.Windows;

using System.Windows.Threading;
using System.Windows.Navigation;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace QBPOSShell.Welcome
{
    internal static class WindowExtensions
    {
        [DllImport("user32.dll")]
        internal static extern int SetWindowLong(System.IntPtr hwnd, int index, int value);

        [DllImport("user32.dll")]
        internal static extern int GetWindowLong(System.IntPtr hwnd, int index);

        internal static void HideMinimizeAndMaximizeButtons(this Window window)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            // Reads the value at index -16, clears the 0x20000 and 0x10000 bits and writes it
            // back, so 0x30000 | s becomes s and all other bits stay as they were.
            var currentStyle = GetWindowLong(hwnd, -16);

            SetWindowLong(hwnd, -16, (int)(currentStyle & ~0x20000L & ~0x10000L));
        }
    }
	/// <summary>
	/// Interaction logic for WelcomeScreen.xaml
	/// </summary>
	public partial class WelcomeScreen : Window
	{
		public WelcomeScreen()
		{
			this.InitializeComponent();
            this.Loaded += this.WelcomeScreenLoaded;
        }
      
        private void WelcomeScreenLoaded(object sender, RoutedEventArgs e)
        {
            // Done in Loaded because the interop handle is zero until the window has been created.
            this.HideMinimizeAndMaximizeButtons();
            var callback = new System.Action(StartupNavigation);
            // SystemIdle priority defers navigation until the dispatcher has no higher-priority
            // work left, such as rendering the window.
            this.Dispatcher.BeginInvoke(callback, DispatcherPriority.SystemIdle, new object[] { });
        }

        private void StartupNavigation()
        {
            WelcomeScreenVM viewModel = this.DataContext as WelcomeScreenVM;
            
            // Without the view model or a start URL the page stays blank and navigations are never
            // routed to the view model.
            if (viewModel == null || string.IsNullOrEmpty(viewModel.StartupUrl))
            {
                return;
            }

            browser.Navigate(viewModel.StartupUrl);           
            browser.Navigating += this.BrowserNavigating;
        }

        private void BrowserNavigating(object sender, NavigatingCancelEventArgs e)
        {
            WelcomeScreenVM viewModel = this.DataContext as WelcomeScreenVM;

            if (viewModel == null)
			{
                return;
			}

            NavigationResult result = viewModel.HandleNavigation(e.Uri);
            switch(result)
            {
                // Any value outside the three known results is treated as Unhandled and the
                // browser navigates normally.
                default:
                case NavigationResult.Unhandled:
                    return;
                case NavigationResult.Handled:
                    e.Cancel = true;
                    return;
                case NavigationResult.HandledAndClose:
                    e.Cancel = true;
                    // Setting DialogResult on a window shown as a dialog closes it.
                    this.DialogResult = true;
                    return;
            }
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
