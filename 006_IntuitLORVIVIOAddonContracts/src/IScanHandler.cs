namespace Intuit.LORVIVIO.AddonContracts
{
    using System;

    /// <summary>
    /// Handles barcode scans like adding an items/figure to a document pipeline.
    /// </summary>
    public interface IScanHandler : IAddon, IDisposable
    {
        /// <summary>
        /// This receives the raw scanned text as a string.
        /// </summary>
        string HandleScan(string scan);
    }
}
