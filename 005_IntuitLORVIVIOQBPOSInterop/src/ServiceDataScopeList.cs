/*
 * Holds an ordered list of child ServiceDataScope items that share one schema and one parent
 * scope, exposed as an IList, as an ITypedList for data binding and as an INotifyCollectionChanged
 * source. Items entering through Append, Add, Insert or the indexer setter are given the list's
 * schema and parent before they are stored. Append creates items of a concrete type that the
 * parent chooses once, and that type is then cached. CollectionChanged fires only when
 * InvokeCollectionChanged is called; the list's own mutators do not raise it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Reflection;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class ServiceDataScopeList : IList<ServiceDataScope>, ITypedList, INotifyCollectionChanged
    {
        private readonly List<ServiceDataScope> _scopeList;
        /// <summary>
        /// Schema given to every item as it is added; it also supplies the bound property
        /// descriptors and the list name.
        /// </summary>
        private readonly ServiceScope _schema;
        /// <summary>
        /// Parent given to every added item; Append also asks it for the concrete item type, so it
        /// must be set before the first Append.
        /// </summary>
        private readonly ServiceDataScope _parent;

        /// <summary>
        /// The lazy resolved element type of the scope list.
        /// This is once resolved during the first Append(),
        /// and subsequently cached here for performance.
        /// </summary>
        private Type _elementType;

        public ServiceDataScopeList(ServiceScope schema, ServiceDataScope parent)
        {
            _schema = schema;
            _parent = parent;
            _scopeList = new List<ServiceDataScope>();
        }

        public ServiceDataScope Append()
        {
            // resolve the element type on the first call
            if (_elementType == null)
            {
                // The parent picks the type from the schema's data type; a type not derived from
                // ServiceDataScope is discarded, so the cast below always succeeds. The result is
                // cached, so later answers from the parent are not seen.
                _elementType = _parent.GetChildScopeType(_schema.DataType);
                if (_elementType != null && !typeof(ServiceDataScope).IsAssignableFrom(_elementType))
                    _elementType = null; // not a scope type
                if(_elementType == null)
                    _elementType = typeof(ServiceDataScope); // fallback generic
            }

            // Activator needs a public parameterless constructor on the resolved type; the new
            // item is returned so the caller can fill it.
            ServiceDataScope child = (ServiceDataScope)Activator.CreateInstance(_elementType);
            child.SetSchema(_schema);
            child.SetParent(_parent);
            _scopeList.Add(child);
            return child;
        }

        /// <summary>
        /// Uses remove-then-insert, so toIndex is the item's final position. With 5 items, Move(0,
        /// 3) removes index 0, leaving 4, and inserts at 3, so the item ends at index 3; Move(4,
        /// 10) clamps toIndex to 4 and does nothing. An out-of-range fromIndex is ignored rather
        /// than throwing.
        /// </summary>
        public void Move(int fromIndex, int toIndex)
        {
            if (fromIndex < 0 || fromIndex >= _scopeList.Count)
            {
                return;
            } // if index not in range

            if (toIndex < 0)
            {
                toIndex = 0;
            } // clamp at the beginning

            if (toIndex >= _scopeList.Count)
            {
                toIndex = _scopeList.Count - 1;
            } // clamp at the end

            if (fromIndex == toIndex)
            {
                return;
            } // moving to same position, method is a no-op

            ServiceDataScope temp = _scopeList[fromIndex];
            _scopeList.RemoveAt(fromIndex);
            _scopeList.Insert(toIndex, temp);
        }

        public IEnumerator<ServiceDataScope> GetEnumerator()
        {
            return _scopeList.GetEnumerator();
        }

        // IEnumerable forwarder
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(ServiceDataScope item)
        {
            // A null item is dropped without error, so Count stays the same.
            if (item == null)
            {
                return;
            }

            item.SetSchema(_schema);
            item.SetParent(_parent);
            _scopeList.Add(item);
        }

        public void Clear()
        {
            _scopeList.Clear();
        }

        public bool Contains(ServiceDataScope item)
        {
            return _scopeList.Contains(item);
        }

        public void CopyTo(ServiceDataScope[] array, int arrayIndex)
        {
            _scopeList.CopyTo(array, arrayIndex);
        }

        public bool Remove(ServiceDataScope item)
        {
            return _scopeList.Remove(item);
        }

        public int Count
        {
            get { return _scopeList.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public int IndexOf(ServiceDataScope item)
        {
            return _scopeList.IndexOf(item);
        }

        /// <summary>
        /// The schema and the list's parent are assigned here.
        /// </summary>
        public void Insert(int index, ServiceDataScope item)
        {
            // Unlike Add, a null item is still inserted, only without schema or parent; the
            // indexer setter behaves the same way.
            if (item != null)
            {
                item.SetSchema(_schema);
                item.SetParent(_parent);
            }

            _scopeList.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            _scopeList.RemoveAt(index);
        }

        public ServiceDataScope this[int index]
        {
            get { return _scopeList[index]; }
            set
            {
                if (value != null)
                {
                    value.SetSchema(_schema);
                    value.SetParent(_parent);
                }

                _scopeList[index] = value;
            }
        }

        public string GetListName(PropertyDescriptor[] listAccessors) 
        {
            // Concatenating the Type gives its full name, e.g.
            // "Intuit.LORVIVIO.QBPOSInterop.ServiceDataScope_of_" followed by the data type.
            return typeof(ServiceDataScope) + "_of_" + _schema.DataType;
        }

        /// <summary>
        /// Builds a new writable collection from the schema's property descriptors, which binding
        /// controls use as item columns; listAccessors is not consulted, and a null schema yields
        /// an empty collection.
        /// </summary>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors) 
        {
            PropertyDescriptorCollection props =
                new PropertyDescriptorCollection(new PropertyDescriptor[0], false);
            if (_schema != null)
            {
                foreach (PropertyDescriptor p in _schema.Properties)
                {
                    props.Add(p);
                }
            }

            return props;
        }

        #region CollectionChanged

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public void InvokeCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Copying the handler to a local means an unsubscribe on another thread cannot null it
            // between the check and the call.
            var handler = CollectionChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion CollectionChanged
    }
}
