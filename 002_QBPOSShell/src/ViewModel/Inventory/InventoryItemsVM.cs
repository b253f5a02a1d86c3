/*
 * Runs the inventory item list screen. It extends the generic list view model with inventory
 * detail pages, side buttons, and navigation into sales, receiving, customer and purchase orders,
 * merging and history documents. Most actions become text commands sent through
 * POSService.REPLCommand, carrying the selected SIDs as a string built by ServiceHelper. The
 * protected constructor sets up reactive subscriptions for engine states (assembly, group, style
 * edit) and for shell routed commands (drill-down, go-to-state), and ties several of them to the
 * instance's disposer. DetailsVisualState is the shared switch: it picks the detail caption, the
 * edit sub-page that DoEdit opens, and whether SelectedChanged keeps the style page in step. The
 * public constructors chain to the protected one and then fill the list, either by SID or by
 * keyword.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Autofac;
using Intuit.LORVIVIO.BusinessLogic.Model;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using QBPOSShell.Utils;
using QBPOSShell.ViewModel.Basket;
using QBPOSShell.ViewModel.Receiving;
using QBPOSShell.ViewModel.Sale;
using QBPOSShell.ViewModel.Shared;

namespace QBPOSShell.ViewModel.Inventory
{
    /// <summary>
    /// Represents the list of inventory items.
    /// </summary>
    public class InventoryItemsVM : GeneralListVM<EditInventoryItemVM>
    {
        #region Fileds

        /// <summary>
        /// Captions for the detail pane. The DetailsVisualState setter and CheckDetailView pick one
        /// of them for each visual state, and any state without its own case falls back to
        /// ItemDetailHeader.
        /// </summary>
        private const string ItemDetailHeader = "Inventory Item Detail";
        private const string ItemStyleHeader = "Style Detail";
        private const string ItemAssemblyHeader = "Assembly Detail";
        private const string ItemGroupHeader = "Group Detail";
        private const string ItemReorderPointHeader = "Item reorder point by store";
        private const string ItemPricingHeader = "Item pricing";
        private const string ItemUOMHeader = "Item units of measure";
        private const string ItemVendorHeader = "Item alternative vendors";
        private const string ItemStoreQtyHeader = "Item quantity by store";
        private const string ItemOrdersHeader = "Item on order";
        /// <summary>
        /// Backing field for the receipt wrapper that DrillDownHistory builds when a sale-receipt
        /// history row is opened in place.
        /// </summary>
        private ReceiptViewWrapper _receiptView;
        /// <summary>
        /// Backing field for the voucher wrapper that DrillDownHistory builds when a voucher
        /// history row is opened in place.
        /// </summary>
        private VoucherViewWrapper _voucherView;
        /// <summary>
        /// Name of the detail page now shown, such as "main", "style", "price", "receipt" or
        /// "voucher". Write it through DetailsVisualState so the caption and the change messages
        /// follow.
        /// </summary>
        private string _detailsVisualState;
        /// <summary>
        /// SID of the receipt or voucher that DrillDownHistory last opened. ExecuteReprintDetails
        /// sends it with the visual state. It stays 0 until a drill-down happens and is not reset
        /// when the page returns to "main".
        /// </summary>
        private long _detailsDocSid;
        #endregion

        /// <summary>
        ///     Sets all side commands.
        /// </summary>
        /// <returns></returns>
        private IEnumerable<IDesignableCommand> DesignableCommands()
        {
            // Built anew on each call and merged with add-on buttons in the constructor. Buttons
            // with GetVisibility are shown or hidden by the given access path. Several buttons
            // share one command and differ only by Parameter: NewCustomerOrderCommand gets
            // "newSO", "newLayaway" or "newWO", and IwtShowModalCommand gets "reports", "PI" or
            // "ImportFromVendorCatalog". The Edit button reads its caption through GetCaption each
            // time, so it follows EditCaption.
            return new Collection<IDesignableCommand>
            {
                new SideCommand { Caption = "Copy", ID = "Copy", Defaultness = Defaultness.Positive, Command = CopyCommand },
                new SideCommand { Caption = "Delete", ID = "Delete", Defaultness = Defaultness.Positive, Command = DeleteCommand },
                new SideCommand { Caption = "Make a Sale", ID = "Sale", Command = IwtMakeSale, Defaultness = Defaultness.Positive },
                new SideCommand { Caption = "Receive Items", ID = "Receive", Command = IwtReceiveItems, Defaultness = Defaultness.Positive , GetVisibility = AclVisibility("vouchers/")},
                new SideCommand { Caption = "Reports", ID = "Reports", Command = IwtShowModalCommand, Parameter="reports", Defaultness = Defaultness.Positive },
                new SideCommand { Caption = "Add", ID = "Add", Command = NewCommand },
                new SideCommand { ID = DefaultEditCaption, Command = EditCommand, GetCaption = () => EditCaption },
                new SideCommand { Caption = "Print", ID = "Print", Command = IWTReprintCmd },
                new SideCommand { Caption = "Print Tags", ID = "PrintTags", Command = IWTReprintTagsCmd },
                new SideCommand { Caption = "Merge", ID = "MergeCustomers", Command = MergeCommand },
                new SideCommand { Caption = "New Sales Order", ID = "NewSalesOrder", Command = NewCustomerOrderCommand, Parameter = "newSO", GetVisibility = AclVisibility("ShowModal/newSO") },
                new SideCommand { Caption = "New Layaway", ID = "NewLayaway", Command = NewCustomerOrderCommand, Parameter = "newLayaway", GetVisibility = AclVisibility("ShowModal/newLayaway") },
                new SideCommand { Caption = "New Work Order", ID = "NewWorkOrder", Command = NewCustomerOrderCommand, Parameter = "newWO", GetVisibility = AclVisibility("ShowModal/newWO") },
                new SideCommand { Caption = "Order Items", ID = "NewPurchaseOrder", Command = NewPurchaseOrderCommand, GetVisibility = AclVisibility("ShowModal/newPO") },
                new SideCommand { Caption = "Export to Excel", ID = "Excel", Command = ExportItemsToExcelCommand, Parameter = "ExportItemsToExcel", GetVisibility = AclVisibility("ShowModal/ExportItemsToExcel") },                
                new SideCommand { Caption = "Start Physical Inventory", ID = "Physical", Command = IwtShowModalCommand, Parameter="PI", GetVisibility = AclVisibility("ShowModal/PI")},
                new SideCommand { Caption = "Import Items from a Vendor Catalog", ID = "Import", Command = IwtShowModalCommand, Parameter="ImportFromVendorCatalog", GetVisibility = AclVisibility("ShowModal/ImportFromVendorCatalog") }
            };
        }

        /// <summary>
        /// Gets the URI for the input area image.
        /// </summary>
        /// <returns>URI to the input area image.</returns>
        protected override Uri AreaImageSourceUri()
        {
            // Pack URI that WPF resolves against the presentation assembly's resources, not
            // against a file on disk.
            return new Uri("pack://application:,,,/QBPOSShell.Presentation;Component/Image/AreaImages/24x24_Inventory.png");
        }

        /// <summary>
        /// Protected so that only the public constructors below (or subclasses) create the screen;
        /// those constructors load the list after this setup runs.
        /// </summary>
        protected InventoryItemsVM(IComponentContext context)
            : base(context, "item")
        {
            // Engine state of the item edit. EditStyle passes it back to the overlay when a style
            // edit ends.
            EntityEditState = "QBPOS\\InventoryItem";
            EntityName = "Item";
            SideButtonsAreaName = "Item";
            this.EntityNamePlural = "Inventory";
            TraceArea = "Inventory Item";
            // Uses TraceArea, so TraceArea has to be assigned before this message is sent.
            Messenger.SendMessage(new ViewOpened { Area = TraceArea });
            this.DefaultToolTipFieldName = "Desc1";
            // Both detail entries exist before DetailsVisualState is first set, because the setter
            // reads DetailEntry and StyleEntry for some states.
            this.DetailEntry = new InventoryItemVM(this, this.Schema, this.POSService, this.Preferences, context);
            this.StyleEntry = new StyleVM(this, this.Preferences);
            this.DetailCaption = ItemDetailHeader;
            // Setting the state runs the setter. "main" falls to the default case, so the caption
            // becomes ItemDetailHeader and a DetailVisualStateChangedMessage goes out about 0.1 s
            // later.
            this.DetailsVisualState = "main";

            // Each command pairs an Execute handler with a CanExecute handler; ReprintDetails and
            // EditAssembly have none. All of them are created before DesignableCommands runs at
            // the end of the constructor, whose initializer reads these properties; a button built
            // earlier would hold a null command.
            this.IwtREPLCommand = new DelegatingCommand { ExecuteRequested = this.ExecuteIwtREPLCommand, CanExecuteRequested = this.CanExecuteIwtREPLCommand };
            this.IwtShowModalCommand = new DelegatingCommand { ExecuteRequested = this.ExecuteIwtShowModalCommand, CanExecuteRequested = this.CanExecuteIwtShowModalCommand };
            this.IwtUICommand = new DelegatingCommand { ExecuteRequested = this.ExecuteIwtUICommand, CanExecuteRequested = this.CanExecuteIwtUICommand };
            this.IWTReprintCmd = new DelegatingCommand { ExecuteRequested = this.ExecuteIWTReprintCmd, CanExecuteRequested = this.CanExecuteIWTReprintCmd };
            this.ReprintDetails = new DelegatingCommand { ExecuteRequested = this.ExecuteReprintDetails };
            this.IWTReprintTagsCmd = new DelegatingCommand { ExecuteRequested = this.ExecuteIWTReprintTagsCmd, CanExecuteRequested = this.CanExecuteIWTReprintTagsCmd };
            this.IwtMakeSale = new DelegatingCommand { ExecuteRequested = this.ExecuteIwtMakeSale, CanExecuteRequested = this.CanExecuteIwtMakeSale };
            this.IwtReceiveItems = new DelegatingCommand { ExecuteRequested = this.ExecuteIwtReceiveItems, CanExecuteRequested = this.CanExecuteIwtReceiveItems };
            this.MergeCommand = new DelegatingCommand { ExecuteRequested = this.ExecuteMergeCommand, CanExecuteRequested = this.CanExecuteMergeCommand };
            this.EditAssembly = new DelegatingCommand { ExecuteRequested = this.ExecuteEditAssembly };
            this.NewCustomerOrderCommand = new DelegatingCommand { ExecuteRequested = this.ExecuteNewCustomerOrderCommand, CanExecuteRequested = this.CanExecuteNewCustomerOrderCommand };
            this.NewPurchaseOrderCommand = new DelegatingCommand { ExecuteRequested = this.ExecuteNewPurchaseOrderCommand, CanExecuteRequested = this.CanExecuteNewPurchaseOrderCommand };
            this.ExportItemsToExcelCommand = new DelegatingCommand { ExecuteRequested = this.ExecuteExportItemsToExcelCommand, CanExecuteRequested = this.CanExecuteExportItemsToExcelCommand };
            this.ExportItemPicturesToExcelCommand = new DelegatingCommand { ExecuteRequested = this.ExecuteExportItemPicturesToExcelCommand, CanExecuteRequested = this.CanExecuteExportItemPicturesToExcelCommand };

            // When the engine enters the assembly or group state, DoEditGrass opens the matching
            // editor in the overlay.
            this.POSService.StateSub.Where(state => state == "QBPOS\\Assembly" || state == "QBPOS\\Group").
                Subscribe(DoEditGrass).AddToDisposer(this);
            // Engine input requests named "Deleting" are handed to TypeYesPrompt.
            this.POSService.InputSub.Where(args => args.InputName == "Deleting").Subscribe(TypeYesPrompt).AddToDisposer(this);
            // DrillDown routed commands are marked handled before DrillDownHistory opens the
            // document named by their parameter.
            this.Reactive.Commands.Where(cmd => cmd.Command == ShellCommands.DrillDown).MarkHandled().Subscribe(DrillDownHistory);
            // GoToState routed commands carry the new visual state name as their parameter.
            this.Reactive.Commands.Where(cmd => cmd.Command == ShellCommands.GoToState).Subscribe(GoToState);
            this.ReportArea = "Inventory";

            // Entering the item-style state opens the style editor through EditStyle.
            this.POSService.StateSub.Where((state) => { return (state == "QBPOS\\InventoryItem\\ItemStyle"); }).
                Subscribe(EditStyle).AddToDisposer(this);

            //// We need to switch back into NewGroup from Item after an Assembly is created
            {
                // Successful NewInventory commands that were issued while the engine was in the
                // assembly or group state.
                var frmCmd = POSService.CommandSub.
                    Where(cmd =>
                        (cmd.Command.REPLState == "QBPOS\\Assembly" || cmd.Command.REPLState == "QBPOS\\Group") &&
                            cmd.Command.Command.Equals("NewInventory", StringComparison.OrdinalIgnoreCase) &&
                            cmd.Status == CommandStatus.Success);
                // For each such command, waits for the next time the engine state becomes exactly
                // "QBPOS". Take(1) stops after that first match, so later returns to "QBPOS" are
                // not paired with the same command.
                var gotPad = from cmd in frmCmd
                             from state in POSService.StateSub.Where(st => st == "QBPOS").Take(1)
                             select new { cmd, state };
                // Substring(6) drops the six-character "QBPOS\" prefix, so "QBPOS\Assembly"
                // becomes "Assembly" and the command sent is "EditAssembly current".
                var switchBack = from a in gotPad
                                 from progress in POSService.REPLCommand(new REPLCommand("QBPOS", string.Format("Edit{0} current", a.cmd.Command.REPLState.Substring(6)))) // EditAssembly current; EditGroup current
                                 select Unit.Default;
                // The empty Subscribe is what starts the chain; without it no switch-back command
                // is ever sent.
                switchBack.Subscribe().AddToDisposer(this);
            }

            IPDId = 58;
            IPDLearnMoreID = 68;
            IPDInterceptUrlid = 71;

            ((InventoryItemVM)DetailEntry).AddonPanels = AddonPanels;

            // The delegate reads the selected SIDs each time the basket calls it, not once here.
            // The basket is disposed together with this view model.
            Basket = new BasketVM(Context, () => ServiceHelper.SelectedSIDs(SelectionReceiver), Overlay);
            Basket.AddToDisposer(this);
            // The basket's membership test is handed to FunctionProxy, and the list's accent
            // function is taken from FunctionProxy's client side. Dispose sets the server side
            // back to null.
            FunctionProxy.AccentFuncSvr = (x) => Basket.ContainsItem(x);
            ListItems.AccentFunc = FunctionProxy.AccentFuncCli;

            // Built last so every command property is already set. The button set is named
            // "Inventory_Buttons" and includes add-on buttons registered for the Inventory area.
            SideCommands = new SideCommands("Inventory_Buttons", POSService,
                DesignableCommands().Concat(AddonSideButtons(Intuit.LORVIVIO.AddonContracts.POSArea.Inventory)), Preferences);
        }

        /// <summary>
        /// Clears the FunctionProxy delegate before the base dispose, so FunctionProxy no longer
        /// refers to this view model's basket.
        /// </summary>
        public override void Dispose()
        {
            FunctionProxy.AccentFuncSvr = null;
            base.Dispose();
        }

        /// <summary>
        /// Clears the detail.
        /// </summary>
        protected override void ClearDetail()
        {
            ((InventoryItemVM)DetailEntry).ItemHistory.Clear();
            ((InventoryItemVM)DetailEntry).ItemHistory.RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            // Item history is emptied and a Reset is raised first, so bound views drop the old
            // rows. SelectedChanged then runs with -1 before the base clear, so report pinging and
            // the style sync see that id.
            SelectedChanged(-1);
            base.ClearDetail();
        }

        /// <summary>
        /// The back button is hidden while the basket is active.
        /// </summary>
        protected override bool GoBackVisible()
        {
            return !Basket.IsActive;
        }

        /// <summary>
        /// The IPD panel needs an inactive basket and the hidden flag unset. HideIPD sets that flag
        /// on the IPDController resolved from the context, not on this view model.
        /// </summary>
        public override bool IPDVisible()
        {
            return !Basket.IsActive &&
                   !Context.Resolve<IPDController>().InventoryIPDHidden;
        }

        public override void HideIPD()
        {
            Context.Resolve<IPDController>().InventoryIPDHidden = true;
        }

        #region Export To Excel Overview

        /// <summary>
        /// Allowed only when the Ecl entry for the ExportItemPictures modal is set.
        /// </summary>
        private bool CanExecuteExportItemPicturesToExcelCommand(object arg)
        {
            return Acl.Ecl["feature/showmodal/ExportItemPictures"];
        }

        private void ExecuteExportItemPicturesToExcelCommand(object obj)
        {
            // Sends "ShowModal ExportItemPictures" followed by the selected SIDs as one string.
            string selectedSids = ServiceHelper.SelectedSIDsToString(this.SelectionReceiver);
            POSService.REPLCommand(string.Format("ShowModal ExportItemPictures {0}"
                                   , selectedSids));
        }

        /// <summary>
        /// Allowed only when the Ecl entry for the ExportItemsToExcel modal is set.
        /// </summary>
        private bool CanExecuteExportItemsToExcelCommand(object arg)
        {
            return Acl.Ecl["feature/showmodal/ExportItemsToExcel"];
        }

        private void ExecuteExportItemsToExcelCommand(object obj)
        {
            string selectedSids = ServiceHelper.SelectedSIDsToString(this.SelectionReceiver);
            // The argument joins the selected SIDs and CurrentCommaSIDs with a "|" between them.
            POSService.REPLCommand(string.Format("ShowModal ExportItemsToExcel {0}|{1}"
                                   , selectedSids, CurrentCommaSIDs));
        }
        #endregion

        protected override string HelpEntityName()
        {
            // The style page has its own help topic; the comparison ignores case, so "Style" also
            // matches.
            if (string.Equals("style", DetailsVisualState, StringComparison.OrdinalIgnoreCase))
            {
                return "Style";
            }
            return base.HelpEntityName();
        }
        protected override bool CanDoNew()
        {
            // Adding, editing and deleting each need the base check, their own Scl flag (42, 43
            // and 44 in turn), and the current store being HQ.
            return base.CanDoNew() && Acl.Scl[42] && Preferences.Stores.IsCurrentStoreHq;
        }

        protected override bool InternalCanEdit()
        {
            return base.InternalCanEdit() && Acl.Scl[43] && Preferences.Stores.IsCurrentStoreHq;
        }

        protected override bool CanDoDelete()
        {
            return base.CanDoDelete() && Acl.Scl[44] && Preferences.Stores.IsCurrentStoreHq;
        }

        private bool CanExecuteMergeCommand(object arg)
        {
            // Merge needs one or two selected rows, an HQ store, and both Scl flags that edit (43)
            // and delete (44) check.
            return SelectionReceiver.IsOneOrTwoSelection && Preferences.Stores.IsCurrentStoreHq
                && Acl.Scl[43] && Acl.Scl[44];
        }

        private void EditStyle(string state)
        {
            // The style edit takes the item edit's place on the list's overlay; when it ends (the
            // engine back in the item edit), the item edit shows again. A style edit shown stays
            // while the engine comes back to its state.
            var itemEdit = Overlay.ViewModel;
            // If the overlay already shows a combined dialog wrapping a style edit, returning here
            // keeps a second style editor from being stacked when the engine re-enters the style
            // state.
            if (itemEdit is CombinedDlgVM && ((CombinedDlgVM)itemEdit).Entity is EditStyleEntityVM)
                return;
            var styleEdit = Overlay.EditEntity<EditStyleEntityVM>("QBPOS\\InventoryItem\\ItemStyle");
            // itemEdit was read before EditEntity replaced it, so both OK and Cancel put the same
            // item editor back under EntityEditState.
            EventHandler showItemEdit = (s, e) => Overlay.ShowViewModel(EntityEditState, itemEdit);
            styleEdit.RequestOK += showItemEdit;
            styleEdit.RequestCancel += showItemEdit;
        }

        /// <summary>
        /// Raises ReceiptView so the bound receipt page picks up the new wrapper when
        /// DrillDownHistory replaces it.
        /// </summary>
        public ReceiptViewWrapper ReceiptView
        {
            get
            {
                return _receiptView;
            }

            set
            {
                _receiptView = value;
                RaisePropertyChanged("ReceiptView");
            }
        }

        /// <summary>
        /// Raises VoucherView so the bound voucher page picks up the new wrapper when
        /// DrillDownHistory replaces it.
        /// </summary>
        public VoucherViewWrapper VoucherView
        {
            get
            {
                return _voucherView;
            }

            set
            {
                _voucherView = value;
                RaisePropertyChanged("VoucherView");
            }
        }

        /// <summary>
        /// Accepts an InventoryHistory or a ReportDataRow holding "fldDocSID" and
        /// "fldItemHistType"; any other parameter type returns at once.
        /// </summary>
        private void DrillDownHistory(ExecutedRoutedEventArgs executedRoutedEventArgs)
        {
            long? sid = 0;
            string type = string.Empty;

            if (executedRoutedEventArgs.Parameter is InventoryHistory)
            {
                var invHist = executedRoutedEventArgs.Parameter as InventoryHistory;
                sid = invHist.DocSID;
                type = invHist.HistoryType;
            }
            else
            {
                var drowData = executedRoutedEventArgs.Parameter as ReportDataRow;
                if (drowData == null)
                {
                    return;
                }

                sid = (long?)drowData["fldDocSID"];
                type = (string)drowData["fldItemHistType"];
            }

            // A SID of 0 or a null type string ends the drill-down with nothing opened.
            if (sid == 0 || type == null)
            {
                return;
            }

            // Receipt and voucher types are shown in place by switching the detail page.
            // Adjustments, slips, purchase orders and customer orders are handed to the legacy
            // screens with a short document key and the SID. Any other type does nothing.
            ExtendedDocType historyDocType = DocTypeHelper.GetExtendedDocType(type);
            switch (historyDocType)
            {
                case ExtendedDocType.CashReceipt:
                case ExtendedDocType.InvoiceReceipt:
                case ExtendedDocType.RaincheckMemo:
                    // Form a receipt view and navigate to this receipt.
                    var receiptEntity = new Sale.FormerReceiptVM(sid, SchemaHelper.GetReceiptSchema(POSService), POSService, Preferences, Acl);

                    // The receipt is read and marked read before it goes into the wrapper, and the
                    // wrapper is filled before the page switches. That way the "receipt" page
                    // binds to loaded data. "receipt" has no case in the setter, so its caption is
                    // ItemDetailHeader.
                    receiptEntity.ReRead();
                    receiptEntity.DataIsRead();

                    this.ReceiptView = new ReceiptViewWrapper(Preferences);
                    this.ReceiptView.DetailEntry = receiptEntity;
                    this.DetailsVisualState = "receipt";
                    // Stored for ExecuteReprintDetails, which reprints using this SID together
                    // with the "receipt" state.
                    this._detailsDocSid = sid.Value;

                    break;

                case ExtendedDocType.InvoiceVoucher:
                case ExtendedDocType.ReturnVoucher:
                case ExtendedDocType.UnloadedVoucher:
                    // Form a view for voucher history and navigate to this voucher.
                    var voucherEntity = new Receiving.FormerVoucherVM(sid, SchemaHelper.GetVoucherSchema(POSService), POSService, Acl);

                    // Same order as the receipt branch: read, mark read, wrap, then switch the
                    // page to "voucher" and store the SID for reprinting.
                    voucherEntity.ReRead();
                    voucherEntity.DataIsRead();

                    this.VoucherView = new VoucherViewWrapper();
                    this.VoucherView.DetailEntry = voucherEntity;
                    this.DetailsVisualState = "voucher";
                    this._detailsDocSid = sid.Value;

                    break;

                case ExtendedDocType.CostAdjustment:
                    // Each legacy jump goes through SwitchableExecute and passes the doc key with
                    // the SID as a string, for example "costAdj" and "12345".
                    SwitchableExecute(() => POSCommands.ShowDocumnentsInLegacy("costAdj", sid.ToString()));
                    break;
                case ExtendedDocType.QuantityAdjustment:
                    SwitchableExecute(() => POSCommands.ShowDocumnentsInLegacy("qtyAdj", sid.ToString()));
                    break;
                case ExtendedDocType.HoldCostAdjustment:
                    SwitchableExecute(() => POSCommands.ShowDocumnentsInLegacy("hedCostAdj", sid.ToString()));
                    break;
                case ExtendedDocType.HoldQuantityAdjustment:
                    SwitchableExecute(() => POSCommands.ShowDocumnentsInLegacy("hedQtyAdj", sid.ToString()));
                    break;
                
                case ExtendedDocType.CashOrder:
                case ExtendedDocType.InvoiceOrder:
                    SwitchableExecute(() => POSCommands.ShowDocumnentsInLegacy("slip", sid.ToString()));
                    break;
                case ExtendedDocType.HeldCashOrder:
                case ExtendedDocType.HeldInvoiceOrder:
                    SwitchableExecute(() => POSCommands.ShowDocumnentsInLegacy("heldSlip", sid.ToString()));
                    break;

                case ExtendedDocType.PurchaseOrder:
                    SwitchableExecute(() => POSCommands.ShowDocumnentsInLegacy("PO", sid.ToString()));
                    break;

                case ExtendedDocType.SalesOrder:
                    SwitchableExecute(() => POSCommands.ShowDocumnentsInLegacy("SO", sid.ToString()));
                    break;
                case ExtendedDocType.Layaway:
                    SwitchableExecute(() => POSCommands.ShowDocumnentsInLegacy("Layaway", sid.ToString()));
                    break;
                case ExtendedDocType.WorkOrder:
                    SwitchableExecute(() => POSCommands.ShowDocumnentsInLegacy("WO", sid.ToString()));
                    break;
            }
        }

        #region GotoMode

        /// <summary>
        /// Set once in the constructor; the style page and SelectedChanged read it.
        /// </summary>
        public StyleVM StyleEntry { get; private set; }

        public string DetailsVisualState
        {
            get
            {
                return _detailsVisualState;
            }

            // Stores the value and raises the change first, then picks the caption. "style" with a
            // null StyleEntry returns before DetailCaption is raised and before the delayed
            // message is scheduled. "style" also re-runs SelectedChanged with the current item so
            // the style list selects it. "orders" refreshes the item's reports. "group" reads
            // QBItemType: the value "Group" gives the group header and anything else gives the
            // assembly header.
            set
            {
                _detailsVisualState = value;
                RaisePropertyChanged("DetailsVisualState");
                switch (value)
                {
                    case "style":
                        if (StyleEntry != null)
                        {
                            DetailCaption = ItemStyleHeader;
                            SelectedChanged(DetailEntry.Id);
                        }
                        else
                        {
                            return;
                        }
                        break;

                    case "reorder":
                        DetailCaption = ItemReorderPointHeader;
                        break;

                    case "price":
                        DetailCaption = ItemPricingHeader;
                        break;

                    case "vendor":
                        DetailCaption = ItemVendorHeader;
                        break;

                    case "unit":
                        DetailCaption = ItemUOMHeader;
                        break;

                    case "orders":
                        DetailCaption = ItemOrdersHeader;
                        ((InventoryItemVM)DetailEntry).RefreshReports();
                        break;

                    case "storeQty":
                        DetailCaption = ItemStoreQtyHeader;
                        break;

                    case "group":
                        DetailCaption = (string)DetailEntry.GetFieldValue("QBItemType") == "Group" ? ItemGroupHeader : ItemAssemblyHeader;
                        break;

                    default:
                        DetailCaption = ItemDetailHeader;
                        break;
                }

                RaisePropertyChanged("DetailCaption");
                // Observable.Timer uses Rx's default scheduler, so VisualStateChanged runs off the
                // UI thread about 0.1 s later. It reads DetailsVisualState at that moment, so two
                // quick sets both send the latest value.
                Observable.Timer(TimeSpan.FromSeconds(0.1)).Subscribe(VisualStateChanged);
            }
        }

        private void VisualStateChanged(long l)
        {
            Messenger.SendMessage(new DetailVisualStateChangedMessage(DetailsVisualState));
        }

        private void GoToState(ExecutedRoutedEventArgs cmd)
        {
            // The parameter is cast directly, so a non-string parameter throws
            // InvalidCastException.
            DetailsVisualState = (string)cmd.Parameter;
        }

        #endregion

        #region Special code for InventoryItemsPriceAndCost

        /// <summary>
        /// Picks the edit sub-page that matches the detail page now shown, and registers it through
        /// Jinxer before the base edit opens. For "main", "orders", "group" and any other state, no
        /// sub-page is chosen and only the base edit runs.
        /// </summary>
        protected override void DoEdit()
        {
            Action<EditInventoryItemVM> showWhat = null;
            switch (DetailsVisualState)
            {
                case "price":
                    showWhat = vm => vm.ShowPrice.Execute(null);
                    break;

                case "unit":
                    showWhat = vm => vm.ShowUnits.Execute(null);
                    break;

                case "vendor":
                    showWhat = vm => vm.ShowVendors.Execute(null);
                    break;

                case "reorder":
                    showWhat = vm => vm.ShowReorderPoints.Execute(null);
                    break;

                case "storeQty":
                    showWhat = vm => vm.ShowStoreQty.Execute(null);
                    break;

                case "style":
                    showWhat = vm => vm.ShowStyle.Execute(null);
                    break;

                case "picture":
                    showWhat = vm => vm.ShowPicture.Execute(null);
                    break;
            }

            // When a sub-page is chosen, Jinxer receives it before base.DoEdit runs.
            if (showWhat != null)
            {
                Context.Resolve<Jinxer>().JinxVM(showWhat);
            }

            base.DoEdit();
        }

        #endregion

        public DelegatingCommand IwtREPLCommand { get; private set; } // REPL            
        public DelegatingCommand IwtShowModalCommand { get; private set; } // Show modal
        public DelegatingCommand IwtUICommand { get; private set; } // UI

        public DelegatingCommand IWTReprintCmd { get; private set; }
        public DelegatingCommand ReprintDetails { get; private set; }
        public DelegatingCommand IwtMakeSale { get; private set; }
        public DelegatingCommand IwtReceiveItems { get; private set; }
        public DelegatingCommand MergeCommand { get; private set; }
        public DelegatingCommand EditAssembly { get; private set; }
        public DelegatingCommand NewCustomerOrderCommand { get; private set; }
        public DelegatingCommand NewPurchaseOrderCommand { get; private set; }
        public DelegatingCommand ExportItemsToExcelCommand { get; private set; }
        public DelegatingCommand ExportItemPicturesToExcelCommand { get; private set; }
        /// <summary>
        /// The parameter is the REPL command name and is cast straight to string.
        /// </summary>
        private bool CanExecuteIwtREPLCommand(object arg)
        {
            return POSCommands.CanExecuteReplCommand((string)arg);
        }

        private bool CanExecuteIwtShowModalCommand(object arg)
        {
            return POSCommands.CanExecuteShowModalCommand((string)arg);
        }

        private bool CanExecuteIwtUICommand(object arg)
        {
            return POSCommands.CanExecuteUICommand((string)arg);
        }

        private void ExecuteIwtREPLCommand(object obj)
        {
            POSCommands.ExecuteReplCommand((string)obj);
        }

        /// <summary>
        /// "reports" runs through FakeSwitchableExecute and "PI" through SwitchableExecute; every
        /// other modal name is shown directly.
        /// </summary>
        private void ExecuteIwtShowModalCommand(object obj)
        {
            if ((string)obj == "reports")
            {
                FakeSwitchableExecute(() => { POSCommands.ExecuteShowModalCommand((string)obj); });
            }
            else if ((string)obj == "PI")
            {
                SwitchableExecute(() => { POSCommands.ExecuteShowModalCommand((string)obj); });
            }
            else
            {
                POSCommands.ExecuteShowModalCommand((string)obj);
            }
        }

        private void ExecuteIwtUICommand(object obj)
        {
            POSCommands.ExecuteUICommand((string)obj);
        }

        /// <summary>
        /// Both print commands enable on the same check. Their execute handlers re-check
        /// HasSelection before building the SID string.
        /// </summary>
        private bool CanExecuteIWTReprintTagsCmd(object arg)
        {
            return OneOrMoreSelectionExist();
        }

        private bool CanExecuteIWTReprintCmd(object arg)
        {
            return OneOrMoreSelectionExist();
        }

        private void ExecuteIWTReprintCmd(object obj)
        {
            if (!SelectionReceiver.HasSelection)
            {
                return;
            }
            string selectedSids = ServiceHelper.SelectedSIDsToString(this.SelectionReceiver);
            // Sends "PrintList Item" followed by the selected SIDs as a root command.
            POSService.REPLCommand(new RootCommand("PrintList Item " + selectedSids));
        }

        private void ExecuteReprintDetails(object obj)
        {
            // Reprints the drilled-down document using the stored SID and the current page
            // ("receipt" or "voucher"). Before any drill-down the SID sent is "0".
            Context.Resolve<ShellVM>().ExecuteReprint(this._detailsDocSid.ToString(), DetailsVisualState);
        }

        private void ExecuteIWTReprintTagsCmd(object obj)
        {
            if (!SelectionReceiver.HasSelection)
            {
                return;
            }
            string selectedSids = ServiceHelper.SelectedSIDsToString(this.SelectionReceiver);
            // Sends "PrintTags Item" followed by the selected SIDs as a root command.
            POSService.REPLCommand(new RootCommand("PrintTags Item " + selectedSids));
        }

        #region Nav from items

        private bool CanExecuteIwtMakeSale(object arg)
        {
            // Enabled when the "sale" REPL command is allowed and the list has a current row
            // (CurrentIndex is 0 or more).
            return CanExecuteIwtREPLCommand("sale") && CurrentIndex >= 0;
        }

        private void ExecuteIwtMakeSale(object obj)
        {
            // Does nothing while a list row is being edited inline.
            if (IsListEditing)
            {
                return;
            }

            // The sale screen is opened even with no selection. Only then, and only if rows are
            // selected, are their SIDs added through "additem" in the QBPOS\Sale state.
            ExecuteIwtREPLCommand("sale");
            if (!SelectionReceiver.HasSelection)
            {
                return;
            }
            var selectedSids = ServiceHelper.SelectedSIDsToString(this.SelectionReceiver);
            Context.Resolve<Jinxer>().JinxVM<SaleVM>(_ => POSService.REPLCommand(new REPLCommand("QBPOS\\Sale", "additem " + selectedSids)));
        }

        private bool CanExecuteIwtReceiveItems(object arg)
        {
            // Enabled when the "newvoucher" REPL command is allowed and the list has a current
            // row.
            return CanExecuteIwtREPLCommand("newvoucher") && CurrentIndex >= 0;
        }

        private void ExecuteIwtReceiveItems(object obj)
        {
            if (IsListEditing)
            {
                return;
            }

            // A new voucher is opened first. If rows are selected, their SIDs are then sent as
            // "additem" to the QBPOS\Voucher state.
            ExecuteIwtREPLCommand("newvoucher");
            if (!SelectionReceiver.HasSelection)
            {
                return;
            }
            var selectedSids = ServiceHelper.SelectedSIDsToString(this.SelectionReceiver);
            Context.Resolve<Jinxer>().JinxVM<VoucherVM>(_ => POSService.REPLCommand(new REPLCommand("QBPOS\\Voucher", "additem " + selectedSids)));
        }
        #endregion
        #region Merge Item

        private void ExecuteMergeCommand(object obj)
        {

            // Only progress that passes OnSuccess reaches MergeCommandNotify. It arrives on the
            // dispatcher thread, where PopulateLast refreshes the list.
            POSService.REPLCommand(new RootCommand("Merge Item " + ServiceHelper.SelectedSIDsToString(SelectionReceiver)))
                .OnSuccess()
                .ObserveOnDispatcher()
                .Subscribe(MergeCommandNotify);
        }

        private void MergeCommandNotify(REPLCommandProgress cmd)
        {
            PopulateLast();
        }
        #endregion

        #region Create and Edit Assembly

        private void ExecuteNewCustomerOrderCommand(object obj)
        {
            if (!SelectionReceiver.HasSelection)
            {
                return;
            }
            string selectedSids = ServiceHelper.SelectedSIDsToString(this.SelectionReceiver);
            // A null parameter or "newSO" starts a sales order, and "newLayaway" and "newWO" pick
            // the other kinds. Matching ignores case, and any other value sends nothing.
            if (obj == null || obj.ToString().Equals("newSO", StringComparison.OrdinalIgnoreCase))
            {
                POSService.REPLCommand(new RootCommand("NewCustomerOrder Item " + selectedSids));
            }
            else if (obj.ToString().Equals("newLayaway", StringComparison.OrdinalIgnoreCase))
            {
                POSService.REPLCommand(new RootCommand("NewLayaway Item " + selectedSids));
            }
            else if (obj.ToString().Equals("newWO", StringComparison.OrdinalIgnoreCase))
            {
                POSService.REPLCommand(new RootCommand("NewWorkOrder Item " + selectedSids));
            }
        }

        private bool CanExecuteNewCustomerOrderCommand(object arg)
        {
            // The button's parameter ("newSO", "newLayaway" or "newWO") is itself the ShowModal
            // name whose permission is checked.
            return POSCommands.CanExecuteShowModalCommand(arg.ToString())

                && SelectionReceiver.HasSelection;
        }
        
        private bool CanExecuteNewPurchaseOrderCommand(object arg)
        {
            return POSCommands.CanExecuteShowModalCommand("newPO")
                && SelectionReceiver.HasSelection;
        }

        private void ExecuteNewPurchaseOrderCommand(object obj)
        {
            if (!SelectionReceiver.HasSelection)
            {
                return;
            }
            string selectedSids = ServiceHelper.SelectedSIDsToString(this.SelectionReceiver);
            // The command text is "NewPurchaseOrder " followed by the selected SIDs, then a
            // trailing "0,".
            POSService.REPLCommand(new RootCommand("NewPurchaseOrder " + selectedSids + "0,"));
        }

        /// <summary>
        /// Only the assembly and group states reach this handler. The assembly state opens
        /// EditAssemblyVM, and any other state opens EditGroupVM.
        /// </summary>
        private void DoEditGrass(string state)
        {
            if (state == "QBPOS\\Assembly")
            {
                Overlay.EditEntity<EditAssemblyVM>(state, AssemblySavedSuccessfully);
            }
            else
            {
                Overlay.EditEntity<EditGroupVM>(state, AssemblySavedSuccessfully);
            }
        }

        private static void AssemblySavedSuccessfully(object sender, EntityEventArgs e)
        {
        }

        private void ExecuteEditAssembly(object obj)
        {
            // Item type Assembly sends "editassembly <id>". Any other type, group included, sends
            // "editgroup <id>".
            POSService.REPLCommand(
                ((InventoryItemVM)DetailEntry).InvnItemType == InvnItemType.Assembly
                ? new RootCommand("editassembly " + DetailEntry.Id)
                : new RootCommand("editgroup " + DetailEntry.Id));
        }

        #endregion

        #region init

        /// <summary>
        /// Loads the sorted, filtered list first, then moves to the item. A SID of 0 just shows the
        /// list.
        /// </summary>
        public InventoryItemsVM(IComponentContext context, long sid)
            : this(context)
        {
            PopulateFilterWithSort();
            if (sid != 0)
            {
                NavigateTo(sid);
            }
        }

        public InventoryItemsVM(IComponentContext context, string keyword)
            : this(context)
        {
            // The keyword is set before PopulateKeyword so the first load is already filtered by
            // it.
            KeywordSearchProtected = keyword;
            PopulateKeyword();
        }

        #endregion

        public override void DetailsVisibilityChanged(bool value)
        {
            // The base handles the flag first, then the item detail receives it so it can react to
            // being shown or hidden.
            base.DetailsVisibilityChanged(value);
            ((InventoryItemVM)DetailEntry).DetailsVisibilityChanged(value);
        }

        protected override void SelectedChanged(long? sid)
        {
            // Base selection handling runs first. Reports are pinged only while details are
            // visible, and a null SID is sent as 0.
            base.SelectedChanged(sid);
            if (IsDetailsVisible)
            {
                ((InventoryItemVM)DetailEntry).PingReports(sid ?? 0);
            }

            // The style sync below runs only on the style page and only when StyleEntry exists.
            if (DetailsVisualState != "style" || StyleEntry == null)
            {
                return;
            }

            // If the selected SID is already one of the style's items, that row is just selected
            // and nothing is reloaded. For example, moving between two sizes of one style only
            // moves the highlight.
            if (sid.HasValue)
            {
                var styleBundleList = StyleEntry.GetScopeValue("ItemList");
                foreach (ServiceDataScope styleBundle in styleBundleList)
                {
                    var itemSid = styleBundle.GetFieldValue("ItemSID") as long?;
                    if (sid == itemSid)
                    {
                        StyleEntry.Selected = styleBundle;
                        return;
                    }
                }
            }

            // Otherwise the style is reloaded on the UI dispatcher at Background priority, after
            // pending higher-priority work. Data is read only for a non-null, non-zero SID. A null
            // or 0 SID leaves the entry cleared but still marked read and reset.
            POSService.MainDispatcher.BeginInvoke(new Action(() =>
                {
                    StyleEntry.Clear();
                    StyleEntry.Id = sid;
                    if (sid != null)
                    {
                        if (sid != 0)
                        {
                            ServiceHelper.ReadServiceData(POSService, StyleEntry);
                        }
                    }

                    StyleEntry.DataIsRead();
                    StyleEntry.NotifyReset();
                }), DispatcherPriority.Background);
        }

        internal override void CheckDetailView()
        {
            base.CheckDetailView();
            // Receipt and voucher pages belong to a drilled-down document, so a new detail view
            // returns to the main page.
            if (DetailsVisualState == "receipt" || DetailsVisualState == "voucher")
            {
                DetailsVisualState = "main";
                return;
            }

            if (DetailsVisualState != "group")
            {
                return;
            }

            var invnitemType = ((InventoryItemVM)DetailEntry).InvnItemType;
            // The group page stays only for assembly or group items; any other item type goes back
            // to the main page.
            if (invnitemType != InvnItemType.Assembly && invnitemType != InvnItemType.Group)
            {
                DetailsVisualState = "main";
                return;
            }

            // The caption is taken from InvnItemType here, whereas the setter reads the QBItemType
            // field.
            DetailCaption = invnitemType == InvnItemType.Group
                    ? ItemGroupHeader
                    : ItemAssemblyHeader;
            RaisePropertyChanged("DetailCaption");
        }

        protected override void ExecuteAddToBasket(object obj)
        {
            // Outside basket mode the request is ignored. Inside it, the basket's own AddToBasket
            // command runs with a null parameter.
            if (!Basket.IsActive)
            {
                return;
            }
            Basket.AddToBasket.Execute(null);
        }
    }
}
