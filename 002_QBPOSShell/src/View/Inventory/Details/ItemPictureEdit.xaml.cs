/*
 * Code-behind for the item picture edit view; it only builds its markup content.
 */
namespace QBPOSShell.View.Inventory.Details
{
    using System.Windows;

    public partial class ItemPictureEdit
    {
        public ItemPictureEdit() {
            InitializeComponent();
        }
    }
}
