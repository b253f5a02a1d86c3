using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Autofac;
using Intuit.LORVIVIO.AddonContracts;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.ACL;
using Intuit.LORVIVIO.QBPOSInterop.Addons;
using QBPOSShell.Properties;
using QBPOSShell.Utils;
using QBPOSShell.ViewModel.Basket;

namespace QBPOSShell.ViewModel.Shared
{
    /// <summary>
    /// Base of the list screens: the entity's SIDs in a grid, the selected one read into
    /// DetailEntry for the detail pane, the side buttons, and new/edit/copy/delete sent to the
    /// engine, whose edit state then shows T, the entity's edit view model, on this list's overlay.
    /// </summary>
    public class GeneralListVM<T> : RegionViewModel where T : EntityVM
    {
        public const string SaleREPLState = @"QBPOS\Sale";
        public const string DefaultEditCaption = "Edit";

        readonly string _entityKey;
        ServiceData _detailEntry;
        SideCommands _sideCommands;
        bool _isDetailsVisible;
        int _currentIndex = -1;
        IList<ServiceFilter> _filters;

        protected GeneralListVM(IComponentContext context, string entityKey)
        {
            _entityKey = entityKey.ToLowerInvariant();
            Context = context;
            POSService = context.Resolve<POSService>();
            Preferences = context.Resolve<Preferences>();
            Acl = context.Resolve<AccessControlList>();
            POSCommands = context.Resolve<POSCommands>();
            Reactive = new ReactiveVM(entityKey);
            var schemaType = SchemaHelper.GetEntityType(_entityKey);
            Schema = SchemaHelper.GetEntitySchema(POSService, schemaType);
            Overlay = new OverlayManager(context) { Name = entityKey };
            SelectionReceiver = new MultiSelectReceiver();
            ListItems = new ServiceBindingList(ListDataCache.GetEntityCache(POSService, schemaType));
            UpdateFiltersByExtraFilter();
            Customizer = new ListCustomizer(POSService, schemaType, Reactive, Preferences, FieldsToRemove());
            DetailEntry = new ServiceData(null, Schema, POSService);
            EditingAvailable = AddingAvailable = true;
            AddCaption = "New";
            EditCaption = DefaultEditCaption;

            NewCommand = new DelegatingCommand { ExecuteRequested = _ => ToEditState("new " + _entityKey), CanExecuteRequested = _ => CanDoNew() };
            EditCommand = new DelegatingCommand { ExecuteRequested = _ => DoEdit(), CanExecuteRequested = _ => CanEdit };
            CopyCommand = new DelegatingCommand { ExecuteRequested = _ => ToEditState(string.Format("copy {0} {1}", DetailEntry.Id, _entityKey)), CanExecuteRequested = _ => CanDoCopy() };
            DeleteCommand = new DelegatingCommand { ExecuteRequested = _ => ExecuteDelete(), CanExecuteRequested = _ => CanDoDelete() };
            EMailCommand = new DelegatingCommand
            {
                ExecuteRequested = _ => POSService.REPLCommand(new RootCommand(string.Format("Email {0} {1}", DetailEntry.Id, EntityName))),
                CanExecuteRequested = _ => IsSelectionValid()
            };
            ViewInQuickBooks = new DelegatingCommand
            {
                ExecuteRequested = _ => POSService.REPLCommand(string.Format("ViewInQuickBooks {0} {1}", DetailEntry.Id, EntityName)),
                CanExecuteRequested = _ => IsSelectionValid()
            };
            AddToBasketCommand = new DelegatingCommand { ExecuteRequested = ExecuteAddToBasket };

            // The grid moves the default view's current item; the selected entity follows it.
            var view = CollectionViewSource.GetDefaultView(ListItems);
            view.CurrentChanged += (s, e) =>
            {
                _currentIndex = view.CurrentPosition;
                SelectedChanged(_currentIndex >= 0 && _currentIndex < ListItems.Count ? ListItems.GetSidAt(_currentIndex) : null);
            };
            POSService.ChangeSub.Where(ch => ch.EntityType == schemaType).ObserveOnDispatcher().Subscribe(_ => DataModified()).AddToDisposer(this);
        }

        #region State and services
        public IComponentContext Context { get; private set; }
        public POSService POSService { get; private set; }
        public Preferences Preferences { get; private set; }
        public AccessControlList Acl { get; private set; }
        public POSCommands POSCommands { get; set; }
        public ServiceSchema Schema { get; private set; }
        public ReactiveVM Reactive { get; private set; }
        public OverlayManager Overlay { get; private set; }
        public ServiceBindingList ListItems { get; private set; }
        public MultiSelectReceiver SelectionReceiver { get; private set; }
        public ListCustomizer Customizer { get; private set; }
        /// <summary>The grid's columns (GridColumnsHelper reads them by this name).</summary>
        public IEnumerable<ColumnDefinition> ColumnDefinitions { get { return Customizer.Columns; } }

