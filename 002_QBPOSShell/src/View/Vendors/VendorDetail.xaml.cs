/*
 * Code-behind for the vendor detail view; its constructor only loads the XAML-defined content.
 */
using System.Windows.Controls;
using Intuit.LORVIVIO.Common;
using QBPOSShell.Presentation;
using QBPOSShell.Utils;
using QBPOSShell.ViewModel.Vendors;

namespace QBPOSShell.View.Vendors
{
    /// <summary>
    /// Interaction logic for VendorDetail.xaml
    /// </summary>
    public partial class VendorDetail : UserControl
    {
        public VendorDetail()
        {
            this.InitializeComponent();
        }
    }
}
