/*
 * Code-behind for the setup interview view; the constructor only loads its XAML layout, and no
 * other behavior is defined here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Ink;

namespace QBPOSShell.View.HomePage
{
    /// <summary>
    /// Interaction logic for SetupInterview.xaml
    /// </summary>
    public partial class SetupInterview : UserControl
    {
        public SetupInterview()
        {
            InitializeComponent();
        }
    }
}
