using System.Windows.Controls;

namespace QBPOSShell.View.Sale
{
    /// <summary>
    /// Interaction logic for ShippingInfoFields.xaml
    /// </summary>
    public partial class ShippingInfoFields : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ShippingInfoFields()
        {
            // Builds the visual tree from the XAML; this control adds no code-behind logic.
            InitializeComponent();
        }
    }
}
