/*
 * Code-behind for a WPF control that loads its XAML layout and opens clicked hyperlink targets
 * through the operating system shell.
 */
using System;
using System.Windows.Navigation;
using System.Diagnostics;
using System.Windows.Controls;


namespace QBPOSShell.View.EMV
{
    public partial class UpdatePinPad : UserControl
    {
        public UpdatePinPad()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
                e.Handled = true;
            }
            catch (Exception)
            {
                // A failed launch is also marked handled, so the exception is swallowed and the
                // click quietly does nothing.
                e.Handled = true;
            }
        }
    }
}
