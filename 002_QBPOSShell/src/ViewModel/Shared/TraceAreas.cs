/*
 * Holds the Area strings that label navigation traces; NavigationTracePOSStorage compares loaded
 * Area values with six of them to decide whether to read item count and total from Extras. Because
 * they are const, their text is compiled into the code that uses them.
 */
namespace QBPOSShell.ViewModel.Shared
{
    public static class TraceAreas
    {
        public const string Receipt = "Receipt";
        public const string Voucher = "Voucher";
        public const string FormerReceipt = "Former Receipt";
        public const string FormerVoucher = "Former Voucher";
        public const string HeldReceipt = "Held Receipt";
        public const string HeldVoucher = "Held Voucher";
        public const string Inventory = "Inventory Item";
        public const string Customer = "Customer";
        public const string Vendor = "Vendor";
        public const string PurchaseOrder = "PO";
        public const string SalesOrder = "SO";
        public const string Layaway = "Layaway";
        public const string WorkOrder = "WO";
        public const string Reports = "Reports";
        public const string Department = "Department";
    }
}
