/*
 * Exposes a TenderInfo list through ObservableWrapper and adds INotifyPropertyChanged. Subscribers
 * hear of changes only when a caller invokes RaisePropertyChanged.
 */
using Intuit.LORVIVIO.QBPOSInterop;
using System.Collections.Generic;
using System.ComponentModel;

namespace QBPOSShell.ViewModel.Sale
{
    public class Tenders : ObservableWrapper<TenderInfo>, INotifyPropertyChanged
    {
        public Tenders(List<TenderInfo> list) : base(list) { }

        #region INotifyPropertyChanged Members

        private PropertyChangedEventHandler _propertyChanged;

        public event PropertyChangedEventHandler PropertyChanged
        {
            // Handlers go into a private delegate so RaisePropertyChanged can invoke them.
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }

        public void RaisePropertyChanged(PropertyChangedEventArgs e)
        {
            // Copying to a local keeps a concurrent unsubscribe from nulling the delegate between
            // check and call.
            PropertyChangedEventHandler propertyChanged = _propertyChanged;
            if (propertyChanged != null)
                propertyChanged(this, e);
        }

        #endregion
    }
}
