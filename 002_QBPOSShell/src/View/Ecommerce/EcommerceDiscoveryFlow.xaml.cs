/*
 * Code-behind that only builds this control's XAML-defined content in its constructor.
 */
using System.Windows.Controls;

namespace QBPOSShell.View.Ecommerce
{
    public partial class EcommerceDiscoveryFlow : UserControl
    {
        public EcommerceDiscoveryFlow()
        {
            InitializeComponent();
        }
    }
}
