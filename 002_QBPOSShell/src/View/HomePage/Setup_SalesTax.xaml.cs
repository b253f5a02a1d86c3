/*
 * Code-behind for the sales tax setup page; its constructor only builds the markup content.
 */
namespace QBPOSShell.View.HomePage
{
    public partial class Setup_SalesTax
    {
        public Setup_SalesTax() {
            InitializeComponent();
        }

    }
}
