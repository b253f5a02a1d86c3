/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content.
 */
namespace QBPOSShell.CloudSync.Authentication
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for AuthLoginBody.xaml
    /// </summary>
    public partial class AuthLoginBody : UserControl
    {
        public AuthLoginBody()
        {
            this.InitializeComponent();
        }
    }
}
