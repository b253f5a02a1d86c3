namespace Intuit.LORVIVIO.AddonContracts
{
    /// <summary>
    /// Contains information about scanner handler export
    /// </summary>
    public interface IScanHandlerMetadata
    {
        /// <summary>
        /// Scan barcode type.
        /// </summary>
        POSScanType ScanType { get; }
        
        /// <summary>
        /// POS part: Receipt, Voucher, Customer
        /// </summary>
        POSArea Area { get; }
    }
}
