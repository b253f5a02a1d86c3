namespace Intuit.LORVIVIO.Common
{
    /// <summary>
    /// The item type stored in Inventory.QBItemType. The first six follow the stored codes 0-5.
    /// </summary>
    public enum InvnItemType
    {
        Inventory,
        NonInventory,
        Services,
        Assembly,
        Group,
        SpecialOrder,
        OtherCharge,
        Discount,
    }
}
