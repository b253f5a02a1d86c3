/*
 * Runs an incremental search across customers, inventory items, receipts, help topics and
 * executable commands, and hands the results to a UI as grouped AreaResult objects. Setting
 * TextToSearch starts a BackgroundWorker pass. That pass queries each QuickFindCached area through
 * the POS REST service, searches the help full-text index, and scores commands by word matches.
 * When a pass finishes and the text has changed since it started, another pass runs. Progress
 * reports raise AreaEvent, and listeners then read AreaResults, which takes the same locks the
 * worker fills under. Help results appear only after UseDefaultHelpFile has built the help index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;
using System.IO;
using System.Runtime.InteropServices;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// Owns one background worker. At most one search pass runs at a time, and text typed during a
    /// pass is picked up by WorkerCompleted.
    /// </summary>
    public class QuickFind
    {
        public const String CustomerArea = "Customer";
        public const String InventoryArea = "Inventory";
        public const String ReceiptArea = "Receipt";
        public const String HelpArea = "Help";
        public const String WantToArea = "I want to";

        /// <summary>
        /// With a value of 1, any non-empty text starts a search, and an empty string clears the
        /// results instead.
        /// </summary>
        private const int MinCharsToSearch = 1;

        private readonly POSService _posService;
        private readonly BackgroundWorker _worker;
        private readonly QuickFindCached _customer;
        private readonly QuickFindCached _inventory;
        private readonly QuickFindCached _receipt;
        private readonly POSCommands _commands;

        /// <summary>
        /// Each candidate command is paired with its match score, and higher scores sort first.
        /// </summary>
        private readonly List<Tuple<IDesignableCommand, int>> _commandHits;
        private string _lastHelpSearhed;
        private FullTextSearch _helpFullText;
        private readonly List<TopicEntry> _help;
        /// <summary>
        /// Holds the hit count that the help search leaves in its ref argument, and is guarded by
        /// the lock on _help.
        /// </summary>
        private int _helpHits;

        public event EventHandler<AreaEventArgs> AreaEvent;
        private string _helpFile;

        [DllImport("hhctrl.ocx", SetLastError = true)]
        public static extern IntPtr HtmlHelp(IntPtr hWndCaller, string helpFile, uint command, int data);

        /// <summary>
        /// Each area gets its own QuickFindCached over the entity cache for that schema type, so
        /// the areas can be searched and locked independently.
        /// </summary>
        public QuickFind(POSService posService, POSCommands commands)
        {
            _customer = new QuickFindCached(ListDataCache.GetEntityCache(posService, SchemaType.Customer));
            _inventory = new QuickFindCached(ListDataCache.GetEntityCache(posService, SchemaType.Item));
            _receipt = new QuickFindCached(ListDataCache.GetEntityCache(posService, SchemaType.Receipt));
            _worker = new BackgroundWorker();
            _worker.DoWork += ProcessInBackground;
            _worker.WorkerReportsProgress = true;
            _worker.ProgressChanged += WorkerProgressChanged;
            _worker.RunWorkerCompleted += WorkerCompleted;
            _posService = posService;
            _help = new List<TopicEntry>();
            _commands = commands;
            _commandHits = new List<Tuple<IDesignableCommand, int>>();
        }

        public string HelpFile
        {
            get { return _helpFile; }
        }

        /// <summary>
        /// Asks the POS service for the help file path. The full-text index is built only if that
        /// file exists on disk; otherwise HelpFile becomes null. Any exception is swallowed, which
        /// leaves help search off.
        /// </summary>
        public void UseDefaultHelpFile()
        {
            try
            {
                _helpFile = _posService.SimpleRESTQuery("files/help");
                if (File.Exists(_helpFile))
                {
                    ChmFile chmFile = new ChmFile();

                    _helpFullText = chmFile.ChmFullText(_helpFile);
                }
                else
                {
                    _helpFile = null;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs on completion of each pass. If TextToSearch changed during the pass, from "sa" to
        /// "sal" for example, a new pass starts so the results catch up with the latest text.
        /// </summary>
        private void WorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            String text = TextToSearch;
            if (text != null && text.Length >= MinCharsToSearch && text != _lastPassText && !_worker.IsBusy)
            {
                _worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Only string states are forwarded. The worker always reports String.Empty, so listeners
        /// get a signal to re-read AreaResults rather than a specific area name.
        /// </summary>
        private void WorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.UserState == null) return;
            if (!(e.UserState is string)) return;
            String rc = (String)e.UserState;
            var aEvent = AreaEvent;
            if (aEvent != null) aEvent(this, new AreaEventArgs(rc));
        }

        /// <summary>
        /// Worker-thread body. It records the text this pass uses in _lastPassText, then refreshes
        /// each source in turn and reports progress once.
        /// </summary>
        private void ProcessInBackground(object sender, DoWorkEventArgs e)
        {
            if (_posService == null)
            {
                return;
            }

            // QuickFindCached.Search returns true on every path that returns, so doneHits is set
            // in the first pass and the loop ends after one iteration.
            bool doneHits = false;
            while (!doneHits)
            {
                _lastPassText = TextToSearch;
                if (_customer.Search(TextToSearch))
                {
                    doneHits = true;
                }
                if (_inventory.Search(TextToSearch))
                {
                    doneHits = true;
                }
                if(_receipt.Search(TextToSearch))
                {
                    doneHits = true;
                }
                
                if (_helpFullText != null)
                {
                    // The text is read once into a local so that the comparison, the stored value
                    // and the search all use the same string, even if the UI sets a new one
                    // meanwhile.
                    String textToSearch = TextToSearch; // thread safety
                    // The comparison ignores case, so the help index is searched again only when
                    // the text really differs, not when "Sale" becomes "sale".
                    if (String.Compare(_lastHelpSearhed, textToSearch, true) != 0)
                    {
                        doneHits = true;
                        _lastHelpSearhed = textToSearch;
                        lock (_help)
                        {
                            // The value is reset to 5 before each search and passed by ref.
                            // Whatever the call leaves in it becomes the help HitCount in
                            // GetAreaResults.
                            _helpHits = 5;
                            List<TopicEntry> hits = _helpFullText.Search(textToSearch, false, ref _helpHits);
                            _help.Clear();
                            if (hits != null)
                            {
                                _help.AddRange(hits);
                            }
                        }
                    }
                }

                if (_commands.Initialized && _commands.Loaded)
                {
                    // _commandHits is filled here on the worker thread under the same lock that
                    // GetAreaResults takes.
                    lock (_commandHits)
                    {
                    _commandHits.Clear();
                    // The text is split into words on spaces, with empty entries dropped. Each
                    // word must be found at a word start in the caption or the group.
                    string[] ss = TextToSearch.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var c in _commands.AllList)
                    {
                        if (c.CanExecute(null))
                        {
                            int mark = 0;
                            // Tracks which search words matched anywhere in the caption or the
                            // group, so the score can be zeroed if any word is missing.
                            var founds = new bool[ss.Length];
                            // Pass 0 scores the caption and pass 1 scores the group, so caption
                            // matches weigh more.
                            for (int reg = 0; reg < 2 ; reg++)
                            {
                                string command = reg == 0?c.Caption:c.Group;
                                bool wordStart = true;
                                for (int i = 0; i < command.Length; i++)
                                {
                                    if (Char.IsWhiteSpace(command[i]))
                                    {
                                        wordStart = true;
                                    }
                                    else
                                    {
                                        if (wordStart)
                                        {
                                            for (int x = 0; x < ss.Length; x++)
                                            {
                                                // Compares the word, ignoring case, against the text
                                                // at this word start, so "sal" matches the start of
                                                // "Sale".
                                                if (String.Compare(command, i, ss[x], 0, ss[x].Length, true) == 0)
                                                {
                                                    // For example, "sale" against caption "New Sale"
                                                    // scores 5 for the caption match plus 10 for
                                                    // reaching the end, for 15. Against group "Sales" it
                                                    // scores 1, plus 5 for starting at index 0, with no
                                                    // whole-word bonus, for 6. The total is 21.
                                                    mark += reg == 0 ? 5 : 1;
                                                    if (i == 0)
                                                    {
                                                        mark += 5;
                                                    }
                                                    // A 10-point bonus applies when the match ends the
                                                    // text or is followed by whitespace, that is, when
                                                    // the whole word matched.
                                                    if (i + ss[x].Length <= command.Length)
                                                    {
                                                        if (i + ss[x].Length == command.Length)
                                                        {
                                                            mark += 10;
                                                        }
                                                        else
                                                        {
                                                            if (Char.IsWhiteSpace(command[i + ss[x].Length]))
                                                            {
                                                                mark += 10;
                                                            }
                                                        }
                                                    }
                                                    founds[x] = true;
                                                }
                                            }
                                        }
                                        wordStart = false;
                                    }
                                }
                            }
                            // Any search word that matched in neither the caption nor the group
                            // drops the command, however high its score.
                            if (mark > 0)
                            {
                                foreach (var f in founds)
                                {
                                    if (!f)
                                    {
                                        mark = 0;
                                    }
                                }
                            }
                            if (mark > 0)
                            {
                                _commandHits.Add(new Tuple<IDesignableCommand, int>(c, mark));                                
                            }
                            // Once more than 20 hits build up, the list is sorted by score,
                            // highest first, and cut to the top five. This keeps the list small
                            // during the scan.
                            if (_commandHits.Count > 20)
                            {
                                _commandHits.Sort(delegate(Tuple<IDesignableCommand, int> x, Tuple<IDesignableCommand, int> y)
                                    {
                                        return y.Item2.CompareTo(x.Item2);
                                    });
                                _commandHits.RemoveRange(5, _commandHits.Count - 5);
                            }
                        }
                    }
                    }
                    // A loaded command set always counts as new results, so progress is reported.
                    doneHits = true;
                }
                if (doneHits)
                {
                    // The report has no area in it. It only tells listeners to pull AreaResults
                    // again.
                    _worker.ReportProgress(0, String.Empty);
                }                
            }
        }


        public IEnumerable<AreaResult> AreaResults
        {
            get
            {
                return GetAreaResults();
            }
        }

        /// <summary>
        /// Builds one AreaResult per source that has hits, in a fixed order: customer, inventory,
        /// receipt, help, then commands. This method is an iterator, so each lock is held from its
        /// yield until the caller asks for the next item.
        /// </summary>
        public IEnumerable<AreaResult> GetAreaResults()
        {
            if (_textToSearch.Length < MinCharsToSearch)
            {
                yield break;
            }
            // This is the same object that QuickFindCached.Search locks as "this", so a result is
            // never read while that area is half-refreshed.
            lock (_customer)
            {
                if (_customer.Hits > 0)
                {
                    yield return new AreaResult
                    {
                        Area = CustomerArea,
                        SearchText = _customer.LastSearched,
                        HitCount = (int)_customer.Hits,
                        Hits = _customer.Results == null ? new ServiceData[0] : _customer.Results.ToArray()
                    };
                }
            }
            lock (_inventory)
            {
                if (_inventory.Hits > 0)
                {
                    yield return new AreaResult
                    {
                        Area = InventoryArea,
                        SearchText = _inventory.LastSearched,
                        HitCount = (int)_inventory.Hits,
                        Hits = _inventory.Results == null ? new ServiceData[0] : _inventory.Results.ToArray()
                    };
                }
            }
            lock (_receipt)
            {
                if (_receipt.Hits > 0)
                {
                    yield return new AreaResult
                    {
                        Area = ReceiptArea,
                        SearchText = _receipt.LastSearched,
                        HitCount = (int)_receipt.Hits,
                        Hits = _receipt.Results == null ? new ServiceData[0] : _receipt.Results.ToArray()
                    };
                }
            }
            // HitCount comes from the help search's ref count, while Hits holds only the topics it
            // returned, which can be fewer.
            lock (_help)
            {
                if (_helpHits > 0)
                {
                    yield return new AreaResult
                    {
                        Area = HelpArea,
                        SearchText = TextToSearch,
                        HitCount = _helpHits,
                        Hits = _help == null ? new TopicEntry[0] : _help.ToArray()
                    };
                }
            }
            // The worker fills this list under the same lock. Here it is sorted by score, highest
            // first, and trimmed to five, and each command is wrapped in a CommandEntity for
            // display.
            lock (_commandHits)
            {
                if (_commandHits.Count > 0)
                {
                    _commandHits.Sort(delegate(Tuple<IDesignableCommand, int> x, Tuple<IDesignableCommand, int> y)
                                    {
                                        return y.Item2.CompareTo(x.Item2);
                                    });
                    if (_commandHits.Count > 5)
                    {
                        _commandHits.RemoveRange(5, _commandHits.Count - 5);
                    }
                    var ar = new AreaResult
                        {
                            Area = WantToArea,
                            SearchText = TextToSearch,
                            HitCount = _commandHits.Count,
                            Hits = new object[_commandHits.Count]
                        };
                    for (int i = 0; i < _commandHits.Count; i++)
                    {
                        ar.Hits[i] = new CommandEntity { Command = _commandHits[i].Item1 };
                    }
                    yield return ar;
                }
            }
        }

        private String _textToSearch;
        private String _lastPassText;


        /// <summary>
        /// Reads and writes are guarded by the instance lock because the worker reads this property
        /// repeatedly during a pass.
        /// </summary>
        public String TextToSearch
        {
            get
            {
                String rc;
                lock (this)
                {
                    rc = _textToSearch;
                }
                return rc;
            }
            set
            {
                lock (this)
                {
                    _textToSearch = value;
                }
                // Null is stored but triggers nothing. Text that is too short raises AreaEvent
                // with an empty string, with no search, so listeners can clear their results.
                if (_textToSearch == null) return;
                if (_textToSearch.Length >= MinCharsToSearch)
                {
                    if (_worker != null && !_worker.IsBusy)
                    {
                        _worker.RunWorkerAsync();
                    }
                }
                else
                {
                    var aEvent = AreaEvent;
                    if (aEvent != null) aEvent(this, new AreaEventArgs(String.Empty));
                }
            }
        }

   
    }


    public class CommandEntity
    {
        public IDesignableCommand Command
        {
            get;
            set;
        }

    }


    public class AreaEventArgs : EventArgs
    {
        public AreaEventArgs(String area)
        {
            Area = area;
        }
        public String Area
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Runs a REST search for one entity type and turns the returned SIDs into ServiceData rows
    /// through the cache. Results and Hits are updated under "this", which is also the lock
    /// QuickFind takes on this instance.
    /// </summary>
    public class QuickFindCached
    {
        private readonly ServiceDataCache _cache;
        private String _lastSearched;
        public int Hits;
        public readonly List<ServiceData> Results;
        /// <summary>
        /// Set when the schema's root has a field named DocSID, ignoring case. In that case the id
        /// search asks for results ordered by DocDate.
        /// </summary>
        private readonly bool _hasDocDate;

        private readonly List<Int64> _sids = new List<long>();

        public QuickFindCached(ServiceDataCache cache)
        {
            _cache = cache;
            Results = new List<ServiceData>();
            foreach (var fld in _cache.Schema.Root.Fields)
            {
                if (String.Compare(fld.Name, "DocSID", true) == 0)
                {
                    _hasDocDate = true;
                    break;
                }
            }
            SearchLimit = 5;
        }

        /// <summary>
        /// Searches for actual text or if text is empty by ID
        /// </summary>
        /// <param name="text"></param>
        public bool Search(String text)
        {
            // Empty text or null text runs an id search instead of a full-text one. Results are
            // cleared first, so readers see an empty list while the query is in progress.
            _lastSearched = text;
            lock (this)
            {
                Results.Clear();
            }
            String url; 
            if (!String.IsNullOrEmpty(text))
            {
                // For example, the text "new sale" with limit 5 becomes
                // "<entity>/fullsearch?term=new%20sale&limit=5", because EscapeDataString encodes
                // the space.
                url = String.Format("{0}/fullsearch?term={1}&limit={2}", _cache.Schema.Entity, Uri.EscapeDataString(text), SearchLimit);
            }
            else
            {
                url = String.Format("{0}/idsearch?limit={1}", _cache.Schema.Entity, SearchLimit); 
                if (_hasDocDate)
                {
                    url += "&order=!DocDate";
                }
            }
            // A failed query or unparsable XML throws out of Search, which ends the worker pass.
            String queryRequest = _cache.PosService.RESTQuery(url);

            XElement response = XElement.Parse(queryRequest);
            _sids.Clear();
            lock (this)
            {
                Hits = 0;
                // The response's hitcount attribute is the total match count, which can exceed the
                // number of SIDs returned under the limit.
                var hitCount = response.Attributes("hitcount").FirstOrDefault();
                if (hitCount != null)
                {
                    Hits = hitCount.Value.AsInt32();
                }
                foreach (var elem in response.Elements("SID"))
                {
                    long result;
                    if (Int64.TryParse(elem.Value, out result))
                    {
                        _sids.Add(result);
                    }
                }
                // Rows are fetched from the cache only when SIDs came back. With no SIDs, Results
                // stays empty after the earlier clear.
                if (_sids.Count > 0)
                {
                    Results.Clear();
                    Results.AddRange(_cache.GetSyncRange(_sids));                    
                }
                // If the response has no hitcount, or a hitcount of zero, the hit count falls back
                // to the number of rows loaded.
                if (Hits == 0)
                {
                    Hits = Results.Count;
                }
            }
            return true;
        }

        public String LastSearched
        {
            get
            {
                return _lastSearched;
            }
        }

        public int SearchLimit
        {
            get;
            set;
        }
    }


    public class SeeMoreResults
    {
        public String Area
        {
            get;
            set;
        }
        public String SearchText
        {
            get;
            set;
        }
    }

    public class AreaResult
    {
        public String SearchText
        {
            get;
            internal set;
        }

        public String Area
        {
            get;
            set;
        }

        public int HitCount
        {
            get;
            internal set;
        }

        internal object[] Hits
        {
            get;
            set;
        }


        /// <summary>
        /// Non-null only when more matches exist than are held. For example, HitCount 12 with 5
        /// Hits yields a see-more entry for this area and text.
        /// </summary>
        public SeeMoreResults SeeMore
        {
            get
            {
                if (Hits != null && HitCount > Hits.Length)
                {
                    return new SeeMoreResults { Area = Area, SearchText = SearchText };
                }
                return null;
            }
        }

        public IEnumerable<object> Results
        {
            get
            {
                return GetResults();
            }
        }


        /// <summary>
        /// Yields the held hits and then, when there are more matches than hits, a trailing
        /// SeeMoreResults. With no Hits array it yields nothing.
        /// </summary>
        private IEnumerable<object> GetResults()
        {
            if (Hits != null)
            {
                foreach (var it in Hits)
                {
                    yield return it;
                }
                var sm = SeeMore;
                if (sm != null)
                {
                    yield return sm;
                }
            }
            yield break;
        }

        /// <summary>
        /// Produces "1 result" or, for example, "12 results", and an empty string when HitCount is
        /// 0 or less.
        /// </summary>
        public String AreaHits
        {
            get
            {
                if (HitCount > 0)
                {
                    return String.Format(HitCount > 1 ? "{0} results" : "{0} result", HitCount);
                }
                return "";
            }
            
        }

    }
    

}
