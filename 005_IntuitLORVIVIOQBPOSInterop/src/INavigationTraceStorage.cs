/*
 * Declares storage for NavTrace records: save, load, delete by id or by area, check whether an
 * area exists, and load or clear a separate in-memory list.
 */
using System.Collections.Generic;
using Intuit.LORVIVIO.Common;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public interface INavigationTraceStorage
    {
        void SaveTrace(NavTrace trace);

        void DeleteTrace(long traceId);
        void DeleteTrace(string area);

        IEnumerable<NavTrace> LoadTraces();
        IEnumerable<NavTrace> LoadInMemoryList();
        void DeleteInMemoryList();
        bool Exists(string area);
    }
}
