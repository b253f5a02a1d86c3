/*
 * Client-side cache of one entity type's records, held as a SID dictionary and a sorted list.
 * LoadData opens a server cursor and pulls pages until EOF on the main dispatcher. A change
 * subscription then adds, replaces or removes single records, or reloads everything. Search runs
 * the server's full-text search and maps the returned SIDs back to cached entries. A subclass must
 * set Fields, SchemaType and OrderSelector in its constructor before LoadData is called, because
 * the queries, schema and sort all read them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using System.Xml.Linq;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using ZenvoVel.Logging;

namespace QBPOSShell.Lookup
{
    public class LookupBase<T>
        where T : LookupEntryBase, new()
    {
        protected readonly POSService _posService;
        protected readonly Logger _logger;
        private const int FetchSize = 200;
        /// <summary>
        /// Opens a sequential cursor over all records of EntryName, returning only the listed
        /// fields. The response is the cursor id.
        /// </summary>
        private const string FirstQuery = "{0}/search?preset=all&accessmode=sequential&fields={1}&wantscursor=true";
        private const string NextQuery = "{0}/search?cursor={1}&fetchcount={2}";
        private const string SingleQuery = "{0}/{1}";
        /// <summary>
        /// Field list sent in the first query, with commas percent-encoded, as in the subclasses.
        /// </summary>
        protected string Fields;

        protected string EntryName;

        public Func<T, string> OrderSelector;
        private readonly Regex _ampRemover = new Regex("&#[0-9]+;");

        /// <summary>
        /// Primary store, keyed by SID. _lookupList holds the same entries in display order.
        /// </summary>
        protected readonly Dictionary<long, T> Entries = new Dictionary<long, T>();
        public List<T> LookupList
        {
            get { return _lookupList; }
        }

        protected readonly List<T> _lookupList = new List<T>();
        protected readonly Comparison<T> _entrySortComparision;
        protected readonly Subject<Unit> _whenChunkLoaded = new Subject<Unit>();
        protected IDisposable _currentSub;
        protected bool _loadCancelling;
        protected IDisposable _changes;
        protected ServiceSchema _schema;

        protected LookupBase(POSService posService)
        {
            _logger = new Logger(GetType());
            _posService = posService;
            // The comparison reads OrderSelector each time it runs, so subclasses can assign it
            // after this constructor finishes.
            _entrySortComparision =
                (i1, i2) => String.Compare(OrderSelector(i1), OrderSelector(i2));
        }

        public virtual void LoadData()
        {
            // The previous load is disposed here so it does not keep running alongside the new one.
            if (_currentSub != null)
                _currentSub.Dispose();

            if (_changes != null)
                _changes.Dispose();

            SchemaType schemaType = SchemaHelper.GetEntityType(_schema.Entity);
            // Changes are applied on the dispatcher, like chunk loading, so the collections are
            // touched from one thread.
            _changes =
                _posService.ChangeSub.Where(ch => ch.EntityType == schemaType).
                            ObserveOn(_posService.MainDispatcher, DispatcherPriority.Background).Subscribe(LoadChange);
            Entries.Clear();
            _lookupList.Clear();

            string cursor =
                _posService.SimpleRESTQuery(
                    new RESTQuery(String.Format(FirstQuery, EntryName, Fields)) { Timeout = 45000 });

            // Without a cursor, the load ends with both collections empty and no completion
            // signal.
            if (cursor == null)
                return;

            // Defer rebuilds the request on every Repeat, so each pass fetches the next FetchSize
            // records from the same cursor.
            _currentSub = Observable.Defer(() => _posService.RESTQueryAsync(String.Format(NextQuery, EntryName, cursor,
                                                                                  FetchSize)))
                                    .ObserveOn(_posService.MainDispatcher, DispatcherPriority.Background)
                                    .Repeat()
                                    .Select(ResponceToXML)
                                    .TakeWhileInclusive(x => !x.Item2)
                                    .Select(x => ResponceToEntries(x.Item1))
                                    .Do(x =>
                                    {
                                        // Runs once per page, before that page's entries reach the
                                        // collections. The logged count therefore adds the page
                                        // size to what is already stored.
                                        _whenChunkLoaded.OnNext(Unit.Default);
                                        _logger.Debug(String.Format("{0} {1} entries loaded", Entries.Count + x.Count(),
                                                                    EntryName));
                                    })
                                    .SelectMany(x => x)
                                    .Do(x =>
                                    {
                                        // A SID already present keeps its first entry. The
                                        // duplicate goes into neither collection.
                                        if (!Entries.ContainsKey(x.SID))
                                        {
                                            Entries.Add(x.SID, x);
                                            _lookupList.Add(x);
                                        }
                                    }).Subscribe(x => { }, ex =>
                                    {
                                        // On error, only logging happens: the list stays unsorted
                                        // and subscribers get no final signal.
                                        _logger.Error(ex);
                                    }, () =>
                                    {
                                        _lookupList.Sort(_entrySortComparision);
                                        _whenChunkLoaded.OnNext(Unit.Default);
                                        _logger.Debug(String.Format("{0} loading complete", EntryName));
                                    });
        }

        private Tuple<XElement, bool> ResponceToXML(string responce)
        {
            // Numeric character references such as "&#13;" are stripped before parsing.
            responce = _ampRemover.Replace(responce, "");
            XElement el = XElement.Parse(responce);
            XAttribute resultAttr = el.Attribute("Result");
            // An error result yields a null element with the end flag set, so paging stops and
            // ResponceToEntries returns no entries for that step.
            if (resultAttr != null && resultAttr.Value == "error")
            {
                _logger.Debug(String.Format("Error loading lookup data: {0}", el.Attribute("Response")));
                return Tuple.Create((XElement)null, true);
            }
            XAttribute eofAttr = el.Attribute("EOF");
            // A missing EOF attribute counts as false, so paging continues.
            return Tuple.Create(el, eofAttr != null && Boolean.Parse(eofAttr.Value));
        }

        /// <summary>
        /// Supplies the children that are mapped to properties. Subclasses can override it to
        /// select or flatten elements.
        /// </summary>
        public virtual IEnumerable<XElement> GetChildXmlElements(XElement element)
        {
            return element.Elements();
        }

        private IEnumerable<T> ResponceToEntries(XContainer responce)
        {
            if (responce == null)
                return Enumerable.Empty<T>();

             // Only children named after the schema's root data type become entries, so other
             // elements in a page are skipped.
             return responce.Elements(_schema.Root.DataType).
                                   Select(ResponceElementToEntry);
        }

        protected virtual T ResponceElementToEntry(XElement el)
        {
            T entry = new T();
            // Each child's name and text go to ReadXMLProperty, so the subclass decides which
            // names fill which properties.
            GetChildXmlElements(el).ForEach(y => ReadXMLProperty(entry, y.Name.ToString(), y.Value));
            return entry;
        }

        protected void LoadChange(POSLogChange ch)
        {
            if (ch.ChangeType == LogChangeType.FullReload)
            {
                // A full reload replaces this change subscription, along with the data.
                LoadData();
                return;
            }

            // The changed record is fetched synchronously on the dispatcher by its SID.
            string responce = _posService.RESTQuery(String.Format(SingleQuery, EntryName, ch.SID));
            try
            {
                XElement responceEl = XElement.Parse(responce);
                int dataState = Int32.Parse(XdomHelper.ElementString(responceEl, "DataState"));
                // Any DataState other than 0 yields a blank entry. DeleteEntry uses only ch.SID,
                // so it does not depend on the fetched body.
                T entry = dataState == 0 ? ResponceElementToEntry(responceEl) : new T();

                switch (ch.ChangeType)
                {
                    case LogChangeType.NewEntry:
                        // A record already cached is left unchanged here.
                        if (!Entries.ContainsKey(entry.SID))
                        {
                            Entries.Add(entry.SID, entry);
                            _lookupList.Add(entry);
                        }
                        break;
                    case LogChangeType.ChangeEntry:
                        // The indexer adds the key if it is missing. The list entry is replaced in
                        // place, or appended if none has that SID.
                        Entries[entry.SID] = entry;
                        int idx = _lookupList.FindIndex(e => e.SID == entry.SID);
                        if (idx < 0 || idx >= _lookupList.Count)
                            _lookupList.Add(entry);
                        else
                            _lookupList[idx] = entry;
                        break;
                    case LogChangeType.DeleteEntry:
                        Entries.Remove(ch.SID);
                        _lookupList.RemoveAll(e => e.SID == ch.SID);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                // The list is resorted after every applied change, so its order survives single
                // updates.
                _lookupList.Sort(_entrySortComparision);
            }
            catch (Exception ex)
            {
                // Any parse failure, unknown change type or property error is logged with the
                // change and raw response. Changes already made stay in place.
                _logger.Error(ex);
                _logger.Error(String.Format("Error processing the changes. Change: {0}; Responce: {1}", ch, responce));
            }
        }

        /// <summary>
        /// Only the paging subscription is ended. _changes keeps applying updates to whatever has
        /// loaded.
        /// </summary>
        public void StopLoading()
        {
            // The flag is raised only during this call.
            _loadCancelling = true;
            _currentSub.Dispose();
            _loadCancelling = false;
        }

        public List<T> Search(string searchString)
        {
            // Results follow the server's order and are capped by its limit of 500 matches.
            List<T> rez = new List<T>();
            string responce =
                _posService.ExecuteQuery(String.Format("{0}/fullsearch?term={1}&limit=500", EntryName,
                                                       Uri.EscapeDataString(searchString)));
            // A null response gives an empty list.
            if (responce == null)
                return rez;
            XElement el = XElement.Parse(responce);
            int notFound = 0;
            Int64 prevSid = 0;
            // Each returned SID is looked up in the cache. For example, three SIDs with one not
            // yet loaded give two results and an error naming that SID.
            foreach (Int64 sid in el.Elements("SID").Select(sidEl => Int64.Parse(sidEl.Value)))
            {
                T entry;
                if (Entries.TryGetValue(sid, out entry))
                {
                    rez.Add(entry);
                }
                else
                {
                    notFound++;
                    prevSid = sid;
                }
            }
            if (notFound > 0)
            {
                _logger.Error(String.Format("{0} entries not found in the dictionary. Last problem SID {1}", notFound,
                                            prevSid));
            }
            return rez;
        }

        public IObservable<Unit> WhenChunkLoaded
        {
            // Notifications are delivered on the dispatcher of the thread that reads this
            // property.
            get { return _whenChunkLoaded.ObserveOnDispatcher(); }
        }

        public T FindEntry(long sid)
        {
            T entry;            
            // Returns null when the SID has not been loaded or was deleted.
            if (!Entries.TryGetValue(sid, out entry))
                return null;

            return entry;
        }               

        /// <summary>
        /// The base version ignores every property, so each subclass must override it for entries
        /// to carry data.
        /// </summary>
        protected virtual void ReadXMLProperty(T entry, String name, String value)
        {
        }

        protected SchemaType SchemaType
        {
            // Derived from EntryName rather than stored, so only the setter's conversion is kept.
            get { return SchemaHelper.GetEntityType(EntryName); }
            set
            {
                // The setter fills both EntryName and _schema, which LoadData and
                // ResponceToEntries need, and it reads _posService, so it must run after the base
                // constructor.
                EntryName = SchemaHelper.GetEntityName(value);
                _schema = SchemaHelper.GetEntitySchema(_posService, value);
            }
        }
    }
}
