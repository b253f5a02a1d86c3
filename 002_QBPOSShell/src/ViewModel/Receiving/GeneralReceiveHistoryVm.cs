/*
 * Drives a voucher list with a detail pane for two screens, chosen by the isHeld flag that
 * subclasses pass in. The constructor pairs every command with an execute and a can-execute
 * handler. For the held variant it narrows the list with an extra DataState filter and turns Edit
 * into Unhold. Most actions read DetailEntry, the FormerVoucherVM for the current voucher, and
 * send text commands to POSService. Part edits first send an edit command and open their editor
 * only after it succeeds. Permission checks read Acl.Scl flags by index.
 */
using System;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.OAuthHelper;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.WebStorage;
using ZenvoVel.Logging;
using Newtonsoft.Json.Linq;
using QBPOSShell.Lookup;
using QBPOSShell.Presentation;
using QBPOSShell.ViewModel.Shared;
using QBPOSShell.Utils;
using System.Printing;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows;
using System.Reactive.Linq;

namespace QBPOSShell.ViewModel.Receiving
{
    public class GeneralReceiveHistoryVm : GeneralListVM<EntityVM>
    {
        readonly bool _isHeld;
        readonly Preferences _preferences;

        protected override Uri AreaImageSourceUri()
        {
            return new Uri("pack://application:,,,/QBPOSShell.Presentation;Component/Image/AreaImages/24x24_receiving_history.png");
        }

        protected GeneralReceiveHistoryVm(IComponentContext context, bool isHeld)
            : base(context, "voucher")
        {
            //we don't allow editing and adding on the form but allow printing 
            EditingAvailable = false;
            AddingAvailable = false;
            // DetailEntry is created once here, and several methods below cast it to
            // FormerVoucherVM or ServiceDataScope, so it must stay that type.
            DetailEntry = new FormerVoucherVM(null, Schema, POSService, Acl);
            EntityName = "Voucher";
            SideButtonsAreaName = "FormerVoucher";
            AddCaption = "Receive Items";

            // The three Iwt commands take a string parameter supplied by each side button and pass
            // it to POSCommands, which decides both whether it can run and what it does.
            IwtREPLCommand = new DelegatingCommand
                {
                    ExecuteRequested = ExecuteIwtREPLCommand,
                    CanExecuteRequested = CanExecuteIwtREPLCommand
                };
            IwtShowModalCommand = new DelegatingCommand
                {
                    ExecuteRequested = ExecuteIwtShowModalCommand,
                    CanExecuteRequested = CanExecuteIwtShowModalCommand
                };
            IwtUICommand = new DelegatingCommand
                               {
                                   ExecuteRequested = ExecuteIwtUICommand,
                                   CanExecuteRequested = CanExecuteIwtUICommand
                               };

            // Discount/fee/freight and billing info share CanExecuteEdit, so both need Acl.Scl[76]
            // and an editable voucher.
            DiscountFeeFreight = new DelegatingCommand
            {
                ExecuteRequested = ExecuteDiscountFeeFreight,
                CanExecuteRequested = CanExecuteEdit
            };
            BillingInfo = new DelegatingCommand
            {
                ExecuteRequested = ExecuteBillingInfo,
                CanExecuteRequested = CanExecuteEdit
            };
            IWTReprintCmd = new DelegatingCommand
            {
                CanExecuteRequested = CanExecuteSelectionBased,
                ExecuteRequested = ExecuteIWTReprintCmd
            };
            ReturnItems = new DelegatingCommand
            {
                ExecuteRequested = ExecuteReturnItems,
                CanExecuteRequested = CanExecuteReturnItems
            };
            ShowVendor = new DelegatingCommand
                         {
                             ExecuteRequested = ExecuteShowVendor,
                             CanExecuteRequested = CanExecuteSelectionBased
                         };
            IWTReverseCmd = new DelegatingCommand
                            {
                                ExecuteRequested = ExecuteIWTReverseCmd,
                                CanExecuteRequested = CanExecuteIWTReverseCmd
                            };

            WriteLettersSelected = new DelegatingCommand
            {
                ExecuteRequested = ExecuteWriteLettersSelected,
                CanExecuteRequested = CanExecuteWriteLettersSelected
            };
            ManageLetterTemplates = new DelegatingCommand
            {
                ExecuteRequested = ExecuteManageLetterTemplates,
                CanExecuteRequested = CanExecuteManageLetterTemplates
            };

            // POSCommands is resolved after the commands are built; their delegates read it only
            // when they run, not at construction.
            POSCommands = Context.Resolve<POSCommands>();
            _preferences = Context.Resolve<Preferences>();

           
            // _isHeld must be set before the held branch, because ExtraFilter reads it and returns
            // the DataState filter only when it is true.
            _isHeld = isHeld;

            if (_isHeld)
            {
                UpdateFiltersByExtraFilter();
                HasKeywords = true;
                ReportArea = "HeldVoucher";
                // The caption becomes Unhold because DoEdit, for a held voucher, sends an unhold
                // command instead of opening an editor.
                EditCaption = "Unhold";
            }
            else
            {
                ReportArea = "FormerVoucher";
            }
        }

