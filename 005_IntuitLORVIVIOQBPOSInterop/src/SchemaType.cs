namespace Intuit.LORVIVIO.QBPOSInterop
{
    public enum SchemaType
    {
        /// <summary>
        /// Unknown is 0 and the default; later members are positional, ending with TimeCard at 14.
        /// </summary>
        Unknown, Department, Vendor, Customer, Item, Receipt, Voucher, Note, Style, Report, InventoryHistory, NavigationTrace,SalesOrder,PurchaseOrder,TimeCard,
        // The names the shell's callers use.
        Notes = Note,
        // The reports widget: posted sales are receipts, memorized reports are reports.
        TransactionHistoryMaster = Receipt,
        TransactionHistoryMasterAR = Receipt,
        MemorizedReport = Report
    }
}