        public ServiceData DetailEntry
        {
            get { return _detailEntry; }
            set { _detailEntry = value; RaisePropertyChanged("DetailEntry"); }
        }

        public SideCommands SideCommands
        {
            get { return _sideCommands; }
            set { _sideCommands = value; RaisePropertyChanged("SideCommands"); }
        }

        /// <summary>The area of the side buttons and of the Index_/Sort_/Splitter_/Detail_ settings.</summary>
        public string SideButtonsAreaName { get; set; }
        public string AreaName { get { return SideButtonsAreaName; } }
        public string EntityEditState { get; set; }
        public string EntityName { get; set; }
        public string EntityNamePlural { get; set; }
        /// <summary>The entity the engine deletes, when not the list's own (e.g. "HeldVoucher").</summary>
        public string EntityNameForDelete { get; set; }
        public string DetailCaption { get; set; }
        public string AddCaption { get; set; }
        public string EditCaption { get; set; }
        public string TraceArea { get; set; }
        public string TraceCaption { get; set; }
        public string ReportArea { get; set; }
        public string DefaultToolTipFieldName { get; set; }
        public int IPDId { get; set; }
        public int IPDLearnMoreID { get; set; }
        public int IPDInterceptUrlid { get; set; }
        public bool EditingAvailable { get; set; }
        public bool AddingAvailable { get; set; }
        public bool HasKeywords { get; set; }
        public bool IsListEditing { get; set; }
        public bool IsDataContextChangedDone { get; set; }
        public string KeywordSearch { get; private set; }
        protected string KeywordSearchProtected { set { KeywordSearch = value; } }

        /// <summary>The search box: the list of the entities holding the text, or the whole list when it is empty.</summary>
        public string SearchText
        {
            get { return KeywordSearch; }
            set
            {
                KeywordSearch = string.IsNullOrEmpty(value) ? null : value;
                PopulateLast();
                NavigateTo(0);
                RaisePropertyChanged("SearchText");
                RaisePropertyChanged("SelectedFilter");
            }
        }

        /// <summary>The search box's criteria: the list's preset, all its entities, picked while no keyword is searched.</summary>
        public IList<ServiceFilter> Filters
        {
            get { return _filters ?? (_filters = new[] { new ServiceFilter { Caption = "All " + EntityNamePlural, Criteria = "preset=all", FilterType = ServiceFilterType.Preset, IsDefault = true } }); }
        }

        public ServiceFilter SelectedFilter
        {
            get { return KeywordSearch == null ? Filters[0] : null; }
            set { if (value != null && KeywordSearch != null) SearchText = null; }
        }

        public ImageSource AreaImageSource { get { return new BitmapImage(AreaImageSourceUri()); } }
        public BasketVM Basket { get; protected set; }
        public DelegatingCommand IWTReprintTagsCmd { get; protected set; }

        public bool IsDetailsVisible
        {
            get { return _isDetailsVisible; }
            set { _isDetailsVisible = value; RaisePropertyChanged("IsDetailsVisible"); DetailsVisibilityChanged(value); }
        }

        public bool CanEdit { get { return InternalCanEdit(); } }
        public int CurrentIndex { get { return _currentIndex; } }

        /// <summary>The SIDs of the list as it stands, comma separated.</summary>
        public string CurrentCommaSIDs { get { return string.Join(",", ListItems.List); } }

        /// <summary>The stored sort: the field ID of the sorted column, negative when descending.</summary>
        int SortSetting
        {
            get
            {
                try { return (int)Settings.Default["Sort_" + AreaName]; }
                catch (Exception) { return 0; }
            }
        }

        public int SortedColId { get { return Math.Abs(SortSetting); } }
        public ListSortDirection SortedOrder { get { return SortSetting < 0 ? ListSortDirection.Descending : ListSortDirection.Ascending; } }
        #endregion

        #region Commands
        public DelegatingCommand NewCommand { get; private set; }
        public DelegatingCommand EditCommand { get; private set; }
        public DelegatingCommand CopyCommand { get; private set; }
        public DelegatingCommand DeleteCommand { get; private set; }
        public DelegatingCommand EMailCommand { get; private set; }
        public DelegatingCommand ViewInQuickBooks { get; private set; }
        public DelegatingCommand AddToBasketCommand { get; private set; }
        #endregion