        protected override string ExtraFilter()
        {
            // For the held list this replaces the base filter with DataState=(1) rather than
            // appending to it; otherwise it defers to the base.
            return _isHeld ? "&DataState=(1)" : base.ExtraFilter();
        }

        bool CanExecuteEdit(object arg)
        {
            return Acl.Scl[76] && IsEditable();
        }

        bool CanExecuteReturnItems(object arg)
        {
            return Acl.Scl[68] && IsSelectionValid();
        }

        bool CanExecuteIWTReverseCmd(object arg)
        {
            return Acl.Scl[74]
                   && IsRevertable();
        }

        protected override bool CanDoCopy()
        {
            // Copy needs both the base conditions and Acl.Scl[75].
            return base.CanDoCopy() && Acl.Scl[75];
        }

        void ExecuteManageLetterTemplates(object obj)
        {
            // With EntityName set to Voucher this sends "WriteLetters Templates Voucher".
            POSService.REPLCommand(new RootCommand("WriteLetters Templates " + EntityName));
        }

        void ExecuteWriteLettersSelected(object obj)
        {
            if (!SelectionReceiver.HasSelection)
            {
                return;
            }
            // ServiceHelper joins the selected record SIDs into one string; with EntityName
            // Voucher the command reads "WriteLetters Selected {sids} Voucher".
            string sids = ServiceHelper.SelectedSIDsToString(SelectionReceiver);
            string command = string.Format("WriteLetters {0} {1} {2}", "Selected", sids, EntityName);
            POSService.REPLCommand(new RootCommand(command));
        }

        bool CanExecuteWriteLettersSelected(object arg)
        {
            return Acl.Scl[157] &&
                   SelectionReceiver.HasSelection;
        }

        bool CanExecuteManageLetterTemplates(object arg)
        {
            return Acl.Scl[157];
        }

        public bool IsHeld
        {
            get { return _isHeld; }
        }

        protected override bool InternalCanEdit()
        {
            // For a held voucher, editing also needs Acl.Scl[166]; other vouchers use only the
            // base check. DetailEntry is cast directly, so it must be a FormerVoucherVM here.
            return ((FormerVoucherVM)DetailEntry).IsHeld
                ? Acl.Scl[166] && base.InternalCanEdit()
                : base.InternalCanEdit();
        }

        protected override void DoEdit()
        {
            // Edit is a no-op unless the detail is a FormerVoucherVM marked held. Example: voucher
            // id 42 sends "unhold 42 Voucher" to the QBPOS\Voucher area.
            if (!(DetailEntry is FormerVoucherVM))
            {
                return;
            }
            if (!((FormerVoucherVM)DetailEntry).IsHeld)
            {
                return;
            }
            var voucherId = DetailEntry.Id;

            POSService.REPLCommand("QBPOS\\Voucher", string.Format("unhold {0} Voucher", voucherId));
        }

        public DelegatingCommand IwtREPLCommand { get; private set; }
        public DelegatingCommand IwtShowModalCommand { get; private set; }
        public DelegatingCommand IwtUICommand { get; private set; }
        public DelegatingCommand DiscountFeeFreight { get; private set; }
        public DelegatingCommand BillingInfo { get; private set; }
        public DelegatingCommand IWTReprintCmd { get; private set; }

        public DelegatingCommand ReturnItems { get; private set; }
        public DelegatingCommand ShowVendor { get; private set; }

        public DelegatingCommand IWTReverseCmd { get; private set; }

        public DelegatingCommand WriteLettersSelected { get; private set; }
        public DelegatingCommand ManageLetterTemplates { get; private set; }
        bool CanExecuteIwtREPLCommand(object arg)
        {
            return POSCommands.CanExecuteReplCommand((string)arg);
        }

        bool CanExecuteIwtShowModalCommand(object arg)
        {
            return POSCommands.CanExecuteShowModalCommand((string)arg);
        }

        bool CanExecuteIwtUICommand(object arg)
        {
            return POSCommands.CanExecuteUICommand((string)arg);
        }

        void ExecuteIwtREPLCommand(object obj)
        {
            POSCommands.ExecuteReplCommand((string)obj);
        }

