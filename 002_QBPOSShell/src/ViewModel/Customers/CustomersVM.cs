/*
 * A view-model for the customer list area that turns user actions into text commands sent through
 * POSService.REPLCommand. It also keeps a per-customer history report in step with the current
 * selection. SelectedChanged and DetailsVisibilityChanged push customer SIDs into a shared
 * subject. The constructor wires that subject to a throttled, sampled pipeline that reruns the
 * report and then refreshes CustomerHistory on the dispatcher. Drilling into a history row either
 * shows a read-only receipt in the detail pane, switching DetailsVisualState to "receipt", or
 * hands order-type documents to POSCommands. The two public constructors chain to the protected
 * one before they populate the list, so all commands and subscriptions exist before any navigation
 * happens.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Data;
using System.Windows.Input;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.OAuthHelper;
using Intuit.LORVIVIO.QBPOSInterop;
using ZenvoVel;
using ZenvoVel.Logging;
using QBPOSShell.Utils;
using QBPOSShell.ViewModel.Sale;
using QBPOSShell.ViewModel.Shared;
using Intuit.LORVIVIO.AddonContracts;

namespace QBPOSShell.ViewModel.Customers
{
    /// <summary>
    /// Customer area of the generic list screen; the detail pane shows a CustomerServiceData entry
    /// plus a history report, and every action is delegated to POSService or POSCommands.
    /// </summary>
    public class CustomersVM : GeneralListVM<EditCustomerVM>
    {
        /// <summary>
        /// Sale state path targeted by FldSetCommand to set BillToLookup, shared by
        /// DoSetReceiptCustomer and ExecuteIwtMakeSale.
        /// </summary>
        private const string SaleREPLState = "QBPOS\\Sale";
        /// <summary>
        /// Resolved once in the constructor; used for the HQ-store check in CanExecuteMergeCommand
        /// and passed to the CustomerServiceData detail entry.
        /// </summary>
        private readonly Preferences _preferences;
        /// <summary>
        /// Backing field for DetailsVisualState; this class only ever assigns "main" or "receipt".
        /// </summary>
        private string _detailsVisualState;
        private ReceiptViewWrapper _receiptView;
        /// <summary>
        /// Runs the customer history report; its ReportData collection is what CustomerHistory
        /// exposes to the view.
        /// </summary>
        private ReportExecuteHelper _detailReport;
        /// <summary>
        /// SID of the receipt last opened by DrillDownHistory, used by ExecuteReprintDetails; it
        /// stays 0 until the first receipt drill-down and is not reset when the pane returns to
        /// "main".
        /// </summary>
        private long _detailsDocSid;

        /// <summary>
        /// Returns a specific list of available IDesignableCommands for the Customer area for design-time binding.
        /// </summary>
        IEnumerable<IDesignableCommand> DesignableCommands()
        {
            // The order of this collection is the order handed to SideCommands, ahead of any addon
            // buttons. The three order entries share NewCustomerOrderCommand and differ only by
            // Parameter, and their visibility comes from AclVisibility keys. The Edit entry has no
            // fixed Caption; GetCaption reads EditCaption whenever the caption is needed.
            return new Collection<IDesignableCommand>
                {
                    new SideCommand
                        {
                            Caption = "Copy",
                            ID = "Copy",
                            Command = CopyCommand,
                            Defaultness = Defaultness.Secondary
                        },
                    new SideCommand
                        {
                            Caption = "Delete",
                            ID = "Delete",
                            Command = DeleteCommand,
                            Defaultness = Defaultness.Secondary
                        },
                    new SideCommand
                        {
                            Caption = "Make a Sale",
                            ID = "Sale",
                            Command = IwtMakeSale,
                            Defaultness = Defaultness.Secondary
                        },
                   new SideCommand
                        {
                            Caption = "Accept Return",
                            ID = "Return",
                            Command = CallForReturnReceipt,
                            Defaultness = Defaultness.Secondary
                        }, 
                    new SideCommand
                        {
                            Caption = "Print ID Cards",
                            ID = "PrintIDCards",
                            Command = PrintIDCard,
                            Defaultness = Defaultness.Secondary
                        },
                     new SideCommand
                        {
                            Caption="Reports",
                            ID = "Reports",
                            Command = IwtShowModalCommand,
                            Parameter="reports",
                            Defaultness = Defaultness.Secondary
                        },
        
                    new SideCommand
                        {
                            Caption = "Add",
                            ID = "Add",
                            Command = NewCommand
                        },
                    new SideCommand
                        {
                            ID = DefaultEditCaption,
                            Command = EditCommand,
                            GetCaption = ()=>EditCaption
                        },
                    new SideCommand
                        {
                            Caption = "Print",
                            ID = "Print",
                            Command = IWTReprintCmd
                        },
                    new SideCommand
                        {
                            Caption = "Merge",
                            ID = "MergeCustomers",
                            Command = MergeCommand,
                        },


                    new SideCommand
                        {
                            Caption = "New Sales Order",
                            ID = "NewSO",
                            Command = NewCustomerOrderCommand,
                            Parameter="newSO",
                            GetVisibility =AclVisibility("ShowModal/newSO")
                        },
                     new SideCommand
                        {
                            Caption = "New Layaway",
                            ID = "NewLAyaway",
                            Command = NewCustomerOrderCommand,
                            Parameter="newLayaway",
                            GetVisibility=AclVisibility("ShowModal/newLayaway")
                        },
                    new SideCommand
                        {
                            Caption = "New Work Order",
                            ID = "NewWO",
                            Command = NewCustomerOrderCommand,
                            Parameter = "newWO",
                            GetVisibility =AclVisibility("ShowModal/newWO")
                        },
                    new SideCommand
                    {
                        Caption = "Export to Excel",
                        ID = "Excel",
                        Command = ExportCustomersToExcelCommand,
                        Parameter = "ExportCustomersToExcel",
                        GetVisibility =AclVisibility("ShowModal/ExportCustomersToExcel")
                    }
                    };

        }
        /// <summary>
        /// Pack URI that resolves to the 24x24 customers image inside the QBPOSShell.Presentation
        /// assembly.
        /// </summary>
        protected override Uri AreaImageSourceUri()
        {
            return new Uri(
                 "pack://application:,,,/QBPOSShell.Presentation;Component/Image/AreaImages/24x24_customers.png");
        }

        /// <summary>
        /// SIDs wanted for the history report, fed by SelectedChanged and DetailsVisibilityChanged;
        /// a value of 0 goes through the clear path of the pipeline, and Dispose completes the
        /// subject.
        /// </summary>
        private readonly Subject<long> _reportIDs = new Subject<long>();
        /// <summary>
        /// Protected so that callers go through the SID or keyword constructors, which chain here
        /// and only then populate the list.
        /// </summary>
        protected CustomersVM(IComponentContext context) : base(context, "customer")
        {
            EntityEditState = "QBPOS\\Customer";
            EntityName = "Customer";
            SideButtonsAreaName = EntityName;
            EntityNamePlural = "Customers";
            TraceArea = "Customer";

            // TraceArea is assigned just above, so the ViewOpened message carries "Customer".
            Messenger.SendMessage(new ViewOpened
                                      {
                                          Area = TraceArea
                                      });
            // The setter also schedules a DetailVisualStateChangedMessage 0.1 s later, so the
            // initial "main" state is announced too.
            DetailsVisualState = "main";

            FilterCommand = new DelegatingCommand
                         {
                             ExecuteRequested = DoFilter
                         };

            SetReceiptCustomer = new DelegatingCommand
                         {
                             ExecuteRequested = DoSetReceiptCustomer
                         };

            DefaultToolTipFieldName = "LName";
            _preferences = context.Resolve<Preferences>();

            // The helper is built on the same POSService; PrepareReportInstance runs before its
            // ReportData is wrapped by CustomerHistory below.
            _detailReport = new ReportExecuteHelper(POSService);
            _detailReport.PrepareReportInstance(2);

            // The wrapper does not raise changes by itself; DetailedReportFinished and ClearDetail
            // raise Reset manually after the report data changes.
            CustomerHistory = new ObservableWrapper(_detailReport.ReportData);

            // Clear details if no input within 500 ms
            var clear = _reportIDs.Throttle(TimeSpan.FromSeconds(0.5)).Where(x => 0 == x);

            // Sample non-zero ids every 400 ms and delay them by 50 ms
            var concatenated =
                _reportIDs.Where(x => 0 != x)
                .SampleResponsive(TimeSpan.FromSeconds(0.4))
                .Delay(TimeSpan.FromMilliseconds(50))
                .Merge(clear);
            
            // Consecutive equal SIDs run the report only once. Example: 5, 5, then 0 followed by
            // 500 ms of quiet, then 5 runs 5, 0, 5. A 0 that is followed within 500 ms by another
            // value never leaves the throttle.
            var debounce = concatenated.DistinctUntilChanged();

            // Do sits before ObserveOnDispatcher, so RunReportSynchronously runs on the thread
            // that emitted the SID (Delay and Throttle use Rx's default scheduler). Only
            // DetailedReportFinished is marshalled to the dispatcher of the thread running this
            // constructor. The value 0 also runs the report, with "&SID=0&PartialLoad=true".
            System.Reactive.Linq.DispatcherObservable.ObserveOnDispatcher(
                debounce.Do(id => _detailReport.RunReportSynchronously(string.Format("&SID={0}&PartialLoad=true", id)))).
                Subscribe(u => DetailedReportFinished());

            // Later code casts DetailEntry to CustomerServiceData (CanExecutePrintShipping,
            // ExecutePrintShipping, DataModified, DetailedReportFinished), relying on this
            // assignment; CanModify false keeps the detail info read-only.
            DetailEntry = new CustomerServiceData(Acl, Schema, POSService, _preferences);
            ((CustomerServiceData)DetailEntry).InfoEditVM.CanModify = false;

            DetailCaption = "Customer Detail";

            // Shares the same DetailEntry as the detail pane, so rewards always reflect the
            // selected customer; EditMode false and an empty REPLState keep it display-only.
            RewardsVM = new RewardsVM(context)
                                  {
                                      Acl = Acl,
                                      POSService = POSService,
                                      Data = DetailEntry,
                                      EditMode = false,
                                      REPLState = string.Empty
                                  };

            // Commands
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
            CallForReturnReceipt = new DelegatingCommand
                                       {
                                           ExecuteRequested = ExecuteCallForReturnReceipt,
                                           CanExecuteRequested = CanExecuteCallForReturnReceipt
                                       };
            IWTReprintCmd = new DelegatingCommand
                                {
                                    ExecuteRequested = ExecuteIWTReprintCmd
                                };
            ReprintDetails = new DelegatingCommand
                                 {
                                     ExecuteRequested = ExecuteReprintDetails
                                 };
            IwtMakeSale = new DelegatingCommand
            {
                ExecuteRequested = ExecuteIwtMakeSale,
                CanExecuteRequested = CanExecuteIwtMakeSale
            };

            PrintShipping = new DelegatingCommand
                               {
                                   ExecuteRequested = ExecutePrintShipping,
                                   CanExecuteRequested = CanExecutePrintShipping
                               };

            PrintNotes = new DelegatingCommand
                               {
                                   ExecuteRequested = ExecutePrintNotes,
                                   CanExecuteRequested = CanExecutePrintNotes
                               };

            MergeCommand = new DelegatingCommand
                               {
                                   ExecuteRequested = ExecuteMergeCommand,
                                   CanExecuteRequested = CanExecuteMergeCommand
                               };
            NewCustomerOrderCommand = new DelegatingCommand
                               {
                                   ExecuteRequested = ExecuteNewCustomerOrderCommand,
                                   CanExecuteRequested = CanExecuteNewCustomerOrderCommand
                               };
            WriteLettersFiltered = new DelegatingCommand
                                       {
                                           ExecuteRequested = ExecuteWriteLettersFiltered,
                                           CanExecuteRequested = CanExecuteWriteLettersFiltered
                                       };
            WriteLettersSelected = new DelegatingCommand
                                       {
                                           ExecuteRequested = ExecuteWriteLettersSelected,
                                           CanExecuteRequested = CanExecuteWriteLettersSelected
                                       };
            ManageLetterTemplates = new DelegatingCommand
                                        {
                                            ExecuteRequested = ExecuteManageLetterTemplates
                                        };
            PrintIDCard = new DelegatingCommand
            {
                ExecuteRequested = ExecutePrintIDCard
            };
            
            ExportCustomersToExcelCommand = new DelegatingCommand
                                       {
                                           ExecuteRequested = ExecuteExportToExcel,
                                           CanExecuteRequested = CanExecuteExportToExcel
                                       };

            // Delete prompts arriving on POSService.InputSub with the input name "Deleting" go to
            // TypeYesPrompt; the subscription is tied to this object's disposal.
            POSService.InputSub
                .Where(args => args.InputName == "Deleting")
                .Subscribe(TypeYesPrompt)
                .AddToDisposer(this);

            // Shell DrillDown commands are marked handled here and routed to DrillDownHistory with
            // the clicked history row as parameter.
            Reactive.Commands.Where(
                cmd => cmd.Command == ShellCommands.DrillDown)
                .MarkHandled()
                .Subscribe(DrillDownHistory);
            // ReportArea and the three IPD ids are consumed by base-class code; their values are
            // used as given.
            ReportArea = "Customer";
            IPDId = 60;
            IPDLearnMoreID = 73;
            IPDInterceptUrlid = 74;

            // Side buttons are the designable list followed by any addon buttons registered for
            // POSArea.Customer, managed under the "Customer_Buttons" key.
            SideCommands = new Utils.SideCommands("Customer_Buttons", POSService, DesignableCommands().Concat(AddonSideButtons(POSArea.Customer)), Preferences);
        }

        /// <summary>
        /// Do not switch detail view back to main view since it can have receipt view.
        /// </summary>
        internal override void CheckDetailView()
        {
            // After the base check, a pane that is showing a drilled-into receipt is put back to
            // "main".
            base.CheckDetailView();
            if (DetailsVisualState == "receipt")
            {
                DetailsVisualState = "main";
            }
        }

        public override void Dispose()
        {
            // Completing the subject ends the history-report pipeline before the base class
            // disposes.
            _reportIDs.OnCompleted();
            base.Dispose();
        }

        public override bool IPDVisible()
        {
            // Visibility is a flag on the container's IPDController, so HideIPD's effect is read
            // back here through the same resolved instance.
            return !Context.Resolve<IPDController>().CustomerIPDHidden;
        }

        public override void HideIPD()
        {
            Context.Resolve<IPDController>().CustomerIPDHidden = true;
        }

        private bool CanExecuteExportToExcel(object arg)
        {
            // Gated by the Ecl feature flag for the ExportCustomersToExcel modal, not by an Scl
            // slot.
            return Acl.Ecl["feature/showmodal/ExportCustomersToExcel"];
        }

        private void ExecuteExportToExcel(object obj)
        {
            var sids = ServiceHelper.SelectedSIDsToString(SelectionReceiver);
            // The modal argument is the selected SIDs, a '|' separator, then CurrentCommaSIDs, so
            // the export can see both the selection and the current list.
            POSService.REPLCommand(string.Format("ShowModal ExportCustomersToExcel {0}|{1}", sids, CurrentCommaSIDs));
        }

        private void ExecutePrintNotes(object obj)
        {
            // Uses the detail entry's Id; CanExecutePrintNotes allows this only with a single
            // selection, so the detail matches the selected row.
            POSService.REPLCommand(new RootCommand("PrintNotes " + DetailEntry.Id));
        }

        private bool CanExecutePrintNotes(object arg)
        {
            return SelectionReceiver.IsSingleSelection;
        }

        private void ExecutePrintIDCard(object obj)
        {
            var sids = ServiceHelper.SelectedSIDsToString(SelectionReceiver);
            // The command string is "PrintCustomerIDCard " followed by the selected SIDs as
            // formatted by ServiceHelper.SelectedSIDsToString.
            POSService.REPLCommand("PrintCustomerIDCard " + sids);
        }

        protected override bool CanDoNew()
        {
            // Adding requires both the base condition and ACL slot 84.
            return base.CanDoNew() && Acl.Scl[84];
        }

        protected override void ClearDetail()
        {
            // Runs the report with SID -1 and raises Reset so the bound history is emptied before
            // base.ClearDetail. The data and Addendum are then cleared. SelectedChanged(-1) pushes
            // -1 into the pipeline if details are visible; -1 is non-zero, so it takes the sampled
            // path rather than the clear path.
            _detailReport.RunReportSynchronously("&SID=-1");
            CustomerHistory.RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            base.ClearDetail();
            _detailReport.ReportData.Clear();
            _detailReport.Addendum = null;
            SelectedChanged(-1);
        }

        protected override bool InternalCanEdit()
        {
            // Editing requires the base condition and ACL slot 85.
            return base.InternalCanEdit() && Acl.Scl[85];
        }

        protected override bool CanDoDelete()
        {
            // Deleting requires the base condition and ACL slot 86.
            return base.CanDoDelete() && Acl.Scl[86];
        }

        private bool CanExecuteMergeCommand(object arg)
        {
            // Merge needs one or two selected rows, the current store to be HQ, and both slot 85
            // and slot 86, the same slots that gate edit and delete here.
            return SelectionReceiver.IsOneOrTwoSelection &&
                   _preferences.Stores.IsCurrentStoreHq &&
                   Acl.Scl[85] &&
                   Acl.Scl[86];
        }

        private bool CanExecuteWriteLettersFiltered(object arg)
        {
            // Letters to the filtered list depend only on ACL slot 157;
            // CanExecuteWriteLettersSelected builds on this check.
            return Acl.Scl[157];
        }

        public string DetailsVisualState
        {
            get { return _detailsVisualState; }
            // Every assignment, even of an unchanged value, raises PropertyChanged and starts a
            // fresh 0.1 s timer. VisualStateChanged reads the property when the timer fires, so
            // two quick assignments send two messages that both carry the later value.
            set
            {
                _detailsVisualState = value;
                RaisePropertyChanged("DetailsVisualState");
                Observable.Timer(TimeSpan.FromSeconds(0.1)).Subscribe(VisualStateChanged);
            }
        }

        private void VisualStateChanged(long l)
        {
            // Runs on the timer's thread, not necessarily the dispatcher.
            Messenger.SendMessage(new DetailVisualStateChangedMessage(DetailsVisualState));
        }

        public ReceiptViewWrapper ReceiptView
        {
            get { return _receiptView; }
            // The view binds to this wrapper; DrillDownHistory assigns it before switching
            // DetailsVisualState to "receipt".
            set { _receiptView = value; RaisePropertyChanged("ReceiptView"); }
        }

        private void DrillDownHistory(ExecutedRoutedEventArgs executedRoutedEventArgs)
        {
            // Parameters that are not a ReportDataRow, or rows lacking a SID or document type, are
            // ignored.
            var row = executedRoutedEventArgs.Parameter as ReportDataRow;

            if (row == null)
            {
                return;
            }

            // The unboxing cast needs fldDocSID to hold a long or null; fldCustHistDocType is
            // later cast to string.
            var rowSid = (long?)row["fldDocSID"];
            var rowDocType = row["fldCustHistDocType"];
            if (rowSid == null || rowDocType == null)
            {
                return;
            }

            // Open in legacy instead of IWT for SO, Layaway and WO
            var docType = DocTypeHelper.GetSaleDocType((string) rowDocType);
            // Receipt-like types open inside this pane; SO, Layaway and WO go through
            // SwitchableExecute to POSCommands; any other type does nothing.
            switch (docType)
            {
                case SaleDocType.Sales:
                case SaleDocType.LayawayPayment:
                case SaleDocType.BillPayment:
                case SaleDocType.AcctPayment:
                case SaleDocType.OpenPayIn:
                case SaleDocType.OpenPayOut:
                    var formerReceiptVM = new FormerReceiptVM(
                        rowSid, SchemaHelper.GetReceiptSchema(POSService), POSService, Preferences, Acl);
                    // The receipt is read and marked as read before it is wrapped, so the view
                    // gets a loaded document.
                    formerReceiptVM.ReRead();
                    formerReceiptVM.DataIsRead();
                    ReceiptView = new ReceiptViewWrapper(Preferences)
                                      {
                                          DetailEntry = formerReceiptVM
                                      };
                    // Switched only after ReceiptView is set, so the "receipt" state never shows
                    // an empty wrapper.
                    DetailsVisualState = "receipt";

                    // Kept for ExecuteReprintDetails, which reprints this document while the pane
                    // is in "receipt".
                    _detailsDocSid = rowSid.Value;
                    break;
                case SaleDocType.SalesOrder:
                    SwitchableExecute(() => POSCommands.ShowDocumnentsInLegacy("SO", rowSid.ToString()));
                    break;
                case SaleDocType.Layaway:
                    SwitchableExecute(() => POSCommands.ShowDocumnentsInLegacy("Layaway", rowSid.ToString()));
                    break;
                case SaleDocType.WorkOrder:
                    SwitchableExecute(() => POSCommands.ShowDocumnentsInLegacy("WO", rowSid.ToString()));
                    break;
            }
        }

        private void ExecuteManageLetterTemplates(object obj)
        {
            // The command string is "WriteLetters Templates Customer", since EntityName is
            // "Customer".
            POSService.REPLCommand(new RootCommand("WriteLetters Templates " + EntityName));
        }

        private void ExecuteWriteLettersSelected(object obj)
        {
            // Repeats the CanExecute selection check, so a direct Execute with nothing selected
            // sends no command.
            if (!SelectionReceiver.HasSelection) return;

            var sids = ServiceHelper.SelectedSIDsToString(SelectionReceiver);
            // Produces "WriteLetters Selected", then the selected SIDs, then "Customer", the
            // filtered variant's format with the selection inserted.
            POSService.REPLCommand(new RootCommand(string.Format("WriteLetters {0} {1} {2}", "Selected", sids, EntityName)));
        }

        
        private bool CanExecuteWriteLettersSelected(object arg)
        {
            // Needs the letters permission from the filtered check plus at least one selected row.
            return CanExecuteWriteLettersFiltered(arg) && SelectionReceiver.HasSelection;
        }

        private void ExecuteWriteLettersFiltered(object obj)
        {
            POSService.REPLCommand(new RootCommand("WriteLetters Filtered "+EntityName));
        }

        private bool CanExecuteNewCustomerOrderCommand(object arg)
        {
            // The command parameter is the modal key ("newSO", "newLayaway" or "newWO"), checked
            // by POSCommands together with a single selection.
            return POSCommands.CanExecuteShowModalCommand(arg.ToString()) && SelectionReceiver.IsSingleSelection;
        }

        private void ExecuteNewCustomerOrderCommand(object obj)
        {
            // Falls back to 0 when there is no DetailEntry; a null Id concatenates as an empty
            // string, leaving the command without a customer number.
            var customerId = (long?)0;
            if (DetailEntry != null)
            {
                customerId = DetailEntry.Id;
            }

            // A null parameter is treated as "newSO"; matching ignores case, and an unrecognised
            // parameter sends nothing.
            if (obj == null || obj.ToString().Equals("newSO", StringComparison.OrdinalIgnoreCase))
            {
                POSService.REPLCommand("NewCustomerOrder Customer " + customerId);
            }
            else if (obj.ToString().Equals("newLayaway", StringComparison.OrdinalIgnoreCase))
            {
                POSService.REPLCommand("NewLayaway Customer " + customerId);
            }
            else if (obj.ToString().Equals("newWO", StringComparison.OrdinalIgnoreCase))
            {
                POSService.REPLCommand("NewWorkOrder Customer " + customerId);
            }
        }

        private void ExecuteMergeCommand(object obj)
        {
            // Only after the merge command reports success, and back on the dispatcher, does
            // MergeCommandNotify reload the list.
            POSService.REPLCommand(new RootCommand("Merge Customer " + ServiceHelper.SelectedSIDsToString(SelectionReceiver)))
                .OnSuccess()
                    .ObserveOnDispatcher()
                        .Subscribe(MergeCommandNotify);
        }

        private void MergeCommandNotify(REPLCommandProgress cmd)
        {
            // Reloads the list once the merge has succeeded.
            PopulateLast();
        }

        private bool CanExecuteCallForReturnReceipt(object arg)
        {
            // Needs a current row and ACL slot 32; ExecuteCallForReturnReceipt still handles a
            // missing row by passing a null name.
            return CurrentIndex >= 0 && Acl.Scl[32];
        }

        private bool CanExecutePrintShipping(object arg)
        {
            // Enabled only when the customer's shipping address exists and has a non-empty
            // AddrName, which becomes part of the print command.
            var addressVm = ((CustomerServiceData)DetailEntry).InfoEditVM.ShippingAddress;
            if(addressVm == null)
            {
                return false;
            }
            return !string.IsNullOrEmpty(addressVm.AddrName);
        }

        private void ExecutePrintShipping(object obj)
        {
            // Example: Id 1001, address "Home", sorted column 3 and order value 1 give
            // "PrintCustomerShipping 1001 Home?SortOnColumn=3#1".
            const string shipToAddrPrintFormat = "PrintCustomerShipping {0} {1}?SortOnColumn={2}#{3}";

            var shipToAddr = ((CustomerServiceData) DetailEntry).InfoEditVM.ShippingAddress;
            // Rechecked because Execute can be invoked without CanExecute having run.
            if (shipToAddr == null || string.IsNullOrEmpty(shipToAddr.AddrName))
            {
                return;
            }
            // SortedOrder is sent as its integer value, so the print keeps the list's current
            // sort.
            POSService.REPLCommand(string.Format(shipToAddrPrintFormat, DetailEntry.Id, shipToAddr.AddrName, SortedColId, (int)SortedOrder));
        }

        protected override void SelectedChanged(long? sid)
        {
            base.SelectedChanged(sid);
            // History is requested only while details are visible; a null SID becomes 0, which
            // takes the clear path of the pipeline.
            if (IsDetailsVisible)
            {
                _reportIDs.OnNext(sid ?? 0);
            }
        }

        public override void DetailsVisibilityChanged(bool value)
        {
            base.DetailsVisibilityChanged(value);
            // Nothing is pushed when details are being hidden or no customer is loaded. Otherwise
            // the SID at CurrentIndex is pushed, so showing the pane refreshes history for the
            // current row.
            if (!value || DetailEntry.Id == null) return;
            _reportIDs.OnNext(ListItems.List[CurrentIndex]);
        }

        private void DetailedReportFinished()
        {
            // Reset makes bound views reread the whole collection the report just filled, and the
            // report's Addendum is copied onto the detail entry.
            CustomerHistory.RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            ((CustomerServiceData)DetailEntry).Addendum = _detailReport.Addendum;
        }

        /// <summary>
        /// Wraps _detailReport.ReportData; set once in the constructor.
        /// </summary>
        public ObservableWrapper CustomerHistory { get; set; }

        public CustomersVM(IComponentContext context, long sid) : this(context)
        {
            // Loads the list with its filter and sort first, then jumps to the requested customer;
            // a SID of 0 leaves the default position.
            PopulateFilterWithSort();
            if (sid != 0)
                NavigateTo(sid);
        }

        public CustomersVM(IComponentContext context, string keyword): this(context)
        {
            // The keyword must be set before PopulateKeyword reads it; NavigateTo(0) is then
            // called unconditionally, unlike the SID constructor, which skips 0.
            KeywordSearchProtected = keyword;
            PopulateKeyword();
            NavigateTo(0);
        }

        private void DoSetReceiptCustomer(object obj)
        {
            // Uses the default collection view's CurrentItem over ListItems rather than
            // SelectionReceiver, and sets that customer as the sale's BillToLookup.
            var currentView = (ListCollectionView)CollectionViewSource.GetDefaultView(ListItems);
            var customer = ((ServiceData)currentView.CurrentItem);
            var sid = customer.Id;
            POSService.REPLCommand(new FldSetCommand(SaleREPLState, "BillToLookup", sid));
        }

        public DelegatingCommand SetReceiptCustomer { get; set; }

        private void DoFilter(object obj)
        {
            // The parameter must be a TextCompositionEventArgs; only its Text is kept, and this
            // class does not read FilterStr itself.
            FilterStr = ((TextCompositionEventArgs)obj).Text;
        }

        public string FilterStr { get; set; }
        public ICommand FilterCommand { get; private set; }
        public DelegatingCommand IwtREPLCommand { get; private set; }
        public DelegatingCommand IwtShowModalCommand { get; private set; }
        public DelegatingCommand IwtUICommand { get; private set; }
        public DelegatingCommand CallForReturnReceipt { get; private set; }
        public DelegatingCommand IWTReprintCmd { get; private set; }
        public DelegatingCommand ReprintDetails { get; private set; }
        public DelegatingCommand IwtMakeSale { get; private set; }
        public DelegatingCommand PrintShipping { get; private set; }
        public DelegatingCommand PrintNotes { get; private set; }
        public DelegatingCommand MergeCommand { get; private set; }
        public DelegatingCommand NewCustomerOrderCommand { get; private set; }
        public DelegatingCommand WriteLettersFiltered { get; private set; }
        public DelegatingCommand WriteLettersSelected { get; private set; }
        public DelegatingCommand ManageLetterTemplates { get; private set; }
        public DelegatingCommand PrintIDCard { get; private set; }
        public DelegatingCommand ExportCustomersToExcelCommand { get; private set; }

        private bool CanExecuteIwtREPLCommand(object arg)
        {
            // Each IWT can-execute check casts the command parameter to string and defers to
            // POSCommands.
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
            // The parameter is the REPL command name, for example "sale" from ExecuteIwtMakeSale.
            POSCommands.ExecuteReplCommand((string)obj);

        }

        private void ExecuteIwtShowModalCommand(object obj)
        {
            // Only the "reports" modal is wrapped in FakeSwitchableExecute; every other modal name
            // goes straight to POSCommands.
            if ((string) obj == "reports")
            {
                FakeSwitchableExecute(() => POSCommands.ExecuteShowModalCommand((string) obj));
            }
            else
            {
                POSCommands.ExecuteShowModalCommand((string) obj);
            }
        }

        private void ExecuteIwtUICommand(object obj)
        {
            POSCommands.ExecuteUICommand((string)obj);
        }

        private void ExecuteIWTReprintCmd(object obj)
        {
            var sids = ServiceHelper.SelectedSIDsToString(SelectionReceiver);
            // Prints the selected customers as a list: "PrintList Customer " followed by the
            // selected SIDs.
            POSService.REPLCommand("PrintList Customer " + sids);
        }

        private void ExecuteReprintDetails(object obj)
        {
            var shellVM = Context.Resolve<ShellVM>();
            // Reprints the receipt last opened by drill-down, passing the current visual state
            // along with its SID.
            shellVM.ExecuteReprint(_detailsDocSid.ToString(), DetailsVisualState);
        }


        private void ExecuteCallForReturnReceipt(object obj)
        {
            string name = null;
            if (CurrentIndex >= 0)
            {
                // Builds "LName FName"; for example "Smith" and "Ann" give "Smith Ann". A missing
                // first name leaves only the last name, and a name that is empty or all spaces
                // becomes null.
                var lname = DetailEntry.GetFieldValue("LName");
                name = lname != null ? lname.ToString() : "";
                var fname = DetailEntry.GetFieldValue("FName");
                var fnameStr = fname != null ? fname.ToString() : "";
                if (!string.IsNullOrEmpty(fnameStr))
                {
                    name += " " + fnameStr;
                }
                if (string.IsNullOrEmpty(name.Trim()))
                {
                    name = null;
                }
            }
            // Passes null as the name when there is no current row or no usable name.
            Context.Resolve<ShellVM>().ExecuteIwtTakeReturnItem(Overlay, null, name);
        }

        private bool CanExecuteIwtMakeSale(object arg)
        {
            // Needs permission for the "sale" REPL command and a loaded detail entry.
            return CanExecuteIwtREPLCommand("sale") && DetailEntry != null;
        }

        private void ExecuteIwtMakeSale(object obj)
        {
            // Does nothing while the list is in editing mode.
            if (!IsListEditing)
            {
                // DetailEntry.Id is read when the action runs, not when it is created, so the
                // customer set on the sale is whichever entry is loaded at that moment.
                Action<SaleVM> initAction = vm => POSService.REPLCommand(new FldSetCommand(SaleREPLState, "BillToLookup", DetailEntry.Id.ToString() /*sid*/));

                // The init action is handed to Jinxer before the sale command executes, so it is
                // registered before the sale opens.
                Context.Resolve<Jinxer>().JinxVM(initAction);
                ExecuteIwtREPLCommand("sale");
            }
        }

        protected override void DataModified()
        {
            base.DataModified();

            ((CustomerServiceData)DetailEntry).RefreshShippingList(((CustomerServiceData)DetailEntry).InfoEditVM.EditAddressName);
            // The shipping list is rebuilt using the address name currently being edited; raising
            // PropertyChanged with an empty name tells bindings that every property of the entry
            // may have changed.
            DetailEntry.RaisePropertyChanged(string.Empty);
        }

        /// <summary>
        /// Display-only rewards panel, built in the constructor over the shared DetailEntry.
        /// </summary>
        public RewardsVM RewardsVM { get; private set; }
    }
}
