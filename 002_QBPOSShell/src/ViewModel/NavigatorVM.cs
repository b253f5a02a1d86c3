/*
 * Builds the home-page navigator's bindable commands and visibility flags on top of POS services
 * resolved from the Autofac container. Most commands pass a string command name to the matching
 * POSCommands execute and can-execute pair, while a few go to ShellVM or open view models in
 * overlays. The constructor wires service, preference and message streams to blanket
 * property-change notifications or to a command requery. It also copies the Stats count streams
 * into bindable counters. When the license edition changes, two IPD documents are read over REST
 * to set the learn-more URL and possibly show a startup message.
 */
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using System;
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using QBPOSShell.Utils;
using QBPOSShell.View.HomePage.Navigator;
using QBPOSShell.ViewModel.Receiving;
using QBPOSShell.ViewModel.Sale;
using QBPOSShell.ViewModel.Shared;
using Intuit.LORVIVIO.QBPOSInterop.ACL;

namespace QBPOSShell.ViewModel
{
	/// <summary>
	/// Most accessibility properties are computed on read, so they change in the UI only after
	/// RaisePropertyChanged(string.Empty) fires from the preference or connection handlers.
	/// </summary>
	public class NavigatorVM : RegionViewModel
	{
		private readonly IComponentContext _context;
		private readonly POSCommands _posCommands;
		private readonly Preferences _preferences;
		private readonly POSService _posService;
		private bool _isGuideMeMode;
		/// <summary>
		/// Backing fields for counters that are written only by the Stats subscriptions set up in
		/// the constructor.
		/// </summary>
		private int _salesOrdersCount;
		private int _heldReceiptsCount;
		private int _purchaseOrdersCount;
		private int _heldVouchersCount;
		private int _clockedInEmployeeCount;

