/*
 * Wraps lists so that data-bound consumers can be told of changes through
 * INotifyCollectionChanged. The generic wrapper forwards each IList<T> call to an inner List<T>.
 * Unless SuppressCollectionChanged is set, it raises a matching Add, Remove, Replace or Reset
 * event after each change. The non-generic wrapper is a read-only view over any IList that also
 * reports item properties through ITypedList, and it raises events only when
 * RaiseCollectionChanged is called on it. Changes made while notifications are suppressed can be
 * announced afterwards through RaiseCollectionChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class ObservableWrapper<T> : IList<T>, INotifyCollectionChanged, IRaiseCollectionChanged
    {
        /// <summary>
        /// Holds the list passed in itself, not a copy, so changes made directly to that list raise
        /// no events.
        /// </summary>
        private readonly List<T> _list;
        public ObservableWrapper() : this(null) { }
        public ObservableWrapper(List<T> list)
        {
            // A null argument, as passed by the parameterless constructor, starts an empty list.
            _list = list ?? new List<T>();
            SuppressCollectionChanged = false;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _list.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(T item)
        {
            _list.Add(item);
            if (!SuppressCollectionChanged)
            {
                RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
            }
        }

        public void Clear()
        {
            _list.Clear();
            if (!SuppressCollectionChanged)
            {
                // Clear reports a single Reset rather than one Remove per item, so listeners must
                // reread the whole list.
                RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        public bool Contains(T item)
        {
            return _list.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }

        public bool Remove(T item)
        {
            var result = _list.Remove(item);
            // No event is raised when the item was not found and the list is unchanged.
            if (result && !SuppressCollectionChanged)
            {
                RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Remove, item));
            }
            return result;
        }

        public int Count => _list.Count;

        public bool IsReadOnly => false;

        public int IndexOf(T item)
        {
            return _list.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            _list.Insert(index, item);
            if (!SuppressCollectionChanged)
            {
                RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
            }
        }

        public void RemoveAt(int index)
        {
            // The item is read before removal because the Remove event needs it; an out-of-range
            // index throws here, before anything has changed.
            T item = _list[index];
            _list.RemoveAt(index);

            if (!SuppressCollectionChanged)
            {
                RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            }
        }

        public T this[int index]
        {
            get { return _list[index]; }
            set
            {
                T old = _list[index];
                _list[index] = value;

                if (!SuppressCollectionChanged)
                {
                    // The Replace event carries the new and old item but no index.
                    RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, old));
                }
            }
        }
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Public so a caller can raise an event itself, such as a Reset after a batch of changes
        /// made with SuppressCollectionChanged set.
        /// </summary>
        public void RaiseCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// While true, Add, Clear, Remove, Insert, RemoveAt and the indexer setter change the list
        /// without raising CollectionChanged.
        /// </summary>
        public bool SuppressCollectionChanged { get; set; }
    }

    /// <summary>
    /// Every mutating member and CopyTo throw NotSupportedException; reads pass through to the
    /// wrapped list, and all reads except the indexer also work when no list has been set.
    /// </summary>
    public class ObservableWrapper : IList, ITypedList, INotifyCollectionChanged, IRaiseCollectionChanged
    {
        private IList _list;
        /// <summary>
        /// Item property descriptors worked out by SetList; null when none can be found.
        /// </summary>
        private PropertyDescriptorCollection _properties;

        public ObservableWrapper()
        {
        }
        public ObservableWrapper(IList list) : this()
        {
            SetList(list);
        }

        /// <summary>
        /// The old descriptors are discarded first. The list must not be null, since its type is
        /// read. A list implementing ITypedList supplies its own item properties; otherwise a
        /// generic list's first type argument does, so a List&lt;Order&gt; yields the properties of
        /// Order, and a non-generic list leaves them null.
        /// </summary>
        public void SetList(IList list)
        {
            _list = list;
            _properties = null;
            Type type = list.GetType();
            if (typeof (ITypedList).IsAssignableFrom(type))
            {
                _properties = ((ITypedList)list).GetItemProperties(null);
                return;
            }
            if (type.IsGenericType)
            {
                Type[] args = type.GetGenericArguments();
                _properties = TypeDescriptor.GetProperties(args[0]);
            }
        }

        public IEnumerator GetEnumerator()
        {
            // With no list set, enumeration runs over an empty array and yields nothing.
            return (_list ?? new object[0]).GetEnumerator();
        }

        public int Count => _list?.Count ?? 0;

        public void CopyTo(Array array, int index)
        {
            throw new NotSupportedException();
        }

        public object SyncRoot => _list?.SyncRoot;

        public bool IsSynchronized => _list?.IsSynchronized ?? false;

        public bool Contains(object value)
        {
            return _list?.Contains(value) ?? false;
        }

        public int IndexOf(object value)
        {
            return _list?.IndexOf(value) ?? -1;
        }

        public int Add(object value)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public void Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        public void Remove(object value)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public object this[int index]
        {
            get
            {
                // With no list set, every index is treated as out of range.
                if (_list == null)
                    throw new IndexOutOfRangeException();

                return _list[index];
            }
            set { throw new NotSupportedException(); }
        }

        public bool IsReadOnly => true;

        public bool IsFixedSize => _list?.IsFixedSize ?? true;

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return null;
        }

        /// <summary>
        /// Returns the descriptors found by SetList and ignores listAccessors.
        /// </summary>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            return _properties;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public void RaiseCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }

        public bool SuppressCollectionChanged { get; set; }

    }
}