        void ExecuteIwtShowModalCommand(object obj)
        {
            // The reports and newPO parameters run inside the base class's FakeSwitchableExecute
            // and SwitchableExecute wrappers respectively; every other parameter goes straight to
            // POSCommands.
            if ((string)obj == "reports")
            {
                FakeSwitchableExecute(() => POSCommands.ExecuteShowModalCommand((string)obj));
            }
            else if ((string)obj == "newPO")
            {
                SwitchableExecute(() => POSCommands.ExecuteShowModalCommand((string)obj));
            }
            else
            {
                POSCommands.ExecuteShowModalCommand((string)obj);
            }
        }

        void ExecuteIwtUICommand(object obj)
        {
            POSCommands.ExecuteUICommand((string)obj);
        }

        void ExecuteDiscountFeeFreight(object obj)
        {
            // Sends an edit command for the current voucher first. Only when it succeeds does
            // EditDiscountFeeFreight open the Voucher_DiscFeeFreight part editor, with spreading
            // turned off in its view model.
            POSService.REPLCommand(new REPLCommand("", string.Format("edit {0} voucher", DetailEntry.Id))).OnSuccess().Subscribe( EditDiscountFeeFreight);
        }

        void EditDiscountFeeFreight(REPLCommandProgress cmd)
        {
            EditEntityPart("QBPOS\\EditVoucher",
                           "Voucher_DiscFeeFreight",
                           "Discount, Fee, Freight",
                           data => new DiscFeeFreightVM(data) { IsSpreadEnabled = false });
        }

        public bool IsBillingInfoVisible
        {
            // Read on each access, so the Billing Info button's visibility follows the current
            // accounting preference.
            get { return _preferences.Accounting.UseVendorBilling; }
        }

        void ExecuteBillingInfo(object obj)
        {
            // Same two-step flow as discount/fee/freight: the edit command goes out first, and on
            // success the billing info editor opens with a vendor lookup from the container.
            POSService.REPLCommand(new REPLCommand("", string.Format("edit {0} voucher", DetailEntry.Id))).OnSuccess().Subscribe(EditBillingInfo);
        }

        void EditBillingInfo(REPLCommandProgress cmd)
        {
            EditEntityPart("QBPOS\\EditVoucher",
                           "Voucher_BillingInfo",
                           "Enter Billing Info",
                           data => new BillingInfoVM(data, Context.Resolve<VendorLookup>()));
        }

        bool CanExecuteSelectionBased(object obj)
        {
            return IsSelectionValid();
        }

        void ExecuteIWTReprintCmd(object obj)
        {
            if (!IsSelectionValid())
            {
                return;
            }
            // Held vouchers are reprinted under the HeldVoucher area name, others under Voucher.
            Context.Resolve<ShellVM>().ExecuteReprint(DetailEntry.Id.ToString(), _isHeld ? "HeldVoucher" : "Voucher");
        }

        void ExecuteReturnItems(object obj)
        {
            if (!IsSelectionValid())
            {
                return;
            }
            // Example: voucher id 42 sends "return 42 voucher".
            POSService.REPLCommand(new REPLCommand(string.Empty, string.Format("return {0} voucher", DetailEntry.Id)));
        }

        void ExecuteShowVendor(Object obj)
        {
            // Takes the vendor SID from the voucher's VndrSID field and loads that vendor record
            // with the vendor schema. It then shows the record in the QBPOS\Voucher overlay with
            // its edit button hidden.
            var data = new ServiceData((long?)((ServiceDataScope)DetailEntry).GetFieldValue("VndrSID"),
                                       SchemaHelper.GetVendorSchema(POSService), POSService);
            ServiceHelper.ReadServiceData(POSService, data);
            var vm = new EntityViewVM(POSService, new QBPOSShell.ViewModel.Vendors.ViewVendorVM(Context.Resolve<Preferences>(), Acl, POSService, data))
                        {
                            HideEdit = true
                        };
            Overlay.ShowViewModel("QBPOS\\Voucher", vm);
        }

        void ExecuteIWTReverseCmd(Object obj)
        {
            // The id is captured before the asynchronous reverse, so the callback reselects this
            // voucher even if DetailEntry has changed by then.
            long? id = DetailEntry.Id;
            if (IsSelectionValid())
            {
                // Example: id 42 sends "Reverse 42 Voucher". ObserveOnDispatcher makes the
                // callback run on the UI dispatcher before it touches the selection.
                POSService.REPLCommand(new RootCommand(string.Format("Reverse {0} {1}", id, EntityName)))
                        .OnSuccess().ObserveOnDispatcher().Subscribe(
                            _ =>
                                {
                                    // A null or zero id is not reselected.
                                    if (id.HasValue && id.Value != 0)
                                    {
                                        SelectedChanged(id);
                                    }
                                });
            }
        }

    }
}
