/*
 * Backs a sale's shipping panel by reading shipping fields from the bound data and sending
 * shipping actions to the POS service. Which controls apply depends on the ship-manager preference
 * and on whether a carrier is set. For a new sale, each action is sent as a SaleStateCommand;
 * otherwise it is a REPLCommand naming the record Id. Tracking and label reprint use root commands
 * instead. Assigning Data refreshes every binding and requeries command availability, and the
 * owner must set EditShipping before GetShippingInfo runs.
 */
using System;
using System.Windows.Input;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using QBPOSShell.ViewModel.Sale;

namespace QBPOSShell.ViewModel
{
    public class ShippingOptionsVM : ViewModelBase
    {
        internal readonly POSService POSService;
        /// <summary>
        /// When true, actions go through the in-progress sale state; when false, they address the
        /// saved record by Data.Id.
        /// </summary>
        private readonly bool _newSale;
        /// <summary>
        /// Optional owner; only a SalesHistoryVm owner can block editing.
        /// </summary>
        private readonly object _parentVM;
        private ServiceData _data;

        public IComponentContext Context { get; set; }

        public Preferences Preferences { get; private set; }

        public ShippingOptionsVM(IComponentContext context, ServiceData data, bool newSale)
            : this(context, data, newSale, null)
        {
        }

        public ShippingOptionsVM(IComponentContext context, ServiceData data, bool newSale, object parentVM)
        {
            Context = context;
            Data = data;
            // Both services are resolved once here, so the container must be able to supply
            // Preferences and POSService.
            Preferences = context.Resolve<Preferences>();
            POSService = context.Resolve<POSService>();
            _newSale = newSale;
            _parentVM = parentVM;
            // Fetching and clearing share the owner's edit check, while tracking and deletion also
            // need a tracked shipment.
            GetShippingInfo = new DelegatingCommand {ExecuteRequested = ExecuteGetShippingInfo, CanExecuteRequested = CanEdit};
            ClearShippingInfo = new DelegatingCommand {ExecuteRequested = ExecuteClearShippingInfo, CanExecuteRequested = CanEdit};  
            PrintMailingLabel = new DelegatingCommand { ExecuteRequested = ExecutePrintMailingLabel};
            PrintPackingSlip = new DelegatingCommand { ExecuteRequested = ExecutePrintPackingSlip };
            TrackShipment = new DelegatingCommand {ExecuteRequested = ExecuteTrackShipment, CanExecuteRequested = CanExecuteTrackShipment };
            DeleteShipment = new DelegatingCommand {ExecuteRequested = ExecuteDeleteShipment, CanExecuteRequested = CanExecuteDeleteShipment };
            RePrintShipmentLabel = new DelegatingCommand {ExecuteRequested = ExecuteRePrintShipmentLabel};
        }

        public DelegatingCommand GetShippingInfo { get; private set; }

        public DelegatingCommand ClearShippingInfo { get; private set; }

        public DelegatingCommand PrintMailingLabel { get; private set; }

        public DelegatingCommand PrintPackingSlip { get; private set; }

        public DelegatingCommand TrackShipment { get; private set; }

        public DelegatingCommand DeleteShipment { get; private set; }

        public DelegatingCommand RePrintShipmentLabel { get; private set; }

