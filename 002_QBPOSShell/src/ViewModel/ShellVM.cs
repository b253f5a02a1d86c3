using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Autofac;
using Intuit.LORVIVIO.BusinessLogic;
using Intuit.LORVIVIO.BusinessLogic.PaymentsAuthInfo;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.Common.AnalyticsLogging;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.WebStorage;
using QBPOSShell.CloudSync;
using QBPOSShell.CloudSync.Authentication;
using QBPOSShell.ViewModel.Ecommerce;
using QBPOSShell.ViewModel.EMV;
using QBPOSShell.ViewModel.OrphanTransaction;
using QBPOSShell.Properties;
using QBPOSShell.Welcome;
using KeyValueStorage = Intuit.LORVIVIO.QBPOSInterop.KeyValueStorage;
using QBPOSShell.PreMFA;
using Intuit.LORVIVIO.QBPOSInterop.ACL;
using Intuit.LORVIVIO.QBPOSInterop.Addons;
using QBPOSShell.Lookup;
using QBPOSShell.ViewModel.AskPermission;
using QBPOSShell.ViewModel.Customers;
using QBPOSShell.ViewModel.Department;
using QBPOSShell.ViewModel.Inventory;
using QBPOSShell.ViewModel.Receiving;
using QBPOSShell.ViewModel.Reports;
using QBPOSShell.ViewModel.Sale;
using QBPOSShell.ViewModel.Shared;
using QBPOSShell.ViewModel.Vendors;
using ZenvoVel.Logging;

namespace QBPOSShell.ViewModel
{
    /// <summary>
    /// The main window's view model: the overlay layers, the progress bar, and the screen shown for
    /// each engine state. The areas add their states to the screen table and their UI commands to
    /// POSCommands.
    /// </summary>
    public class ShellVM : ViewModelBase
    {
        private readonly Logger _logger = new Logger(typeof(ShellVM));
        private readonly IComponentContext _context;
        private readonly POSService _service;
        private readonly POSCommands _commands;
        private readonly Dictionary<string, Func<object>> _stateScreens = new Dictionary<string, Func<object>>();
        private object _stateScreen;
        private object _shownOnOverlay;
        private bool _showProgressBar;
        private string _progressMessageText;

        public ShellVM(IComponentContext context, POSService service, OverlayManager overlay, POSCommands commands)
        {
            _context = context;
            _service = service;
            _commands = commands;
            Overlay = overlay;
            Overlay.Name = "Overlay";
            Overlay.ViewModelChanged += (s, e) => DisposeTakenOff();

            IwtREPLCommand = new DelegatingCommand
            {
                ExecuteRequested = name => _commands.ExecuteReplCommand((string)name),
                CanExecuteRequested = name => _commands.CanExecuteReplCommand((string)name)
            };
            GoInventoryList = new DelegatingCommand { ExecuteRequested = _ => _commands.ExecuteUICommand("Inventory") };
            _commands.RegisterUICommand("LogInOut", new DelegatingCommand { ExecuteRequested = _ => ExecuteLogOutCommand() });
            RegisterListAreas();
            RegisterDocumentAreas();

            _service.StateSub.DistinctUntilChanged().Subscribe(ShowStateScreen);
            TopBar = new TopBarVM(context);
            _service.ConnectionStateChanges.Where(change => change == ConnectionStateChange.Connected).Take(1).ObserveOnDispatcher().Subscribe(_ => CreateHomePage());
            _service.ConnectionStateChanges.Where(change => change == ConnectionStateChange.Login).ObserveOnDispatcher().Subscribe(_ => ShowWelcomeScreenAtLogon());
        }

        public OverlayManager Overlay { get; private set; }

        /// <summary>
        /// The header: store and user name, log out, switch user, override, clock in/out.
        /// </summary>
        public TopBarVM TopBar { get; private set; }

        public OverlayManager DlgOverlay
        {
            get { return Overlay.DlgOverlay; }
        }

        public OverlayManager TopOverlay
        {
            get { return Overlay.TopOverlay; }
        }

        public bool ShowProgressBar
        {
            get { return _showProgressBar; }
            set
            {
                _showProgressBar = value;
                RaisePropertyChanged("ShowProgressBar");
            }
        }

