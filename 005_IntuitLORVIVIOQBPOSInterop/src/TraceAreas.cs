/*
 * Named string constants for trace areas, covering documents such as receipts and vouchers, their
 * lists, reports and the dashboard. Because they are const, each value is copied into calling code
 * at compile time, so changing a string needs a rebuild of every assembly that uses it.
 */
namespace Intuit.LORVIVIO.QBPOSInterop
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
        /// <summary>
        /// Order types use short abbreviations, and their list areas append "List".
        /// </summary>
        public const string PurchaseOrder = "PO";
        public const string SalesOrder = "SO";
        public const string Layaway = "Layaway";
        public const string WorkOrder = "WO";
        public const string PurchaseOrderList = "POList";
        public const string SalesOrderList = "SOList";
        public const string LayawayList = "LayawayList";
        public const string WorkOrderList = "WOList";
        public const string Reports = "Reports";
        public const string Department = "Department";
        /// <summary>
        /// From here the values differ from the member names, so refer to the constant rather than
        /// its name.
        /// </summary>
        public const string QuantityAdjustmentMemo = "qtyAdjList";
        public const string CostAdjustmentMemo = "costAdjList";
        public const string HeldQuantityAdjustmentMemo = "heldQtyAdjList";
        public const string HeldCostAdjustmentMemo = "heldCostAdjList";
        public const string TransferHistory = "slipList";
        public const string HeldSlipList = "heldSlipList";
        public const string PhysicalInventory = "PIList";

        public const string Dashboard = "Dashboard";
        public const string PreMFA = "PreMFA";

    }
}
