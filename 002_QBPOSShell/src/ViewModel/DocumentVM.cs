using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using System.Windows.Media;
using Autofac;
using Intuit.LORVIVIO.AddonContracts;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.ACL;
using Intuit.LORVIVIO.QBPOSInterop.Addons;
using QBPOSShell.Lookup;
using QBPOSShell.Utils;
using QBPOSShell.ViewModel.Basket;
using QBPOSShell.ViewModel.Sale;
using QBPOSShell.ViewModel.Shared;

namespace QBPOSShell.ViewModel
{
    /// <summary>
    /// The screen of the document the engine keeps open in a state (the receipt in QBPOS\Sale, the
    /// voucher in QBPOS\Voucher): the engine's current record and its lines, reread each time the
    /// engine comes back to the state; the item find box, quick pick, side buttons, hold and print.
    /// </summary>
    public abstract class DocumentVM<T> : RegionViewModel, IREPLState, IFieldLabels where T : DocItemVM
    {
        readonly Subject<Unit> _whenReloaded = new Subject<Unit>();
        readonly AddonLoader _addons;
        SideCommands _sideCommands;
        QuickItemPickVM _quickPick;

        protected DocumentVM(IComponentContext context, SchemaType schemaType)
        {
            Context = context;
            SchemaType = schemaType;
            POSService = context.Resolve<POSService>();
            Preferences = context.Resolve<Preferences>();
            Acl = context.Resolve<AccessControlList>();
            POSCommands = context.Resolve<POSCommands>();
            var shell = context.Resolve<ShellVM>();
            TopBar = shell.TopBar;
            DlgOverlay = shell.DlgOverlay;
            Reactive = new ReactiveVM(GetType().Name);
            Data = new ServiceData(null, SchemaHelper.GetEntitySchema(POSService, schemaType), POSService);
            Data.ReRead();
            _addons = context.Resolve<AddonLoader>();
            ScanHandlers = _addons.GetScanHandlers(schemaType == SchemaType.Voucher ? POSArea.Voucher : POSArea.Receipt);
            ScanHandlers.AddToDisposer(this);
            // "List Select" picks items from the item list into the basket of this document.
            var listSelect = new DelegatingCommand
            {
                ExecuteRequested = _ => { Messenger.HoldMessage(BasketTargetMessage()); POSCommands.ExecuteUICommand("Inventory"); }
            };
            FindItem = new FindItemVM(Preferences, Acl, context.Resolve<InventoryLookup>(), POSService, this, listSelect) { ScanHandler = ScanHandlers.GetHandler(POSScanType.Item) };
            QuickPickCommand = new SideCommand { Caption = "Quick Pick", ID = "QuickPick", Command = new DelegatingCommand { ExecuteRequested = _ => QuickPick.Toggle() } };
            NewInventoryItem = new DelegatingCommand
            {
                ExecuteRequested = _ => { IsPinned = true; POSService.REPLCommand(REPLState, "newinventory"); },
                CanExecuteRequested = _ => Acl.Scl[42]
            };
            MakeSpecialOrderItem = new DelegatingCommand { ExecuteRequested = _ => POSCommands.ExecuteShowModalCommand("NewSpecialOrderItem") };
            PrintDocument = new DelegatingCommand { ExecuteRequested = _ => POSService.REPLCommand(REPLState, "save"), CanExecuteRequested = CanExecutePrintDocument };
            HoldDocument = new DelegatingCommand { ExecuteRequested = ExecuteHoldDocument, CanExecuteRequested = _ => HoldSecID == 0 || Acl.Scl[HoldSecID] };
            CancelDocument = new DelegatingCommand { ExecuteRequested = _ => POSService.REPLCommand(REPLState, "close") };
            IPDInterceptCommand = new DelegatingCommand { ExecuteRequested = link => POSCommands.ExecuteReplCommand((string)link) };

            POSService.StateSub.Where(state => state == REPLState).ObserveOnDispatcher().Subscribe(_ => UpdateDocument()).AddToDisposer(this);
            // The line buttons of the item grid.
            Reactive.Commands.Where(cmd => cmd.Command == DocumentItemCommands.Edit).Subscribe(EditDocItem).AddToDisposer(this);
            Reactive.Commands.Where(cmd => cmd.Command == DocumentItemCommands.ChooseUOM)
                .Subscribe(cmd => DlgOverlay.EditDocItem(REPLState, new EditItemUOMVM((T)cmd.Parameter, POSService), "")).AddToDisposer(this);
            Reactive.Commands.Where(cmd => cmd.Command == DocumentItemCommands.QtyPlus).Subscribe(cmd => ((T)cmd.Parameter).Qty += 1).AddToDisposer(this);
            Reactive.Commands.Where(cmd => cmd.Command == DocumentItemCommands.QtyMinus).Subscribe(cmd => ((T)cmd.Parameter).Qty -= 1).AddToDisposer(this);
            Reactive.Commands.Where(cmd => cmd.Command == DocumentItemCommands.FlipQty).Subscribe(cmd => ((T)cmd.Parameter).Qty *= -1).AddToDisposer(this);
            Reactive.Commands.Where(cmd => cmd.Command == DocumentItemCommands.RemoveItem).Subscribe(cmd =>
            {
                var item = (T)cmd.Parameter;
                item.IsInvalid = true;
                POSService.REPLCommand(REPLState, "deleteitem " + item.NaturalPos);
            }).AddToDisposer(this);
        }

