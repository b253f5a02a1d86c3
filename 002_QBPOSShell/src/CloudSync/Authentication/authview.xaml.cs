using System.Windows;
using System.Windows.Controls;

namespace QBPOSShell.CloudSync.Authentication
{
    public partial class AuthView : UserControl
    {
        /// <summary>
        /// Empty view; the grid named _layout in the markup is the only content it builds.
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
