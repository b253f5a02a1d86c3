/*
 * Backs the receipt history lists. GeneralSalesHistoryVm wires a set of DelegatingCommands to the
 * REPL service, to entries of Acl.Scl and to the shared DetailEntry. SalesHistoryVm adds the
 * side-button layout and the opening behaviour for completed receipts. Most receipt edits follow
 * one path: a root "edit {id} receipt" REPL command is sent, and only its successful progress
 * opens a sub-editor through EditEntityPart in the "QBPOS\\EditReceipt" state. The isHeld
 * constructor flag switches the list filter, report area, edit caption and reprint type between
 * held and completed receipts. For held receipts, Edit means unhold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Intuit.LORVIVIO.QBPOSInterop;
using QBPOSShell.ViewModel.Customers;
using QBPOSShell.Lookup;
using Intuit.LORVIVIO.Common;
using Autofac;
using System.Linq.Expressions;
using QBPOSShell.ViewModel.Shared;
using System.Collections.ObjectModel;
using Intuit.LORVIVIO.QBPOSInterop.ACL;
using Intuit.LORVIVIO.AddonContracts;
using System.Windows;
using System.Reactive.Linq;

namespace QBPOSShell.ViewModel.Sale
{
    /// <summary>
    /// List view model for receipts, and also the REPL state holder through REPLState. Its
    /// constructor is protected, so it is built through subclasses that choose held or completed
    /// mode.
    /// </summary>
    public class GeneralSalesHistoryVm : GeneralListVM<EntityVM>, IREPLState
    {
        /// <summary>
        /// Fixed at construction. ExtraFilter, ExecuteIwtReprintCmd and the constructor's
        /// report-area choice all read it.
        /// </summary>
        private readonly bool _isHeld;
        private readonly Preferences _preferences;
        private readonly IComponentContext _context;
        /// <summary>
        /// Area icon taken as a pack URI resource from the presentation assembly.
        /// </summary>
        protected override Uri AreaImageSourceUri()
        {
            return new Uri("pack://application:,,,/QBPOSShell.Presentation;Component/Image/AreaImages/24x24_sales_history.png");
        }

        /// <summary>
        /// The base is given the "receipt" key. DetailEntry must exist before ShippingOptionsVM is
        /// built, because it is passed into that view model.
        /// </summary>
        protected GeneralSalesHistoryVm(IComponentContext context, bool isHeld)
            : base(context, "receipt")
        {
            // The list offers neither in-place editing nor adding. Edit is redefined below as
            // unhold, and only for held receipts.
            EditingAvailable = false;
            AddingAvailable = false;
            _preferences = context.Resolve<Preferences>();
            _context = context;
            // Built from the merchant's tender preferences. IsAccountVisible reads it.
            AvailTenders = new AvailableTenders(_preferences.Merchant.AvailableTenders);
            // The single detail view model that every command below reads its Id and fields from.
            // CheckDetailView re-pushes it into ShippingOptionsVM.
            DetailEntry = new FormerReceiptVM(null, Schema, POSService, _preferences, Acl);
            EntityName = "Receipt";
            SideButtonsAreaName = "FormerReceipt";
            AddCaption = "New Sale";

            // Each DelegatingCommand pairs an Execute handler with a CanExecute predicate defined
            // further down. The Iwt ones forward their string parameter to POSCommands.
            IwtREPLCommand = new DelegatingCommand()
            {
                ExecuteRequested = ExecuteIwtREPLCommand,
                CanExecuteRequested = CanExecuteIwtREPLCommand
            };

            IwtShowModalCommand = new DelegatingCommand()
            {
                ExecuteRequested = ExecuteIwtShowModalCommand,
                CanExecuteRequested = CanExecuteIwtShowModalCommand
            };

            IwtUICommand = new DelegatingCommand()
            {
                ExecuteRequested = ExecuteIwtUiCommand,
                CanExecuteRequested = CanExecuteIwtUiCommand
            };

            CallForReturnReceipt = new DelegatingCommand()
            {
                ExecuteRequested = ExecuteCallForReturnReceipt,
                CanExecuteRequested = CanExecuteCallForReturnReceipt
            };

            IWTReprintCmd = new DelegatingCommand()
            {
                CanExecuteRequested = CanExecuteIwtReprintCmd,
                ExecuteRequested = ExecuteIwtReprintCmd,
            };

            IWTReverseCmd = new DelegatingCommand()
            {
                ExecuteRequested = ExecuteIwtReverseCmd,
                CanExecuteRequested = CanExecuteIwtReverseCmd
            };

            NewCustomerOrderCommand = new DelegatingCommand()
            {
                ExecuteRequested = ExecuteNewCustomerOrderCommand,
                CanExecuteRequested = CanExecuteNewCustomerOrderCommand
            };

            WriteLettersSelected = new DelegatingCommand()
            {
                ExecuteRequested = ExecuteWriteLettersSelected,
                CanExecuteRequested = CanExecuteWriteLettersSelected
            };

            ManageLetterTemplates = new DelegatingCommand()
            {
                ExecuteRequested = ExecuteManageLetterTemplates,
                CanExecuteRequested = CanExecuteManageLetterTemplates
            };

            EditPromoCodeNotes = new DelegatingCommand()
            {
                ExecuteRequested = ExecuteEditPromoCodeNotes,
                CanExecuteRequested = CanExecuteEditPromoCodeNotes
            };

            EditShippingInfo = new DelegatingCommand()
            {
                ExecuteRequested = ExecuteEditShippingInfo,
                CanExecuteRequested = CanExecuteEditShippingInfo
            };

            ChangeCustomer = new DelegatingCommand()
            {
                ExecuteRequested = ExecuteChangeCustomer,
                CanExecuteRequested = CanExecuteChangeCustomer
            };
            ChangeCashier = new DelegatingCommand()
            {
                ExecuteRequested = ExecuteChangeCashier,
                CanExecuteRequested = CanExecuteChangeCashier
            };
            // The Iwt CanExecute and Execute handlers and CanExecuteNewCustomerOrderCommand
            // dereference POSCommands, so it has to be resolved here, inside the constructor.
            POSCommands = context.Resolve<POSCommands>();
            FindCustomer = new FindCustomerVM(Acl, Context.Resolve<CustomerLookup>(), POSService, this);
            // _isHeld is assigned before UpdateFiltersByExtraFilter runs, so the ExtraFilter
            // override already sees the held value when the filter is rebuilt.
            _isHeld = isHeld;
            if (_isHeld)
            {
                // Held mode appends "&DataState=(1)" to the filter, turns on keywords, reports
                // under "HeldReceipt" and captions Edit as "Unhold".
                UpdateFiltersByExtraFilter();
                HasKeywords = true;
                ReportArea = "HeldReceipt";
                EditCaption = "Unhold";
            }
            else
            {
                ReportArea = "FormerReceipt";
            }
            // The shipping panel's edit callback goes back through ExecuteEditShippingInfo, with a
            // null argument, so it follows the same track-or-edit path as the side button.
            ShippingOptionsVM = new ShippingOptionsVM(context, DetailEntry, false, this)
            {
                EditShipping = () => this.ExecuteEditShippingInfo(null)
            };
            // Each time the service reports the state "QBPOS\\Customer", EditCustomer opens the
            // customer editor. The subscription is registered with AddToDisposer against this
            // instance.
            ObservableHelper.AddToDisposer(POSService.StateSub.Where(state => state == "QBPOS\\Customer")
                .Subscribe(EditCustomer), this);
        }

        /// <summary>
        /// Hidden when the BillToLookup value is null, is not a string, or is the empty string, so
        /// a receipt without a customer shows no edit link. CheckDetailView raises the change
        /// notification.
        /// </summary>
        public Visibility IsCustomerEditable
        {
            get
            {
                var cust = DetailEntry.GetFieldValue("BillToLookup");


                if (cust == null || !(cust is string) || ((string)cust) == "")
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Opens an EditCustomerVM overlay for the given state. When it completes, the callback
        /// first sets BillToLookup in the EditReceipt REPL state to the edited customer's CustSID,
        /// then sends Save. The order matters, since Save persists whatever has been set before it.
        /// ReturnToState is cleared to the empty string.
        /// </summary>
        private void EditCustomer(string state)
        {
            Overlay.EditEntity<EditCustomerVM>(state, (sender, args) =>
            {
                POSService.REPLCommand(new FldSetCommand(REPLState, "BillToLookup", args.EntityData.GetFieldValue("CustSID")));
                POSService.REPLCommand(new REPLCommand(REPLState, "Save"));
            }).ReturnToState = "";
        }

        /// <summary>
        /// Completed lists keep the base filter. Held lists replace it with the DataState=(1)
        /// clause.
        /// </summary>
        protected override string ExtraFilter()
        {
            if (!_isHeld)
                return base.ExtraFilter();
            else
                return "&DataState=(1)";
        }

        /// <summary>
        /// Shipping edits follow the base edit permission unchanged.
        /// </summary>
        public bool CanEditShipping()
        {
            return CanDoEdit();
        }

        public ShippingOptionsVM ShippingOptionsVM { get; private set; }

        /// <summary>
        /// After the base refresh, rebinds the shipping panel to the current DetailEntry. It also
        /// raises IsCustomerEditable, because that property is computed from the entry and has no
        /// other notification.
        /// </summary>
        internal override void CheckDetailView()
        {
            base.CheckDetailView();
            if (this.ShippingOptionsVM != null)
                this.ShippingOptionsVM.Data = DetailEntry;
            RaisePropertyChanged("IsCustomerEditable");
        }

        /// <summary>
        /// Opens the receipt for editing at the root state, for example Id 42 gives "edit 42
        /// receipt". Only successful progress reaches EditCashierCommand, so a failed edit opens no
        /// editor.
        /// </summary>
        private void ExecuteChangeCashier(object obj)
        {
            POSService.REPLCommand(new REPLCommand("", string.Format("edit {0} receipt", DetailEntry.Id)))
                .OnSuccess()
                .Subscribe(EditCashierCommand);

        }
        /// <summary>
        /// Shows the "Receipt_Edit_Cashier" part of the EditReceipt state, with a ReceiptCashierVM
        /// created over the part's data.
        /// </summary>
        private void EditCashierCommand(REPLCommandProgress cmd)
        {
            EditEntityPart("QBPOS\\EditReceipt", "Receipt_Edit_Cashier", "Edit Cashier", data =>
            {
                return new ReceiptCashierVM(POSService, data);
            });
        }
        /// <summary>
        /// Needs the access flag at index 153 and a valid selection. CanChangeCashier governs only
        /// the button's visibility, which is false whenever the security preference is on.
        /// </summary>
        private bool CanExecuteChangeCashier(object arg)
        {
            return Acl.Scl[153] && IsSelectionValid();
        }
        public bool CanChangeCashier { get { return !_preferences.General.UseSecurity; } }

        public FindCustomerVM FindCustomer { get; private set; }
        /// <summary>
        /// Same edit-then-open sequence as ChangeCashier, ending in the customer part.
        /// </summary>
        private void ExecuteChangeCustomer(object obj)
        {
            POSService.REPLCommand(new REPLCommand("", string.Format("edit {0} receipt", DetailEntry.Id)))
                .OnSuccess()
                .Subscribe(EditCustomerCommand);

        }

        /// <summary>
        /// The customer editor gets the shared FindCustomer lookup, the component context and the
        /// overlay, so it can search for and create customers.
        /// </summary>
        private void EditCustomerCommand(REPLCommandProgress cmd)
        {
            EditEntityPart("QBPOS\\EditReceipt", "Receipt_Edit_Customer", "Enter Customer", data =>
            {
                return new ReceiptEditCustomerVM(POSService, data, FindCustomer, _context, Overlay);
            });
        }

        /// <summary>
        /// Besides the flag at 153 and a valid selection, it refuses when the detail schema marks
        /// BillToLookup as read-only.
        /// </summary>
        private bool CanExecuteChangeCustomer(object arg)
        {
            if (!Acl.Scl[153] || !IsSelectionValid())
                return false;
            return !DetailEntry.Attributes["BillToLookup", "IsReadOnly"];
        }

        /// <summary>
        /// If the shipping panel already holds a valid ship-manager shipment, it tracks that
        /// shipment instead of editing. Otherwise it first sends "QBMessage EditShipping", then on
        /// success sends the edit command. The SelectMany result keeps only the edit progress.
        /// Take(1) opens the editor at most once, and id is read before the chain starts, so the
        /// edit targets the receipt that was current when the command ran.
        /// </summary>
        private void ExecuteEditShippingInfo(object obj)
        {
            if (ShippingOptionsVM != null && ShippingOptionsVM.IsValidShipmentWithShipManager())
            {
                ShippingOptionsVM.TrackShipment.Execute(null);
                return;
            }

            var id = DetailEntry.Id;
            var shipAndEdit = POSService.REPLCommand(new RootCommand("QBMessage EditShipping"))
                .OnSuccess()
                .SelectMany(shipCmd => POSService.REPLCommand(new REPLCommand("", string.Format("edit {0} receipt", id)))
                                                .OnSuccess(),
                            (shipCmd, editCmd) => editCmd);

            shipAndEdit.Take(1).Subscribe(EditShippingInfoCommand);
        }
        /// <summary>
        /// Shows the "Receipt_ShippingInfo" part with a ShippingInfoVM built from the context and
        /// the part's data.
        /// </summary>
        private void EditShippingInfoCommand(REPLCommandProgress cmd)
        {
            EditEntityPart("QBPOS\\EditReceipt", "Receipt_ShippingInfo", "Enter Shipping Info", data =>
            {
                return new ShippingInfoVM(Context, data);
            });
        }
        /// <summary>
        /// Uses IsEditable rather than IsSelectionValid, unlike the cashier and customer commands.
        /// </summary>
        private bool CanExecuteEditShippingInfo(object arg)
        {
            return Acl.Scl[153] && IsEditable();
        }

        private bool CanExecuteEditPromoCodeNotes(object arg)
        {
            return Acl.Scl[153] && IsEditable();
        }
        /// <summary>
        /// Edit-then-open sequence for promo code and notes. EditPromoCodeNotesCommand passes no
        /// view-model factory to EditEntityPart.
        /// </summary>
        private void ExecuteEditPromoCodeNotes(object obj)
        {
            POSService.REPLCommand(new REPLCommand("", string.Format("edit {0} receipt", DetailEntry.Id)))
                .OnSuccess()
                .Subscribe(EditPromoCodeNotesCommand);

        }
        private void EditPromoCodeNotesCommand(REPLCommandProgress cmd)
        {
            EditEntityPart("QBPOS\\EditReceipt", "Receipt_PromoCode_Notes", "Enter Promo Code/Notes", null);
        }
        /// <summary>
        /// Reverse needs the flag at index 33 and the base IsRevertable check.
        /// </summary>
        private bool CanExecuteIwtReverseCmd(object arg)
        {
            return Acl.Scl[33] && IsRevertable();
        }
        /// <summary>
        /// True only for a valid selection whose InvcHdrRcptType is "Sales" or "Return", compared
        /// case-insensitively. For example "sales" passes, while null compares as unequal to both
        /// and fails.
        /// </summary>
        private bool CanCopySelectedReceipt()
        {
            if (!IsSelectionValid())
                return false;

            var rcptType = DetailEntry.GetFieldValue("InvcHdrRcptType");
            var strType = (rcptType != null) ? (string)rcptType : null;

            return ((string.Compare("Sales", strType, true) == 0) || (string.Compare("Return", strType, true) == 0));
        }
        /// <summary>
        /// Accept Return needs the flag at index 32 plus the same receipt-type rule.
        /// </summary>
        private bool CanExecuteCallForReturnReceipt(object arg)
        {
            return Acl.Scl[32] && CanCopySelectedReceipt();
        }
        public AvailableTenders AvailTenders { get; private set; }

        /// <summary>
        /// Indexes the tender availability by TenderInfoType.Account.
        /// </summary>
        public bool IsAccountVisible { get { return AvailTenders[(int)TenderInfoType.Account]; } }

        /// <summary>
        /// Disposes the base first, then the FindCustomer instance this class created.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            this.FindCustomer.Dispose();
        }
        /// <summary>
        /// Sends "WriteLetters Templates Receipt", because EntityName is set to "Receipt" in the
        /// constructor.
        /// </summary>
        private void ExecuteManageLetterTemplates(object obj)
        {
            POSService.REPLCommand(new RootCommand("WriteLetters Templates " + EntityName));
        }

        /// <summary>
        /// Does nothing without a selection. Otherwise it sends "WriteLetters Selected {ids}
        /// Receipt", with the ids formatted by SelectedSIDsToString.
        /// </summary>
        private void ExecuteWriteLettersSelected(object obj)
        {
            if (!SelectionReceiver.HasSelection)
                return;

            var selectedIds = ServiceHelper.SelectedSIDsToString(SelectionReceiver);
            POSService.REPLCommand(new RootCommand(String.Format(@"WriteLetters {0} {1} {2}", 
                "Selected", selectedIds, EntityName)));
        }

        /// <summary>
        /// Both letter commands need the flag at index 157. Writing letters also needs a selection.
        /// </summary>
        private bool CanExecuteManageLetterTemplates(object arg)
        {
            return Acl.Scl[157];
        }

        private bool CanExecuteWriteLettersSelected(object arg)
        {
            return Acl.Scl[157] && SelectionReceiver.HasSelection;
        }


        #region NewCustomerOrder
        /// <summary>
        /// Uses the parameter string as the ShowModal key, for example "newLayaway", together with
        /// the base selection check.
        /// </summary>
        private bool CanExecuteNewCustomerOrderCommand(object arg)
        {
            return POSCommands.CanExecuteShowModalCommand(arg.ToString()) && CanDoSelectionBased();
        }

        /// <summary>
        /// oldRcpSid stays 0 when no valid detail entry exists. A null parameter or "newSO" in any
        /// case sends NewCustomerOrder. For example the "NewSO" side button with Id 42 sends
        /// "NewCustomerOrder Receipt 42". A parameter that matches none of the three sends nothing.
        /// </summary>
        private void ExecuteNewCustomerOrderCommand(object obj)
        {
            var oldRcpSid = (long?)0;
            if (DetailEntryValid())
            {
                oldRcpSid = DetailEntry.Id;
            }

            if (obj == null || obj.ToString().Equals("newSO", StringComparison.OrdinalIgnoreCase))
            {
                POSService.REPLCommand("NewCustomerOrder Receipt " + oldRcpSid.ToString());
            }
            else if (obj.ToString().Equals("newLayaway", StringComparison.OrdinalIgnoreCase))
            {
                POSService.REPLCommand("NewLayaway Receipt " + oldRcpSid.ToString());
            }
            else if (obj.ToString().Equals("newWO", StringComparison.OrdinalIgnoreCase))
            {
                POSService.REPLCommand("NewWorkOrder Receipt " + oldRcpSid.ToString());
            }
        }
        #endregion

        public bool IsHeld { get { return _isHeld; } }

        /// <summary>
        /// Copy needs the base check, the flag at index 34 and a Sales or Return receipt.
        /// </summary>
        protected override bool CanDoCopy()
        {
            return base.CanDoCopy() && Acl.Scl[34] && CanCopySelectedReceipt();
        }

        /// <summary>
        /// Held receipts additionally need the flag at index 165 before the base edit check
        /// applies. The cast relies on DetailEntry having been created as a FormerReceiptVM.
        /// </summary>
        protected override bool InternalCanEdit()
        {
            if (((FormerReceiptVM)DetailEntry).IsHeld)
                return Acl.Scl[165]
                        && base.InternalCanEdit();
            else
                return base.InternalCanEdit();

        }
        /// <summary>
        /// Held receipts are unheld by sending "unhold {id} Receipt" in the "QBPOS\\Sale" state.
        /// The base DoEdit is not called, so for a completed receipt this does nothing.
        /// </summary>
        protected override void DoEdit()
        {
            //if the receipt is a held receipt..do an unhold
            if (DetailEntry is FormerReceiptVM && (DetailEntry as FormerReceiptVM).IsHeld)
            {
                var currId = DetailEntry.Id;
                POSService.REPLCommand("QBPOS\\Sale",
                                string.Format("unhold {0} Receipt",
                                currId));
            }
        }

        #region Commands
        /// <summary>
        /// Bound by SideCommand entries whose Parameter holds the POSCommands key, such as "sale".
        /// </summary>
        public DelegatingCommand IwtREPLCommand { get; private set; }

        public DelegatingCommand IwtShowModalCommand { get; private set; }

        public DelegatingCommand IwtUICommand { get; private set; }

        public DelegatingCommand CallForReturnReceipt { get; private set; }

        public DelegatingCommand IWTReprintCmd { get; private set; }

        public DelegatingCommand IWTReverseCmd { get; private set; }

        public DelegatingCommand NewCustomerOrderCommand { get; private set; }

        public DelegatingCommand WriteLettersSelected { get; private set; }

        public DelegatingCommand ManageLetterTemplates { get; private set; }

        public DelegatingCommand EditPromoCodeNotes { get; private set; }

        public DelegatingCommand EditShippingInfo { get; private set; }

        public DelegatingCommand ChangeCustomer { get; private set; }
        public DelegatingCommand ChangeCashier { get; private set; }
        #endregion

        #region Command Bindings

        /// <summary>
        /// The three Iwt predicates cast the parameter to string and delegate to the matching
        /// POSCommands check.
        /// </summary>
        private bool CanExecuteIwtREPLCommand(object arg)
        {
            return POSCommands.CanExecuteReplCommand((string)arg);
        }

        private bool CanExecuteIwtShowModalCommand(object arg)
        {
            return POSCommands.CanExecuteShowModalCommand((string)arg);
        }

        private bool CanExecuteIwtUiCommand(object arg)
        {
            return POSCommands.CanExecuteUICommand((string)arg);
        }
        private void ExecuteIwtREPLCommand(object obj)
        {
            POSCommands.ExecuteReplCommand((string)obj);
        }
        /// <summary>
        /// "reports" is run inside FakeSwitchableExecute. Every other key goes straight to
        /// POSCommands. The lambda captures obj, so the same key reaches ExecuteShowModalCommand.
        /// </summary>
        private void ExecuteIwtShowModalCommand(object obj)
        {
            Action wndSwitch = null;
            if ((string)obj == "reports")
            {
                wndSwitch = () => 
                {
                    POSCommands.ExecuteShowModalCommand((string)obj);
                };
                FakeSwitchableExecute(wndSwitch);
            }
            else
            {
                POSCommands.ExecuteShowModalCommand((string)obj);
            }
        }

        private void ExecuteIwtUiCommand(object obj)
        {
            POSCommands.ExecuteUICommand((string)obj);

        }

        /// <summary>
        /// Passes the current receipt's Id as text, or null when there is no valid detail entry, to
        /// the shell's take-return flow together with this view's overlay.
        /// </summary>
        private void ExecuteCallForReturnReceipt(object obj)
        {
            string oldRcpSid = null;
            if (DetailEntryValid())
            {
                oldRcpSid = DetailEntry.Id.ToString();
            }

            Context.Resolve<ShellVM>().ExecuteIwtTakeReturnItem(Overlay, oldRcpSid, null);
        }

        /// <summary>
        /// Reprint needs the flag at index 184 and a valid selection.
        /// </summary>
        private bool CanExecuteIwtReprintCmd(object obj)
        {
            return Acl.Scl[184] && IsSelectionValid();
        }

        /// <summary>
        /// Re-checks the selection because Execute can be invoked without CanExecute. The reprint
        /// type follows the list mode: "HeldReceipt" or "Receipt".
        /// </summary>
        private void ExecuteIwtReprintCmd(object obj)
        {
            if (!IsSelectionValid())
                return;

            Context.Resolve<ShellVM>().ExecuteReprint(DetailEntry.Id.ToString(), _isHeld ? "HeldReceipt" : "Receipt");
        }

        /// <summary>
        /// Stops with a message box when the resolved AccessControlList has its "Payments" EOLcl
        /// entry set. Otherwise it sends, for example, "Reverse 42 Receipt". On success it
        /// reselects Id 42 on the dispatcher thread to refresh the view, and skips this when the Id
        /// is null or 0.
        /// </summary>
        private void ExecuteIwtReverseCmd(object obj)
        {
            if (ComponentContextProvider.Context.Resolve<AccessControlList>().EOLcl["Payments"])
            {
                _context.Resolve<IMessageBox>().ShowMessage("The version of QuickBooks Desktop Point of Sale you are using does not support Credit/Debit card transaction anymore. Please consider upgrading your QuickBooks Desktop Point of Sale to latest version");
                return;
            }

            var recSid = DetailEntry.Id;

            if (IsSelectionValid())
            {
                POSService.REPLCommand(new RootCommand(
                    string.Format("Reverse {0} {1}", recSid, EntityName)))
                    .OnSuccess()
                    .ObserveOnDispatcher()
                    .Subscribe(_ =>
                    {
                        if (recSid.HasValue && recSid.Value != 0)
                        {
                            SelectedChanged(recSid);
                        }
                    });
            }
        }


        /// <summary>
        /// Constant state used by EditCustomer's field-set and Save commands, and the value exposed
        /// through IREPLState.
        /// </summary>
        public string REPLState
        {
            get { return "QBPOS\\EditReceipt"; }
        }
        #endregion
    }

    /// <summary>
    /// Completed-receipt history: always passes isHeld false to the base.
    /// </summary>
    public class SalesHistoryVm : GeneralSalesHistoryVm
    {
        /// <summary>
        /// Builds the side buttons in display order. Each entry binds a caption and ID to a
        /// command, with Parameter as the command argument. Entries with GetVisibility are shown
        /// according to an ACL path or CanChangeCashier. The "NewSO" parameter matches "newSO"
        /// because ExecuteNewCustomerOrderCommand ignores case. Copy and Email use the inherited
        /// CopyCommand and EMailCommand.
        /// </summary>
        IEnumerable<IDesignableCommand> DesignableCommands()
        {
            return new Collection<IDesignableCommand>
                           {
                               new SideCommand
                                   {
                                       Caption = "Make a Sale",
                                       ID = "Sales",
                                       Command = IwtREPLCommand,
                                       Parameter = "sale",
                                       Defaultness = Defaultness.Primary
                                   },
                               new SideCommand
                                   {
                                       Caption = "Accept Return",
                                       ID = "Return",
                                       Command = CallForReturnReceipt,
                                       Defaultness = Defaultness.Primary
                                   },
                                   new SideCommand
                                   {
                                       Caption = "Reprint",
                                       ID = "Reprint",
                                       Command = IWTReprintCmd,
                                       Defaultness = Defaultness.Primary
                                   },
                               new SideCommand
                                   {
                                       Caption = "Copy",
                                       ID = "Copy",
                                       Command = CopyCommand,
                                       Defaultness = Defaultness.Primary
                                   },
                               new SideCommand
                                   {
                                       Caption = "Reverse",
                                       ID = "Reverse",
                                       Command = IWTReverseCmd,
                                       Defaultness = Defaultness.Primary
                                   },
                               new SideCommand
                                   {
                                       Caption = "Reports",
                                ID = "Reports",
                                       Command = IwtShowModalCommand,
                                       Parameter = "reports",
                                       Defaultness = Defaultness.Primary
                                   },
                               new SideCommand()
                                   {
                                       Caption = "Send as E-mail",
                                       ID = "Email",
                                       Command = EMailCommand
                                   },
                               new SideCommand
                                   {
                                       Caption = "Create Payout",
                                       ID = "Payout",
                                       Command = IwtShowModalCommand,
                                       Parameter = "Payout",
                                       GetVisibility = AclVisibility("ShowModal/Payout")
                                   },
                               new SideCommand
                                   {
                                       Caption = "Make Sales Order",
                                       ID = "NewSO",
                                       Command = NewCustomerOrderCommand,
                                       Parameter = "NewSO",
                                       GetVisibility = AclVisibility("ShowModal/newSO")
                                   },
                               new SideCommand
                                   {
                                       Caption = "Make Layaway",
                                       ID = "newLayaway",
                                       Command = NewCustomerOrderCommand,
                                       Parameter = "newLayaway",
                                       GetVisibility = AclVisibility("ShowModal/newLayaway")
                                   },
                               new SideCommand
                                   {
                                       Caption = "Make Work Order",
                                       ID = "newWO",
                                       Command = NewCustomerOrderCommand,
                                       Parameter = "newWO",
                                       GetVisibility = AclVisibility("ShowModal/newWO")
                                   },
                               new SideCommand
                                   {
                                       Caption = "Run End of Day",
                                       ID = "EndOfDay",
                                       Command = IwtShowModalCommand,
                                       Parameter = "EOD",
                                       GetVisibility = AclVisibility("ShowModal/EOD")
                                   },

                               new SideCommand
                                   {
                                       Caption = "Add/Edit Promo Code/Notes",
                                       ID = "PromoCode",
                                       Command = EditPromoCodeNotes
                                   },
                               new SideCommand
                                   {
                                       Caption = "Add/Edit Shipping Info",
                                       ID = "Shipping",
                                       Command = EditShippingInfo,
                                       GetVisibility = AclVisibility("ShowModal/UseShipping")
                                   },
                               new SideCommand
                               {
                                   Caption = "Change/Edit Customer",
                                   ID="Customer",
                                   Command=ChangeCustomer,
                                   GetVisibility = AclVisibility("Customers/")
                               },
                               new SideCommand
                               {
                                   Caption = "Change Cashier",
                                   ID="Cashier",
                                   Command=ChangeCashier,
                                   GetVisibility = ()=>CanChangeCashier
                               }
                           };
        }

        /// <summary>
        /// Announces the view with ViewOpened, then builds the sorted filter before navigating.
        /// </summary>
        public SalesHistoryVm(IComponentContext context, long sid)
            : base(context, false)
        {
            TraceArea = "Former Receipt";
            Messenger.SendMessage(new ViewOpened { Area = TraceArea });
            TraceCaption = "Sales History";
            PopulateFilterWithSort();

            // A sid of 0 means no particular receipt to open, so navigation is skipped.
            if (sid != 0)
            {
                NavigateTo(sid);
            }

            // IPD identifiers for this area. IPDVisible and HideIPD below manage the matching
            // hidden flag.
            IPDId = 61;
            IPDLearnMoreID = 79;
            IPDInterceptUrlid = 80;
            // Built last so that every command bound by DesignableCommands already exists. Add-on
            // buttons for the FormerReceipt area are appended after the built-in ones.
            SideCommands = new Utils.SideCommands("FormerReceipt_Buttons", POSService,
                DesignableCommands().Concat(AddonSideButtons(POSArea.FormerReceipt)), Preferences);
        }

        /// <summary>
        /// Opens with a keyword search. The keyword is stored before PopulateKeyword, and
        /// navigation always starts at 0 rather than at a specific receipt.
        /// </summary>
        public SalesHistoryVm(IComponentContext context, string keyword)
            : base(context, false)
        {
            TraceArea = "Former Receipt";
            Messenger.SendMessage(new ViewOpened { Area = TraceArea });
            TraceCaption = "Sales History";
            KeywordSearchProtected = keyword;
            PopulateKeyword();
            NavigateTo(0);

            IPDId = 61;
            IPDLearnMoreID = 79;
            IPDInterceptUrlid = 80;

            SideCommands = new Utils.SideCommands("FormerReceipt_Buttons", POSService,
                DesignableCommands().Concat(AddonSideButtons(POSArea.FormerReceipt)), Preferences);
        }

        /// <summary>
        /// Reads the hidden flag from the resolved IPDController on every call.
        /// </summary>
        public override bool IPDVisible()
        {
            //this gets called a lot, let's make it quick!
            return !(Context.Resolve<IPDController>().SalesHistoryIPDHidden);
        }

        /// <summary>
        /// Sets the flag that IPDVisible reads on the resolved controller.
        /// </summary>
        public override void HideIPD()
        {
            Context.Resolve<IPDController>().SalesHistoryIPDHidden = true;
        }
    }
}
