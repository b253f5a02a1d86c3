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
        MemorizedReport = Report,
        // Other versions' names: departments are listed as categories; item and customer fields as back office and deployment.
        Category = Department, Items = Item, BackOffice = Item, Deployment = Customer,
        // Held documents and sales are receipts and vouchers; store-quantity (invoice) lists are item lists.
        Sale = Receipt, HeldReceipt = Receipt, HeldVoucher = Voucher, AEPTimeCard = TimeCard, Invoice = Item,
        CashReceipt = Receipt, Cofig = Unknown
    }
}
