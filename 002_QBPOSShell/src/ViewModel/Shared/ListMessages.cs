using QBPOSShell.Lookup;

namespace QBPOSShell.ViewModel.Shared
{
    /// <summary>An item picked in the item finder for a quick-pick group.</summary>
    public class ItemSelectedForQuickPickGroupMessage
    {
        public ItemSelectedForQuickPickGroupMessage(InventoryLookupEntry entry) { Entry = entry; }
        public InventoryLookupEntry Entry { get; private set; }
    }
}
