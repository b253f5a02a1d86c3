/*
 * Builds the shell's list of switch-to entries for moving between open, held and saved work, and
 * carries out the chosen switch. PopulateSwitchToCommands puts fixed entries (Close All Windows
 * and Home) first, then adds traces from the in-memory and saved stores of
 * INavigationTraceStorage, with separator entries between the groups. GetSwitchableCommands
 * narrows that list to the entries a user may actually switch to. Choosing an entry runs
 * ExecuteTargetCommand, which first lets the current overlay view model save its own trace through
 * an observable. PerformSwitch then deletes the chosen trace, reopens its area through REPL
 * commands or a new view model, and rebuilds the list. OverlayManager.IsShellSwitching is raised
 * when a switch starts and is cleared on many of the paths that end it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Reactive;
using System.Reactive.Linq;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.ACL;
using QBPOSShell.PreMFA;
using QBPOSShell.ViewModel.Inventory;
using ZenvoVel.Logging;
using QBPOSShell.View;
using QBPOSShell.ViewModel.Customers;
using QBPOSShell.ViewModel.Department;
using QBPOSShell.ViewModel.Receiving;
using QBPOSShell.ViewModel.Vendors;
using QBPOSShell.ViewModel.Sale;

namespace QBPOSShell.ViewModel.Shared
{
    public class SwitchToVM : RegionViewModel
    {
        private readonly Logger _logger;
        /// <summary>
        /// Resolves services and a new AccessControlList for each entry, and is passed to the view
        /// models that PerformSwitch creates.
        /// </summary>
        private readonly IComponentContext _context;
        private readonly POSService _service;
        private readonly POSCommands _posCommands;
        /// <summary>
        /// Holds the view model currently shown, which is switched away from, saved, discarded or
        /// closed, and the IsShellSwitching flag.
        /// </summary>
        private readonly OverlayManager _overlay;

        /// <summary>
        /// Set when the last build loaded at least one in-memory or saved trace; CanExecuteCloseAll
        /// returns it.
        /// </summary>
        private bool _switchToCommandsExist;

        public INavigationTraceStorage Storage { get; private set; }
        public List<SwitchToCommand> SwitchToCommands { get; set; }
        /// <summary>
        /// The When stamp of the Home entry, which sets where Home falls in the newest-first
        /// ordering.
        /// </summary>
        private DateTime HomeOpenTime;
        /// <summary>
        /// The dialog last opened by GetNextMRUSwitchToCommand, kept so that a still-visible one
        /// can be closed before a new one opens.
        /// </summary>
        private CtrlTabWindow ctrlTabWindow;
        /// <summary>
        /// Shows the switchable entries newest first in a dialog and returns the one picked, or
        /// null when there are none or the dialog is not confirmed. Example: traces stamped 10:05
        /// and 10:01 with Home at 10:03 are listed 10:05, 10:03, 10:01, and selIndex 1 returns
        /// Home.
        /// </summary>
        public SwitchToCommand GetNextMRUSwitchToCommand(string currentArea)
        {
            IList<SwitchToCommand> sortedCommands = GetSwitchableCommands();
           

            if (currentArea == "Home")
            {
                // When Home is the current area, the Home entry and all fake traces are dropped so
                // that the screen already showing is not offered.
                sortedCommands = sortedCommands.Where(x => x.Caption.Equals("Home", StringComparison.InvariantCultureIgnoreCase) == false && x.Trace.IsFakeTrace == false).ToList();
            }
            // Newest When first; this same ordering is both shown in the dialog and indexed by
            // selIndex afterwards.
            IOrderedEnumerable<SwitchToCommand> sortedCommnds= sortedCommands.OrderByDescending(x => x.Trace.When);
            if (sortedCommnds.Any())
            {
                // Only one dialog is kept open; a visible earlier one is closed first.
                if (ctrlTabWindow != null && ctrlTabWindow.IsVisible)
                {
                    ctrlTabWindow.Close();
                    ctrlTabWindow = null;
                }

                ctrlTabWindow = new CtrlTabWindow(sortedCommnds.ToList());
                // ShowDialog blocks until the dialog closes; a false or null result falls through
                // to return null.
                bool? result = ctrlTabWindow.ShowDialog();
                if (result.HasValue && result.Value)
                {
                    return sortedCommnds.ElementAt(ctrlTabWindow.selIndex);
                }
                
            }
            return null;
        }
        /// <summary>
        /// Gives the most recent switchable entry without showing a dialog, or null when none pass
        /// the filters.
        /// </summary>
        public SwitchToCommand NextSwitchToCommand
        {
            get
            {
                IOrderedEnumerable<SwitchToCommand> sortedCommands = GetSwitchableCommands().OrderByDescending(x => x.Trace.When);
                if (sortedCommands.Any())
                    return sortedCommands.First();
                else return null;
            }
        }
        /// <summary>
        /// HomeOpenTime is set before the first build so that the Home entry starts with the
        /// creation time; the shared in-memory trace store is cleared before that build.
        /// </summary>
        public SwitchToVM(IComponentContext context, INavigationTraceStorage storage)
        {
            _logger = new Logger(GetType());
            _context = context;
            _service = context.Resolve<POSService>();
            _posCommands = context.Resolve<POSCommands>();
            _overlay = context.Resolve<OverlayManager>();
            this.Storage = storage;

            HomeOpenTime = DateTime.Now;

            NavigationTraceInMemoryStorage.Instance.Clear();
            PopulateSwitchToCommands();
        }
        /// <summary>
        /// Counts entries that are non-null, not separators and not menu items, returning 0 before
        /// any list exists. Unlike GetSwitchableCommands it does not apply SwitchEnabledByArea.
        /// </summary>
        public int GetSwitchableCommandsCount()
        {
            if (SwitchToCommands ==null) return 0;
            return SwitchToCommands.Count(x => x != null && x.IsSeparator == false && x.Trace.navTraceType != NavigationTraceType.MENUITEM);
        }

        /// <summary>
        /// Keeps real targets only: it drops nulls, separators, the Close All menu item and entries
        /// whose area command cannot run. It needs SwitchToCommands to have been built, which the
        /// constructor does.
        /// </summary>
        public IList<SwitchToCommand> GetSwitchableCommands()
        {
            return SwitchToCommands.Where(x => x != null && x.IsSeparator == false && x.Trace.navTraceType != NavigationTraceType.MENUITEM && SwitchEnabledByArea(x.Trace.Area)).ToList();
        }
        /// <summary>
        /// Layout: index 0 is Close All, 1 is a separator, 2 is Home, then the in-memory traces, a
        /// separator, and the saved traces. Example: two in-memory traces and no saved ones give
        /// [CloseAll, sep, Home, sep, A, B]. Home must stay at index 2 because ExecuteHome and
        /// ViewOpened write to SwitchToCommands[2].
        /// </summary>
        public void PopulateSwitchToCommands()
        {
            // Reset here so the flag reflects only what this build finds.
            _switchToCommandsExist = false;

            var list = new List<SwitchToCommand>();

            // The MENUITEM trace type keeps this entry out of every switchable count and filter.
            list.Insert(0, new SwitchToCommand("Close All Windows")
            {
                Acl = _context.Resolve<AccessControlList>(),
                Caption = "Close All Windows",
                SwitchGroup = "In Progress",
                Trace = new NavTrace()
                {
                    navTraceType = NavigationTraceType.MENUITEM
                },
                TargetCommand = new DelegatingCommand()
                {
                    ExecuteRequested = ExecuteCloseAll,
                    CanExecuteRequested = CanExecuteCloseAll
                }
            });

            // This single separator instance is reused at every separator position in the list.
            SwitchToCommand sepCommand = new SwitchToCommand("Separator")
            {
                IsSeparator = true,
                Trace = new NavTrace()
                {
                    navTraceType = NavigationTraceType.SEPARATOR
                }
            };

            list.Insert(1, sepCommand);

            // Home is a fake trace stamped with HomeOpenTime, so it is ordered by time alongside
            // the real traces.
            list.Insert(2, new SwitchToCommand("Home")
            {
                Acl = _context.Resolve<AccessControlList>(),
                Caption = "Home",
                SwitchGroup = "In Progress",
                Trace = new NavTrace()
                {
                    Area = "Home",
                    navTraceType = NavigationTraceType.FAKETRACE,
                    When = HomeOpenTime
                },
                TargetCommand = new DelegatingCommand()
                {
                    ExecuteRequested = ExecuteHome,
                    CanExecuteRequested = CanExecuteHome
                }
            });


            var inMemorylist = Storage.LoadInMemoryList();
            // Each stored trace becomes an entry whose execute and can-execute go through
            // ExecuteTargetCommand and CanExecuteTargetCommand. The Select runs, resolving one
            // AccessControlList per entry, when AddRange enumerates it.
            var inMemorycommands = inMemorylist.Select(tr =>  new SwitchToCommand(tr.Caption) {
                Acl = _context.Resolve<AccessControlList>(),
                Caption = tr.Caption,
                SwitchGroup = "In Progress",
                Trace = tr,
                TargetCommand = new DelegatingCommand()
                {
                    ExecuteRequested = ExecuteTargetCommand,
                    CanExecuteRequested = CanExecuteTargetCommand
                }
            });

            list.AddRange(inMemorycommands);
            // More than the three fixed entries means at least one in-memory trace was added, so a
            // separator is placed between Home and those traces.
            if (list.Count > 3)
            {
                _switchToCommandsExist = true;
                list.Insert(3, sepCommand);
            }

            // A trailing separator is added before the saved traces and is removed again if none
            // follow.
            list.Add(sepCommand);

            // The length before the saved traces are added; an unchanged length afterwards means
            // no saved trace was loaded.
            int savedCount = list.Count;

            var savedList = Storage.LoadTraces();
            var savedConmmands = savedList.Select(tr =>  new SwitchToCommand(tr.Caption) {
                Acl = _context.Resolve<AccessControlList>(),
                Caption = tr.Caption,
                SwitchGroup = "In Progress",
                Trace = tr,
                TargetCommand = new DelegatingCommand()
                {
                    ExecuteRequested = ExecuteTargetCommand,
                    CanExecuteRequested = CanExecuteTargetCommand
                }
            });

            list.AddRange(savedConmmands);

            if (savedCount == list.Count)
            {
                // Drops the trailing separator added above, so an empty saved group leaves no
                // dangling separator.
                list.RemoveAt(list.Count - 1);
            }
            else
            {
                _switchToCommandsExist = true;
            }

            SwitchToCommands = list;
            // The logged count excludes separators and Close All; with no traces it is 1 (Home).
            _logger.Debug(GetSwitchableCommandsCount() + " Switch Commands Loaded");
            // Notifies bindings because the list object was replaced, not changed in place.
            RaisePropertyChanged("SwitchToCommands");
        }

        private bool CanExecuteHome(object arg)
        {
            return true;
        }

        /// <summary>
        /// If a switchable overlay view model is showing, it is asked to go home. If no overlay
        /// view model is showing, only Home's timestamp is refreshed, both in the field and on the
        /// entry at index 2. The finally block clears IsShellSwitching even if going home throws.
        /// </summary>
        private void ExecuteHome(object obj)
        {

            _overlay.IsShellSwitching = true;
            try
            {
                if (_overlay.ViewModel != null)
                {
                    ISwitchable s = _overlay.ViewModel as ISwitchable;
                    if (s != null)
                    {
                        s.GetGoHomeCommand().ExecuteRequested(null);
                    }
                }
                else
                {
                    HomeOpenTime = DateTime.Now;
                    SwitchToCommands[2].Trace.When = HomeOpenTime;
                }
            }
            finally
            {
                _overlay.IsShellSwitching = false;
            }
        }

        /// <summary>
        /// Groups the IN_PROGRESS switchable traces by area into a single "DeleteMultipleDocuments"
        /// command and returns how many documents it names. Example: receipts 5 and 9 plus PO 12
        /// give "DeleteMultipleDocuments HeldReceipt:5,9, HeldPurchaseOrder:12, " and return 3.
        /// Every id ends with a comma, and every group ends with a space.
        /// </summary>
        public int GetTobeDeletedDocuments(string currentDocument, out string replCmd, out string message)
        {
            replCmd = string.Empty;
            message = string.Empty;
            string receipts = string.Empty;
            string vouchers = string.Empty;
            string purchaseOrders = string.Empty;
            string salesOrders = string.Empty;
            string layaways = string.Empty;
            string workOrders = string.Empty;

            int rcount = 0;
            int vcount = 0;
            int pocount = 0;
            int soCount = 0;
            int layawayCount = 0;
            int woCount = 0;

            IEnumerable<NavTrace> list = GetSwitchableCommands().Where(x => x.Trace.navTraceType == NavigationTraceType.IN_PROGRESS).OrderBy(x => x.Trace.Area).Select(x => x.Trace);
            foreach (NavTrace items in list)
            {
                if (SwitchEnabledByArea(items.Area))
                {
                    // Areas with no case here, such as Reports, are neither counted nor named in
                    // the command.
                    switch (items.Area)
                    {
                        case "Receipt":
                            receipts = string.Format("{0}{1},", receipts, items.RefSID);
                            rcount++;
                            break;
                        case "Voucher":
                            vouchers = string.Format("{0}{1},", vouchers, items.RefSID);
                            vcount++;
                            break;
                        case "PO":
                            purchaseOrders = string.Format("{0}{1},", purchaseOrders, items.RefSID);
                            pocount++;
                            break;
                        case "SO":
                            salesOrders = string.Format("{0}{1},", salesOrders, items.RefSID);
                            soCount++;
                            break;
                        case "Layaway":
                            layaways = string.Format("{0}{1},", layaways, items.RefSID);
                            layawayCount++;
                            break;
                        case "WO":
                            workOrders = string.Format("{0}{1},", workOrders, items.RefSID);
                            woCount++;
                            break;

                    }
                }
            }
            StringBuilder sb = new StringBuilder();
            StringBuilder msgBuilder = new StringBuilder("Do you want to discard changes to the following: <LineBreak/>");

            // currentDocument must not be null, because Equals is called on it.
            if (!currentDocument.Equals(string.Empty))
            {
                msgBuilder.Append("<Bold>Currently opened ").Append(currentDocument).Append("</Bold><LineBreak/>");
            }

            // With nothing to delete, sb stays empty, so replCmd comes back as an empty string.
            if (rcount + vcount + pocount + soCount + layawayCount + woCount > 0)
            {
                // Groups are appended in a fixed order (receipts, vouchers, POs, sales orders,
                // layaways, work orders), whatever order the traces came in.
                sb.Append("DeleteMultipleDocuments ");
                if (rcount > 0)
                {
                    sb.Append("HeldReceipt:").Append(receipts).Append(" ");
                    msgBuilder.Append(rcount).Append(" Held Receipt(s)<LineBreak/>");

                }
                if (vcount > 0)
                {
                    sb.Append("HeldVoucher:").Append(vouchers).Append(" ");
                    msgBuilder.Append(vcount).Append(" Held Voucher(s)<LineBreak/>");

                }
                if (pocount > 0)
                {
                    sb.Append("HeldPurchaseOrder:").Append(purchaseOrders).Append(" ");
                    msgBuilder.Append(pocount).Append(" Held Purchase Order(s)<LineBreak/>");

                }
                if (soCount > 0)
                {

                    sb.Append("HeldSalesOrder:").Append(salesOrders).Append(" ");
                    msgBuilder.Append(soCount).Append(" Held Sales Order(s)<LineBreak/>");

                }
                if (layawayCount > 0)
                {
                    sb.Append("HeldLayaway:").Append(layaways).Append(" ");
                    msgBuilder.Append(layawayCount).Append(" Held Layaway(s)<LineBreak/>");

                }
                if (woCount > 0)
                {
                    sb.Append("HeldWorkOrder:").Append(workOrders).Append(" ");
                    msgBuilder.Append(woCount).Append(" Held Work Order(s)<LineBreak/>");

                }
            }
            replCmd = sb.ToString();
            // The returned message is always this fixed confirmation text.
            message = "Do you want to close all open windows? All unsaved changes will be lost.";
            return (rcount + vcount + pocount + soCount + layawayCount + woCount);
        }
        /// <summary>
        /// discardViewArea is filled only when the overlay shows a Receipt or Voucher area. If held
        /// documents exist, the user is asked first and cleanup waits for the delete command.
        /// Otherwise cleanup runs at once, and the overlay is closed through its close command
        /// instead of being discarded.
        /// </summary>
        private void ExecuteCloseAll(object obj)
        {
            string discardViewArea = string.Empty;
            if (_overlay.ViewModel != null)
            {
                ISwitchable s = _overlay.ViewModel as ISwitchable;
                if (s != null && (s.GetTraceArea() == "Receipt" || s.GetTraceArea() == "Voucher"))
                    discardViewArea = s.GetTraceArea();
            }
            string replCmd;
            string message;
            if (GetTobeDeletedDocuments(discardViewArea, out replCmd, out message) > 0)  
            {
                // Only an OK result continues; any other answer leaves all windows and held
                // documents as they were.
                _context.Resolve<IMessageBox>()
                    .ShowMessageAsync(message, true, "Yes", "No")
                    .Where(x => x == MessageBoxResult.OK)
                    .Subscribe(y =>
                    {
                        // The cleanup runs inside the subscription to OnComplete() of the delete
                        // command, so the in-memory list is cleared only after that command is
                        // issued.
                        _service.REPLCommand(new RootCommand(replCmd)).OnComplete()
                        .Subscribe(_v =>
                        {
                            Storage.DeleteInMemoryList();
                            _service.REPLCommand("CloseSwitchToWindows");
                            Messenger.SendMessage(new InProgressChanged());
                            if (_overlay.ViewModel != null)
                            {
                                ISwitchable s = _overlay.ViewModel as ISwitchable;
                                if (s != null)
                                {
                                    s.Discard();
                                }
                            }
                        });
                    });
                // Returns so the cleanup below does not run before the user answers the prompt.
                return;
            }
            Storage.DeleteInMemoryList();
            _service.REPLCommand("CloseSwitchToWindows");
            Messenger.SendMessage(new InProgressChanged());
            if (_overlay.ViewModel != null)
            {
                ISwitchable s = _overlay.ViewModel as ISwitchable;
                if (s != null)
                {
                    s.GetCloseCommand().ExecuteRequested(null);
                }
            }
        }

        private bool CanExecuteCloseAll(object obj)
        {
            return _switchToCommandsExist;
        }

        /// <summary>
        /// The argument is the entry itself. An entry without a trace may always run; otherwise its
        /// area decides.
        /// </summary>
        private bool CanExecuteTargetCommand(object arg)
        {
            var swCmd = arg as SwitchToCommand;
            if (swCmd == null)
                return false;

            if (swCmd.Trace == null) 
                return true;
            return (SwitchEnabledByArea(swCmd.Trace.Area));
        }

        /// <summary>
        /// Fake traces, which means Home, switch at once without saving the current view. Otherwise
        /// a switchable overlay first emits its own trace, each emitted trace is saved, and
        /// PerformSwitch runs only on completion. An error ends the sequence with no switch.
        /// </summary>
        private void ExecuteTargetCommand(object obj)
        {
            _overlay.IsShellSwitching = true;
            var switchCmd = obj as SwitchToCommand;
            // A non-entry argument clears the switching flag and does nothing else.
            if (switchCmd == null)
            {
                _overlay.IsShellSwitching = false;
                return; // oops
            }
            if (switchCmd.Trace.IsFakeTrace)
            {
                PerformSwitch(switchCmd);
            }
            else
            {
                ISwitchable sw = null;
                if (_overlay.ViewModel != null)
                {
                    sw = _overlay.ViewModel as ISwitchable;
                }
                // With no switchable overlay or no trace to save, Home's timestamp is refreshed
                // and the switch happens straight away.
                if (sw == null || sw.SwitchTrace == null)
                {
                    HomeOpenTime = DateTime.Now;
                    PerformSwitch(switchCmd);
                }
                else 
                {
                    // Switching to Reports saves the current view through FakeSwitchTrace and
                    // clears LastViewSaved. Any other target uses SwitchTrace and records the
                    // current area in LastViewSaved.
                    if (switchCmd.Trace.Area == "Reports")
                    {
                        _overlay.LastViewSaved = string.Empty;
                        sw.FakeSwitchTrace.Subscribe(trace =>
                        {
                            Storage.SaveTrace(trace);
                            if (trace != null)
                                _logger.Debug(string.Format("Fake trace {0} {1} {2} saved", trace.ID, trace.Area, trace.RefSID));
                        },
                        e =>
                        {
                            /*Do nothing*/
                        },
                        () =>
                        {
                            PerformSwitch(switchCmd);
                        });
                    }
                    else
                    {
                        _overlay.LastViewSaved = sw.GetTraceArea();
                        sw.SwitchTrace.Subscribe(trace =>
                         {
                             Storage.SaveTrace(trace);
                             if (trace != null)
                                 _logger.Debug(string.Format("trace {0} {1} {2} saved", trace.ID, trace.Area, trace.RefSID));
                         },
                            e =>
                            {
                               /*Do nothing*/
                            },
                            () =>
                            {
                                PerformSwitch(switchCmd);
                            });
                    }
                    
                }
            }


        }
        /// <summary>
        /// Reports whether traceArea was Home or a stored trace; it returns false for anything
        /// else. For Home, the stamp is set one second ahead so Home sorts above traces stamped at
        /// about the same moment. For a stored area, the trace is deleted and every entry of that
        /// area is removed, while entries with a null Area (Close All, separators) are kept.
        /// </summary>
        public bool ViewOpened(string traceArea)
        {
            if (traceArea.Equals("Home", StringComparison.OrdinalIgnoreCase))
            {
                HomeOpenTime = DateTime.Now + TimeSpan.FromSeconds(1);
                SwitchToCommands[2].Trace.When = HomeOpenTime;
                return true;
            }
            else if (Storage.Exists(traceArea))
            {
                Storage.DeleteTrace(traceArea);
                var list = SwitchToCommands.Where(x => x == null || x.Trace.Area == null || !x.Trace.Area.Equals(traceArea)).ToList();
                SwitchToCommands.Clear();
                SwitchToCommands = list;
                RaisePropertyChanged("SwitchToCommands");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Deletes the chosen trace by ID before reopening it, so the target no longer appears as a
        /// saved entry. Except on the fake-trace early return, it subscribes to the next StateSub
        /// value to rebuild the list afterwards.
        /// </summary>
        private void PerformSwitch(SwitchToCommand sCmd)
        {
            if (sCmd.Trace == null)
            {
                // An entry without a trace just runs its own target command.
                sCmd.TargetCommand.Execute(null);
            }
            else
            {
                _logger.Debug(string.Format("Switching to {0} {1} {2} IsFake={3}", sCmd.Trace.ID, sCmd.Trace.Area, sCmd.Trace.RefSID, sCmd.Trace.IsFakeTrace));
                Storage.DeleteTrace(sCmd.Trace.ID);
                if (sCmd.Trace.IsFakeTrace)
                {
                    // Fake traces only need the flag cleared, because the Home action already ran
                    // in ExecuteHome.
                    _overlay.IsShellSwitching = false;
                    return;
                }
                switch (sCmd.Trace.Area)
                {
                    case "Receipt":
                    case "Voucher":
                        // Sends an unhold command to the area's target; for example, Receipt with
                        // RefSID 42 sends "unhold 42 Receipt". The switching flag is cleared only
                        // on the failure path here.
                        _service.REPLCommand(new REPLCommand("QBPOS\\" + sCmd.Trace.Area, string.Format("unhold {0} {1}", sCmd.Trace.RefSID, sCmd.Trace.Area))).OnFailure()
                            .Subscribe(_ =>
                            {
                                _overlay.IsShellSwitching = false;
                            });
                        break;
                    case "PO":
                    case "SO":
                    case "Layaway":
                    case "WO":
                        // A RefSID of -1 opens the area without a document id, as "ShowModal PO",
                        // instead of "ShowModal PO 17".
                        if (sCmd.Trace.RefSID == -1)
                        {
                            _service.REPLCommand(new REPLCommand("", "ShowModal " + sCmd.Trace.Area));
                        }
                        else
                        {
                            _service.REPLCommand(new REPLCommand("", "ShowModal " + sCmd.Trace.Area + " " + sCmd.Trace.RefSID));
                        }
                        PopulateSwitchToCommands();
                        _overlay.IsShellSwitching = false;
                        break;
                    case "POList":
                    case "SOList":
                    case "LayawayList":
                    case "WOList":
                        // Strips "List" to get the modal name; for example, "SOList" becomes
                        // "ShowModal SO".
                        string refValue = sCmd.Trace.Area.Replace("List", string.Empty);
                        _service.REPLCommand(new REPLCommand("", "ShowModal " + refValue));
                        PopulateSwitchToCommands();
                        _overlay.IsShellSwitching = false;
                        break;
                    case "PIList":
                        _service.REPLCommand(new REPLCommand("", "ShowModal PI"));
                        PopulateSwitchToCommands();
                        _overlay.IsShellSwitching = false;
                        break;
                    case "qtyAdjList":
                        _service.REPLCommand(new REPLCommand("", "ShowModal qtyAdj"));
                        PopulateSwitchToCommands();
                        _overlay.IsShellSwitching = false;
                        break;
                    case "costAdjList":
                        _service.REPLCommand(new REPLCommand("", "ShowModal costAdj"));
                        PopulateSwitchToCommands();
                        _overlay.IsShellSwitching = false;
                        break;
                    case "heldQtyAdjList":
                        _service.REPLCommand(new REPLCommand("", "ShowModal heldQtyAdj"));
                        PopulateSwitchToCommands();
                        _overlay.IsShellSwitching = false;
                        break;
                    case "heldCostAdjList":
                        _service.REPLCommand(new REPLCommand("", "ShowModal heldCostAdj"));
                        PopulateSwitchToCommands();
                        _overlay.IsShellSwitching = false;
                        break;
                    case "slipList":
                        _service.REPLCommand(new REPLCommand("", "ShowModal slip"));
                        PopulateSwitchToCommands();
                        _overlay.IsShellSwitching = false;
                        break;
                    case "heldSlipList":
                        _service.REPLCommand(new REPLCommand("", "ShowModal heldSlip"));
                        PopulateSwitchToCommands();
                        _overlay.IsShellSwitching = false;
                        break;
                    case "Reports":
                        // Extras, when present, is appended after the area name to the ShowModal
                        // command.
                        if (string.IsNullOrEmpty(sCmd.Trace.Extras))
                        {
                            _service.REPLCommand(new REPLCommand("", "ShowModal " + sCmd.Trace.Area));
                        }
                        else
                        {
                            _service.REPLCommand(new REPLCommand("", "ShowModal " + sCmd.Trace.Area + " " + sCmd.Trace.Extras));
                        }
                        PopulateSwitchToCommands();
                        _overlay.IsShellSwitching = false;
                        break;
                    case "Dashboard":
                        _service.REPLCommand(new REPLCommand("", "ShowModal dashboard"));
                        PopulateSwitchToCommands();
                        _overlay.IsShellSwitching = false;
                        break;
                    case "Customer":
                        // View-model areas open a new view model on the overlay for the trace's
                        // RefSID; the switching flag is not cleared here.
                        _overlay.ShowViewModel("QBPOS", new CustomersVM(_context, sCmd.Trace.RefSID));
                        break;
                    case "Inventory Item":
                        _overlay.ShowViewModel("QBPOS", new InventoryItemsVM(_context, sCmd.Trace.RefSID));
                        break;
                    case "Department":
                        _overlay.ShowViewModel("QBPOS", new DepartmentsVM(_context, sCmd.Trace.RefSID));
                        break;
                    case "Vendor":
                        _overlay.ShowViewModel("QBPOS", new VendorsVM(_context, sCmd.Trace.RefSID));
                        break;
                    case "Former Receipt":
                        _overlay.ShowViewModel("QBPOS", new SalesHistoryVm(_context, sCmd.Trace.RefSID));
                        break;
                    case "Held Receipt":
                        _overlay.ShowViewModel("QBPOS", new HeldReceiptsVm(_context, sCmd.Trace.RefSID));
                        break;
                    case "Former Voucher":
                        _overlay.ShowViewModel("QBPOS", new ReceiveHistoryVm(_context, sCmd.Trace.RefSID));
                        break;
                    case "Held Voucher":
                        _overlay.ShowViewModel("QBPOS", new HeldVouchersVm(_context, sCmd.Trace.RefSID));
                        break;
                    case "PreMFA":
                        // Reuses the last PreMFAVM created, and shows it only if it reports that
                        // it can be shown; otherwise only the flag is cleared.
                        PreMFAVM vm = PreMFAVM.LastCreatedVm;
                        if (vm != null && vm.CanShow)
                        {
                            _overlay.ShowViewModel("QBPOS", vm);
                        }
                        else
                        {
                            _overlay.IsShellSwitching = false;
                        }
                        break;
                    default:
                        _overlay.IsShellSwitching = false;
                        break;
                }
            }
            // Takes only the first state value, and registers the subscription with this object's
            // disposer.
            ObservableHelper.AddToDisposer(_service.StateSub.Take(1).Subscribe(x =>
            {
                PopulateSwitchToCommands();
            }), this);
        }

        /// <summary>
        /// Maps an area to the UI or show-modal command that guards it and returns true when that
        /// command is missing or can execute. Areas with no case, such as Home, Department, PreMFA,
        /// the list areas or null, are always enabled. For example, "Held Receipt" is checked
        /// against the "receipts" command.
        /// </summary>
        private bool SwitchEnabledByArea(string area)
        {

            IDesignableCommand cmd = null;
            switch (area)
            {
                case "Receipt":
                case "Former Receipt":
                case "Held Receipt":
                    cmd = _posCommands.FindUICommand("receipts");
                    break;
                case "Voucher":
                case "Former Voucher":
                case "Held Voucher":
                    cmd = _posCommands.FindUICommand("vouchers");
                    break;
                case "Customer":
                    cmd = _posCommands.FindUICommand("customers");
                    break;
                case "Inventory Item":
                    cmd = _posCommands.FindUICommand("inventory");
                    break;
                case "PO":
                case "SO":
                case "Layaway":
                case "WO":
                case "Vendor":
                case "Reports":
                case "Dashboard":
                    cmd = _posCommands.FindShowModalCommand(area);
                    break;
            }

            return cmd == null || cmd.CanExecute(null);
        }
    }
}
