/*
 * Presents a server-side record set to data binding as a list of long SIDs, fetching each row's
 * ServiceData from ServiceDataCache only when an index is read. Populate and PopulateKeyword
 * rebuild the SID list from a query to the cache's PosService, or for item and customer lists in
 * some cases from business-logic lookups, and then raise a Reset plus a Count change. At most one
 * unsaved row from AddNew sits after the real rows, at index List.Count, until CommitAdded turns
 * it into a SID or Clear or RemoveAt drops it. Sorting and filtering are never applied locally;
 * they shape the next query, and ApplySort re-runs Populate when the sort really changes.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Autofac;
using Intuit.LORVIVIO.BusinessLogic;
using Intuit.LORVIVIO.BusinessLogic.Customers;
using Intuit.LORVIVIO.BusinessLogic.Invntory;
using Intuit.LORVIVIO.Common;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class ServiceBindingList : IBindingListView, ITypedList, INotifyCollectionChanged, INotifyPropertyChanged
    {
        /// <summary>
        /// Locked around most reads and writes of _list and _newData, and handed out as SyncRoot.
        /// </summary>
        private readonly object _syncRoot = new object();
        private readonly ServiceDataCache _cache;
        /// <summary>
        /// SIDs in display order; position i here is row i of the bound list.
        /// </summary>
        private readonly System.Collections.Generic.List<long> _list;
        /// <summary>
        /// Comma-separated SIDs from the last PopulateKeyword search, e.g. "5,7". Populate reads it
        /// to pick its loading route but never clears it.
        /// </summary>
        public StringBuilder SidsString;
        /// <summary>
        /// The single pending row created by AddNew. While set, it occupies index _list.Count and
        /// is included in Count.
        /// </summary>
        private ServiceData _newData;
        /// <summary>
        /// Null means unsorted; otherwise its property names go into the order parameter of the
        /// Populate query.
        /// </summary>
        private ListSortDescriptionCollection _sortCollection;
        private NotifyCollectionChangedEventHandler _collectionChanged;
        private PropertyChangedEventHandler _propertyChanged;

        public ServiceBindingList(ServiceDataCache cache)
        {
            _cache = cache;
            _list = new System.Collections.Generic.List<long>();
            SidsString = new StringBuilder();
            _newData = null;
        }

        public System.Collections.Generic.List<long> List
        {
            get
            {
                return _list;
            }
        }

        public IServiceDataEditor Editor { get; set; }

        public Func<ServiceData, bool> AccentFunc { get; set; }

        /// <summary>
        /// Resolves a row index to data. Real rows come from the cache's GetSync, the index just
        /// past them yields the pending row, and negative or larger indexes give null. Unlike GetAt
        /// it does not attach Editor or AccentFunc.
        /// </summary>
        public ServiceData GetSyncAt(int index)
        {
            if (index < 0)
            {
                return null;
            }

            lock (_syncRoot)
            {
                if (index < _list.Count)
                {
                    long id = _list[index];
                    var aux = _cache.GetSync(id);
                    return aux;
                }

                if (index == _list.Count && _newData != null)
                {
                    return _newData;
                }
            }

            return null;
        }

        /// <summary>
        /// Row lookup behind the indexer and the enumerator. It uses the same index rules as
        /// GetSyncAt, but reads through the cache's GetAsync and stamps the current Editor and
        /// AccentFunc onto each returned row, so changes to those properties reach a row on its
        /// next read.
        /// </summary>
        private ServiceData GetAt(int index)
        {
            if (index < 0)
            {
                return null;
            }

            lock (_syncRoot)
            {
                if (index < _list.Count)
                {
                    ServiceData aux = _cache.GetAsync(_list[index]);
                    aux.Editor = Editor;
                    aux.AccentFunc = AccentFunc;
                    return aux;
                }

                if (index == _list.Count && _newData != null)
                {
                    return _newData;
                }
            }

            return null;
        }

        /// <summary>
        /// Moves the pending row into the SID list once it has a non-zero Id. The Id is appended,
        /// and a Replace at the last index swaps the pending object for the cache's instance, so
        /// the row keeps the position listeners already saw. The pending row is dropped even when
        /// its Id is null or zero; in that case no event is raised.
        /// </summary>
        public void CommitAdded()
        {
            if (_newData == null)
            {
                return;
            }

            long id;
            lock (_syncRoot)
            {
                lock (_list)
                {
                    id = _newData.Id ?? 0;
                    if (id != 0)
                    {
                        _list.Add(id);
                        InvokeCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, _cache.GetAsync(id), _newData, _list.Count - 1));
                        InvokePropertyChanged("Count");
                    }
                }
            }

            _newData = null;
        }

        /// <summary>
        /// Replaces the SID list with the hits of a full-text search and rebuilds SidsString from
        /// them. A null or empty keyword just empties both. The result is false only when the
        /// service returns null, and Reset and Count are raised either way.
        /// </summary>
        public bool PopulateKeyword(string keyword, int limit)
        {
            lock (_syncRoot)
            {
                var xr = true;
                {
                    _list.Clear();
                    SidsString.Clear();
                    if (!string.IsNullOrEmpty(keyword))
                    {
                        string querystr;
                        // The shared ParseUtils.Builder is locked and reset to length 0, so
                        // concurrent query building cannot interleave or pick up old text.
                        lock (ParseUtils.Builder)
                        {
                            ParseUtils.Builder.Length = 0;

                            // The limit parameter is sent only for values above 1, and ExtraFilter
                            // is appended as given. For example, entity customer, keyword "a b",
                            // limit 50 and no ExtraFilter give
                            // customer/fullsearch?term=a%20b&limit=50.
                            if (limit > 1)
                            {
                                ParseUtils.Builder.Append(string.Format("{0}/fullsearch?term={1}&limit={2}{3}", _cache.Schema.Entity, Uri.EscapeDataString(keyword), limit, ExtraFilter));
                            }
                            else
                            {
                                ParseUtils.Builder.Append(string.Format("{0}/fullsearch?term={1}{2}", _cache.Schema.Entity, Uri.EscapeDataString(keyword), ExtraFilter));
                            }

                            querystr = ParseUtils.Builder.ToString();
                        }

                        var result = _cache.PosService.ExecuteQuery(querystr);
                        if (result != null)
                        {
                            var xml = XElement.Parse(result);
                            foreach (var e in xml.Elements("SID"))
                            {
                                long itemSid;
                                // Elements whose text is not a long are skipped. A comma follows
                                // every SID except the one from the last SID element, so hits 5,
                                // 7, 9 give "5,7,9".
                                if (long.TryParse(e.Value, out itemSid))
                                {
                                    _list.Add(itemSid);
                                    if (xml.Elements("SID").Last() == e)
                                    {
                                        SidsString.Append(itemSid);
                                    }
                                    else
                                    {
                                        SidsString.Append(itemSid + ",");
                                    }
                                }
                            }
                        }
                        else
                        {
                            xr = false;
                        }
                    }

                    InvokeCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    InvokePropertyChanged("Count");
                    return xr;
                }
            }
        }

        public string ExtraFilter { get; set; }

        /// <summary>
        /// Reloads the SID list for the current sort and Filter. The query is entity/idsearch?
        /// followed, when sorted, by order= with property names joined by %2C (an encoded comma)
        /// and an &amp;, then by Filter or preset=all. Sorting by Name then Price with no filter
        /// gives item/idsearch?order=Name%2CPrice&amp;preset=all.
        /// </summary>
        public bool Populate()
        {
            lock (_syncRoot)
            {
                var xr = true;
                {
                    _list.Clear();
                    string query;
                    lock (ParseUtils.Builder)
                    {
                        ParseUtils.Builder.Length = 0;
                        ParseUtils.Builder.Append(string.Format("{0}/idsearch?", _cache.Schema.Entity));
                        bool separatorNecessary = false;
                        if (_sortCollection != null)
                        {
                            separatorNecessary = true;
                            ParseUtils.Builder.Append("order=");
                            for (int i = 0; i < _sortCollection.Count; i++)
                            {
                                if (i > 0)
                                {
                                    ParseUtils.Builder.Append("%2C");
                                }

                                var desc = _sortCollection[i];
                                ParseUtils.Builder.Append(desc.PropertyDescriptor.Name);
                            }
                        }

                        // An & is needed only after an order clause; without one, the filter
                        // follows the ? directly.
                        if (!separatorNecessary)
                        {
                            separatorNecessary = true;
                        }
                        else
                        {
                            ParseUtils.Builder.Append('&');
                        }

                        ParseUtils.Builder.Append(!string.IsNullOrEmpty(Filter) ? Filter : "preset=all");
                        query = ParseUtils.Builder.ToString();
                    }

                    var column = this.GetColumnNameFromQuery(query);
                    // Item lists with preset=AllInventory, or with a leftover keyword SID set,
                    // load through inventory business logic after a cache refresh. Customer lists
                    // with preset=All, or with such a set, load through customer business logic
                    // without a refresh. Both routes receive the order value parsed from the query
                    // and SidsString. Every other case runs the query against PosService.
                    if ((_cache.Schema.Entity.Equals("item") && string.Equals(Filter, "preset=AllInventory"))
                        || (_cache.Schema.Entity.Equals("item") && !string.IsNullOrEmpty(SidsString.ToString())))
                    {
                        _cache.RefreshCache();
                        this.LoadItemSidsFromDB(column, SidsString.ToString());
                    }
                    else if ((_cache.Schema.Entity.Equals("customer") && string.Equals(Filter, "preset=All"))
                            || (_cache.Schema.Entity.Equals("customer") && !string.IsNullOrEmpty(SidsString.ToString())))
                    {
                        this.LoadCustomerSidsFromDB(column, SidsString.ToString());
                    }
                    else
                    {
                        var result = _cache.PosService.ExecuteQuery(query);
                        if (result != null)
                        {
                            var xml = XElement.Parse(result);
                            foreach (var e in xml.Elements("SID"))
                            {
                                long itemSid;
                                if (long.TryParse(e.Value, out itemSid))
                                {
                                    _list.Add(itemSid);
                                }
                            }
                        }
                        else
                        {
                            // Only a null service reply makes the result false; both
                            // business-logic routes leave it true.
                            xr = false;
                        }
                    }

                    // Only the first sort description's direction is checked. A descending one
                    // reverses the whole loaded list, whichever route filled it.
                    if (_sortCollection != null && _sortCollection.Count > 0 && _sortCollection[0].SortDirection == ListSortDirection.Descending)
                    {
                        _list.Reverse();
                    }

                    InvokeCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    InvokePropertyChanged("Count");
                    return xr;
                }
            }
        }

        /// <summary>
        /// Returns the value of the first query parameter when the query contains an &amp;. For
        /// example, item/idsearch?order=Name&amp;preset=all splits into item/idsearch, order=Name
        /// and preset=all, and order=Name yields Name. Without an &amp; the result is empty.
        /// </summary>
        private string GetColumnNameFromQuery(string query)
        {
            var column = string.Empty;
            if (query.Contains('&'))
            {
                var splitAmpersand = query.Split(new char[] { '?', '&' })[1];
                column = splitAmpersand.Split(new char[] { '=' })[1];
            }

            return column;
        }

        /// <summary>
        /// Appends rather than replaces, relying on Populate having cleared _list first. The
        /// business logic is resolved from the Autofac container on each call.
        /// </summary>
        private void LoadItemSidsFromDB(string orderByColumnName, string sidsList = "")
        {
            IInventoryBusinessLogic itemBl = ComponentContextProvider.Context.Resolve<BusinessLogicProvider>().InventoryLogic;
            _list.AddRange(itemBl.GetAllItemSIDs(0, orderByColumnName, sidsList));
        }

        private void LoadCustomerSidsFromDB(string orderByColumnName, string sidsList = "")
        {
            ICustomerBusinessLogic customerBl = ComponentContextProvider.Context.Resolve<BusinessLogicProvider>().CustomerLogic;
            _list.AddRange(customerBl.GetAllCustomerSIDs(0, orderByColumnName, sidsList));
        }

        public int IndexOfSid(long sid)
        {
            return _list.IndexOf(sid);
        }

        public void InvalidateSid(long sid)
        {
            _cache.InvalidateSid(sid);
        }

        /// <summary>
        /// Adds a SID only when the cache can return data for it synchronously; otherwise it
        /// returns -1. A SID already in the list is added again. The index is read under the lock,
        /// so it is the slot just filled, and listeners get a Reset rather than an Add.
        /// </summary>
        public int AppendSid(long sid)
        {
            ServiceData existing = _cache.GetSync(sid);
            int idx;
            if (existing == null)
            {
                return -1;
            }

            lock (_syncRoot)
            {
                _list.Add(sid);
                InvokeCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                InvokePropertyChanged("Count");
                idx = _list.Count - 1;
            }

            return idx;
        }

        /// <summary>
        /// Covers only real rows, so the pending row's index yields null, as does any out-of-range
        /// index. It reads without taking the lock.
        /// </summary>
        public long? GetSidAt(int index)
        {
            return index >= 0 && index < _list.Count
            ? _list[index]
            : (long?)null;
        }

        #region ITypedList Members

        /// <summary>
        /// Binding columns are always the cache schema's root properties, whatever listAccessors
        /// holds.
        /// </summary>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            var xr = new PropertyDescriptorCollection(new PropertyDescriptor[0]);
            foreach (var property in _cache.Schema.Root.Properties)
            {
                xr.Add(property);
            }

            return xr;
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return null;
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Walks rows by index through GetAt, so the pending row is included.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return new ListEnumerator(this);
        }

        #endregion IEnumerable Members

        #region ICollection Members

        public void CopyTo(Array array, int index)
        {
        }

        public int Count
        {
            get
            {
                // One more than the SID count while an AddNew row is pending.
                return _list.Count + (_newData == null ? 0 : 1);
            }
        }

        public object SyncRoot
        {
            get
            {
                return _syncRoot;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return true;
            }
        }

        #endregion ICollection Members

        #region IList Members

        /// <summary>
        /// New rows can enter only through AddNew.
        /// </summary>
        public int Add(object value)
        {
            throw new NotSupportedException("Use IBindingList.AddNew to add element");
        }

        /// <summary>
        /// The pending row matches only by reference. Any other ServiceData matches by its non-zero
        /// Id among the SIDs, so a different instance with the same Id counts as contained. Null or
        /// zero Ids and values that are not ServiceData give false.
        /// </summary>
        public bool Contains(object value)
        {
            var value2 = value as ServiceData;
            if (value2 != null)
            {
                if (_newData != null && _newData == value2)
                {
                    return true;
                }

                var value3 = (ServiceData)value2;
                var id = value3.Id ?? 0;
                if (id != 0)
                {
                    return _list.Contains(id);
                }
            }

            return false;
        }

        public void Clear()
        {
            lock (_syncRoot)
            {
                _list.Clear();
                _newData = null;
            }

            InvokeCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            InvokePropertyChanged("Count");
        }

        /// <summary>
        /// Returns _list.Count for the pending row itself, the SID position for an instance with a
        /// non-zero Id, and -1 otherwise.
        /// </summary>
        public int IndexOf(object value)
        {
            var value2 = value as ServiceData;
            if (value2 != null)
            {
                lock (_syncRoot)
                {
                    if (_newData != null && _newData == value)
                    {
                        return _list.Count;
                    }

                    var id = value2.Id ?? 0;
                    if (id != 0)
                    {
                        return _list.IndexOf(id);
                    }
                }
            }

            return -1;
        }

        public void Insert(int index, object value)
        {
            throw new NotSupportedException("Use IBindingList.AddNew to add element");
        }

        /// <summary>
        /// IndexOf's -1 for an unknown value is passed on and then ignored by RemoveAt's index
        /// check.
        /// </summary>
        public void Remove(object value)
        {
            var index = this.IndexOf(value);
            this.RemoveAt(index);
        }

        /// <summary>
        /// The row is fetched before removal so the Remove event can carry it. An index past the
        /// SIDs removes the pending row only when it sits exactly at _list.Count; any other index
        /// changes nothing and raises no events.
        /// </summary>
        public void RemoveAt(int index)
        {
            if (index >= 0)
            {
                var element = this.GetAt(index);
                lock (_syncRoot)
                {
                    if (index < _list.Count)
                    {
                        _list.RemoveAt(index);
                    }
                    else if (index == _list.Count && _newData != null)
                    {
                        _newData = null;
                    }
                    else
                    {
                        return;
                    }
                }

                InvokeCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, element, index));
                InvokePropertyChanged("Count");
            }
        }

        public object this[int index]
        {
            get
            {
                return this.GetAt(index);
            }

            set
            {
                throw new NotSupportedException();
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return true;
            }
        }

        public bool IsFixedSize
        {
            get
            {
                return true;
            }
        }

        #endregion IList Members

        #region IBindingList Members

        public bool AllowNew
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Creates the pending row on the first call and returns that same object until
        /// CommitAdded, Clear or RemoveAt drops it. Add and Count are raised only when the row is
        /// created.
        /// </summary>
        public object AddNew()
        {
            lock (_syncRoot)
            {
                if (_newData == null)
                {
                    _newData = new ServiceData(null, _cache.Schema, _cache.PosService);
                    InvokeCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, _newData));
                    InvokePropertyChanged("Count");
                }

                return _newData;
            }
        }

        public bool SupportsSearching
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Uses a binary search when property is the very descriptor instance of the current
        /// SortProperty, and an Id lookup otherwise. The pending row is never searched.
        /// </summary>
        public int Find(PropertyDescriptor property, object key)
        {
            if (_list.Count == 0)
            {
                return -1;
            }

            // Sorted list
            if (this.SortProperty != null && property == this.SortProperty)
            {
                // The key's runtime type must equal the property type exactly, so an int key
                // against a long property returns -1.
                if (property.PropertyType != key.GetType())
                {
                    return -1;
                }

                var key2 = key as IComparable;
                if (key2 == null)
                {
                    return -1;
                }

                // Lower-bound search over the SIDs, reading each probe synchronously. With
                // ascending values 1,3,5,7 and key 4, it probes index 2 (5 ≥ 4, so max becomes 2),
                // then index 1 (3 < 4, so base becomes 2), and returns 2. Key 5 also returns 2.
                var compare = -1;
                var base_0 = 0;
                var max = _list.Count;
                var curr = -1;
                var desc = this.SortDirection == ListSortDirection.Descending;
                while (base_0 < max)
                {
                    curr = (base_0 + max) / 2;
                    var element = this.GetSyncAt(curr);
                    var element_prop = (IComparable)property.GetValue(element);
                    compare = element_prop.CompareTo(key2);
                    // For a descending sort the narrowing
                    // direction flips. The returned index is where the search narrowed to; it is
                    // not checked to hold a value equal to key.
                    if (desc ? compare <= 0 : compare >= 0)
                    {
                        max = curr;
                    }
                    else
                    {
                        base_0 = curr + 1;
                    }
                }

                return base_0;
            }

            // Unsorted list
            if (property.Name == "Id" && key is IConvertible)
            {
                // Without a matching sort, only the Id property is searchable. The key is
                // converted to Int64 with invariant culture, and a failed conversion is swallowed
                // so the method falls through to -1.
                try
                {
                    return _list.IndexOf((key as IConvertible).ToInt64(System.Globalization.CultureInfo.InvariantCulture));
                }
                catch
                {
                }
            }

            return -1;
        }

        public void AddIndex(PropertyDescriptor property)
        {
            throw new NotSupportedException();
        }

        public void RemoveIndex(PropertyDescriptor property)
        {
            throw new NotSupportedException();
        }

        public bool AllowEdit
        {
            get
            {
                return false;
            }
        }

        public bool AllowRemove
        {
            get
            {
                return false;
            }
        }

        public bool SupportsSorting
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Wraps one property and direction in a one-item collection and delegates, so reapplying
        /// an unchanged sort does not reload.
        /// </summary>
        public void ApplySort(PropertyDescriptor property, ListSortDirection direction)
        {
            this.ApplySort(
                new ListSortDescriptionCollection(
                new[]
                    {
                        new ListSortDescription(property, direction)
                    }));
        }

        /// <summary>
        /// Only forgets the sort; rows keep their current order until the next Populate.
        /// </summary>
        public void RemoveSort()
        {
            _sortCollection = null;
        }

        public bool IsSorted
        {
            get
            {
                return _sortCollection != null;
            }
        }

        /// <summary>
        /// Reports only the first description, and null when unsorted or when the collection is
        /// empty.
        /// </summary>
        public PropertyDescriptor SortProperty
        {
            get
            {
                if (_sortCollection == null)
                {
                    return null;
                }

                if (_sortCollection.Count == 0)
                {
                    return null;
                }

                return _sortCollection[0].PropertyDescriptor;
            }
        }

        /// <summary>
        /// Ascending whenever there is no first description.
        /// </summary>
        public ListSortDirection SortDirection
        {
            get
            {
                if (_sortCollection == null)
                {
                    return ListSortDirection.Ascending;
                }

                if (_sortCollection.Count == 0)
                {
                    return ListSortDirection.Ascending;
                }

                return _sortCollection[0].SortDirection;
            }
        }

        public bool SupportsChangeNotification
        {
            get
            {
                return false;
            }
        }

        public event ListChangedEventHandler ListChanged;

        public void InvokeListChanged(ListChangedEventArgs e)
        {
        }

        #endregion IBindingList Members

        #region IBindingListView Members

        public bool SupportsFiltering
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Clears Filter without reloading; the next Populate then falls back to preset=all.
        /// </summary>
        public void RemoveFilter()
        {
            this.Filter = null;
        }

        public string Filter { get; set; }

        public bool SupportsAdvancedSorting
        {
            get
            {
                return true;
            }
        }

        public ListSortDescriptionCollection SortDescriptions
        {
            get
            {
                return _sortCollection;
            }
        }

        /// <summary>
        /// Skips the reload when given the same collection object, or one with the same descriptors
        /// and directions in the same order. Any other change stores the collection and repopulates
        /// at once, which raises Reset.
        /// </summary>
        public void ApplySort(ListSortDescriptionCollection sorts)
        {
            if (_sortCollection == sorts)
            {
                return;
            }

            if (_sortCollection != null && _sortCollection.Count == sorts.Count)
            {
                var equal = true;
                for (var i = 0; i < _sortCollection.Count; i++)
                {
                    if (_sortCollection[i].PropertyDescriptor != sorts[i].PropertyDescriptor
                        || _sortCollection[i].SortDirection != sorts[i].SortDirection)
                    {
                        equal = false;
                        break;
                    }
                }

                if (equal)
                {
                    return;
                }
            }

            _sortCollection = sorts;
            this.Populate();
        }

        #endregion IBindingListView Members

        #region INotifyCollectionChanged Members

        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            // Lock-free subscribe. The combined delegate is stored only if the field still holds
            // the delegate it was built from; otherwise the loop retries with the newer value, so
            // concurrent adds and removes are not lost.
            add
            {
                NotifyCollectionChangedEventHandler oldHandler;
                NotifyCollectionChangedEventHandler curHandler = _collectionChanged;
                do
                {
                    oldHandler = curHandler;
                    NotifyCollectionChangedEventHandler newHandler = (NotifyCollectionChangedEventHandler)Delegate.Combine(oldHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange(ref _collectionChanged, newHandler, oldHandler);
                }
                while (curHandler != oldHandler);
            }

            // Same compare-exchange retry as add, with Delegate.Remove.
            remove
            {
                NotifyCollectionChangedEventHandler oldHandler;
                NotifyCollectionChangedEventHandler curHandler = _collectionChanged;
                do
                {
                    oldHandler = curHandler;
                    NotifyCollectionChangedEventHandler newHandler = (NotifyCollectionChangedEventHandler)Delegate.Remove(oldHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange(ref _collectionChanged, newHandler, oldHandler);
                }
                while (curHandler != oldHandler);
            }
        }

        public void InvokeCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // The field is copied first, so a handler removed concurrently cannot turn the
            // delegate null between the check and the call.
            var evnt = _collectionChanged;
            if (evnt != null)
            {
                evnt(this, e);
            }
        }
        #endregion INotifyCollectionChanged Members

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged
        {
            // Same compare-exchange retry loop as CollectionChanged, applied to PropertyChanged.
            add
            {
                PropertyChangedEventHandler oldHandler;
                PropertyChangedEventHandler curHandler = _propertyChanged;
                do
                {
                    oldHandler = curHandler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Combine(oldHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange(ref _propertyChanged, newHandler, oldHandler);
                }
                while (curHandler != oldHandler);
            }

            remove
            {
                PropertyChangedEventHandler oldHandler;
                PropertyChangedEventHandler curHandler = _propertyChanged;
                do
                {
                    oldHandler = curHandler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Remove(oldHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange(ref _propertyChanged, newHandler, oldHandler);
                }
                while (curHandler != oldHandler);
            }
        }

        public void InvokePropertyChanged(string propName)
        {
            var evnt = _propertyChanged;
            if (evnt != null)
            {
                evnt(this, new PropertyChangedEventArgs(propName));
            }
        }

        #endregion INotifyPropertyChanged Members

        #region Nested Types

        /// <summary>
        /// Index-based enumerator that re-reads Count on every step, so rows added or removed
        /// during enumeration move where it stops instead of causing an exception.
        /// </summary>
        private class ListEnumerator : IEnumerator
        {
            private readonly ServiceBindingList _list;
            private int _position;

            public ListEnumerator(ServiceBindingList list)
            {
                _list = list;
                _position = -1;
            }

            #region IEnumerator Members

            /// <summary>
            /// Stops advancing at Count, so calls after the end keep returning false. Current
            /// before the first MoveNext asks GetAt for index -1 and gets null.
            /// </summary>
            public bool MoveNext()
            {
                if (_position < _list.Count)
                {
                    _position++;
                }

                return _position < _list.Count;
            }

            public void Reset()
            {
                _position = -1;
            }

            public object Current
            {
                get
                {
                    return _list.GetAt(_position);
                }
            }

            #endregion IEnumerator Members
        }

        #endregion Nested Types
    }
}
