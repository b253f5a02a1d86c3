/*
 * Declares the contract for listing NavigationTrace rows and for replacing the PetaPoco Database
 * that an implementation reads them through, so later calls follow the new connection.
 */
using System.Collections.Generic;
using Intuit.LORVIVIO.BusinessLogic.Model;
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;

namespace Intuit.LORVIVIO.BusinessLogic.Navigation
{
    public interface INavigationTraceBusinessLogic
    {
        /// <summary>
        /// GetNavigationTraces
        /// </summary>
        /// <returns></returns>
        IList<NavigationTrace> GetNavigationTraces();
        /// <summary>
        /// SetDBConnection
        /// </summary>
        /// <param name="database"></param>
        void SetDBConnection(Database database);
    }
}
