/*
 * Vendor list view model that sets up the shared list machinery for vendors, wires the side-panel
 * buttons with their permission checks, and drives a vendor-history detail report. Selection and
 * detail-visibility changes push vendor SIDs into a subject. A debounced pipeline runs the history
 * report off the UI thread and then resets VendorHistory on the dispatcher. Drilling into a
 * history row either shows a voucher inside the details panel, recording its SID for reprinting,
 * or opens a purchase order in the legacy view. Most actions are sent to POSService as text
 * commands built from the selected SIDs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Autofac;
using Intuit.LORVIVIO.AddonContracts;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using QBPOSShell.Utils;
using QBPOSShell.ViewModel.Receiving;
using QBPOSShell.ViewModel.Shared;

namespace QBPOSShell.ViewModel.Vendors
{
	public class VendorsVM : GeneralListVM<EditVendorVM>
	{
		private readonly Preferences _preferences;
		private readonly POSService _posService;

		/// <summary>
		/// Side-panel buttons in display order. The Edit button's caption is read through
		/// GetCaption each time, so it follows EditCaption. The constructor appends add-on buttons
		/// for the vendor area after these.
		/// </summary>
		private IEnumerable<IDesignableCommand> DesignableCommands()
		{
			return new Collection<IDesignableCommand>
				{
					new SideCommand { Caption = "Copy", ID = "Copy", Command = CopyCommand, Defaultness = Defaultness.Default},
					new SideCommand { Caption = "Delete", ID = "Delete", Command = DeleteCommand, Defaultness = Defaultness.Default },
					new SideCommand { Caption = "Add", ID = "Add", Command = NewCommand },
					new SideCommand { ID = DefaultEditCaption, Command = EditCommand, GetCaption = () => EditCaption},
					new SideCommand { Caption = "Export to Excel", ID = "Excel", Command = ExportVendorToExcelCommand, Parameter = "ExportVendorsToExcel" },
					new SideCommand { Caption = "Receive Items", ID = "ReceiveItems", Command = ReceiveItems },
					new SideCommand { Caption = "Reports", ID = "Reports", Command = IwtShowModalCommand, Parameter = "reports", Defaultness = Defaultness.Default},
					new SideCommand { Caption = "Print", ID = "Print", Command = IWTReprintCmd },
				};
		}

		public ObservableWrapper VendorHistory { get; set; }
		public DelegatingCommand ExportVendorToExcelCommand { get; private set; }
		public DelegatingCommand IwtShowModalCommand { get; private set; }
		public DelegatingCommand ReceiveItems { get; private set; }
		public DelegatingCommand IwtReceiveItems { get; private set; }
		public DelegatingCommand WriteLettersFiltered { get; private set; }
		public DelegatingCommand WriteLettersSelected { get; private set; }
		public DelegatingCommand ManageLetterTemplates { get; private set; }
		public DelegatingCommand IwtReturnVoucher { get; private set; }
		public DelegatingCommand MergeCommand { get; private set; }
		public DelegatingCommand NewPurchaseOrderCommand { get; private set; }
		public DelegatingCommand IWTReprintCmd { get; private set; }
		public DelegatingCommand ImportItemsfromVendorCommand { get; private set; }
		public DelegatingCommand ReprintDetails { get; private set; }

	    /// <summary>
	    /// Runs the main constructor, then PopulateFilterWithSort, and navigates only when sid is
	    /// nonzero, so 0 means no preselected vendor.
	    /// </summary>
	    public VendorsVM(IComponentContext context, long sid)
			: this(context)
		{
			PopulateFilterWithSort();
			if (sid != 0)
				NavigateTo(sid);
		}

		/// <summary>
		/// Each pushed value drives the history-report pipeline built in the constructor: nonzero
		/// values are run as SIDs and 0 is the clear request. Dispose completes it.
		/// </summary>
		private readonly Subject<long> _reportIDs = new Subject<long>();

		public VendorsVM(IComponentContext context)
			: base(context, "Vendor")
		{
			EntityEditState = @"QBPOS\Vendor"; 
			EntityName = "Vendor";
			SideButtonsAreaName = "Vendor";
			EntityNamePlural = "Vendors";
			DetailCaption = "Vendors Details";
            TraceArea = "Vendor";
            // Announces the opened view under TraceArea, so TraceArea must be set before this
            // line.
            Messenger.SendMessage(new ViewOpened() { Area = TraceArea });

			_posService = context.Resolve<POSService>();
			_preferences = context.Resolve<Preferences>();
			ReportArea = "Vendor";
			DetailsVisualState = "main";
			ExportVendorToExcelCommand = new DelegatingCommand
				{
					ExecuteRequested = ExecuteExportToExcel,
					CanExecuteRequested = CanExecuteExportToExcel
				};

			ImportItemsfromVendorCommand = new DelegatingCommand
			{
				ExecuteRequested = ExecuteImportItemsfromVendor,
				CanExecuteRequested = CanExecuteImportItemsfromVendor
			};
			
			ReceiveItems = new DelegatingCommand
				{
					ExecuteRequested = ExecuteReceiveItems,
					CanExecuteRequested = CanExecuteReceiveItems,
				};
			IwtReceiveItems = new DelegatingCommand
				{
					ExecuteRequested = ExecuteReceiveItems,
					CanExecuteRequested = CanExecuteIwtReceiveItems,
				};
			IwtShowModalCommand = new DelegatingCommand
			{
				ExecuteRequested = ExecuteIwtShowModalCommand,
				CanExecuteRequested = CanExecuteIwtShowModalCommand,
			};
			NewPurchaseOrderCommand = new DelegatingCommand
			{
				ExecuteRequested = ExecuteNewPurchaseOrderCommand,
				CanExecuteRequested = CanExecuteNewPurchaseOrderCommand,
			};
			WriteLettersFiltered = new DelegatingCommand
				{
					ExecuteRequested = ExecuteWriteLettersFiltered,
					CanExecuteRequested = CanExecuteWriteLettersFiltered,
				};
			WriteLettersSelected = new DelegatingCommand
				{
					ExecuteRequested = ExecuteWriteLettersSelected,
					CanExecuteRequested = CanExecuteWriteLettersSelected
				};
			ManageLetterTemplates = new DelegatingCommand
				{
					ExecuteRequested = ExecuteManageLetterTemplates,
				};
			IwtReturnVoucher = new DelegatingCommand
				{
					ExecuteRequested = ExecuteIwtReturnVoucher,
					CanExecuteRequested = CanExecuteIwtReturnVoucher
				};

			MergeCommand = new DelegatingCommand
								{
									ExecuteRequested = ExecuteMergeCommand,
									CanExecuteRequested = CanExecuteMergeCommand
								};

			// VendorHistory wraps the helper's ReportData, and the view learns of new rows only
			// through the Reset events raised on this wrapper.
			_detailReport = new ReportExecuteHelper(POSService);
			_detailReport.PrepareReportInstance(3);
			VendorHistory = new ObservableWrapper(_detailReport.ReportData);
			// Nonzero SIDs pass through SampleResponsive with a 0.4 s window and are then delayed
			// 50 ms.
			var sampleResponsive = _reportIDs.Where(x => x != 0)
				.SampleResponsive(TimeSpan.FromSeconds(.4)).Delay(TimeSpan.FromMilliseconds(50));

			// A clear (0) gets through only when no other value follows within 0.5 s, so a brief
			// deselect between two rows does not blank the history.
			var clear = _reportIDs.Throttle(TimeSpan.FromSeconds(.5)).Where(x => x == 0);
			// DistinctUntilChanged drops a value equal to the last one emitted. For example,
			// showing the details again for the vendor whose report last ran does not rerun it.
			var consolidated = sampleResponsive.Merge(clear).DistinctUntilChanged();

			// The report runs inside Do, before ObserveOnDispatcher, so it executes on the thread
			// the timing operators use. Only the handler that resets VendorHistory is marshalled
			// to the UI thread. A 0 also reaches the report, as "&SID=0".
			consolidated.Do(id => _detailReport.RunReportSynchronously(string.Format("&SID={0}", id))).ObserveOnDispatcher()
				.Subscribe(u => DetailedReportFinished());

			IWTReprintCmd = new DelegatingCommand
			{
				ExecuteRequested = ExecuteIWTReprintCmd
			};
			SideCommands = new SideCommands("Vendor_Buttons", POSService,
											DesignableCommands().Concat(AddonSideButtons(POSArea.Vendor)), Preferences);

			// Only DrillDown shell commands reach DrillDownVendorHistory.
			Reactive.Commands.Where(cmd => cmd.Command == ShellCommands.DrillDown).MarkHandled()
				.Subscribe(DrillDownVendorHistory);

			ReprintDetails = new DelegatingCommand
			{
				ExecuteRequested = ExecuteReprintDetails
			};

		}

		private void ExecuteReprintDetails(object obj)
		{
			var shellVm = Context.Resolve<ShellVM>();
			// Uses the SID recorded by the last voucher drill-down; before any drill-down it is 0.
			shellVm.ExecuteReprint(_detailsDocSid.ToString(), DetailsVisualState);
		}

		public string DetailsVisualState
		{
			get { return _detailsVisualState; }
			set
			{
				_detailsVisualState = value;
				RaisePropertyChanged("DetailsVisualState");
				// The change message goes out about 100 ms later from a timer callback, not from
				// this setter. The constructor's first assignment also triggers it.
				Observable.Timer(TimeSpan.FromSeconds(0.1)).Subscribe(VisualStateChanged);
			}
		}

		private void VisualStateChanged(long l)
		{
			Messenger.SendMessage(new DetailVisualStateChangedMessage(DetailsVisualState));
		}

		private readonly ReportExecuteHelper _detailReport;
		private long _detailsDocSid;
		private string _detailsVisualState;
		private VoucherViewWrapper _voucherView;

		public VoucherViewWrapper VoucherView
		{
			get { return _voucherView; }
			set
			{
				_voucherView = value;
				RaisePropertyChanged("VoucherView");
			}
		}

		/// <summary>
		/// The row must carry fldDocSID as a boxed long or null, and fldVndrHistDocType as a
		/// string; rows missing either value are ignored.
		/// </summary>
		private void DrillDownVendorHistory(ExecutedRoutedEventArgs executedRoutedEventArgs)
		{
			var report = executedRoutedEventArgs.Parameter as ReportDataRow;
			if (report == null) { return; }
			var docSidObj = report["fldDocSID"];
			var docType = report["fldVndrHistDocType"];
			var sid = (long?)docSidObj;
			if ((sid == null) || (docType == null)) { return; }
			var vendorHistDocType = DocTypeHelper.GetReceivingDocType((string)docType);
			switch (vendorHistDocType)
			{
				case ReceivingDocType.Voucher:
				case ReceivingDocType.Credit:
					// Vouchers and credits are read into a FormerVoucherVM, with ReRead before
					// DataIsRead, and shown inside the details panel by switching the visual state
					// to "voucher".
					FormerVoucherVM vm = new FormerVoucherVM(sid, SchemaHelper.GetVoucherSchema(POSService),
					                                         POSService, Acl);
					vm.ReRead();
					vm.DataIsRead();
					VoucherView = new VoucherViewWrapper {DetailEntry = vm,};
					DetailsVisualState = "voucher";
					// Kept for ExecuteReprintDetails.
					_detailsDocSid = sid.Value;

					break;
				case ReceivingDocType.PurchaseOrder:
					SwitchableExecute(() => POSCommands.ShowDocumnentsInLegacy("PO", sid.ToString()));
					break;
				default:
					return;
			}
		}

		protected override void ClearDetail()
		{
			// Passing -1 rather than null pushes -1, which is nonzero. It therefore takes the
			// sampled report path instead of the 0 clear path, and only while details are visible.
			SelectedChanged(-1);
			VendorHistory.RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			base.ClearDetail();
		}

		protected override void SelectedChanged(long? sid)
		{
			base.SelectedChanged(sid);
			if (IsDetailsVisible)
			{
				// Selection changes feed the report only while details are shown; a null selection
				// becomes 0, a clear request.
				_reportIDs.OnNext(sid ?? 0);
			}
		}

		protected override bool CanDoNew()
		{
			// New, edit and delete each add one Scl flag (57, 58, 59) and require the current
			// store to be HQ.
			return base.CanDoNew() && Acl.Scl[57] && Preferences.Stores.IsCurrentStoreHq;
		}

		protected override bool InternalCanEdit()
		{
			return base.InternalCanEdit() && Acl.Scl[58] && Preferences.Stores.IsCurrentStoreHq;
		}

		protected override bool CanDoDelete()
		{
			return base.CanDoDelete() && Acl.Scl[59] && Preferences.Stores.IsCurrentStoreHq;
		}

		public override void Dispose()
		{
			_reportIDs.OnCompleted();
			base.Dispose();
		}

		public override void DetailsVisibilityChanged(bool value)
		{
			base.DetailsVisibilityChanged(value);
			// When details become visible, pushes the current entry's Id so the history catches up
			// with a selection made while hidden. Nothing is pushed when hiding or when there is
			// no Id.
			if (!(value && (DetailEntry.Id != null))) return;
			_reportIDs.OnNext(DetailEntry.Id.Value);
		}

		private void DetailedReportFinished()
		{
			VendorHistory.RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		private void ExecuteMergeCommand(object obj)
		{
			// MergeCommandNotify runs on the dispatcher for progress items that pass OnSuccess,
			// and repopulates the list.
			POSService.REPLCommand(new RootCommand("Merge Vendor " + ServiceHelper.SelectedSIDsToString(SelectionReceiver)))
				.OnSuccess().ObserveOnDispatcher().Subscribe(MergeCommandNotify);
		}

		private void MergeCommandNotify(REPLCommandProgress cmd)
		{
			PopulateLast();
		}

		private bool CanExecuteMergeCommand(object arg)
		{
			// Requires one or two selected vendors, the HQ store, and both the edit (58) and
			// delete (59) flags.
			return SelectionReceiver.IsOneOrTwoSelection && _preferences.Stores.IsCurrentStoreHq && Acl.Scl[58] && Acl.Scl[59];
		}

		private void ExecuteReceiveItems(object obj)
		{
			// The new voucher is opened even with no selection. A selected vendor only adds the
			// follow-up, through JinxVM<VoucherVM>, that sets the voucher's vendor to the first
			// selected SID.
			POSCommands.ExecuteReplCommand("newvoucher");
			if (!SelectionReceiver.HasSelection) { return; }
			var fistSelected = ServiceHelper.SelectedSIDs(SelectionReceiver).FirstOrDefault().ToString();
			Context.Resolve<Jinxer>().JinxVM<VoucherVM>(
				_ => POSService.REPLCommand(new REPLCommand(@"QBPOS\Voucher", "set Vendor " + fistSelected)));
		}

		private bool CanExecuteReceiveItems(object arg)
		{
			return POSCommands.CanExecuteReplCommand("newvoucher");
		}

		private bool CanExecuteIwtReceiveItems(object arg)
		{
			// The Iwt variant also requires a current row (CurrentIndex at least 0).
			return POSCommands.CanExecuteReplCommand("newvoucher") && CurrentIndex >= 0;
		}

		private void ExecuteIwtReturnVoucher(object obj)
		{
			// VouType is set to Return only after newVoucher succeeds, asynchronously. The vendor
			// assignment below is registered right away, independent of that result.
			_posService.REPLCommand(new REPLCommand("QBPOS", "newVoucher"))
					.OnSuccess()
					.Subscribe(_ =>
							{
								_posService.REPLCommand(new FldSetCommand(@"QBPOS\Voucher", "VouType", "Return"));
							});
			if (!SelectionReceiver.HasSelection) { return; }
			var fistSelected = ServiceHelper.SelectedSIDs(SelectionReceiver).FirstOrDefault().ToString();
			Context.Resolve<Jinxer>().JinxVM<VoucherVM>(
				_ => POSService.REPLCommand(new REPLCommand(@"QBPOS\Voucher", "set Vendor " + fistSelected)));
		}

		private bool CanExecuteIwtReturnVoucher(object arg)
		{
			return Acl.Scl[68];
		}

		private void ExecuteIwtShowModalCommand(object obj)
		{
			// The command parameter is the modal's name as a string, for example "reports" from
			// the Reports side button.
			POSCommands.ExecuteShowModalCommand((string)obj);
		}
		
		private bool CanExecuteNewPurchaseOrderCommand(object arg)
		{
			// Slightly fancy logic: we don't really care about the selection but if we've gone
			// back to an empty list then creating a new PO doesn't seem appropriate.
			return POSCommands.CanExecuteShowModalCommand("newPO") && SelectionReceiver.HasSelection;
		}

		private void ExecuteNewPurchaseOrderCommand(object obj)
		{
			if (!SelectionReceiver.HasSelection) return;
			string sids = ServiceHelper.SelectedSIDsToString(SelectionReceiver);
			// Builds "NewPurchaseOrder 0," followed by the selected SID list.
			POSService.REPLCommand(new RootCommand("NewPurchaseOrder 0," + sids));
		}

		private bool CanExecuteIwtShowModalCommand(object arg)
		{
			return POSCommands.CanExecuteShowModalCommand((string)arg);
		}

		private void ExecuteManageLetterTemplates(object obj)
		{
			POSService
				.REPLCommand(new RootCommand("WriteLetters Templates " + EntityName));
		}

		private void ExecuteWriteLettersSelected(object obj)
		{
			if (!SelectionReceiver.HasSelection) return;
			string sids = ServiceHelper.SelectedSIDsToString(SelectionReceiver);
			// Command text is "WriteLetters Selected <sids> Vendor", since EntityName is "Vendor".
			POSService.REPLCommand(new RootCommand(string.Format("WriteLetters {0} {1} {2}",
				"Selected", sids, EntityName)));
		}

		private bool CanExecuteWriteLettersSelected(object arg)
		{
			// Selected letters need the filtered-letters permission (Scl 157) plus a selection.
			return CanExecuteWriteLettersFiltered(arg) && SelectionReceiver.HasSelection;
		}

		private bool CanExecuteWriteLettersFiltered(object arg)
		{
			return Acl.Scl[157];
		}

		private void ExecuteWriteLettersFiltered(object obj)
		{
			POSService.REPLCommand(new RootCommand("WriteLetters Filtered " + EntityName));
		}

		private void ExecuteExportToExcel(object obj)
		{
			var selectedItemsSids = ServiceHelper.SelectedSIDsToString(SelectionReceiver);
			// Sends the selected SIDs and CurrentCommaSIDs in one argument, separated by "|".
			POSService.REPLCommand(string.Concat("ShowModal ExportVendorsToExcel ", selectedItemsSids, "|", CurrentCommaSIDs));
		}

		private bool CanExecuteExportToExcel(object arg)
		{
			return Acl.Ecl["feature/showmodal/ExportVendorsToExcel"];
		}
		
		private void ExecuteImportItemsfromVendor(object obj)
		{
			var selectedItemsSids = ServiceHelper.SelectedSIDsToString(SelectionReceiver);
			string queryString = string.Concat("ShowModal ImportFromVendorCatalog ", selectedItemsSids);

			// Any trailing commas are trimmed from the whole command, whose end is the SID list.
			POSService.REPLCommand(queryString.TrimEnd(new[] { ',' }));
		}

		private bool CanExecuteImportItemsfromVendor(object arg)
		{
			// Gated by the same Ecl key as the Excel export.
			return Acl.Ecl["feature/showmodal/ExportVendorsToExcel"];
		}

		protected override Uri AreaImageSourceUri()
		{
			return new Uri("pack://application:,,,/QBPOSShell.Presentation;Component/Image/AreaImages/24x24_Vendors.png");
		}

		private void ExecuteIWTReprintCmd(object obj)
		{
			var selectedItemsSids = ServiceHelper.SelectedSIDsToString(SelectionReceiver);
			POSService.REPLCommand("PrintList Vendor " + selectedItemsSids);
		}
	}
}
