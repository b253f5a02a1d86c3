/*
 * Code-behind for this view; its constructor just calls InitializeComponent to load the XAML.
 */
using System.Windows.Controls;

namespace QBPOSShell.View.Ecommerce
{
    public partial class SalesReceiptFilterPopUp : UserControl
    {
        public SalesReceiptFilterPopUp()
        {
            InitializeComponent();
        }
    }
}
