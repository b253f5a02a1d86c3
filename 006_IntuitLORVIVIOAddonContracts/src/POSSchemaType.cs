namespace Intuit.LORVIVIO.AddonContracts
{
    /// <summary>
    /// Helper based on qbposxml.dtd or EntryPoint.dtd.
    /// </summary>
    public enum POSSchemaType
    {
        /// <summary>
        /// This is passed to IPOSService.Schema. Its implicit values 0 to 4 follow declaration
        /// order.
        /// </summary>
        Customer,
        Vendor,
        Inventory,
        Receipt,
        Voucher,
        Item = Inventory
    }
}
