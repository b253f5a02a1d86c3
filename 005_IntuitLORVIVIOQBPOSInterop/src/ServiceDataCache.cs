/*
 * Caches records of one entity type by SID and loads the unread ones in batches. Callers get a
 * placeholder ServiceData at once. The sync getters queue the SIDs and read straight away on the
 * calling thread. The async getter queues into a bounded, de-duplicated queue and schedules a
 * single background dispatcher operation. Each read drains the whole queue into one request: Item
 * and Customer types go through business logic, and all other types go through a search query
 * built from the schema's list fields. Returned values are parsed into the cached objects, and a
 * change notification is raised so bound views refresh.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using Autofac;
using Intuit.LORVIVIO.Common;
using ZenvoVel.Logging;
using System.Linq;
using Intuit.LORVIVIO.BusinessLogic;
using Intuit.LORVIVIO.BusinessLogic.Customers;
using Intuit.LORVIVIO.BusinessLogic.Model;
using Intuit.LORVIVIO.BusinessLogic.Invntory;
using System.Xml.Linq;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class ServiceDataCache
    {
        private delegate void DataReader();

        /// <summary>
        /// Upper bound for queued SIDs in GetAsync; the oldest entries are dropped beyond it.
        /// </summary>
        private const int QueueLength = 100;
        private readonly Logger _logger;
        private readonly SchemaType _entityType;
        private ServiceSchema _schema;
        private string _query;
        private readonly POSService _posService;

        private readonly List<ServiceData> _dataList = new List<ServiceData>();
        private readonly Dictionary<long, ServiceData> _cache = new Dictionary<long, ServiceData>();
        private readonly Queue<long> _queue = new Queue<long>(QueueLength);
        /// <summary>
        /// Mirrors the queue's contents so GetAsync can skip SIDs that are already pending without
        /// scanning the queue.
        /// </summary>
        private readonly HashSet<long> _queueSet = new HashSet<long>();
        /// <summary>
        /// Set when GetAsync drops queued SIDs; the reader then notifies every still-unread entry.
        /// </summary>
        private bool _queueOverflow;
        private readonly DataReader _dataReader;
        /// <summary>
        /// The pending background read, if any; it keeps GetAsync from scheduling more than one
        /// read at a time.
        /// </summary>
        private DispatcherOperation _operation;

        /// <summary>
        /// Rebuilds the list schema and base query. For example, list fields A and B on entity Item
        /// give "Item/search?fields=A,B&amp;DataState=()". The cache is cleared because existing
        /// entries were built on the previous schema.
        /// </summary>
        public void RefreshCache()
        {
            var entity = SchemaHelper.GetEntitySchema(_posService, _entityType);
            _schema = entity.Clone(SchemaHelper.GetListFields(_entityType));

            // ParseUtils.Builder is shared, so it is locked and reset before use.
            lock (ParseUtils.Builder)
            {
                ParseUtils.Builder.Length = 0;
                for (var i = 0; i < _schema.Root.GetFieldCount(); i++)
                {
                    if (i > 0)
                        ParseUtils.Builder.Append(',');
                    ParseUtils.Builder.Append(_schema.Root.Fields[i].Name);
                }
                _query = ParseUtils.Builder.ToString();
            }

            _query = string.Format("{0}/search?fields={1}&DataState=()",
                _schema.Entity, _query);
            lock (_cache)
                _cache.Clear();
        }

        public ServiceDataCache(POSService posService, SchemaType entityType)
        {
            _posService = posService;
            _entityType = entityType;
            _logger = new Logger(GetType());

            // Builds the schema and query before any lookup can happen.
            RefreshCache();
            _dataReader = ServiceDataReader;
        }

        /// <summary>
        /// Returns the cached record, creating an empty placeholder on a miss. When it is unread,
        /// its SID is queued and read at once, so the record is filled when the method returns. The
        /// read drains the whole queue, so SIDs queued by GetAsync are fetched in the same request.
        /// </summary>
        public ServiceData GetSync(long sid)
        {
            ServiceData data;

            lock (_cache)
            {
                if (!_cache.TryGetValue(sid, out data))
                {
                    data = new ServiceData(sid, _schema, _posService);
                    _cache[sid] = data;
                }
            }

            if (data.IsRead)
                return data;

            lock (_queue)
            {
                _queue.Enqueue(sid);
                _queueSet.Add(sid);
            }

            ServiceDataReader();
            return data;
        }

        /// <summary>
        /// Resolves many SIDs in one pass. Entries are created under the cache lock, and every
        /// unread one is queued. A single read then fetches them all together.
        /// </summary>
        public ServiceData[] GetSyncRange(IEnumerable<long> sids)
        {
            ServiceData[] values;

            lock (_cache)
            {
                // _dataList is a reused buffer, so it is only touched while the cache lock is
                // held.
                _dataList.Clear();

                // ReSharper disable once LoopCanBeConvertedToQuery
                // ReSharper disable once ForCanBeConvertedToForeach
                foreach (var sid in sids)
                {
                    ServiceData data;
                    if (!_cache.TryGetValue(sid, out data))
                    {
                        data = new ServiceData(sid, _schema, _posService);
                        _cache[sid] = data;
                    }

                    if (data != null)
                        _dataList.Add(data);
                }

                values = _dataList.ToArray();
            }

            lock (_queue)
            {
                foreach (var data in values)
                    if (!data.IsRead)
                        if (data.Id != null)
                        {
                            _queue.Enqueue(data.Id.Value);
                            _queueSet.Add(data.Id.Value);
                        }
            }

            ServiceDataReader();
            return values;
        }

        /// <summary>
        /// Returns the record at once and fills it later. A miss creates a placeholder, and an
        /// unread SID is queued and a background read scheduled. Listeners learn of the new values
        /// through PropertyChanged.
        /// </summary>
        public ServiceData GetAsync(long sid)
        {
            ServiceData data;

            lock (_cache)
            {
                if (!_cache.TryGetValue(sid, out data))
                {
                    data = new ServiceData(sid, _schema, _posService);
                    _cache[sid] = data;
                }
            }

            if (data.IsRead)
                return data;


            lock (_queue)
            {
                // Already-pending SIDs are not queued twice.
                if (!_queueSet.Contains(sid))
                {
                    // Evicts the oldest SIDs until there is room. For example, a full queue of 100
                    // drops one to reach 99, then the new SID makes 100 again. The evicted entries
                    // stay unread.
                    while (_queue.Count > (QueueLength - 1))
                    {
                        _queueOverflow = true;
                        var rem = _queue.Dequeue();
                        _queueSet.Remove(rem);
                    }
                    _queue.Enqueue(sid);
                    _queueSet.Add(sid);
                }
            }

            // A finished or aborted operation is discarded so that a new one can be scheduled.
            if (_operation != null)
                if (_operation.Status == DispatcherOperationStatus.Aborted
                    || _operation.Status == DispatcherOperationStatus.Completed)
                    _operation = null;

            if (_operation == null)
                _operation = _posService.MainDispatcher.BeginInvoke(DispatcherPriority.Background, _dataReader);

            return data;
        }

        public ServiceSchema Schema { get { return _schema; } }


        public POSService PosService { get { return _posService; } }

        /// <summary>
        /// Drains the queue and fills the matching cached records. It is called directly by the
        /// sync getters and through the dispatcher by GetAsync. Elapsed time is logged for each
        /// path.
        /// </summary>
        private void ServiceDataReader()
        {
            var start = DateTime.Now;

            if (Schema.Root.DataType == SchemaType.Item.ToString())
            {
                // Store-level data is requested only when some list field name contains
                // "StoreMin".
                var searchStore = Schema.Root.Fields.Any(x => x.Name.Contains("StoreMin"));
                ServiceDataReaderFromDB(searchStore);
                var responseTime = (int)(DateTime.Now - start).TotalMilliseconds;
                _logger.Debug(String.Format("ItemList_Fetch_Time : {0}", responseTime));
                return;
            }

            if (Schema.Root.DataType == SchemaType.Customer.ToString())
            {
                ServiceDataReaderCustomersFromDB();
                var responseTime = (int)(DateTime.Now - start).TotalMilliseconds;
                _logger.Debug(String.Format("CustomerList_Fetch_Time : {0}", responseTime));
                return;
            }

            string query;

            lock (_queue)
            {
                // An empty queue means an earlier read already took these SIDs.
                if (_queue.Count == 0)
                    return;

                lock (ParseUtils.Builder)
                {
                    ParseUtils.Builder.Length = 0;
                    ParseUtils.Builder.Append(_query);
                    ParseUtils.Builder.Append('&');
                    ParseUtils.Builder.Append(_schema.Key);
                    // Appends the SID filter to the base query. For example, with key K and queued
                    // SIDs 5 and 7, this gives "...&K=[5,7]". The trailing comma is removed below.
                    ParseUtils.Builder.Append("=[");

                    // ReSharper disable once LoopCanBeConvertedToQuery
                    while (_queue.Count > 0)
                    {
                        var sid = _queue.Dequeue();
                        ParseUtils.Builder.Append(sid.ToString());
                        ParseUtils.Builder.Append(',');
                    }

                    ParseUtils.Builder.Remove(ParseUtils.Builder.Length - 1, 1);
                    ParseUtils.Builder.Append(']');
                    query = ParseUtils.Builder.ToString();
                }


                // The set is cleared together with the drained queue so the same SIDs can be
                // queued again.
                _queueSet.Clear();
            }

            var data = _posService.ExecuteQuery(query);

            XElement xml;
            try
            {
                xml = XElement.Parse(data);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return;
            }


            lock (_cache)
            foreach (var node in xml.Elements())
            {
                var fldSid = node.Element(_schema.Key);
                // ReSharper disable once RedundantCheckBeforeAssignment
                if (fldSid != null)
                {
                    var key = ParseUtils.ParseSid(fldSid.Value);

                    ServiceData sdata;
                    // Rows whose SID is no longer cached, for example after a purge or delete, are
                    // ignored.
                    if (_cache.TryGetValue(key, out sdata))
                    {
                        ServiceHelper.ParseServiceData(node, sdata);
                        sdata.RaisePropertyChanged(string.Empty);
                    }
                }

            }

            // Entries whose SIDs were evicted in GetAsync got no data. This notification lets
            // their listeners react.
            if (_queueOverflow)
            {
                _queueOverflow = false;
                lock (_cache)
                foreach (var sdata in _cache)
                    // ReSharper disable once RedundantCheckBeforeAssignment
                    if (!sdata.Value.IsRead)
                        sdata.Value.RaisePropertyChanged(string.Empty);
            }

            var responseTimeForDB = (int)(DateTime.Now - start).TotalMilliseconds;
            _logger.Debug(String.Format("GeneralList_Fetch_Time : {0}", responseTimeForDB));
        }

        /// <summary>
        /// Same batching as ServiceDataReader, but the SIDs go to the inventory logic as a plain
        /// comma list such as "5,7". Items are then matched back to cache entries by ItemSID.
        /// </summary>
        private void ServiceDataReaderFromDB(bool searchStore)
        {
            string query;

            lock (_queue)
            {
                if (_queue.Count == 0)
                    return;

                lock (ParseUtils.Builder)
                {

                    ParseUtils.Builder.Length = 0;
                    // ReSharper disable once LoopCanBeConvertedToQuery
                    while (_queue.Count > 0)
                    {
                        var sid = _queue.Dequeue();
                        ParseUtils.Builder.Append(sid.ToString());
                        ParseUtils.Builder.Append(',');
                    }

                    ParseUtils.Builder.Remove(ParseUtils.Builder.Length - 1, 1);
                    query = ParseUtils.Builder.ToString();
                }


                _queueSet.Clear();
            }

            var logic = ComponentContextProvider.Context.Resolve<BusinessLogicProvider>().InventoryLogic;
            var items = logic.GetMultipleItemsWithItemStores(query, searchStore);
            lock (_cache)
            foreach (Inventory item in items)
            {
                var key = item.ItemSID;
                var sdata = new ServiceData(key, Schema, _posService);

                if (_cache.TryGetValue(key, out sdata))
                {
                    ServiceHelper.ParseServiceData(item, sdata);
                    sdata.RaisePropertyChanged(string.Empty);
                }
            }

            if (_queueOverflow)
            {
                _queueOverflow = false;
                lock (_cache)
                foreach (var sdata in _cache)
                    // ReSharper disable once RedundantCheckBeforeAssignment
                    if (!sdata.Value.IsRead)
                        sdata.Value.RaisePropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// Customer version of the batched read. It sends a comma list of SIDs to the customer
        /// logic and matches the results back to cache entries by SID.
        /// </summary>
        private void ServiceDataReaderCustomersFromDB()
        {
            string query;

            lock (_queue)
            {
                if (_queue.Count == 0)
                    return;

                lock (ParseUtils.Builder)
                {

                    ParseUtils.Builder.Length = 0;
                    // ReSharper disable once LoopCanBeConvertedToQuery
                    while (_queue.Count > 0)
                    {
                        var sid = _queue.Dequeue();
                        ParseUtils.Builder.Append(sid.ToString());
                        ParseUtils.Builder.Append(',');
                    }

                    ParseUtils.Builder.Remove(ParseUtils.Builder.Length - 1, 1);
                    query = ParseUtils.Builder.ToString();
                }


                _queueSet.Clear();
            }

            var logic = ComponentContextProvider.Context.Resolve<BusinessLogicProvider>().CustomerLogic;
            var items = logic.GetAllCustomers(query);
            lock (_cache)
            foreach (Customer item in items)
            {
                var key = item.SID;
                var sdata = new ServiceData(key, Schema, _posService);

                if (_cache.TryGetValue(key, out sdata))
                {
                    ServiceHelper.ParseServiceData(item, sdata);
                    sdata.RaisePropertyChanged(string.Empty);
                }
            }

            if (_queueOverflow)
            {
                _queueOverflow = false;
                lock (_cache)
                foreach (var sdata in _cache)
                    // ReSharper disable once RedundantCheckBeforeAssignment
                    if (!sdata.Value.IsRead)
                        sdata.Value.RaisePropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// Drops every record. The log entry is written only when something was actually removed.
        /// </summary>
        public void PurgeCache()
        {
            lock (_cache)
            {
                if (_cache.Count > 0)
                    _logger.Debug(string.Format("{0} Cache purged", _entityType));
                _cache.Clear();
            }
        }

        /// <summary>
        /// Keeps the same object, so existing bindings still point at it. Only its read flag is
        /// cleared, so the next Get call fetches it again.
        /// </summary>
        public void InvalidateSid(long sid)
        {
            ServiceData sdata;

            lock (_cache)
                if (_cache.TryGetValue(sid, out sdata))
                    sdata.IsRead = false;
        }

        /// <summary>
        /// Removes the record, so a later lookup creates a new placeholder.
        /// </summary>
        public void DeleteSid(long sid)
        {
            lock (_cache)
                if (_cache.ContainsKey(sid))
                    _cache.Remove(sid);
        }
    }
}
