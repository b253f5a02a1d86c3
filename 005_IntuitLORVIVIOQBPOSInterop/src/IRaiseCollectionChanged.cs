/*
 * Contract for raising collection-changed notifications on demand, with a suppression switch.
 */
using System.Collections.Specialized;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public interface IRaiseCollectionChanged
    {
        void RaiseCollectionChanged(NotifyCollectionChangedEventArgs e);
        bool SuppressCollectionChanged { get; set; }
    }
}
