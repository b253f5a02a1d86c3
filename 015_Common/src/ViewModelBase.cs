using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Intuit.LORVIVIO.Common
{
    /// <summary>
    /// Base of the view models: property change notification, and a list of subscriptions and
    /// child view models (filled by AddToDisposer) that Dispose releases.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        private readonly List<IDisposable> _disposables = new List<IDisposable>();
        private bool _isDisposed;
        private bool _isPinned;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// An empty name tells bindings that every property changed.
        /// </summary>
        public void RaisePropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// A pinned view model keeps its popup open while another one is raised above it.
        /// </summary>
        public bool IsPinned
        {
            get { return _isPinned; }
            set
            {
                _isPinned = value;
                RaisePropertyChanged("IsPinned");
            }
        }

        /// <summary>
        /// Once this view model is disposed, anything added is disposed at once.
        /// </summary>
        internal void AddDisposable(IDisposable d)
        {
            lock (_disposables)
            {
                if (!_isDisposed)
                {
                    _disposables.Add(d);
                    return;
                }
            }
            d.Dispose();
        }

        /// <summary>
        /// Releases what was added, in the order it was added; a second call does nothing.
        /// </summary>
        public virtual void Dispose()
        {
            IDisposable[] toDispose;
            lock (_disposables)
            {
                _isDisposed = true;
                toDispose = _disposables.ToArray();
                _disposables.Clear();
            }
            foreach (var d in toDispose)
                d.Dispose();
        }
    }

    public static class ObservableHelper
    {
        /// <summary>
        /// Ties the disposable's life to the owner: it is disposed with the owner.
        /// </summary>
        public static void AddToDisposer(this IDisposable d, ViewModelBase owner)
        {
            owner.AddDisposable(d);
        }
    }

    /// <summary>
    /// A view model shown in a region of the shell.
    /// </summary>
    public class RegionViewModel : ViewModelBase
    {
    }
}
