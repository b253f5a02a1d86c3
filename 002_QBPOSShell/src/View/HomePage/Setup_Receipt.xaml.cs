/*
 * Code-behind for the receipt setup page; its constructor only builds the markup content.
 */
namespace QBPOSShell.View.HomePage
{
    using System.Windows;

    public partial class Setup_Receipt 
    {
        public Setup_Receipt() {
            InitializeComponent();
        }
    }
}