        public IComponentContext Context { get; private set; }
        public SchemaType SchemaType { get; private set; }
        public POSService POSService { get; private set; }
        public Preferences Preferences { get; private set; }
        public AccessControlList Acl { get; private set; }
        public POSCommands POSCommands { get; private set; }
        public TopBarVM TopBar { get; private set; }
        public OverlayManager DlgOverlay { get; private set; }
        public ReactiveVM Reactive { get; private set; }

        /// <summary>The engine's current document of the state.</summary>
        public ServiceData Data { get; private set; }
        public long DataSID { get { return Data.Id ?? Convert.ToInt64(Data.GetFieldValue("SID") ?? 0L); } }
        public string REPLState { get; protected set; }
        /// <summary>The engine command that opens the document (e.g. "Sale").</summary>
        public string StateCommand { get; protected set; }
        public string EntityName { get; protected set; }
        public string SideButtonsAreaName { get; protected set; }
        public string TraceArea { get; protected set; }
        public string TraceCaption { get; protected set; }
        /// <summary>The security right to hold the document (0: none asked).</summary>
        public int HoldSecID { get; protected set; }
        public int BottomIPDId { get; protected set; }
        public int BottomIPDLearnMoreID { get; protected set; }
        public int BottomIPDInterceptUrlid { get; protected set; }
        public ImageSource AreaImageSource { get; protected set; }

        public DocItemsVM<T> DocItemsVM { get; protected set; }
        /// <summary>The add-ons' scan handlers of the document's area.</summary>
        public ScanHandlersContainer ScanHandlers { get; private set; }
        public FindItemVM FindItem { get; private set; }
        /// <summary>The quick-pick panel, made on first use (REPLState is the subclass's).</summary>
        public QuickItemPickVM QuickPick { get { return _quickPick ?? (_quickPick = new QuickItemPickVM(Context, DlgOverlay, REPLState)); } }
        public IDesignableCommand QuickPickCommand { get; private set; }
        public ListCustomizer Customizer { get; protected set; }
        public SideCommands SideCommands
        {
            get { return _sideCommands; }
            protected set { _sideCommands = value; RaisePropertyChanged("SideCommands"); }
        }

        public DelegatingCommand NewInventoryItem { get; private set; }
        public DelegatingCommand MakeSpecialOrderItem { get; private set; }
        public DelegatingCommand PrintDocument { get; private set; }
        public DelegatingCommand HoldDocument { get; private set; }
        public DelegatingCommand CancelDocument { get; private set; }
        public ICommand IPDInterceptCommand { get; private set; }

        /// <summary>Ticks after each reload of the document, once its parts are updated.</summary>
        public IObservable<Unit> WhenDocumentReloaded { get { return _whenReloaded; } }

        /// <summary>The caption of the notes side button, with the count of the document's notes.</summary>
        public string NotesLabel
        {
            get
            {
                var count = Convert.ToInt32(Data.GetFieldValue("NotesCount") ?? 0);
                return count > 0 ? string.Format("Notes ({0})", count) : "Notes";
            }
        }

        /// <summary>Quantities of the lines sold and returned, and the number of those lines.</summary>
        public double TotalItems { get { return Lines(false).Sum(i => i.Qty); } }
        public double TotalReturnItems { get { return -Lines(true).Sum(i => i.Qty); } }
        public int TotalNoItems { get { return Lines(false).Count(); } }
        public int TotalNoReturnItems { get { return Lines(true).Count(); } }

        IEnumerable<T> Lines(bool returns)
        {
            return DocItemsVM == null ? Enumerable.Empty<T>() : DocItemsVM.Items.Where(i => !i.IsGroupItem && i.IsReturnItem == returns);
        }