		/// <summary>
		/// The held receipt and held voucher can-execute checks read CustomerNavigator and
		/// PurchasingNavigator, which are assigned only near the end of this constructor.
		/// </summary>
		public NavigatorVM(IComponentContext context, MainMenuVM mainMenu)
		{
			_context = context;
			MainMenu = mainMenu;
			// Get the Access control object to find the current access to the QBPOS
			this.Acl = _context.Resolve<AccessControlList>();
			_preferences = context.Resolve<Preferences>();
			_posCommands = context.Resolve<POSCommands>();
			_posService = context.Resolve<POSService>();
			// The REPL, ShowModal and UI commands cast their parameter to string, so a non-string
			// parameter throws InvalidCastException while null passes through.
			this.NavigatorREPLCommand = new DelegatingCommand
			{
				ExecuteRequested = ExecuteNavigatorREPLCommand,
				CanExecuteRequested = CanExecuteNavigatorREPLCommand,
			};
			this.NavigatorShowModalCommand = new DelegatingCommand
			{
				ExecuteRequested = ExecuteNavigatorShowModalCommand,
				CanExecuteRequested = CanExecuteNavigatorShowModalCommand,
			};
			this.NavigatorUICommand = new DelegatingCommand
			{
				ExecuteRequested = ExecuteNavigatorUICommand,
				CanExecuteRequested = CanExecuteNavigatorUICommand,
			};
			this.NavigatorNewItemCommand = new DelegatingCommand
			{
				ExecuteRequested = ExecuteNavigatorNewItemCommand,
				CanExecuteRequested = CanExecuteNavigatorNewItemCommand,
			};
			this.ShowHeldVoucherCommand = new DelegatingCommand
			{
				ExecuteRequested = ExecuteShowHeldVoucherCommand,
				CanExecuteRequested = CanExecuteShowHeldVoucherCommand,
			};
			this.ShowHeldReceiptCommand = new DelegatingCommand
			{
				ExecuteRequested = ExecuteShowHeldReceiptCommand,
				CanExecuteRequested = CanExecuteShowHeldReceiptCommand,
			};
			// LearnMore and SaleItems set only ExecuteRequested.
			this.LearnMore = new DelegatingCommand
			{
				ExecuteRequested = ExecuteLearnMoreCommand
			};
			this.SaleItems = new DelegatingCommand
			{
				ExecuteRequested = ExecuteSaleItems
			};
			this.ReceiveItems = new DelegatingCommand
			{
				ExecuteRequested = ExecuteReceiveItems,
				CanExecuteRequested = CanExecuteReceiveItems
			};
			this.ItemList = new DelegatingCommand
			{
				ExecuteRequested = ExecuteItemList,
				CanExecuteRequested = CanExecuteItemList
			};

			this.SetupMultistore = new DelegatingCommand
			{
				ExecuteRequested = ExecuteSetupMultistore,
				CanExecuteRequested = CanExecuteSetupMultistore
			};
			this.SetupPreferences = new DelegatingCommand
			{
				ExecuteRequested = ExecuteSetupPreferences,
				CanExecuteRequested = CanExecuteSetupPreferences
			};
			this.AddItem = new DelegatingCommand
			{
				ExecuteRequested = ExecuteAddItem,
				CanExecuteRequested = CanExecuteAddItem
			};
			this.MerchantCenterCommand = new DelegatingCommand
			{
				ExecuteRequested = ExecuteMerchantCenter,
				CanExecuteRequested = CanExecuteMerchantCenter
			};
			// Reuses NavigatorShowModalCommand for both checks, so its parameter must be a modal
			// command name.
			this.NavigatorShowOrdersCommand = new DelegatingCommand
			{
				ExecuteRequested = ExecuteShowOrders,
				CanExecuteRequested = CanExecuteShowOrders
			};
			this.ShowWelcomeScreenCommand = new DelegatingCommand
			{
				ExecuteRequested = ExecuteShowWelcomeScreen,
				CanExecuteRequested = CanExecuteShowWelcomeScreen
			};
			// Register all changes to the preferences that need to hide or 
			// disable the features
			_posService.ConnectionStateChanges.Subscribe(UpdateProperties);
			// No property tracks data availability here, so DoDataAvailable forces WPF to
			// re-evaluate every CanExecute, since many checks depend on DataAvailable.
			_posService.WhenDataAvailable.Subscribe((y => DoDataAvailable()));
			_preferences.WhenLoaded.Subscribe(UpdatePreferences);
			// DistinctUntilChanged on the edition makes DoReadIPD run on the first load and after
			// that only when a reload brings a different edition, so same-edition reloads do not
			// show the startup message again.
			_preferences.WhenLoaded.Select(_ => _preferences.License.Edition).DistinctUntilChanged()
				.Subscribe(_ => DoReadIPD());
			// The cloud-realm message only re-notifies IsConnectedToMAS, whose value is read from
			// preferences, and this subscription is tied to this instance's disposer.
			Messenger.WhenMessage<CloudRealmInvalidatedMessage>()
				.Subscribe(_ => ConnectedtoCloud()).AddToDisposer(this);

			Stats = new Stats(_posService);
			CustomerNavigator = new CustomerNavigatorVM(this);
			PurchasingNavigator = new PurchasingNavigatorVM(this);
			EmployeeNavigator = new EmployeeNavigatorVM(this);
			POSNavigator = new POSNavigatorVM(this);

			// Each pushed count is assigned and raises a change notification, even when it equals
			// the current value.
			Stats.SalesOrdersCount.Subscribe(x => SalesOrdersCount = x);
			Stats.HeldReceiptsCount.Subscribe(x => HeldReceiptsCount = x);
			Stats.PurchaseOrdersCount.Subscribe(x => PurchaseOrdersCount = x);
			Stats.HeldVouchersCount.Subscribe(x => HeldVouchersCount = x);
			Stats.ClockedInEmployeeCount.Subscribe(x => ClockedInEmployeeCount = x);
		}

		/// <summary>
		/// Merchant center is enabled only with data available, and executing it sends the
		/// "MASService" REPL command.
		/// </summary>
		private bool CanExecuteMerchantCenter(object arg)
		{
			return IsDataAvailable;
		}

		/// <summary>
		/// Not cached; it asks the main menu's UI command on every read, so it refreshes on the
		/// blanket property-change notifications.
		/// </summary>
		public bool HeldVouchersIsAvailable
		{
			get { return MainMenu.MainMenu_UICommand.CanExecute("heldVouchers"); }
		}

		private static void DoDataAvailable()
		{
			// Makes CommandManager raise RequerySuggested so bound controls call CanExecute again.
			CommandManager.InvalidateRequerySuggested();
		}

		private bool CanExecuteShowWelcomeScreen(object arg)
		{
			// Disabled without data or under a practice license.
			return _posService.DataAvailable && !_preferences.License.Practice;
		}

		private void ExecuteShowWelcomeScreen(object obj)
		{
			this._context.Resolve<ShellVM>().ShowWelcomeScreen();
		}

