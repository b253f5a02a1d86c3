/*
 * Reads NavigationTrace rows with DataState 0 from the current Database. SetDBConnection swaps the
 * Database for later reads.
 */
namespace Intuit.LORVIVIO.BusinessLogic.Navigation
{
    using System.Collections.Generic;
    using System.Linq;
    using Intuit.LORVIVIO.BusinessLogic.Model;
    using Intuit.LORVIVIO.BusinessLogic.PetaPoco;

    internal class NavigationTraceBusinessLogic : INavigationTraceBusinessLogic
    {
        private const string GetNavigationTraceSql = "select * from NavigationTrace where DataState = 0";

        private Database _db;

        public NavigationTraceBusinessLogic(Database db)
        {
            _db = db;
        }

        public void SetDBConnection(Database database)
        {
            _db = database;
        }

        /// <summary>
        /// Query errors propagate to the caller; an empty table yields an empty list.
        /// </summary>
        public IList<NavigationTrace> GetNavigationTraces()
        {
            return _db.Query<NavigationTrace>(GetNavigationTraceSql).ToList();
        }
    }
}
