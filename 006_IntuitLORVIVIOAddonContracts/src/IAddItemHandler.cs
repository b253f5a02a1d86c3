using System;
using System.Collections.Generic;

namespace Intuit.LORVIVIO.AddonContracts
{
    /// <summary>
    /// Handles adding item in the sale.
    /// </summary>
    public interface IAddItemHandler : IAddon, IDisposable
    {
        /// <summary>
        /// Event happens when end user try to add item to the document
        /// </summary>
        /// <param name="itemListID">Item to added</param>
        /// <param name="whenCompleted">
        /// Status of item added to document.</param>
        bool HandleAddItem(long itemListID, 
            IObservable<IPOSAsyncResult> whenCompleted);

        /// <summary>
        /// Event happens when end user try to add items to the document
        /// </summary>
        /// <param name="itemListIDs">Items to added</param>
        /// <param name="whenCompleted">
        /// Status of item added to document.</param>
        bool HandleAddItems(IEnumerable<long> itemListIDs, 
            IObservable<IPOSAsyncResult> whenCompleted);
    }
}