		private void ExecuteShowOrders(object obj)
		{
			// IsPopupClosed has no notifying setter, so it is raised here to make bindings re-read
			// its current value after the modal opens.
			NavigatorShowModalCommand.Execute(obj);
			RaisePropertyChanged("IsPopupClosed");
		}

		private bool CanExecuteShowOrders(object arg)
		{
			return NavigatorShowModalCommand.CanExecute(arg);
		}

		private void ExecuteMerchantCenter(object obj)
		{
			_posService.REPLCommand("MASService");
		}

		private void ConnectedtoCloud()
		{
			RaisePropertyChanged("IsConnectedToMAS");
		}

		public bool IsConnectedToMAS
		{
			get { return _preferences.Merchant.AttachedToCloud; }
		}

		private void ExecuteShowHeldReceiptCommand(object obj)
		{
			// Only a boxed long is taken as the SID; a boxed int such as 5, a string or null all
			// yield 0.
			long sid = (obj is long ? (long)obj : 0L);
			this.MainMenu.ShellOverlay.ShowViewModel("QBPOS", new HeldReceiptsVm(_context, sid));
		}

		private bool CanExecuteShowHeldReceiptCommand(object arg)
		{
			// A zero OldestHeldReceiptSID disables the command whatever the permission says.
			return (CustomerNavigator.OldestHeldReceiptSID != 0 && _posCommands.CanExecuteCommand("heldreceipts", ""));
		}

		private void ExecuteShowHeldVoucherCommand(object obj)
		{
			long sid = (obj is long ? (long)obj : 0L);
			this.MainMenu.ShellOverlay.ShowViewModel("QBPOS", new HeldVouchersVm(_context, sid));
		}		

		private bool CanExecuteShowHeldVoucherCommand(object arg)
		{
			// Same rule as held receipts, using the purchasing navigator's oldest held voucher SID
			// and the "heldvouchers" permission.
			return (PurchasingNavigator.OldestHeldVoucherSID != 0 && _posCommands.CanExecuteCommand("heldvouchers", ""));
		}

		public Stats Stats { get; private set; }

		public CustomerNavigatorVM CustomerNavigator { get; private set; }
		public PurchasingNavigatorVM PurchasingNavigator { get; private set; }
		public EmployeeNavigatorVM EmployeeNavigator { get; private set; }
		public POSNavigatorVM POSNavigator { get; private set; }

		public MainMenuVM MainMenu { get; private set; }

		/// <summary>
		/// Setting this raises no notification; ExecuteShowOrders raises it explicitly.
		/// </summary>
		public bool IsPopupClosed { get; set; }

		public bool IsGuideMeMode
		{
			get { return _isGuideMeMode; }
			set
			{
				_isGuideMeMode =value;
				RaisePropertyChanged("IsGuideMeMode");
			}
		}

		public int SalesOrdersCount
		{
			get { return _salesOrdersCount; }
			set
			{
				_salesOrdersCount = value;
				RaisePropertyChanged("SalesOrdersCount");
			}
		}

		public int HeldReceiptsCount
		{
			get { return _heldReceiptsCount; }
			set
			{
				_heldReceiptsCount = value;
				RaisePropertyChanged("HeldReceiptsCount");
			}
		}

		public int PurchaseOrdersCount
		{
			get { return _purchaseOrdersCount; }
			set
			{
				_purchaseOrdersCount = value;
				RaisePropertyChanged("PurchaseOrdersCount");
			}
		}

		public int HeldVouchersCount
		{
			get { return _heldVouchersCount; }
			set
			{
				_heldVouchersCount = value;
				RaisePropertyChanged("HeldVouchersCount");
			}
		}

		public int ClockedInEmployeeCount
		{
			get { return _clockedInEmployeeCount; }
			set
			{
				_clockedInEmployeeCount = value;
				RaisePropertyChanged("ClockedInEmployeeCount");
			}
		}

		private bool CanExecuteItemList(object arg)
		{
			// The item list is the "Inventory" UI command, for both the check and the execution.
			return _posCommands.CanExecuteUICommand("Inventory");
		}

		private void ExecuteItemList(object obj)
		{
			_posCommands.ExecuteUICommand("Inventory");
		}

		private void ExecuteAddItem(object obj)
		{
			// Permission is checked through the "NewItem" REPL command, but execution goes through
			// ShellVM rather than POSCommands.
			this._context.Resolve<ShellVM>().ExecuteNewInventoryItemCommand();
			
		}

