using System.Windows;
using System.Windows.Controls;

namespace QBPOSShell.View.Sale
{
    /// <summary>
    /// Interaction logic for ShippingInfoCustEdit.xaml
    /// </summary>
    public partial class ShippingInfoCustEdit : UserControl
    {
        /// <summary>
        /// Constructor. 
        /// </summary>
        public ShippingInfoCustEdit()
        {
            // Builds the visual tree from the XAML; this control adds no code-behind logic.
            InitializeComponent();
        }
    }
}