        /// <summary>The trace of this screen, for the navigation history, before switching away.</summary>
        public IObservable<NavTrace> SwitchTrace
        {
            get
            {
                return Observable.Return(new NavTrace
                {
                    Area = TraceArea, Caption = TraceCaption, RefSID = DataSID, When = DateTime.Now, navTraceType = NavigationTraceType.MemoryTrace
                });
            }
        }

        /// <summary>Rereads the document and its lines and updates the parts shown with them; takes a basket checked out into it.</summary>
        public void UpdateDocument()
        {
            Data.ReRead();
            if (DocItemsVM != null)
                DocItemsVM.RefreshItems();
            UpdateDocumentParts();
            _addons.AddonChangeObserver.OnNext(AddonAdapterFactory()());
            RaisePropertyChanged(string.Empty);
            _whenReloaded.OnNext(Unit.Default);
            TakeCheckout();
        }

        /// <summary>
        /// A basket checked out into a document of this kind, once the engine is in the document's
        /// state (this screen made for it, by the UpdateDocument call in its constructor, or
        /// kept under the list when the state stayed): its items
        /// go into the document through the engine ("additem SID:Qty/Money,…"), then the basket is
        /// emptied and the screen shows again if the list is still over it. An empty basket only
        /// returns here.
        /// </summary>
        void TakeCheckout()
        {
            var checkout = Messenger.RetrieveMessage<CheckoutMessage>();
            if (checkout == null || checkout.Data.Target != BasketManager.SchemaToTarget(SchemaType))
                return;
            var overlay = Context.Resolve<ShellVM>().Overlay;
            (checkout.Data.Count() == 0 ? Observable.Return<REPLCommandProgress>(null)
                : POSService.REPLCommand(new AddItemCommand(REPLState, checkout.Data.CommandString)).OnSuccess())
                .ObserveOnDispatcher().Subscribe(_ =>
                {
                    checkout.Data.Clear();
                    if (overlay.ViewModel != this)
                        overlay.ShowViewModel(REPLState, this);
                });
        }

        /// <summary>The caption the engine's schema gives a line field (or a document field), the item grids' headers.</summary>
        public string FieldLabel(string fieldName)
        {
            var items = Data.ScopeSchema.GetScopeByName("ItemList") as ServiceScope;
            var field = (items == null ? null : items.GetServiceFieldByName(fieldName)) ?? Data.ScopeSchema.GetServiceFieldByName(fieldName);
            return field == null ? fieldName : field.Caption;
        }

        /// <summary>The side buttons add-ons give this area.</summary>
        protected IEnumerable<IDesignableCommand> AddonSideButtons(POSArea area)
        {
            var points = _addons.GetAccessPoints(POSAccessPoint.SideButton, area);
            points.AddToDisposer(this);
            return points.Commands ?? Enumerable.Empty<IDesignableCommand>();
        }

        /// <summary>Visible while the engine's visibility list grants the path, e.g. "ShowModal/payout".</summary>
        protected Func<bool> AclVisibility(string path)
        {
            return () => Acl.Vcl["feature/" + path] == System.Windows.Visibility.Visible;
        }

        /// <summary>Visible while the document's field is.</summary>
        protected Func<bool> FclVisibility(string field)
        {
            return () => !Data.Attributes[field, "IsHidden"];
        }

        /// <summary>A modified document is put on hold; otherwise the held documents are shown.</summary>
        void ExecuteHoldDocument(object obj)
        {
            if (Data.IsModified)
                POSService.REPLCommand(REPLState, "hold");
            else
                CallForHeldDocuments();
        }

        internal abstract bool IsCost();

        /// <summary>The basket's target for items checked out into this document.</summary>
        internal virtual BasketTargetMessage BasketTargetMessage()
        {
            return new BasketTargetMessage(BasketManager.SchemaToTarget(SchemaType), DataSID, IsCost(), null);
        }

        /// <summary>Opens the edit dialog of the line (the command's parameter).</summary>
        protected virtual void EditDocItem(ExecutedRoutedEventArgs cmd)
        {
            DlgOverlay.EditDocItem(REPLState, (T)cmd.Parameter);
        }

        protected abstract void CallForHeldDocuments();
        protected abstract bool CanExecutePrintDocument(object arg);
        protected virtual void UpdateDocumentParts() { }
        protected abstract Func<DocumentAddonAdapter<T>> AddonAdapterFactory();
        public virtual bool BottomIPDVisible() { return false; }
        public virtual void HideBottomIPD() { }

        public override void Dispose()
        {
            base.Dispose();
            if (DocItemsVM != null)
                DocItemsVM.Dispose();
            FindItem.Dispose();
        }
    }
}
