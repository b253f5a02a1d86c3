/*
 * Backs a customer edit screen. The constructor builds the customer data, field control list,
 * dialog overlay, history report and rewards model from the injected container, then wires
 * commands that switch the view between normal, discount and shipping modes. Shipping commands
 * send REPL commands to the POS service and rebuild the address list held by the customer data's
 * InfoEditVM. Reactive queries watch successful sets of the ship-to name and "DontShipToBilling"
 * fields and act only after the next data read. Two service events flip focus flags the view can
 * observe.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Xml.Linq;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.ACL;
using QBPOSShell.ViewModel.Sale;

namespace QBPOSShell.ViewModel.Customers
{
    public class EditCustomerVM : EntityVM
    {
        private readonly IComponentContext _context;
        /// <summary>
        /// Set by DoNewShipping and cleared in ShipToAddrSelected. While it is true, the next
        /// successful ship-to name set opens the shipping panel.
        /// </summary>
        private bool _newShippingAddress;
        private CustomerEditMode _editMode;
        /// <summary>
        /// Each matching service event flips this flag. The flip and its change notification are
        /// the signal to the view, not the true or false value itself.
        /// </summary>
        private bool _requestFocusCompany;
        private bool _requestFocusLast;

        public AccessControlList Acl { get; private set; }

        public FieldControlList FCL { get; private set; }

        public IComponentContext Factory
        {
            get { return _context; }
        }

        public EditCustomerVM(POSService service, IComponentContext context)
            : base(service, "QBPOS\\Customer", new CustomerServiceData(context.Resolve<AccessControlList>(),
                    SchemaHelper.GetCustomerSchema(service), service, context.Resolve<Preferences>()))
        {
            EntityName = "Customer";
            _context = context;
            Acl = _context.Resolve<AccessControlList>();
            FCL = new FieldControlList(Data);

            DlgOverlay = new OverlayManager(context)
            {
                Name = string.Format("{0} Dialog Overlay", GetType()),
            };

            // The cast unboxes CustSID, so it throws unless the field holds a boxed long.
            var historyHelper = new EntityHistoryHelper(service, (long) Data.GetFieldValue("CustSID"),
                (int) OverlayType.CustomerHistory, true);
            CustomerHistory = historyHelper.Report;

            // When the report finishes, HhReportFinished stores the XElement passed as sender into
            // the customer data's Addendum.
            historyHelper.ReportFinished += HhReportFinished;

            ShowDiscount = new DelegatingCommand
            {
                ExecuteRequested = a => DoShowDiscount(),
                CanExecuteRequested = b => CanShowDiscount()
            };

            HideDiscount = new DelegatingCommand
            {
                ExecuteRequested = a => DoHideDiscount()
            };

            ShowShipping = new DelegatingCommand
            {
                ExecuteRequested = a => DoShowShipping(),
                CanExecuteRequested = b => CanShowShipping()
            };

            HideShipping = new DelegatingCommand
            {
                ExecuteRequested = a => DoHideShipping()
            };

            EditShipping = new DelegatingCommand { ExecuteRequested = a => DoEditShipping(),
                                                   CanExecuteRequested = b => CanEditShipping() };

            NewShipping = new DelegatingCommand { ExecuteRequested = a => DoNewShipping() };

            DeleteShipping = new DelegatingCommand
                {
                    ExecuteRequested = a => DoDeleteShipping(),
                    CanExecuteRequested = b => CanDeleteShipping()
                };

            PrintShipping = new DelegatingCommand
                {
                    ExecuteRequested = a => DoPrintShipping(),
                    CanExecuteRequested = b => CanPrintShipping()
                };

            PrintNotes = new DelegatingCommand
            {
                ExecuteRequested = ExecutePrintNotes
            };

            ViewInQuickBooks = new DelegatingCommand
            {
                ExecuteRequested = ExecuteViewInQuickBooks,
                CanExecuteRequested = b => CanShowInQuickbooks()
            };

            // This writes the backing field directly, so the EditMode setter's shipping-list
            // refresh and notifications do not run during construction.
            _editMode = CustomerEditMode.Normal;

            RewardsVM = new RewardsVM(context)
            {
                Acl = Acl,
                POSService = Service,
                Data = Data,
                EditMode = true,
                REPLState = REPLState
            };
            // The rewards model is reloaded only after Acl, POSService, Data and REPLState are
            // assigned above, since the initializer sets them first.
            RewardsVM.ReloadData();

            // special handling for address
            var change = from cmd in CommandSub
                         select new { cmd = cmd, fldName = cmd.CastCommand<FldSetCommand>().FieldName };

            // SelectMany over Data.NotifyRead.Take(1) holds each successful set of either ship-to
            // name field until the next read notification. The handler therefore runs against
            // re-read data, once per set.
            var validatedFldEvents =
                from a in change
                where a.cmd.Status == CommandStatus.Success &&
                      (a.fldName == "CurrentShipToAddrName" ||
                       a.fldName == "CurrentShipToAddrNameNoModify")
                from read in Data.NotifyRead.Take(1)
                select a.cmd;

            validatedFldEvents.Subscribe(ShipToAddrSelected);

            // The same wait-for-next-read pattern is used here, keyed on the DontShipToBilling
            // field.
            var dontShipEvents = from cmd in CommandSub
                                 where
                                     cmd.Status == CommandStatus.Success &&
                                     cmd.CastCommand<FldSetCommand>().FieldName == "DontShipToBilling"
                                 from read in Data.NotifyRead.Take(1)
                                 select cmd;

            dontShipEvents.Subscribe(DontShipToSelected);

            // AddToDisposer ties these event subscriptions to this view model's disposal.
            service.EventSub.Where(evt => evt == "SYS:Focus LName").Subscribe(_ => RequestFocusLast = !RequestFocusLast).AddToDisposer(this);

            service.EventSub.Where(evt => evt == "SYS:Focus Company").Subscribe(_ => RequestFocusCompany = !RequestFocusCompany).AddToDisposer(this);
        }

        public RewardsVM RewardsVM { get; private set; }

        public override bool DrillDown(object drillContext)
        {
            // Drill-down into history rows is delegated, passing the container, the ACL and this
            // model's dialog overlay.
            return CustomerHistoryDriller.DrillDown(drillContext, _context, Acl, DlgOverlay);
        }

        private void ExecutePrintNotes(object obj)
        {
            Service.REPLCommand(new RootCommand("PrintNotes"));
        }

        private void HhReportFinished(object sender, EventArgs args)
        {
            (Data as CustomerServiceData).Addendum = (XElement) sender;
        }

        /// <summary>
        /// Example: DoNewShipping sets the flag and writes a new name to CurrentShipToAddrName.
        /// Once that set succeeds and data is re-read, the list is rebuilt around that name, the
        /// shipping panel opens and the flag is cleared. Choosing an existing address does nothing
        /// here.
        /// </summary>
        private void ShipToAddrSelected(REPLCommandProgress cmd)
        {
            if(_newShippingAddress)
            {
                (Data as CustomerServiceData).InfoEditVM.InitShippingAddressList(
                    cmd.CastCommand<FldSetCommand>().Value.ToString());
                ShowShipping.Execute(null);
                _newShippingAddress = false;
            }
        }

        private void DontShipToSelected(REPLCommandProgress cmd)
        {
            (Data as CustomerServiceData).InfoEditVM.InitShippingAddressList((Data as CustomerServiceData).InfoEditVM.EditAddressName);
            // An empty property name conventionally tells bindings that every property may have
            // changed.
            Data.RaisePropertyChanged(string.Empty);
        }

        private void ExecuteViewInQuickBooks(object obj)
        {
            // Builds a string command of the form "ViewInQuickBooks <CustSID> Customer".
            Service.REPLCommand("ViewInQuickBooks " + Data.GetFieldValue("CustSID") + " Customer");
        }

        private bool CanShowInQuickbooks()
        {
            // The command stays disabled while the data reports IsBrandNew.
            return !Data.IsBrandNew;
        }

        private bool CanPrintShipping()
        {
            ShipToAddress shipping = (Data as CustomerServiceData).InfoEditVM.ShippingAddress;
            // A null ShippingAddress or an empty AddrName disables printing.
            return shipping != null ? !String.IsNullOrEmpty(shipping.AddrName) : false;
        }

        private void DoPrintShipping()
        {
            Service.REPLCommand(new REPLCommand("QBPOS\\Customer", "PrintShippingLabel"));
        }

        private bool CanDeleteShipping()
        {
            ShipToAddress shipping = (Data as CustomerServiceData).InfoEditVM.ShippingAddress;
            // Edit and delete share one rule: an address must be selected, and it must not be the
            // "Bill To Address" entry. That match uses an ordinal, case-sensitive string.Equals.
            if (shipping != null)
            {
                string addrName = shipping.AddrName;
                return !string.IsNullOrEmpty(addrName) &&
                        !string.Equals(addrName, "Bill To Address");
            }

            return false;
        }

        private bool CanEditShipping()
        {
            ShipToAddress shipping = (Data as CustomerServiceData).InfoEditVM.ShippingAddress;
            if (shipping != null)
            {
                string addrName = shipping.AddrName;
                return !string.IsNullOrEmpty(addrName) &&
                        !string.Equals(addrName, "Bill To Address");
            }

            return false;
        }

        void DoDeleteShipping()
        {
            // OnSuccess drops failed results, and ObserveOnDispatcher moves the list rebuild onto
            // the UI thread.
            Service.REPLCommand(
                new REPLCommand("QBPOS\\Customer", "DeleteCustomerShipping"))
                .OnSuccess()
                .ObserveOnDispatcher()
                .Subscribe(DeleteShippingCommandNotify);
        }

        void DeleteShippingCommandNotify(REPLCommandProgress cmd)
        {
            (Data as CustomerServiceData).InfoEditVM.InitShippingAddressList();
        }

        void DoNewShipping()
        {
            // The flag is set before the field is written, so ShipToAddrSelected finds it true
            // when the resulting ship-to name set succeeds.
            _newShippingAddress = true;
            string newAddressName = (Data as CustomerServiceData).InfoEditVM.GetNewShippingAddressName();
            (Data as CustomerServiceData).InfoEditVM.EditAddressName = newAddressName;
            Data.SetFieldValue("CurrentShipToAddrName", newAddressName);
        }

        void DoEditShipping()
        {
            // Editing only opens the shipping panel; the address shown is whichever one is
            // currently selected.
            ShowShipping.Execute(null);
        }

        void DoHideDiscount()
        {
            EditMode = CustomerEditMode.Normal;
        }

        void DoShowDiscount()
        {
            EditMode = CustomerEditMode.Discount;
        }

        bool CanShowDiscount()
        {
            // The show commands are enabled only from Normal, so discount and shipping modes
            // cannot be entered directly from each other.
            return EditMode == CustomerEditMode.Normal;
        }

        void DoHideShipping()
        {
            EditMode = CustomerEditMode.Normal;
        }

        void DoShowShipping()
        {
            EditMode = CustomerEditMode.Shipping;
        }

        bool CanShowShipping()
        {
            return EditMode == CustomerEditMode.Normal;
        }

        public ObservableWrapper CustomerHistory { get; set; }

        public CustomerEditMode EditMode
        {
            get { return _editMode; }

            set
            {
                // Setting the same mode again skips the refresh and both notifications.
                if (_editMode == value)
                    return;

                // The old mode is checked before assignment. Leaving Shipping refreshes the list
                // around the current ship-to name. ToString throws if that field value is null.
                if (_editMode == CustomerEditMode.Shipping)
                {
                    (Data as CustomerServiceData).RefreshShippingList(Data.GetFieldValue("CurrentShipToAddrName").ToString());
                }

                _editMode = value;
                RaisePropertyChanged("EditMode");
                // Every real mode change pushes false to WhenBackToMainView.
                WhenBackToMainView.OnNext(false);
            }
        }

        public override void BackToMainView()
        {
            // Going through the setter means returning from shipping still triggers the list
            // refresh.
            EditMode = CustomerEditMode.Normal;
        }

        public bool RequestFocusCompany
        {
            get { return _requestFocusCompany; }
            set
            {
                // Unlike EditMode, this setter notifies even when the value is unchanged.
                _requestFocusCompany = value;
                RaisePropertyChanged("RequestFocusCompany");
            }
        }

        public bool RequestFocusLast
        {
            get { return _requestFocusLast; }
            set
            {
                _requestFocusLast = value;
                RaisePropertyChanged("RequestFocusLast");
            }
        }

        public DelegatingCommand ShowDiscount { get; set; }
        public DelegatingCommand HideDiscount { get; set; }
        public DelegatingCommand ShowShipping { get; set; }
        public DelegatingCommand HideShipping { get; set; }
        public DelegatingCommand EditShipping { get; set; }
        public DelegatingCommand NewShipping { get; set; }
        public DelegatingCommand DeleteShipping { get; set; }
        public DelegatingCommand PrintShipping { get; set; }
        public DelegatingCommand PrintNotes { get; private set; }
        public DelegatingCommand ViewInQuickBooks { get; private set; }
    }
}
