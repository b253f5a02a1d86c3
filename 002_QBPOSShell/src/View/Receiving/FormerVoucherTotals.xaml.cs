using System.Windows;
using System.Windows.Controls;

namespace QBPOSShell.View.Receiving
{
    /// <summary>
    /// Interaction logic for FormerVoucherTotals.xaml
    /// </summary>
    public partial class FormerVoucherTotals : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FormerVoucherTotals"/> class.
        /// </summary>
        public FormerVoucherTotals()
        {
            // This code-behind adds nothing beyond loading the markup in FormerVoucherTotals.xaml.
            InitializeComponent();
        }
    }
}