        #region Helpers
        /// <summary>The side buttons that add-ons give this area.</summary>
        protected IEnumerable<IDesignableCommand> AddonSideButtons(POSArea area)
        {
            var points = Context.Resolve<AddonLoader>().GetAccessPoints(POSAccessPoint.SideButton, area);
            points.AddToDisposer(this);
            return points.Commands ?? Enumerable.Empty<IDesignableCommand>();
        }

        /// <summary>The add-ons' detail panels for the area the list's reports name (e.g. Inventory).</summary>
        protected object AddonPanels
        {
            get
            {
                POSArea area;
                if (!Enum.TryParse(ReportArea, out area)) return null;
                var panels = Context.Resolve<AddonLoader>().GetPanels(area);
                panels.AddToDisposer(this);
                return panels.Expanders;
            }
        }

        /// <summary>Visible while the engine's visibility list grants the path, e.g. "ShowModal/newPO".</summary>
        protected Func<bool> AclVisibility(string path)
        {
            return () => Acl.Vcl["feature/" + path] == System.Windows.Visibility.Visible;
        }

        protected void UpdateFiltersByExtraFilter()
        {
            ListItems.ExtraFilter = ExtraFilter();
            ListItems.Filter = string.IsNullOrEmpty(ListItems.ExtraFilter) ? null : "preset=all" + ListItems.ExtraFilter;
        }

        /// <summary>Reloads the whole list, keyword search ended, in the grid's sort and this list's filter.</summary>
        protected void PopulateFilterWithSort()
        {
            KeywordSearch = null;
            ListItems.SidsString.Clear();
            ListItems.Populate();
        }

        protected void PopulateKeyword()
        {
            ListItems.PopulateKeyword(KeywordSearch, 0);
        }

        /// <summary>Reloads the list the way it was last loaded.</summary>
        protected void PopulateLast()
        {
            if (KeywordSearch != null) PopulateKeyword();
            else PopulateFilterWithSort();
        }

        /// <summary>Selects the entity sid, adding it to the list when the filter left it out; 0 selects the first.</summary>
        protected void NavigateTo(long sid)
        {
            var index = sid == 0 ? 0 : ListItems.IndexOfSid(sid);
            if (sid != 0 && index < 0)
                index = ListItems.AppendSid(sid);
            if (index < ListItems.Count)
                CollectionViewSource.GetDefaultView(ListItems).MoveCurrentToPosition(index);
        }

        /// <summary>Runs an action that leaves this list, first keeping the list's place for "switch to".</summary>
        protected void SwitchableExecute(Action action)
        {
            SaveTrace(NavigationTraceType.MemoryTrace);
            action();
        }

        /// <summary>As SwitchableExecute, for places (reports) that are not documents: the trace is a fake one.</summary>
        protected void FakeSwitchableExecute(Action action)
        {
            SaveTrace(NavigationTraceType.FAKETRACE);
            action();
        }

        void SaveTrace(NavigationTraceType type)
        {
            new NavigationTracePOSStorage(POSService).SaveTrace(new NavTrace
            {
                Area = TraceArea, Caption = TraceCaption ?? EntityNamePlural, RefSID = DetailEntry.Id ?? 0, When = DateTime.Now, navTraceType = type
            });
        }

        /// <summary>The engine's "type yes to confirm" question, on this list's overlay.</summary>
        protected void TypeYesPrompt(InputEventArgs args)
        {
            Overlay.ShowInput<TypeYesVM>(args, EntityName);
        }

        /// <summary>
        /// Shows one part of the entity the engine is editing in state (e.g. a receipt's cashier) as
        /// a dialog: the part's view model from createPart, or the data itself; each field changed goes
        /// to the engine's state at once, OK saves, Cancel closes.
        /// </summary>
        protected void EditEntityPart(string state, string partName, string caption, Func<ServiceData, object> createPart)
        {
            var data = new ServiceData(DetailEntry.Id, Schema, POSService);
            ServiceHelper.ReadServiceData(POSService, data);
            var dialog = new CombinedDlgVM(POSService, createPart == null ? data : createPart(data)) { Caption = caption };
            data.NotifyFieldModify.Subscribe(args => POSService.REPLCommand(new FldSetCommand(state, args.FieldName, args.Value))).AddToDisposer(dialog);
            dialog.RequestOK += (s, e) => POSService.REPLCommand(state, "save");
            dialog.RequestCancel += (s, e) => POSService.REPLCommand(state, "close");
            Overlay.ShowViewModel(state, dialog);
        }

        protected bool IsSelectionValid()
        {
            return SelectionReceiver.IsSingleSelection && DetailEntry.Id.HasValue;
        }

