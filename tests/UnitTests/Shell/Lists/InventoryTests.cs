/*
 * Checks how InventoryItemVM.QBItemType2InvnItemType maps the engine's item type text to
 * InvnItemType.
 */
using QBPOSShell.ViewModel.Inventory;
using Xunit;

namespace UnitTests.Shell.Lists
{
    /// <summary>How the item list reads the engine's item type.</summary>
    public class InventoryTests
    {
        [Fact]
        public void TheEngineItemTypeNamesTheItemKind()
        {
            // Names with spaces and lower case ("group") match, and the numeral "3" gives
            // Assembly. Unknown text and null give Unknown.
            Assert.Equal(InvnItemType.NonInventory, InventoryItemVM.QBItemType2InvnItemType("Non-Inventory"));
            Assert.Equal(InvnItemType.SpecialOrder, InventoryItemVM.QBItemType2InvnItemType("Special Order"));
            Assert.Equal(InvnItemType.Group, InventoryItemVM.QBItemType2InvnItemType("group"));
            Assert.Equal(InvnItemType.Assembly, InventoryItemVM.QBItemType2InvnItemType("3"));
            Assert.Equal(InvnItemType.Unknown, InventoryItemVM.QBItemType2InvnItemType("Gift"));
            Assert.Equal(InvnItemType.Unknown, InventoryItemVM.QBItemType2InvnItemType(null));
        }
    }
}
