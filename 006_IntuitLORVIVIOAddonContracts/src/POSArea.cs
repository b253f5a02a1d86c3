namespace Intuit.LORVIVIO.AddonContracts
{
    /// <summary>
    /// POS permissions area. 
    /// </summary>
    public enum POSArea
    {
        /// <summary>
        /// Home
        /// </summary>
        Home,

        /// <summary>
        /// Customer list.
        /// </summary>
        CustomerList,

        /// <summary>
        /// Customer modification.
        /// </summary>
        CustomerEdit,

        /// <summary>
        /// Vendor list.
        /// </summary>
        VendorList,

        /// <summary>
        /// Vendor modification.
        /// </summary>
        VendorEdit,

        /// <summary>
        /// Inventory list.
        /// </summary>
        InventoryList,

        /// <summary>
        /// Inventory modification.
        /// </summary>
        InventoryEdit,

        /// <summary>
        /// Active Receipt.
        /// </summary>
        Receipt,

        /// <summary>
        /// Active voucher.
        /// </summary>
        Voucher,

        /// <summary>
        /// Searching for closed receipts.
        /// </summary>
        FormerReceipts,

        /// <summary>
        /// Searching for closed vouchers.
        /// </summary>
        FormerVouchers,

        /// <summary>
        /// Receipt in held state.
        /// </summary>
        HeldReceipts,

        /// <summary>
        /// Voucher in held state.
        /// </summary>
        HeldVouchers,

        /// <summary>
        /// Department list.
        /// </summary>
        DepartmentList,

        /// <summary>
        /// Unknown area.
        /// </summary>
        Unknown,

        // The names of the areas as the host's callers spell them; where a namesake above exists, the same value.
        Customer = CustomerList,
        Vendor = VendorList,
        Inventory = InventoryList,
        Department = DepartmentList,
        FormerReceipt = FormerReceipts,
        HeldReceipt = HeldReceipts,
        CustomerView = Unknown + 1,
        VendorView,
        InventoryView,
        ReceivingHistory,
        InvoiceEdit,
        InvoiceParked,
        PurchaseOrderEdit,
        PurchaseOrderOpen
    }
}
