using System.Collections.Generic;
using Intuit.LORVIVIO.BusinessLogic.Model;
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;

namespace Intuit.LORVIVIO.BusinessLogic.MobileSync
{
    /// <summary>
    /// Contract for the data pushed to mobile sync.
    /// </summary>
    public interface IMobileSyncBusinessLogic
    {
        /// <summary>
        /// GetValueFromKey
        /// </summary>
        /// <returns></returns>
        string GetValueFromKey(string Key);

        /// <summary>
        /// GetALLDepartmentsForMobileSync: Get the ALL departments
        /// </summary>
        /// <returns>ALL Departments For Mobile Sync</returns>
        List<Department> GetDepartmentsForMobileSync();

        /// <summary>
        /// GetInventoryForMobileSync: Get the item and in <A, P, R> stock based on Mobile Sync
        /// instance ids of the items: A( Archived) , P(Pending), R(Regular)  
        /// </summary>
        /// <returns>List<MobileSyncItem> which contains itemSid and InStock - P, A, R </returns>
        List<MobileSyncItem> GetInventoryForMobileSync();

        /// <summary>
        /// SetDBConnection
        /// </summary>
        /// <param name="db"></param>
        void SetDBConnection(Database db);
    }
}