		private bool CanExecuteAddItem(object arg)
		{
			return _posCommands.CanExecuteReplCommand("NewItem");
		}

		private void ExecuteSetupPreferences(object obj)
		{
			_posCommands.ExecuteShowModalCommand("prefs");
		}

		private bool CanExecuteSetupPreferences(object arg)
		{
			return _posCommands.CanExecuteShowModalCommand("Prefs");
		}

		private void ExecuteSetupMultistore(object obj)
		{
			// Multistore setup opens the "storeExchangeCenter" modal.
			_posCommands.ExecuteShowModalCommand("storeExchangeCenter");
		}

		private bool CanExecuteSetupMultistore(object arg)
		{
			return _posCommands.CanExecuteShowModalCommand("storeExchangeCenter");
		}
		private void ExecuteReceiveItems(object obj)
		{
			// Receiving opens a new voucher through the "newvoucher" REPL command.
			_posCommands.ExecuteReplCommand("newvoucher");
		}

		private bool CanExecuteReceiveItems(object arg)
		{
			return _posCommands.CanExecuteReplCommand("newvoucher");
		}

		private void ExecuteSaleItems(object obj)
		{
			_posCommands.ExecuteReplCommand("sale");
		}
		/// <summary>
		/// A loaded IPD URL takes priority and is shown in the dialog overlay; otherwise the
		/// parameter picks a help protocol, e.g. null gives "help.7019" and "Sale" gives
		/// "help.15010", while an unlisted string leaves protocol null and nothing runs.
		/// </summary>
		private void ExecuteLearnMoreCommand(object obj)
		{
			if (!string.IsNullOrEmpty(this.IPDLearnMoreURL))
			{
				LearnMoreVM model = new LearnMoreVM(_preferences){NavigateURL = this.IPDLearnMoreURL};
				_context.Resolve<ShellVM>().DlgOverlay.ShowViewModel("", model);
			}
			else
			{
				string protocol = null;
				if (obj == null)
				{
					protocol = "help." + 7019; 
				}
				else
				{
					switch ((string)obj)
					{
						case "Multistore" : 
							protocol = "help." + 22;
							break;
						case "Preferences":
							protocol = "helppopup." + 2638;
							break;
						case "Receive" :
							protocol = "help." + 4025;
							break;
						case "Sale" :
							protocol = "help." + 15010;
							break;
						case "AddItems" :
							protocol = "help." + 1020;
							break;
					}
				}
				if (!string.IsNullOrEmpty(protocol))
				{
					// For "Sale" this sends "ExecuteProtocol help.15010".
					_posService.REPLCommand("ExecuteProtocol " + protocol);
				}
			}

		}

		/// <summary>
		/// The first query's root text becomes IPDLearnMoreURL, and an empty value makes LearnMore
		/// fall back to help topics. The second query's text is either opened with Process.Start
		/// when its url attribute is true and the machine is online, or else shown as a startup
		/// message. Any exception, such as unparsable XML, is swallowed: a failure on the first
		/// query leaves the URL unchanged, while a failure on the second keeps the URL already set.
		/// </summary>
		private void DoReadIPD()
		{
			try
			{
				var r = _posService.RESTQuery("IPD/67");
				var doc = XElement.Parse (r);
				this.IPDLearnMoreURL = doc.Value;
				this.RaisePropertyChanged("IPDLearnMoreURL");
				r = _posService.RESTQuery("IPD/56");
				doc = XElement.Parse (r);
				var val = doc.Value;
				// An empty second document means no startup message.
				if (string.IsNullOrEmpty(val))
					return;
				var isUrl = doc.AttributeBool("url");
				if (isUrl && MiscUtils.IsConnectedToInternet())
					Process.Start(val);
				else
				{
					var ipdModel = new IPDStartupMessageVM() { StartupMessage = val };
					_context.Resolve<ShellVM>().DlgOverlay.ShowViewModel("", ipdModel);
				}
			}
			catch
			{
			}
		}

		public bool IsIPDVisible
		{
			// True only when GettingStartedDocument is non-empty.
			get { return !string.IsNullOrEmpty(this.GettingStartedDocument); }
		}

		private bool CanExecuteNavigatorNewItemCommand(object arg)
		{
			return _posCommands.CanExecuteReplCommand("NewItem");
		}

		private void ExecuteNavigatorNewItemCommand(object obj)
		{
			this._context.Resolve<ShellVM>().ExecuteNewInventoryItemCommand();
		}

