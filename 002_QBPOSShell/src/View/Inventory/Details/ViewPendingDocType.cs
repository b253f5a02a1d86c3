namespace QBPOSShell.View.Inventory.Details
{
    /// <summary>The kind of pending document an item's orders pane lists, in the order it sorts them.</summary>
    public enum ViewPendingDocType
    {
        BackOrder,
        LayAway,
        Receiving,
        Unknown
    }
}