        public string ProgressMessageText
        {
            get { return _progressMessageText; }
            set
            {
                _progressMessageText = value;
                RaisePropertyChanged("ProgressMessageText");
            }
        }

        /// <summary>
        /// Runs an engine command by name ("sale", "setup", …) when the user may run it.
        /// </summary>
        public ICommand IwtREPLCommand { get; private set; }

        public ICommand GoInventoryList { get; private set; }

        public bool NeedsSetupInterview { get; set; }

        /// <summary>
        /// Makes the screen of an engine state: shown on the overlay each time the engine enters
        /// that state, and taken off when the engine is back at its root.
        /// </summary>
        public void RegisterStateScreen(string replState, Func<object> createScreen)
        {
            _stateScreens[replState] = createScreen;
        }

        private void ShowStateScreen(string replState)
        {
            Func<object> createScreen;
            if (_stateScreens.TryGetValue(replState, out createScreen))
            {
                var screen = createScreen();
                // A screen already shown stays as it is (the vendor list showing its own vendor edit).
                if (screen == Overlay.ViewModel)
                    return;
                _logger.Debug("Showing the screen of " + replState);
                DisposeStateScreen();
                Overlay.ShowViewModel(replState, _stateScreen = screen);
            }
            else if (replState == "QBPOS" && _stateScreen != null)
            {
                // Back at the engine's root: the state whose screen is shown has ended.
                if (Overlay.ViewModel == _stateScreen)
                    Overlay.ClearViewModel();
                DisposeStateScreen();
            }
        }

        /// <summary>
        /// A list taken off the overlay answers no more of the engine's inputs and changes; the
        /// state's screen stays until its state ends.
        /// </summary>
        private void DisposeTakenOff()
        {
            var takenOff = _shownOnOverlay as RegionViewModel;
            _shownOnOverlay = Overlay.ViewModel;
            if (takenOff != null && takenOff != _shownOnOverlay && takenOff != _stateScreen)
                takenOff.Dispose();
        }

        /// <summary>An ended state's screen answers no more of the engine's inputs.</summary>
        private void DisposeStateScreen()
        {
            var disposable = _stateScreen as IDisposable;
            if (disposable != null)
                disposable.Dispose();
            _stateScreen = null;
        }

        /// <summary>
        /// Leaves the screen shown for the home page: a switchable screen goes home its own way.
        /// </summary>
        public void GoHome()
        {
            var switchable = Overlay.ViewModel as ISwitchable;
            if (switchable != null)
                switchable.GetGoHomeCommand().Execute(null);
            else
                Overlay.ClearViewModel();
        }

        /// <summary>
        /// Takes the sign-in security prompt off the overlay, e.g. once another user has switched in.
        /// </summary>
        public void RemovePreMFAWindow()
        {
            if (Overlay.ViewModel is PreMFAVM)
                Overlay.ClearViewModel();
        }

        #region Lists
        /// <summary>The list areas, each opening its list on the overlay.</summary>
        private void RegisterListAreas()
        {
            _commands.RegisterUICommand("departments", new DelegatingCommand { ExecuteRequested = _ => Overlay.ShowViewModel("QBPOS", new DepartmentsVM(_context, 0)) });
            _commands.RegisterUICommand("vouchers", new DelegatingCommand { ExecuteRequested = _ => Overlay.ShowViewModel("QBPOS", new ReceiveHistoryVm(_context, 0)) });
            _commands.RegisterUICommand("heldvouchers", new DelegatingCommand { ExecuteRequested = _ => Overlay.ShowViewModel("QBPOS", new HeldVouchersVm(_context, 0)) });
            _commands.RegisterUICommand("customers", new DelegatingCommand { ExecuteRequested = _ => Overlay.ShowViewModel("QBPOS", new CustomersVM(_context, 0)) });
            _commands.RegisterUICommand("Inventory", new DelegatingCommand { ExecuteRequested = _ => Overlay.ShowViewModel("QBPOS", new InventoryItemsVM(_context, 0)) });
            _commands.RegisterUICommand("vendors", new DelegatingCommand { ExecuteRequested = _ => Overlay.ShowViewModel("QBPOS", new VendorsVM(_context, 0)) });
            // The lookups fill once a user has logged in, when the company database is open.
            _service.ConnectionStateChanges.Where(change => change == ConnectionStateChange.Login).Subscribe(_ =>
            {
                _context.Resolve<DepartmentLookup>().LoadData();
                _context.Resolve<VendorLookup>().LoadData();
                _context.Resolve<CustomerLookup>().LoadData();
                _context.Resolve<InventoryLookup>().LoadData();
            });
            // The vendor list shows its own edit on its overlay; elsewhere (the voucher's new vendor) the edit is the screen.
            RegisterStateScreen(@"QBPOS\Vendor", () => (object)(Overlay.ViewModel as VendorsVM) ?? new EntityEditVM(_service, @"QBPOS\Vendor",
                new EditVendorVM(_service, _context.Resolve<AccessControlList>(), _context), _context.Resolve<AddonLoader>()));
            // Likewise the item list shows its own item edit; elsewhere (a document's new item) the edit is the screen.
            RegisterStateScreen(@"QBPOS\InventoryItem", () => (object)(Overlay.ViewModel as InventoryItemsVM) ?? new EntityEditVM(_service, @"QBPOS\InventoryItem",
                new EditInventoryItemVM(_service, _context), _context.Resolve<AddonLoader>()));
        }

