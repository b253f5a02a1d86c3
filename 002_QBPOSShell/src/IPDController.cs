namespace QBPOSShell
{
    /// <summary>
    /// Class represent IPD controller
    /// </summary>
    internal class IPDController
    {
        /// <summary>
        /// Gets and sets a value to indicate whether HomeScreen IPD is hide or not.
        /// </summary>
        public bool HemeScreenIPDHidden { get; set; }
        /// <summary>
        /// Gets and sets a value to indicate whether Inventory IPD is hide or not.
        /// </summary>
        public bool InventoryIPDHidden { get; set; }
        /// <summary>
        /// Gets and sets a value to indicate whether Customer IPD is hide or not.
        /// </summary>
        public bool CustomerIPDHidden { get; set; }
        /// <summary>
        /// Gets and sets a value to indicate whether Sale IPD is hide or not.
        /// </summary>
        public bool SaleIPDHidden { get; set; }
        /// <summary>
        /// Gets and sets a value to indicate whether Bottom Sale IPD is hide or not.
        /// </summary>
        public bool BottomSaleIPDHidden { get; set; }
        /// <summary>
        /// Gets and sets a value to indicate whether Sales History IPD is hide or not.
        /// </summary>
        public bool SalesHistoryIPDHidden { get; set; }
        /// <summary>
        /// Gets and sets a value to indicate whether Held Receipts IPD is hide or not.
        /// </summary>
        public bool HeldReceiptsIPDHidden { get; set; }
        /// <summary>
        /// Gets and sets a value to indicate whether Voucher IPD is hide or not.
        /// </summary>
        public bool VoucherIPDHidden { get; set; }
        /// <summary>
        /// Gets and sets a value to indicate whether Receive History IPD is hide or not.
        /// </summary>
        public bool ReceivingHistoryIPDHidden { get; set; }
        /// <summary>
        /// Gets and sets a value to indicate whether Held Voucher IPD is hide or not.
        /// </summary>
        public bool HeldVouchersIPDHidden { get; set; }
    }
}