		public bool IsCustomerOrdersEnabled
		{
			get
			{
				// True when any one of the sales order, layaway or work order modals is permitted.
				return CanExecuteNavigatorShowModalCommand("newSO") ||
						 CanExecuteNavigatorShowModalCommand("newLayaway") ||
						 CanExecuteNavigatorShowModalCommand("newWO");
			}
		}
		private void UpdatePreferences(Unit unit)
		{
			// The ACL is reset so Vcl lookups reflect the newly loaded preferences, and the empty
			// property name then tells WPF that every property changed.
			Acl.Reset();
			RaisePropertyChanged(string.Empty);
		}
		private void UpdateProperties(ConnectionStateChange connectionStateChange)
		{
			// A connection change affects data availability, so every binding is refreshed.
			RaisePropertyChanged(string.Empty);
		}

		private void ExecuteNavigatorUICommand(object obj)
		{
			_posCommands.ExecuteUICommand((string)obj);
		}

		private bool CanExecuteNavigatorUICommand(object arg)
		{
			return _posCommands.CanExecuteUICommand((string)arg);
		}

		private void ExecuteNavigatorShowModalCommand(object obj)
		{
			_posCommands.ExecuteShowModalCommand((string)obj);
		}

		private bool CanExecuteNavigatorShowModalCommand(object arg)
		{
			return _posCommands.CanExecuteShowModalCommand((string)arg);
		}

		private bool CanExecuteNavigatorREPLCommand(object arg)
		{
			return _posCommands.CanExecuteReplCommand((string)arg);
		}

		private void ExecuteNavigatorREPLCommand(object obj)
		{
			_posCommands.ExecuteReplCommand((string)obj);
		}
		public AccessControlList Acl { get; private set; }
		public ICommand NavigatorREPLCommand { get; private set; }
		public ICommand NavigatorShowModalCommand { get; private set; }
		public ICommand NavigatorUICommand { get; private set; }
		public ICommand NavigatorNewItemCommand { get; private set; }
		public ICommand ShowHeldVoucherCommand { get; private set; }
		public ICommand ShowHeldReceiptCommand { get; private set; }
		public ICommand LearnMore { get; private set; }
		public ICommand SaleItems { get; private set; }
		public ICommand ReceiveItems { get; private set; }
		public ICommand SetupMultistore { get; private set; }
		public ICommand SetupPreferences { get; private set; }
		public ICommand AddItem { get; private set; }
		public ICommand ItemList { get; private set; }
		public ICommand MerchantCenterCommand { get; private set; }
		public ICommand NavigatorShowOrdersCommand { get; private set; }
		public ICommand ShowWelcomeScreenCommand { get; private set; }
		public bool CustomerOrdersAccessible
		{
			get
			{
				// Requires CustomersAccessible, which already includes data availability, plus at
				// least one visible order feature; e.g. with data available and only WO visible
				// the result is true.
				return this.CustomersAccessible
					&& (this.Acl.Vcl["Feature/ShowModal/SO"] == Visibility.Visible
						 || this.Acl.Vcl["Feature/ShowModal/Layaway"] == Visibility.Visible
						 || this.Acl.Vcl["Feature/ShowModal/WO"] == Visibility.Visible);
			}
		}

		public bool ReceivingAccessible
		{
			get { return this.Acl.Vcl["Feature/ShowModal/Purchasing"] == Visibility.Visible; }
		}

		public bool POAccessible
		{
			// Purchase orders need data, the PO feature and the Purchasing feature all available.
			get { return this.IsDataAvailable && this.Acl.Vcl["Feature/ShowModal/PO"] == Visibility.Visible && ReceivingAccessible; }
		}

		/// <summary>
		/// Read through the main menu's POSService on each access.
		/// </summary>
		public bool IsDataAvailable { get { return this.MainMenu.POSService.DataAvailable; } }

		public bool CustomersAccessible {
			get
			{
				return this.IsDataAvailable && this.Acl.Vcl["Feature/Customers/"] == Visibility.Visible;
			} }

		/// <summary>
		/// Unlike CustomersAccessible, this does not check data availability.
		/// </summary>
		public bool AddItemAccessible { get { return this.Acl.Vcl["Feature/NewItem/"] == Visibility.Visible; } }

		public string GettingStartedDocument { get; private set; }

		/// <summary>
		/// Set by DoReadIPD, which raises its change notification itself.
		/// </summary>
		public string IPDLearnMoreURL { get; private set; }

	}
}