        /// <summary>New customer, department, vendor or item (main menu, home page): the area's list with the engine's new entity edit on it.</summary>
        public void ExecuteNewCustomerCommand() { ShowListNew(new CustomersVM(_context, 0)); }
        public void ExecuteNewDepartmentCommand() { ShowListNew(new DepartmentsVM(_context, 0)); }
        public void ExecuteNewVendorCommand() { ShowListNew(new VendorsVM(_context, 0)); }
        public void ExecuteNewInventoryItemCommand() { ShowListNew(new InventoryItemsVM(_context, 0)); }

        void ShowListNew<T>(GeneralListVM<T> list) where T : EntityVM
        {
            Overlay.ShowViewModel("QBPOS", list);
            list.NewCommand.Execute(null);
        }

        /// <summary>Prints a former or held document again: sid, and its area ("Receipt", "HeldVoucher", …).</summary>
        public void ExecuteReprint(string sid, string area)
        {
            _service.REPLCommand(new RootCommand(string.Format("RePrint {0} {1}", sid, area)));
        }
        #endregion

        public void ExecuteLogOutCommand()
        {
            _context.Resolve<POSServiceAppHandler>().Logout();
        }

        /// <summary>
        /// Closes the main window; the app handler asks the engine to exit first.
        /// </summary>
        public void ExecuteExitCommand()
        {
            Application.Current.MainWindow.Close();
        }

        #region Cloud sync and payments

        private CloudSyncWidgetVM _cloudSyncWidget;
        private ICommand _openSyncWidget;
        private bool _isPaymentConnected;
        private bool _isPaymentsWidgetOpen;

        /// <summary>
        /// The cloud sync widget (sync, statistics, MTL upload), one for the shell's life.
        /// </summary>
        public CloudSyncWidgetVM CloudSyncWidget
        {
            get { return _cloudSyncWidget ?? (_cloudSyncWidget = _context.Resolve<CloudSyncWidgetVM>()); }
        }

        /// <summary>
        /// Shows the cloud sync widget on the dialog layer.
        /// </summary>
        public ICommand OpenSyncWidget
        {
            get { return _openSyncWidget ?? (_openSyncWidget = new DelegatingCommand { ExecuteRequested = _ => DlgOverlay.ShowViewModel("", CloudSyncWidget) }); }
        }

        /// <summary>
        /// Cloud sync needs the payments account signed in with a valid realm.
        /// </summary>
        public bool CanSyncToCloud
        {
            get { return IsPaymentConnected; }
        }

        /// <summary>
        /// The company's merchant account is attached to the cloud (Preferences.Merchant).
        /// </summary>
        public bool ConnectedToMerchantAccount { get; set; }

        public bool IsPaymentConnected
        {
            get { return _isPaymentConnected; }
            set
            {
                _isPaymentConnected = value;
                RaisePropertyChanged("IsPaymentConnected");
                RaisePropertyChanged("CanSyncToCloud");
            }
        }

