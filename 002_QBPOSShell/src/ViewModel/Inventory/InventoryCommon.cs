/*
 * Declares three enums used by the inventory view model: item kinds, quantity kinds, and which
 * pending document kinds to view.
 */
namespace QBPOSShell.ViewModel.Inventory
{
    public enum InvnItemType
    {
        Inventory,
        NonInventory,
        Service,
        Assembly,
        Group,
        SpecialOrder,
        Unknown,
    }

    public enum QtyType
    {
        Available,
        OnHand,
        OnOrder,
        Pending
    }

    public enum ViewPendingDocType
    {
        AllOrders, 
        CustomerOrders, 
        PurchaseOrders,
        PendingOrders,
    }
}