        public ServiceData Data
        {
            get { return _data; }
            set
            {
                _data = value;
                // An empty property name signals that all properties changed, so every binding
                // re-reads the new data; the requery then re-evaluates CanExecute.
                RaisePropertyChanged(string.Empty);
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Reads the current Data and treats a missing or zero carrier code as no carrier: null or
        /// 0 gives true, and 2 gives false.
        /// </summary>
        public bool ShipCarrierIsNone(ServiceData data)
        {
            var value = ((ServiceDataScope)Data).GetFieldValue("ShipCarrier");
            if (value == null)
                return true;
            return Convert.ToInt32(value) == 0;
        }

        /// <summary>
        /// Combines the ship-manager preference with the carrier check for view bindings; with the
        /// manager off, only this flag is true.
        /// </summary>
        public bool NoShipMngOrNoCarrier
        {
            get
            {
                return !Preferences.Sales.UseShipManager || ShipCarrierIsNone(Data);
            }
        }

        public bool ShipMngAndNoCarrier
        {
            get
            {
                return Preferences.Sales.UseShipManager && ShipCarrierIsNone(Data);
            }
        }

        public bool ShipMngAndCarrier
        {
            get
            {
                return Preferences.Sales.UseShipManager && !ShipCarrierIsNone(Data);
            }
        }

        /// <summary>
        /// A shipment is valid only when the ship manager is on, a carrier is set and the tracking
        /// number is non-empty; a null tracking value converts to an empty string.
        /// </summary>
        public bool IsValidShipmentWithShipManager()
        {
            return ShipMngAndCarrier && !string.IsNullOrEmpty(Convert.ToString(((ServiceDataScope)Data).GetFieldValue("TrackingNum")));
        }

        public Action EditShipping { get; set; }

        /// <summary>
        /// Throws if the owner has not assigned EditShipping.
        /// </summary>
        private void ExecuteGetShippingInfo(object obj)
        {
            EditShipping();
        }

        /// <summary>
        /// Editing is allowed with no owner or with an owner that is not a SalesHistoryVm; a
        /// SalesHistoryVm owner decides through CanEditShipping.
        /// </summary>
        private bool CanEdit(object arg)
        {
            return _parentVM == null || !(_parentVM is SalesHistoryVm) ||
                   ((SalesHistoryVm) _parentVM).CanEditShipping();
        }

        private bool CanExecuteTrackShipment(object arg)
        {
            return IsValidShipmentWithShipManager();
        }

        /// <summary>
        /// Deleting needs both an editable context and a valid tracked shipment.
        /// </summary>
        private bool CanExecuteDeleteShipment(object arg)
        {
            return CanEdit(arg) && CanExecuteTrackShipment(arg);
        }

        private void ExecuteClearShippingInfo (object obj)
        {
            // For a saved sale, the command text is the action name, a space and the record Id.
            POSService.REPLCommand(_newSale
                ? new SaleStateCommand("ClearShipping")
                : new REPLCommand(string.Empty, "ClearShipping " + Data.Id));
        }

        private void ExecutePrintMailingLabel (object obj)
        {
            POSService.REPLCommand(_newSale
                ? new SaleStateCommand("PrintMailingLabel")
                : new REPLCommand(string.Empty, "PrintMailingLabel " + Data.Id));
        }

        private void ExecutePrintPackingSlip(object obj)
        {
            POSService.REPLCommand(_newSale
                ? new SaleStateCommand("PrintPackingSlip")
                : new REPLCommand(string.Empty, "PrintPackingSlip " + Data.Id));
        }

        /// <summary>
        /// Does nothing if either the carrier or the tracking number is missing; otherwise both go
        /// in one root command, so carrier 2 and tracking ABC give "TrackShipment 2,ABC".
        /// </summary>
        private void ExecuteTrackShipment (object obj)
        {
            var carrier = ((ServiceDataScope)Data).GetFieldValue("ShipCarrier");
            if (carrier == null)
                return;
            var carrierValue = Convert.ToInt32(carrier);
            var tracking = ((ServiceDataScope)Data).GetFieldValue("TrackingNum");
            if (tracking == null)
                return;
            var trackingValue = Convert.ToString(tracking);
            POSService.REPLCommand(new RootCommand(string.Format("TrackShipment {0},{1}", carrierValue, trackingValue)));
        }

        private void ExecuteDeleteShipment(object obj)
        {
            POSService.REPLCommand(_newSale
                ? new SaleStateCommand("DeleteShipment")
                : new REPLCommand(string.Empty, "DeleteShipment " + Data.Id));
        }

        /// <summary>
        /// Reprinting does not depend on _newSale and sends a root command without a record Id.
        /// </summary>
        private void ExecuteRePrintShipmentLabel(object obj)
        {
            POSService.REPLCommand(new RootCommand("RePrintShipmentLabel"));
        }
    }
}
