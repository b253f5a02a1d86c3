/*
 * Contract for persisting navigation traces: save one, delete one by ID, or load all.
 */
using System.Collections.Generic;

namespace QBPOSShell.ViewModel.Shared
{
    public interface INavigationTraceStorage
    {
        void SaveTrace(NavigationTrace trace);
        void DeleteTrace(long traceID);
        IEnumerable<NavigationTrace> LoadTraces();
    }
}