        /// <summary>
        /// The payments widget, shown on the dialog layer while IsPaymentsWidgetOpen; opening it
        /// reads the payments connection again.
        /// </summary>
        public PaymentsWidgetVM PaymentsWidget
        {
            get { return _context.Resolve<PaymentsWidgetVM>(); }
        }

        public bool IsPaymentsWidgetOpen
        {
            get { return _isPaymentsWidgetOpen; }
            set
            {
                _isPaymentsWidgetOpen = value;
                if (value)
                {
                    DlgOverlay.ShowViewModel("", PaymentsWidget);
                    Messenger.SendMessage(new PaymentsMessage());
                }
                else if (DlgOverlay.ViewModel is PaymentsWidgetVM)
                    DlgOverlay.ClearViewModel();
                RaisePropertyChanged("IsPaymentsWidgetOpen");
            }
        }

        /// <summary>
        /// Orphan receipts are run once, on the first payments connection after it is set.
        /// </summary>
        public bool CanRunOrphanTransaction { get; set; } = true;

        /// <summary>
        /// After a payments sign-out: payments are disconnected (which stops cloud sync), and the
        /// sign-out goes to the analytics log.
        /// </summary>
        public void RecordPaymentsSignOutAction()
        {
            IsPaymentConnected = false;
            _context.Resolve<IAnalyticsLogger>().LogInfoAsync((args, result) => _logger.Debug("Sent:" + result),
                NameValuePair.NewPair("appcontext", "PaymentsSignOut"), NameValuePair.NewPair("realmid", _context.Resolve<KeyValueStorage>()["Realm"]));
        }

        /// <summary>
        /// Sets POSRest's payments login for the POS user: the user's own when this workstation is
        /// among the user's, else Sysadmin's, else the stored WebLogin.
        /// </summary>
        public void LoadPaymentsAuthInfo(string posUserName)
        {
            var posRest = _context.Resolve<POSRest>();
            var kvs = _context.Resolve<KeyValueStorage>();
            var logic = _context.Resolve<BusinessLogicProvider>();
            try
            {
                var info = logic.PaymentsAuthInfo.GetPaymentsAuthData(logic.Employee.GetEmployeeDetail(posUserName).SID);
                if (info != null && new WorkStations(info.WSInfo).WS.Any(ws => ws.WSName.ToUpper() == Environment.MachineName.ToUpper()))
                {
                    posRest.POSUserNameForPayments = posUserName;
                    posRest.PaymentsWebLogin = info.WebLogin;
                }
                else
                {
                    info = logic.PaymentsAuthInfo.GetPaymentsAuthData(logic.Employee.GetEmployeeDetail("Sysadmin").SID);
                    posRest.POSUserNameForPayments = "Sysadmin";
                    posRest.PaymentsWebLogin = info != null ? info.WebLogin : kvs["WebLogin"];
                }
                posRest.RealmId = kvs["Realm"];
            }
            catch (Exception e)
            {
                _logger.Error("LoadPaymentsAuthInfo: " + e.Message);
            }
        }

        /// <summary>
        /// Whether this workstation's payments sign-in was migrated to OAuth2.
        /// </summary>
        public bool IsAuthMigrated()
        {
            try
            {
                var info = _context.Resolve<BusinessLogicProvider>().Workstation.GetWorkstationInfo();
                return info != null && info.AuthMigrated != 0;
            }
            catch (Exception e)
            {
                _logger.Error("IsAuthMigrated: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Shows the e-commerce subscription details (the main menu's e-commerce entry).
        /// </summary>
        public void ExecuteEcommerceDiscoveryFlow(object obj)
        {
            DlgOverlay.ShowViewModel("", new EcommerceDiscoveryFlowVM(_context));
        }

        #endregion

        #region Setup interview and welcome

        /// <summary>
        /// The page the next setup interview opens on (the card dialogs ask for the payments page).
        /// </summary>
        public int SetupInterviewPageNumber { get; set; }

        /// <summary>
        /// The screen of the engine's setup state, on the page asked for; the next one opens on the first page.
        /// </summary>
        public object CreateSetupInterview(string replState)
        {
            var setup = new SetupInterviewVM(_context, replState) { CurrentSelectedPage = SetupInterviewPageNumber };
            SetupInterviewPageNumber = 0;
            return setup;
        }

        /// <summary>
        /// Shows the welcome page over the main window until it is closed.
        /// </summary>
        public void ShowWelcomeScreen()
        {
            new WelcomeScreen { Owner = Application.Current.MainWindow, DataContext = new WelcomeScreenVM(_context) }.ShowDialog();
        }

        private void ShowWelcomeScreenAtLogon()
        {
            if (Settings.Default.ShowWelcomeScreen)
                ShowWelcomeScreen();
        }

        /// <summary>
        /// After the engine has run the orphan receipts, the card transactions still left orphaned
        /// are listed to be confirmed or reversed.
        /// </summary>
        public void ShowOrphanTransactions()
        {
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                var orphans = new OrphanTransactionVM(_context);
                if (orphans.GetOrphanTxnCount() > 0)
                    DlgOverlay.ShowViewModel("", orphans);
            }));
        }

