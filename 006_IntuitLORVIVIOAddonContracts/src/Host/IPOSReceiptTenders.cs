namespace Intuit.LORVIVIO.AddonContracts.Host
{
    using System.Collections.Generic;

    /// <summary>
    /// List of all transaction tenders except "Account receivable"
    /// </summary>
    public interface IPOSReceiptTenders
    {
        /// <summary>
        /// These are readers only, so tenders cannot be changed through this interface.
        /// </summary>
        IEnumerable<IPOSDataReader> Tenders { get; }
    }
}