        protected bool CanDoSelectionBased() { return IsSelectionValid(); }
        protected bool OneOrMoreSelectionExist() { return SelectionReceiver.HasSelection; }
        protected bool CanDoEdit() { return InternalCanEdit(); }
        protected bool DetailEntryValid() { return DetailEntry != null && DetailEntry.Id.HasValue; }

        /// <summary>
        /// A saved document (DataState 0, held ones are 1) that is not reversed (its receipt or
        /// voucher status "Reversed") can have its parts edited.
        /// </summary>
        protected bool IsEditable()
        {
            return IsSelectionValid() && Convert.ToInt32(DetailEntry.GetFieldValue("DataState") ?? -1) == 0
                && !"Reversed".Equals(DetailEntry.GetFieldValue("InvcHdrRcptStatus") ?? DetailEntry.GetFieldValue("VouStatus"));
        }

        /// <summary>As for editing: only a saved document not reversed yet can be reversed.</summary>
        protected bool IsRevertable()
        {
            return IsEditable();
        }

        /// <summary>
        /// Sends new/copy/edit to the engine and shows T in the edit state it enters, with the list's
        /// SIDs for Save &amp; Next; a document list (T is EntityVM) leaves it to the screen the shell
        /// shows for the document's state.
        /// </summary>
        void ToEditState(string command)
        {
            POSService.REPLCommand(new RootCommand(command)).OnSuccess().ObserveOnDispatcher()
                .Where(_ => typeof(T) != typeof(EntityVM))
                .Subscribe(_ => Overlay.EditEntity<T>(EntityEditState, (s, e) => DataModified()).SIDs = ListItems.List.ToList());
        }

        void ExecuteDelete()
        {
            POSService.REPLCommand(new RootCommand(string.Format("delete {0} {1}", ServiceHelper.SelectedSIDsToString(SelectionReceiver), EntityNameForDelete ?? _entityKey)))
                .OnSuccess().ObserveOnDispatcher().Subscribe(_ => Deleted());
        }
        #endregion

        #region Virtuals
        protected virtual bool CanDoNew() { return AddingAvailable && !IsListEditing; }
        protected virtual bool CanDoDelete() { return SelectionReceiver.HasSelection && !IsListEditing; }
        protected virtual bool CanDoCopy() { return IsSelectionValid() && !IsListEditing; }
        protected virtual bool InternalCanEdit() { return EditingAvailable && IsSelectionValid(); }
        protected virtual void DoEdit() { ToEditState(string.Format("edit {0} {1}", DetailEntry.Id, _entityKey)); }
        protected virtual string ExtraFilter() { return null; }
        internal virtual IEnumerable<int> FieldsToRemove() { return Enumerable.Empty<int>(); }
        protected virtual string HelpEntityName() { return EntityName; }
        protected virtual bool GoBackVisible() { return false; }
        protected virtual Uri AreaImageSourceUri() { return null; }
        protected virtual void ExecuteAddToBasket(object obj) { }
        public virtual bool IPDVisible() { return false; }
        public virtual void HideIPD() { }

        /// <summary>Reads the newly selected entity into DetailEntry, or empties it for none.</summary>
        protected virtual void SelectedChanged(long? sid)
        {
            if (sid == null || sid <= 0)
            {
                ClearDetail();
                return;
            }
            DetailEntry.Id = sid;
            DetailEntry.ReRead();
            DetailEntry.DataIsRead();
            CheckDetailView();
            RaisePropertyChanged("DetailEntry");
        }

        protected virtual void ClearDetail()
        {
            DetailEntry.Id = null;
            DetailEntry.NotifyReset();
        }

        /// <summary>The pane's entity changed: nothing to do here; lists with several detail views pick theirs.</summary>
        internal virtual void CheckDetailView() { }

        public virtual void DetailsVisibilityChanged(bool value)
        {
            if (value && DetailEntry.Id.HasValue) DetailEntry.ReRead();
        }

        /// <summary>The engine changed entities of this list: reload the list and the selected one.</summary>
        protected virtual void DataModified()
        {
            var sid = DetailEntry.Id;
            ListDataCache.GetEntityCache(POSService, Schema == null ? SchemaType.Unknown : SchemaHelper.GetEntityType(Schema.Entity)).PurgeCache();
            PopulateLast();
            if (sid.HasValue) NavigateTo(sid.Value);
        }

        protected virtual void Deleted()
        {
            ClearDetail();
            PopulateLast();
        }

        public override void Dispose()
        {
            Overlay.Dispose();
            base.Dispose();
        }
        #endregion
    }
}
