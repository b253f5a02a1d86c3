/*
 * Code-behind for the item committed-list view; it only builds its markup content.
 */
namespace QBPOSShell.View.Inventory.Details
{
    using System.Windows;

    public partial class ItemCommittedList 
    {
        public ItemCommittedList() {
            InitializeComponent();
        }

    }
}
