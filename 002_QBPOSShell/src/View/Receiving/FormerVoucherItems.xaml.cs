using QBPOSShell.Utils;

namespace QBPOSShell.View.Receiving
{
    /// <summary>The former voucher: its label and its lines over its ColumnDefinitions, the selected lines handed to its SelectionReceiver.</summary>
    public partial class FormerVoucherItems
    {
        public FormerVoucherItems()
        {
            InitializeComponent();
            new GridColumnsHelper(items, GridHelper.DocItemCellTemplateSelector, true);
        }
    }
}
