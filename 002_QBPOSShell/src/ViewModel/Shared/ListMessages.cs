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

namespace QBPOSShell.ViewModel
{
    /// <summary>A list screen opened; Area is its navigation trace area.</summary>
    public class ViewOpened
    {
        public string Area { get; set; }
    }

    /// <summary>A list's detail pane switched views (e.g. "main", "receipt").</summary>
    public class DetailVisualStateChangedMessage
    {
        public DetailVisualStateChangedMessage(string state) { State = state; }
        public string State { get; private set; }
    }
}

namespace QBPOSShell.View.Shared
{
    /// <summary>A popup of a list's detail pane asks for Width; the list widens the pane to it.</summary>
    public class PopupWidthMessage
    {
        public double Width { get; set; }
    }
}
