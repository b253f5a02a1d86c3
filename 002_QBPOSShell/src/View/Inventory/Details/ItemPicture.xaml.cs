/*
 * Code-behind for the item picture view; it only builds its markup content.
 */
namespace QBPOSShell.View.Inventory.Details
{
    using System.Windows;

    public partial class ItemPicture 
    {
        public ItemPicture() {
            InitializeComponent();
        }
    }
}
