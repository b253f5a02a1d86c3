/*
 * Base view model for a type-ahead lookup. Typed text filters a collection view over the lookup's
 * list by prefix, and from two characters on it also runs a separate search whose results go into
 * SearchResults. The LookupValue setter refreshes the view at once and pushes the text into a
 * subject that is passed through ActionSequencer to DoWhenLookupValueChanged. SelectEntry calls
 * the subclass's DoSelectEntry when an entry is selected and the text has not been retyped since;
 * otherwise it sends the text, rewritten by ScanHandler if one is set, to DoSelectString.
 * _isLookupDirty is shared by the setter, the sequenced handler and the selection handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Windows.Data;
using Autofac;
using Intuit.LORVIVIO.Common;
using ZenvoVel.Logging;
using QBPOSShell.Lookup;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.ACL;
using QBPOSShell.Utils;

namespace QBPOSShell.ViewModel
{
    public abstract class FindEntryVM<T> : ViewModelBase where T : LookupEntryBase, new()
    {        
        /// <summary>
        /// Index of the first search result in the drop-down, since index 0 is the header row.
        /// </summary>
        private const int SearchResultsLead = 1;

        public AccessControlList Acl { get; private set; }

        private readonly Logger _logger;

        readonly Subject<string> _whenLookupValueChanged = new Subject<string>();
        internal readonly POSService POSService;
        protected readonly ViewModelBase ParentVM;
        readonly LookupBase<T> _lookup;

        string _lookupValue;
        private readonly ListCollectionView _viewSource;
        bool _isDropDownOpen;
        IEnumerable<Int64> _sids;
        protected string LookupHeader;
        protected string LookupFilteredHeader;
        /// <summary>
        /// if true, means that user manually changed lookup text
        /// it means the LookupValue doesn't conform to SelectedItem and need re-doing
        /// </summary>
        bool _isLookupDirty;
        private List<T> _searchResults;
        int _selectedIndex;
        /// <summary>
        /// Released in Dispose.
        /// </summary>
        readonly IDisposable _chunkLoadedSub;

        

        protected FindEntryVM(AccessControlList acl, LookupBase<T> lookup,
            POSService posService, ViewModelBase parentVM = null)
        {
            Acl = acl;
            _logger = new Logger(GetType());
            _lookup = lookup;
            POSService = posService;
            ParentVM = parentVM;
            SelectEntry = new DelegatingCommand { ExecuteRequested = SelectEntryHandler };

            AddEntry = new DelegatingCommand
            {
                ExecuteRequested = DoAddEntry,
                CanExecuteRequested = CanAddEntry
            };
            LookupList = _lookup.LookupList;
            
            // Each loaded chunk refreshes the view so that newly loaded entries are run through
            // the filter.
            _chunkLoadedSub = _lookup.WhenChunkLoaded.Subscribe(_ =>
            {
                _viewSource.Refresh();
            });
                        
            // WPF returns the same default view for the same collection, so this filter applies to
            // every binding that uses LookupList's default view.
            _viewSource = (ListCollectionView)CollectionViewSource.GetDefaultView(LookupList);
            _viewSource.Filter = IsIntryInView;
            AddEntryAvailabel = true; 

            _whenLookupValueChanged
                .ActionSequencer(DoWhenLookupValueChanged)
                .Subscribe(); 
        }

        public bool AddEntryAvailabel
        {
            get;
            set;
        }

        public virtual bool CanAddEntry(object arg)
        {
            return AddEntryAvailabel;
        }

        public override void Dispose()
        {
            _chunkLoadedSub.Dispose();
            if (CommandElements != null)
            {
                // Clears each element's Command so that no element keeps a reference to this view
                // model's commands.
                CommandElements.ForEach(el => el.Command = null);
            }
            base.Dispose();
        }

        /// <summary>
        /// Requires ParentVM to implement IREPLState; a null ParentVM makes this getter throw.
        /// </summary>
        public string REPLState { get { return ((IREPLState)ParentVM).REPLState; } }

        void SelectEntryHandler(object obj)
        {
            // The text is saved before clearing it. Setting "" does not mark the text dirty, and
            // the sequenced handler then closes the drop-down.
            string ls = LookupValue;
            LookupValue = "";
            if (SelectedEntry != null && !_isLookupDirty)
            {
                DoSelectEntry(SelectedEntry);
                SelectedEntry = default(T);
            }
            else
            {
                if (!string.IsNullOrEmpty(ls))
                {
                    if (ScanHandler != null)
                    {
                        // ScanHandler can rewrite the text; a null or empty result cancels the
                        // selection.
                        ls = ScanHandler(ls);
                        if (string.IsNullOrEmpty(ls))
                        {
                            return;
                        }
                    }
                    DoSelectString(ls);
                }                
            }
        }

        protected virtual void DoSelectString(string lookupString) {}
        protected abstract void DoSelectEntry(T entry);
        protected abstract void DoAddEntry(object obj);

        /// <summary>
        /// the text on popup header - first column for non filtered entries
        /// </summary>
        public string FirstSearchHeader
        {
            // _sids is non-null only inside ShowSIDs, so the filtered header is seen only through
            // the change notification raised there before _sids is cleared.
            get { return (_sids != null) ? LookupFilteredHeader : LookupHeader; }
        }

        public bool IsDropDownOpen
        {
            get { return _isDropDownOpen; }
            set
            {
                // Setting the same value again does nothing, so it raises no refresh and no
                // notification.
                if (_isDropDownOpen == value) { return; }

                _isDropDownOpen = value;

                if (_isDropDownOpen)
                {
                    if (string.IsNullOrEmpty(LookupValue))
                    {
                        _viewSource.Refresh();
                    }

                    // With 0 or 1 characters the search results are cleared, which matches the
                    // two-character threshold in DoWhenLookupValueChanged.
                    if (_lookupValue == null || _lookupValue.Length <= 1)
                    {
                        SearchResults = null;
                    }

                    ChooseSelectedIndex();
                }
                else
                {
                    SelectedIndex = -1;
                    RaisePropertyChanged("FirstSearchHeader");
                }

                RaisePropertyChanged("IsDropDownOpen");
            }
        }

        public string LookupValue
        {
            get { return _lookupValue; }
            set
            {
                // Only a change to a non-empty value marks the text dirty; clearing it leaves the
                // flag as it is.
                if (_lookupValue != value && !string.IsNullOrEmpty(value))
                {
                    _isLookupDirty = true;
                }
                _lookupValue = value;
                RaisePropertyChanged("LookupValue");

                _logger.Debug(string.Format("LookupValue: {0}",_lookupValue));
                this._whenLookupValueChanged.OnNext(_lookupValue);
                _viewSource.Refresh();

                RaisePropertyChanged("ResultsAreReady");
            }
        }

        private void DoWhenLookupValueChanged(string lookupValue)
        {
            if (String.IsNullOrEmpty(lookupValue))
            {
                IsDropDownOpen = false;
            }
            else
            {
                // For example "a" gives null, so only the prefix filter applies, while "ab" gives
                // _lookup.Search("ab").
                SearchResults = lookupValue.Length > 1 ? _lookup.Search(lookupValue) : null;
                ChooseSelectedIndex();
            }
            // Cleared once the latest text has been handled, so SelectEntryHandler trusts
            // SelectedEntry again only after results match the text.
            _isLookupDirty = false;
        }

        /// <summary>
        /// find new SelectedIndex
        /// if there are both SearchResults and lookup results, then SelectedIndex = 0 unless an entry is already selected
        /// if there are only lookup results, then SelectedIndex = 0 because no SearchResults header
        /// if there are only SearchResults, then SelectedIndex = 1 because SelectedIndex = 0 is header
        /// if there are no results then SelectedIndex doesn't change
        /// </summary>
        void ChooseSelectedIndex()
        {
            // For example, when both lists have data and SelectedIndex is already 3, the index
            // stays 3.
            var viewData = _viewSource.Count > 0;
            var searchResults = SearchResults != null && SearchResults.Count > 0;

            if (viewData && searchResults)
            {
                if (SelectedIndex < 0)
                {
                    SelectedIndex = 0;
                }
            }
            else if (viewData)
            {
                SelectedIndex = 0;
            }
            else if (searchResults)
            {
                SelectedIndex = SearchResultsLead;
            }
        }

        bool IsIntryInView(object obj)
        {
            if (this._sids != null)
            {
                // While SIDs are shown, only listed entries pass the filter, whatever text has
                // been typed.
                return this._sids.Contains(((T)obj).SID);
            }

            if (string.IsNullOrEmpty(this._lookupValue))
            {
                return true;
            }
            var orderValue = this._lookup.OrderSelector((T)obj);
            // A case-insensitive prefix match on the lookup's order value; for example "ap"
            // matches "Apple", and an entry whose order value is null never matches.
            return orderValue != null && orderValue.StartsWith(_lookupValue, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Shows the given entries both in the view and as search results. The view is refreshed
        /// while _sids is set, and _sids is cleared afterwards, so the next refresh, such as from
        /// typing, goes back to prefix filtering.
        /// </summary>
        public void ShowSIDs(IEnumerable<long> sids)
        {
            this._sids = sids;
            IsDropDownOpen = true;

            var ls = new List<T>();
            foreach (var sid in _sids)
            {
                ls.Add(this._lookup.FindEntry(sid));
            }
            SearchResults = ls;

            // Set after opening the drop-down so that it overrides the index ChooseSelectedIndex
            // picked there.
            SelectedIndex = SearchResultsLead;
            _viewSource.Refresh();
            RaisePropertyChanged("FirstSearchHeader");
            this._sids = null;
        }
        
        public DelegatingCommand SelectEntry { get; private set; }

        public DelegatingCommand AddEntry { get; private set; }

        public List<T> LookupList { get; private set; }

        /// <summary>
        /// acts as a data source for ListView with search results
        /// </summary>
        public List<T> SearchResults
        {
            get { return _searchResults; }
            private set
            {
                _searchResults = value;
                RaisePropertyChanged("SearchResults");
            }
        }

        public T SelectedEntry { get; set; }

        /// <summary>
        /// SelectedIndex 
        /// -1 - if no entry is selected
        /// 0 - if header is selected
        /// 1+ if entry i is selected
        /// </summary>
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                // No equality check, so a notification is raised even when the value does not
                // change.
                _selectedIndex = value;
                RaisePropertyChanged("SelectedIndex");
            }
        }

        public List<CommandElement> CommandElements { get; internal set; }

        /// <summary>
        /// this function processes the lookup string before it is selected
        /// </summary>
        public Func<string, string> ScanHandler { get; set; }
    }
}
