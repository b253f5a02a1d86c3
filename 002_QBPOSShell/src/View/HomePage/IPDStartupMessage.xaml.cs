/*
 * Code-behind for the IPD startup message view; it only loads the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace QBPOSShell.View.HomePage
{
    /// <summary>
    /// Interaction logic for IPDStartupMessage.xaml
    /// </summary>
    public partial class IPDStartupMessage : UserControl
    {
        public IPDStartupMessage()
        {
            InitializeComponent();
        }
    }
}
