/*
 * Wraps any IList<T> and forwards every read and write to it, raising CollectionChanged after Add,
 * Insert, Remove, RemoveAt, Clear and indexer assignment unless SuppressCollectionChanged is true.
 * The wrapped list is the only state. SetList swaps it and AddRange bulk-appends to it without
 * raising anything, so listeners must be told separately, for example through
 * RaiseCollectionChanged with a Reset. Enumeration comes straight from the wrapped list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class ObservableList<T> : IList<T>, INotifyCollectionChanged, IRaiseCollectionChanged
    {
        /// <summary>
        /// SetList stores whatever it is given, so callers must pass a non-null list to keep the
        /// forwarding members working.
        /// </summary>
        private IList<T> _list;

        public void SetList (IList<T> lst)
        {
            _list = null;
            _list = lst;
        }

        /// <summary>
        /// Appends only when the wrapped list is a concrete List&lt;T&gt;. Any other IList&lt;T&gt;
        /// is left unchanged, with no error and no event.
        /// </summary>
        public void AddRange (IList<T> lst)
        {
            if (_list == null)
                return;

            var list = _list as List<T>;
            if (list != null)
                list.AddRange (lst);
        }

        public ObservableList (IList<T> list)
        {
            // A null argument gets a fresh empty List<T>, which also lets AddRange work on such an
            // instance.
            _list = list ?? new List<T> ();
            SuppressCollectionChanged = false;
        }

        public IEnumerator<T> GetEnumerator ()
        {
            return _list.GetEnumerator ();
        }

        IEnumerator IEnumerable.GetEnumerator ()
        {
            return GetEnumerator ();
        }

        public void Add (T item)
        {
            _list.Add (item);
            if (!SuppressCollectionChanged)
                RaiseCollectionChanged (new NotifyCollectionChangedEventArgs (NotifyCollectionChangedAction.Add, item));
        }

        public void Clear ()
        {
            _list.Clear ();
            if (!SuppressCollectionChanged)
                RaiseCollectionChanged (new NotifyCollectionChangedEventArgs (NotifyCollectionChangedAction.Reset));
        }

        public bool Contains (T item)
        {
            return _list.Contains (item);
        }

        public void CopyTo (T[] array, int arrayIndex)
        {
            _list.CopyTo (array, arrayIndex);
        }

        public bool Remove (T item)
        {
            // The event is raised only when an item was actually found and removed, so a miss
            // stays silent.
            var xr = _list.Remove (item);
            if (xr && !SuppressCollectionChanged)
                RaiseCollectionChanged (new NotifyCollectionChangedEventArgs (NotifyCollectionChangedAction.Remove, item));
            return xr;
        }

        public int Count
        {
            get { return _list.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public int IndexOf (T item)
        {
            return _list.IndexOf (item);
        }

        public void Insert (int index, T item)
        {
            _list.Insert (index, item);
            if (!SuppressCollectionChanged)
                RaiseCollectionChanged (new NotifyCollectionChangedEventArgs (NotifyCollectionChangedAction.Add, item, index));
        }

        public void RemoveAt (int index)
        {
            // The old item is read before removal so the Remove event can carry it together with
            // its former index.
            var old_value = _list[index];
            _list.RemoveAt (index);
            if (!SuppressCollectionChanged)
                RaiseCollectionChanged (new NotifyCollectionChangedEventArgs (NotifyCollectionChangedAction.Remove, old_value, index));
        }

        public T this [int index]
        {
            get { return _list[index]; }
            set
            {
                var old_value = _list[index];
                _list[index] = value;
                // Replace is reported with the new and old items but without an index.
                if (!SuppressCollectionChanged)
                    RaiseCollectionChanged (new NotifyCollectionChangedEventArgs (NotifyCollectionChangedAction.Replace, value, old_value));
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public void RaiseCollectionChanged (NotifyCollectionChangedEventArgs e)
        {
            // The handler is copied to a local first, so a subscriber removed on another thread
            // between the null check and the call cannot leave a null delegate to invoke.
            var evnt = CollectionChanged;
            if (evnt != null)
                evnt ((object)this, e);
        }

        public bool SuppressCollectionChanged
        {
            get;
            set;
        }

        public string GetListName (System.ComponentModel.PropertyDescriptor[] listAccessors)
        {
            return null;
        }
    }
}
