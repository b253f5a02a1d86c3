namespace Intuit.LORVIVIO.AddonContracts
{
    /// <summary>
    /// Addon metadata
    /// </summary>
    public interface IAddonMetadata
    {
        /// <summary>
        /// POS part: Receipt, Voucher, Customer
        /// </summary>
        POSArea Area { get; }
    }
}
