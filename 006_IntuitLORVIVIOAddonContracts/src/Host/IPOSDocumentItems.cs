namespace Intuit.LORVIVIO.AddonContracts.Host
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Item list of active document.
    /// </summary>
    public interface IPOSDocumentItems
    {
        /// <summary>
        /// Adds inventory item into the document.
        /// </summary>
        IObservable<IPOSAsyncResult> AddItem(long listID);

        /// <summary>
        /// Adds inventory items into the document.
        /// </summary>
        IObservable<IPOSAsyncResult> AddItems(IEnumerable<long> listIDs);

        /// <summary>
        /// Parses the scan as item and add into the document.
        /// </summary>
        IObservable<IPOSAsyncResult> AddItem(string scan);

        /// <summary>
        /// Deletes the item from the document.
        /// </summary>
        IObservable<IPOSAsyncResult> DeleteItem(IPOSData item);

        /// <summary>
        /// Item list of the document.
        /// </summary>
        IEnumerable<IPOSData> Items { get; }

        /// <summary>
        /// Gets/Sets selected item
        /// </summary>
        IPOSData SelectedItem { get; set; }
    }
}