        #endregion

        #region Documents
        /// <summary>The sales history and held receipts areas, each opening its list on the overlay.</summary>
        private void RegisterDocumentAreas()
        {
            _commands.RegisterUICommand("Receipts", new DelegatingCommand { ExecuteRequested = _ => Overlay.ShowViewModel("QBPOS", new SalesHistoryVm(_context, 0)) });
            _commands.RegisterUICommand("heldreceipts", new DelegatingCommand { ExecuteRequested = _ => Overlay.ShowViewModel("QBPOS", new HeldReceiptsVm(_context, 0)) });
        }

        /// <summary>
        /// Opens the returns dialog (pick a receipt or take receiptSid, the search prefilled with the
        /// customer's name) over the sale: outside a sale the engine starts one first, since the lines
        /// return into the receipt being made.
        /// </summary>
        public void ExecuteIwtTakeReturnItem(OverlayManager overlay, string receiptSid = null, string name = null)
        {
            if (Overlay.ViewModel is SaleVM)
                overlay.ShowViewModel(SaleVM.SaleREPLState, new TakeReturnItemVM(_context, overlay, receiptSid, name));
            else
                _service.REPLCommand(new RootCommand("sale")).OnSuccess().ObserveOnDispatcher()
                    .Subscribe(_ => DlgOverlay.ShowViewModel(SaleVM.SaleREPLState, new TakeReturnItemVM(_context, DlgOverlay, receiptSid, name)));
        }
        #endregion

        #region Home page and menus

        /// <summary>The main and help menus (also the reports and "I want to" menus).</summary>
        public MainMenuVM MainMenuVM { get; private set; }

        /// <summary>The home page's widget: getting started, the reports or the navigator.</summary>
        public HomePageWidgetVM HomePage { get; private set; }

        public StickyNotesVM StickyNotes { get; private set; }

        public ReportsWidgetVM ReportsWidget { get; private set; }

        /// <summary>The open and traced areas of the Ctrl+Tab switcher and the Windows menu.</summary>
        public SwitchToVM SwitchTo { get; private set; }

        public ICommand CtrlTabCommand { get; private set; }

        /// <summary>The EMV menu's PIN pad update: the pad's EMV debit data updated or refreshed.</summary>
        public ICommand UpdatePinPadCommand { get; private set; }

        /// <summary>Shows the technical support menu in the help menu.</summary>
        public ICommand ShowSupportMenuCommand { get; private set; }

