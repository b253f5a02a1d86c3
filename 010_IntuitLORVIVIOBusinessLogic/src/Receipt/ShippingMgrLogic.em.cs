using System.Collections.Generic;

using Intuit.LORVIVIO.BusinessLogic.Model;
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;

namespace Intuit.LORVIVIO.BusinessLogic.Receipt
{
    /// <summary>
    /// Contract for receipt queries: shipping manager usage and orphan receipts.
    /// </summary>
    public interface IReceiptBusinessLogic
    {
        int GetShippingMgrUsage();

        /// <summary>
        /// Function to set databse connection
        /// </summary>
        /// <param name="db">Databse</param>
        void SetDBConnection(Database db);

        /// <summary>
        /// Returns all the orphan receipts
        /// </summary>
        /// <returns>List of orphan receipt SIDs</returns>
        List<OrphanReceipt> GetOrphanReceipts();

        /// <summary>
        /// Count of the same set that GetOrphanReceipts returns, for when only the size is needed.
        /// </summary>
        int GetOrphanReceiptsCount();
    }
}
