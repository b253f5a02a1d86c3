using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using System.Windows;
using System.Windows.Controls;

namespace QBPOSShell.View.Receiving
{
    /// <summary>
    /// Interaction logic for VoucherAssociateEdit.xaml
    /// </summary>
    public partial class VoucherAssociateEdit : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VoucherAssociateEdit"/> class.
        /// </summary>
        public VoucherAssociateEdit()
        {
            // Only loads VoucherAssociateEdit.xaml; everything else this panel does is defined in
            // its markup.
            InitializeComponent();
        }
    }
}
