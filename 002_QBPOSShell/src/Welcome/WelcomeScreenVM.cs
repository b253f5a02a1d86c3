/*
 * Backs the welcome screen. It resolves the start URL from the POS service, maps the command at
 * the end of each page link to a shell command, and exposes the show-at-startup setting.
 * HandleNavigation runs the shell commands and tells the view whether to cancel the navigation and
 * close. For the payments link it sets _switchtoPayment, which OverlayViewModelChanged then uses
 * to move the next setup interview overlay to page 2.
 */
using System;
using System.Windows;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using QBPOSShell.ViewModel;
using System.Xml.Linq;
using QBPOSShell.Properties;
using System.Collections.Generic;
using QBPOSShell.Utils;
using Settings = QBPOSShell.Properties.Settings;
using MessageBox = System.Windows.MessageBox;

namespace QBPOSShell.Welcome
{
    public class WelcomeScreenVM : ViewModelBase
    {
        public string StartupUrl { get; private set; }
        
        private readonly ShellVM _shellVM;
        /// <summary>
        /// Set just before the setup command runs; it is cleared by the first overlay change that
        /// leaves a non-null view model.
        /// </summary>
        private bool _switchtoPayment = false;
        public WelcomeScreenVM(IComponentContext context)
        { 
            this._shellVM = context.Resolve<ShellVM>(); 

            var pos = context.Resolve<POSService>();
            string response = pos.RESTQuery("IPD/96");
            XElement temp = XElement.Parse(response);
            // The root element's text content becomes the URL.
            StartupUrl = temp.Value;

            if (!string.IsNullOrEmpty(StartupUrl) && StartupUrl.StartsWith("file:",StringComparison.OrdinalIgnoreCase))
            {
                // Rebases file: URLs onto the local install after dropping the five-character
                // prefix, e.g. "file:index.htm" becomes ApplicationPath +
                // "Offline\Welcome\index.htm".
                StartupUrl = context.Resolve<Preferences>().LocalPrefs.ApplicationPath + @"Offline\Welcome\" + StartupUrl.Remove(0, 5);
            }
            this._shellVM.Overlay.ViewModelChanged += OverlayViewModelChanged;
        }

        private void OverlayViewModelChanged(object sender, EventArgs e)
        {
            if (_switchtoPayment)
            {
                if (this._shellVM.Overlay.ViewModel is SetupInterviewVM)
                {
                    ((SetupInterviewVM)this._shellVM.Overlay.ViewModel).CurrentSelectedPage = 2;
                }
            }
            // Clearing the flag on any non-null overlay means only the first overlay after the
            // payments link is moved.
            if (this._shellVM.Overlay.ViewModel != null)
            {
                this._switchtoPayment = false;
            }
        }

        public NavigationResult HandleNavigation(Uri uri)
        {
            string fullUrl = uri.AbsoluteUri;
            // Takes the text after the last slash, e.g. a URI ending in /pages/items_list gives
            // "items_list"; anything after that slash, such as a query, stays part of the command.
            string command = fullUrl.Substring(fullUrl.LastIndexOf('/') + 1);

            switch (command)
            {
                case "setupinterview_receipt":
                    if (this._shellVM.IwtREPLCommand.CanExecute("setup"))
                    {
                        // Changed only when permitted; without permission the screen stays open
                        // and only a message is shown.
                        this._shellVM.NeedsSetupInterview = false;
                        this._shellVM.IwtREPLCommand.Execute("setup");
                        return NavigationResult.HandledAndClose;
                    }
                    else
                    {
                        MessageBox.Show(Application.Current.MainWindow,
                        "Your user account does not have the correct permissions to complete the Setup Interview.",
                        "Information",
                        MessageBoxButton.OK, MessageBoxImage.Information
                        );
                        return NavigationResult.Handled;
                    }
                case "setupinterview_payments":
                    if (this._shellVM.IwtREPLCommand.CanExecute("setup"))
                    {
                        // Set before Execute so it is already in place if running the command
                        // changes the overlay.
                        this._switchtoPayment = true;
                        this._shellVM.NeedsSetupInterview = false;
                        this._shellVM.IwtREPLCommand.Execute("setup");
                        return NavigationResult.HandledAndClose;
                    }
                    else
                    {
                        MessageBox.Show(Application.Current.MainWindow,
                        "Your user account does not have the correct permissions to complete the Setup Interview.",
                        "Information",
                        MessageBoxButton.OK, MessageBoxImage.Information
                        );
                        return NavigationResult.Handled;
                    }
                case "items_list":
                    this._shellVM.GoInventoryList.Execute(null);
                    return NavigationResult.HandledAndClose;
                case "sales_receipt":
                    this._shellVM.IwtREPLCommand.Execute("sale");
                    return NavigationResult.HandledAndClose;
                default:
                    break;
            }

            // Unknown commands leave the navigation to the browser.
            return NavigationResult.Unhandled;
        }

        public bool ShowWelcomeScreenAtStartup
        {
            // Reads and writes the application setting directly; the view model keeps no copy of
            // its own.
            get { return Settings.Default.ShowWelcomeScreen; }
            set { Settings.Default.ShowWelcomeScreen = value; }
        }
    }
}