        /// <summary>
        /// Made once the engine is connected, since the menus and the navigator query it as they are made.
        /// </summary>
        private void CreateHomePage()
        {
            var acl = _context.Resolve<AccessControlList>();
            MainMenuVM = new MainMenuVM(_context, Overlay);
            SwitchTo = new SwitchToVM(_context, new NavigationTracePOSStorage(_service));
            MainMenuVM.SwitchMenu = SwitchTo;
            HomePage = new HomePageWidgetVM(_context, acl, MainMenuVM);
            StickyNotes = new StickyNotesVM(_context, true);
            ReportsWidget = new ReportsWidgetVM(_context, acl);
            CtrlTabCommand = new DelegatingCommand { ExecuteRequested = _ => SwitchToNext() };
            UpdatePinPadCommand = new DelegatingCommand { ExecuteRequested = _ => DlgOverlay.ShowViewModel("", new UpdatePinPadVM(_context, DlgOverlay)) };
            ShowSupportMenuCommand = new DelegatingCommand { ExecuteRequested = _ => MainMenuVM.IsTechSupportMenuVisible = true };
            Messenger.WhenMessage<ViewOpened>().ObserveOnDispatcher().Subscribe(opened => SwitchTo.ViewOpened(opened.Area));
            Messenger.WhenMessage<InProgressChanged>().ObserveOnDispatcher().Subscribe(changed =>
            {
                SwitchTo.PopulateSwitchToCommands();
                var next = changed.SwitchToNextWindow ? SwitchTo.NextSwitchToCommand : null;
                if (next != null)
                    next.TargetCommand.Execute(next);
            });
            _service.WhenDataAvailable.DistinctUntilChanged().ObserveOnDispatcher().Subscribe(available =>
            {
                if (!available)
                {
                    StickyNotes.Disconnected();
                    ReportsWidget.Disconnected();
                    return;
                }
                MainMenuVM.LoadReports();
                MainMenuVM.Connected();
                StickyNotes.Connected();
                ReportsWidget.Connected();
                Task.Run(() => MainMenuVM.setBatchCloseHr(true));
            });
            var prefs = _context.Resolve<Preferences>();
            prefs.WhenLoaded.Where(_ => string.IsNullOrEmpty(prefs.General.ShareData)).Take(1).ObserveOnDispatcher()
                .Subscribe(_ => DlgOverlay.ShowViewModel("", new AskPermissionForUserStudyVM(_service, false)));
            QuickFind = new QuickFind(_service, _commands);
            QuickFind.UseDefaultHelpFile();
            QuickFind.TextToSearch = string.Empty;
            QuickFind.AreaEvent += (sender, area) => RaisePropertyChanged("QuickFindHits");
            RaisePropertyChanged("");
        }

        /// <summary>The home page's quick find: customers, items, receipts, help topics and commands matching the typed text.</summary>
        public QuickFind QuickFind { get; private set; }

        public IEnumerable<object> QuickFindHits
        {
            get { return QuickFind.AreaResults.SelectMany(area => area.Results).ToList(); }
        }

        /// <summary>
        /// Opens what the quick find found: runs the command, shows the help topic, opens the record
        /// in its list, or for "see more" the area's list searching for the text (the help file for help).
        /// </summary>
        public object QuickFindSelected
        {
            get { return null; }
            set
            {
                var found = value as CommandEntity;
                var topic = value as TopicEntry;
                var record = value as ServiceData;
                var more = value as SeeMoreResults;
                if (found != null)
                    found.Command.Execute(null);
                else if (topic != null)
                    QuickFind.HtmlHelp(IntPtr.Zero, QuickFind.HelpFile + "::" + topic.Url, 0, 0);
                else if (record != null)
                    Overlay.ShowViewModel("QBPOS", record.SchemaType == SchemaType.Customer ? new CustomersVM(_context, record.Id.Value)
                        : record.SchemaType == SchemaType.Item ? new InventoryItemsVM(_context, record.Id.Value) : (object)new SalesHistoryVm(_context, record.Id.Value));
                else if (more != null && more.Area == QuickFind.HelpArea)
                    QuickFind.HtmlHelp(IntPtr.Zero, QuickFind.HelpFile, 0, 0);
                else if (more != null)
                    Overlay.ShowViewModel("QBPOS", more.Area == QuickFind.CustomerArea ? new CustomersVM(_context, more.SearchText)
                        : more.Area == QuickFind.InventoryArea ? new InventoryItemsVM(_context, more.SearchText) : (object)new SalesHistoryVm(_context, more.SearchText));
            }
        }

        /// <summary>
        /// Ctrl+Tab: picks an open or traced area in the switcher and reopens it.
        /// </summary>
        private void SwitchToNext()
        {
            var switchable = Overlay.ViewModel as ISwitchable;
            var next = SwitchTo.GetNextMRUSwitchToCommand(switchable == null ? "Home" : switchable.GetTraceArea());
            if (next != null)
                next.TargetCommand.Execute(next);
        }

        #endregion
    }
}
