using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.ACL;
using Intuit.LORVIVIO.QBPOSInterop.Addons;
using QBPOSShell.Lookup;
using QBPOSShell.ViewModel.Department;
using QBPOSShell.ViewModel.Receiving;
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
        private bool _showProgressBar;
        private string _progressMessageText;

        public ShellVM(IComponentContext context, POSService service, OverlayManager overlay, POSCommands commands)
        {
            _context = context;
            _service = service;
            _commands = commands;
            Overlay = overlay;
            Overlay.Name = "Overlay";

            IwtREPLCommand = new DelegatingCommand
            {
                ExecuteRequested = name => _commands.ExecuteReplCommand((string)name),
                CanExecuteRequested = name => _commands.CanExecuteReplCommand((string)name)
            };
            GoInventoryList = new DelegatingCommand { ExecuteRequested = _ => _commands.ExecuteUICommand("Inventory") };
            _commands.RegisterUICommand("LogInOut", new DelegatingCommand { ExecuteRequested = _ => ExecuteLogOutCommand() });
            RegisterListAreas();

            _service.StateSub.Subscribe(ShowStateScreen);
        }

        public OverlayManager Overlay { get; private set; }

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
        /// that state.
        /// </summary>
        public void RegisterStateScreen(string replState, Func<object> createScreen)
        {
            _stateScreens[replState] = createScreen;
        }

        private void ShowStateScreen(string replState)
        {
            Func<object> createScreen;
            if (!_stateScreens.TryGetValue(replState, out createScreen))
                return;
            _logger.Debug("Showing the screen of " + replState);
            Overlay.ShowViewModel(replState, createScreen());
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

        #region Lists
        /// <summary>The list areas, each opening its list on the overlay.</summary>
        private void RegisterListAreas()
        {
            _commands.RegisterUICommand("departments", new DelegatingCommand { ExecuteRequested = _ => Overlay.ShowViewModel("QBPOS", new DepartmentsVM(_context, 0)) });
            _commands.RegisterUICommand("vouchers", new DelegatingCommand { ExecuteRequested = _ => Overlay.ShowViewModel("QBPOS", new ReceiveHistoryVm(_context, 0)) });
            _commands.RegisterUICommand("heldvouchers", new DelegatingCommand { ExecuteRequested = _ => Overlay.ShowViewModel("QBPOS", new HeldVouchersVm(_context, 0)) });
            // The lookups fill once a user has logged in, when the company database is open.
            _service.ConnectionStateChanges.Where(change => change == ConnectionStateChange.Login).Subscribe(_ =>
            {
                _context.Resolve<DepartmentLookup>().LoadData();
                _context.Resolve<VendorLookup>().LoadData();
                _context.Resolve<CustomerLookup>().LoadData();
                _context.Resolve<InventoryLookup>().LoadData();
            });
            RegisterStateScreen(@"QBPOS\Vendor", () => new EntityEditVM(_service, @"QBPOS\Vendor",
                new EditVendorVM(_service, _context.Resolve<AccessControlList>(), _context), _context.Resolve<AddonLoader>()));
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
    }
}
