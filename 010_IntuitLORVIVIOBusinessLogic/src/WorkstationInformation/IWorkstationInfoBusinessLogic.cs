using Intuit.LORVIVIO.BusinessLogic.Model;
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;

namespace Intuit.LORVIVIO.BusinessLogic.WorkstationInformation
{
    /// <summary>
    /// Contract for the per-workstation settings row, keyed by machine name.
    /// </summary>
    public interface IWorkstationInfoBusinessLogic
    {
        /// <summary>
        /// GetWorkstationInfo
        /// </summary>
        /// <returns></returns>
        WorkstationInfo GetWorkstationInfo();

        /// <summary>
        /// SetDBConnection
        /// </summary>
        /// <param name="db"></param>
        void SetDBConnection(Database db);

        /// <summary>
        /// SetAuthMigrated
        /// </summary>
        /// <returns></returns>
        int SetAuthMigrated();
        /// <summary>
        /// InsertWorkStationInfo
        /// </summary>
        /// <param name="WSNo"></param>
        /// <param name="Preference"></param>
        /// <param name="AuthMigrated"></param>
        /// <param name="PreMFACounters"></param>
        /// <returns></returns>
        int InsertWorkStationInfo(int WSNo, string Preference, byte AuthMigrated, string PreMFACounters);
    }
}
