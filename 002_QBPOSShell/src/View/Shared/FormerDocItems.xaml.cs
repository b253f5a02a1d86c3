using QBPOSShell.Utils;

namespace QBPOSShell.View.Shared
{
    /// <summary>A former receipt's or voucher's lines over its ColumnDefinitions, the selected lines handed to its SelectionReceiver.</summary>
    public partial class FormerDocItems
    {
        public FormerDocItems()
        {
            InitializeComponent();
            new GridColumnsHelper(items, GridHelper.DocItemCellTemplateSelector, true);
        }
    }
}
