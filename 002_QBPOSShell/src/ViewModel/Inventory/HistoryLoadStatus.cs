/*
 * Three stages of loading history: started, in progress, finished.
 */
namespace QBPOSShell.ViewModel.Inventory
{
    public enum HistoryLoadStatus
    { 
        Started,
        InProgress,
        Finished
    }
}
