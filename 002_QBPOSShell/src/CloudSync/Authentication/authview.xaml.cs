using System.Windows;
using System.Windows.Controls;

namespace QBPOSShell.CloudSync.Authentication
{
    public partial class AuthView : UserControl
    {
        /// <summary>
        /// The sign-in page or the runtime prompt, above the dialog's buttons (Cancel).
        /// </summary>
        public AuthView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The sign-in page reports a completed sign-in through its view model's login command.
        /// </summary>
        private void OnLoginDone(object sender, System.EventArgs e)
        {
            ((OAuthLoginWebView2VM)((FrameworkElement)sender).DataContext).LoginCommand.Execute(null);
        }
    }
}
