/*
 * Connects a WPF shell window to a POS service that talks through REPL commands, events and
 * inputs, and keeps the shell's state in step with the legacy POS process. The constructor wires
 * Rx subscriptions on the service's input, command, event and connection-state streams. Messages
 * go to overlay dialogs, "showmodalmode" and "visibility" events switch the shell's enabled and
 * visible state, SYS events go to their handlers, and logins or preference loads refresh caches
 * and security. While modal mode is on, the shell is disabled and each activation of it brings the
 * legacy window to the front, using a handle read over REST. Closing runs through an exit command
 * and a disconnect, and the disconnect notification then shuts the application down on the
 * dispatcher.
 */
namespace Intuit.LORVIVIO.QBPOSInterop
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Autofac;
    using Intuit.LORVIVIO.BusinessLogic;
    using Intuit.LORVIVIO.BusinessLogic.DocumentDesign;
    using Intuit.LORVIVIO.Common;
    using Intuit.LORVIVIO.Common.AnalyticsLogging;
    using Intuit.LORVIVIO.WebStorage;
    using ZenvoVel.Logging;

    public class POSServiceAppHandler : POSServiceHandler
    {
        /// <summary>
        /// Exact command texts that are compared with LastModalStateName when modal mode turns off,
        /// so the document design can be brought back into compliance.
        /// </summary>
        public const string ImportPrintTemplate = "ShowModal importPrintTemplates";
        public const string PrintDesigner = "ShowModal printDesigner";

        private readonly Window _shell;
        private readonly Logger _logger;
        private readonly OverlayManager _overlay;

        /// <summary>
        /// Backing fields that change only through the ShowModalModeActive and IsShellVisible
        /// setters, which also do the UI side effects.
        /// </summary>
        private bool _showModalModeActive, _isShellVisible;
        private readonly IComponentContext _context;        

        /// <summary>
        /// Signalled by InputProcessed, and used to end the delayed unhandled-input stream that is
        /// built in the constructor.
        /// </summary>
        private readonly Subject<Unit> _whenInputProcessed = new Subject<Unit>();
        private readonly Subject<bool> _whenShowModalActiveChanged = new Subject<bool>();
        private readonly Subject<Unit> _whenPrefsOrSecChanged = new Subject<Unit>();
        private readonly Subject<Unit> _whenEODDialogClosed = new Subject<Unit>();
        private readonly Subject<Unit> _whenPOSShellConnectionOpened = new Subject<Unit>();

        // Handle of QBPOSEXE.exe
        private IntPtr _handle = IntPtr.Zero;

        /// <summary>
        /// Emits only on real transitions, because the ShowModalModeActive setter returns early
        /// when the value is unchanged.
        /// </summary>
        public IObservable<bool> WhenShowModalActiveChanged
        {
            get
            {
                return _whenShowModalActiveChanged;
            }
        }

        public IObservable<Unit> WhenPrefsOrSecChanged
        {
            get
            {
                return _whenPrefsOrSecChanged;
            }
        }

        public IObservable<Unit> WhenEODDialogClosed
        {
            get
            {
                return _whenEODDialogClosed;
            }
        }

        public IObservable<Unit> WhenPOSShellConnectionOpened
        {
            get
            {
                return _whenPOSShellConnectionOpened;
            }
        }

        /// <summary>
        /// Once true, Logon and Connect return at once and ShellClosing stops cancelling the close.
        /// ServiceDisconnected and the cancelled-wizard path in CommandLogonNotify set it.
        /// </summary>
        public bool AllowClose { get; set; }

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        public IShellProxy ShellProxy { get; set; }
        public event EventHandler NotifyShutDown;

        /// <summary>
        /// Full command text of the latest ShowModal command. It is set before the modal flag
        /// changes, so the setter can check it on the transition to off.
        /// </summary>
        public string LastModalStateName { get; private set; }

        /// <summary>
        /// Interacts with the UI shell to provide functionality for the POS.
        /// </summary>
        /// <param name="context">the context of the qbpos host</param>
        /// <param name="service">the polling service that interacts with the QB POS exe</param>
        /// <param name="shell">the view that represents the application shell</param>
        public POSServiceAppHandler(IComponentContext context, POSService service, Window shell)
            : base(context, service)
        {
            this._context = context;
            this._shell = shell;
            this._logger = new Logger(this.GetType());
            this.ShellProxy = this._shell as IShellProxy;

            // Every close request goes through ShellClosing, which can cancel it and send an exit
            // command first.
            this._shell.Closing += this.ShellClosing;

            this._navTraceStorage = new NavigationTracePOSStorage(service);

            UserName = new ObservableProperty<string>();
            // This subscription only logs; DistinctUntilChanged keeps a repeated name from being
            // logged twice in a row.
            this.UserName.DistinctUntilChanged().Do(user => Logger.Debug("User changed: " + user)).Subscribe();

            this.Service.DisconnectedSub.Subscribe(this.ServiceDisconnected);

            // Message inputs are shown right away in the dialog overlay.
            this.Service.InputSub
                .Where(args => args.InputName == "QBMessage")
                .Subscribe(this.HandleMessages);

            // Filters: fire unhandled input as you wait for the REPL to clear
            var queuedInput = this.Service.InputSub
                .Delay(TimeSpan.FromSeconds(0.5))
                .TakeUntil(this._whenInputProcessed)
                .Where(args => !string.IsNullOrEmpty(args.Message));

            // Each input waits 0.5 s and is forwarded only if InputProcessed has not fired in the
            // meantime. TakeUntil ends the sequence on that signal and Repeat subscribes again, so
            // later inputs get a new delay window. Inputs with an empty message are dropped.
            queuedInput.Do(args => this.Logger.Debug(string.Format("Processing unhandled input : {0}", args.InputName))).Repeat().Subscribe(this.HandleMessages);

            // Observed on the dispatcher because HandleShowModal changes the shell's IsEnabled,
            // focus and activation, which must happen on the UI thread.
            this.Service.CommandSub
                .Where(cn => cn.Command.Command.StartsWith("ShowModal"))
                .ObserveOnDispatcher()
                .Subscribe(this.HandleShowModal);

            // Add SwitchTo for the REPL interface commands
            this.Service.CommandSub
                .Where(cmd => (cmd.Command.Command.StartsWith("ShowModal") || cmd.Command.Command.StartsWith("New"))
                              && cmd.Status == CommandStatus.Success
                              && cmd.ResultInfo.StartsWith("SwitchTo:", StringComparison.OrdinalIgnoreCase))
                    .ObserveOnDispatcher()
                    .Subscribe(this.ProcessLegacySwitchTo);

            // When a ShowModal command whose text ends in "cleanData" reaches OnComplete, the
            // service's change tracking is reset.
            this.Service.CommandSub
                .Where(cmd => cmd.Command.Command.StartsWith("ShowModal") && cmd.Command.Command.EndsWith("cleanData"))
                .OnComplete()
                .Subscribe(_ => Service.ResetChangesTracking());

            // Any "showmodalmode" event that does not end in OFF (case-insensitive) turns modal
            // mode on. For example, "showmodalmode ON" gives true and "showmodalmode off" gives
            // false.
            this.Service.EventSub.Where(evt => evt.StartsWith("showmodalmode", StringComparison.OrdinalIgnoreCase))
                .Select(evt => !evt.EndsWith("OFF", StringComparison.OrdinalIgnoreCase))
                .ObserveOnDispatcher()
                .Subscribe(isOn => ShowModalModeActive = isOn);

            // Same ON/OFF rule for "visibility" events. Each event is also logged before it is
            // mapped to a bool.
            this.Service.EventSub.Where(evt => evt.StartsWith("visibility", StringComparison.OrdinalIgnoreCase))
                                .Do(evt => Logger.Debug(evt)).Select(evt => !evt.EndsWith("OFF", StringComparison.OrdinalIgnoreCase))
                                .ObserveOnDispatcher()
                                .Subscribe(isOn => IsShellVisible = isOn);

            // Not marshalled to the dispatcher, so SYS handlers that touch the UI post their own
            // work, as ReplaceStore does through MainDispatcher.
            this.Service.EventSub.Where(evt => evt.StartsWith("SYS"))
                .Do(evt => Logger.Debug("System Event - " + REPLCommand.CheckLogEncode(evt)))
                .Subscribe(this.HandleSysEvent);
            // LoginToDatabase also passes through HandleSysEvent, which has no branch for it. This
            // separate subscription opens the connection on the UI thread.
            this.Service.EventSub.Where(evt => evt.StartsWith("SYS:LoginToDatabase")).ObserveOnDispatcher()
                .Subscribe(this.LoginToDB);

            // Check for progress event such as "Processing % 12"
            this.Service.EventSub.Where(
                evt => !evt.StartsWith("showmodalmode", StringComparison.OrdinalIgnoreCase) && !evt.StartsWith("SYS", StringComparison.OrdinalIgnoreCase))
                .Select(evt => evt.Contains("%"))
                .Subscribe(progressOff => context.Resolve<IProgressBar>().IsVisible = progressOff);

            // Shows progress text only for commands that do not show their own progress
            // (ProgressHandled false).
            this.Service.CommandSub.Where(FilterProgress).Subscribe(cmd => context.Resolve<IProgressBar>().ShowMessage(cmd.ResultInfo));

            // Only failed commands that pass CommandShouldShowMessageOnFail put their result text
            // in a message box.
            this.Service.CommandSub
                .Where(CommandShouldShowMessageOnFail)
                .Subscribe(cmd => context.Resolve<IMessageBox>().ShowMessage(cmd.ResultInfo));

            // Refresh properties in case that the POS has UI active, i.e., Preferences > Employee > Security
            this.Service.CommandSub.Where(x => x.Command.Command.Equals("SetApplicationready", StringComparison.OrdinalIgnoreCase))
                .OnComplete().Subscribe(_ =>
                {
                    // Runs after SetApplicationready completes. It pushes the web environment to
                    // the POS and caches the legacy window handle, so the first activation in
                    // modal mode does not need to query it.
                    this.Service.RESTQuery("put application/webenvironment " + context.Resolve<POSRest>().WebEnvironment);
                    this.InitQBPOSExeHandle();
                });

            this._overlay = context.Resolve<OverlayManager>();

            // Merges preference loads with every Login after the first; Skip(1) leaves the first
            // login to CommandLogonNotify, which refreshes security itself. Throttle(0.2 s)
            // collapses bursts, so a preference load and a login within 0.2 s cause one reset of
            // the schema and list caches and one security refresh. Each surviving value is then
            // forwarded to WhenPrefsOrSecChanged.
            Observable.Merge(
                _context.Resolve<Preferences>().WhenLoaded,
                Service.ConnectionStateChanges.Where(csc => csc == ConnectionStateChange.Login).Skip(1).Select(_ => default(Unit)))
                .Throttle(TimeSpan.FromSeconds(0.2))
                .Do(_ =>
                    {
                        SchemaHelper.Reset();
                        ListDataCache.Reset();
                        UpdateSecurity();
                    })
                .Subscribe(_whenPrefsOrSecChanged);

            // On disconnect, and on logout below, the shared database connection is closed on the
            // dispatcher.
            this.Service.ConnectionStateChanges.Where(csc => csc == ConnectionStateChange.Disconnect)
                        .ObserveOnDispatcher()
                        .Subscribe(_ =>
                            {
                                DbConnectionManager.Instance.CloseConnection();
                            });

            this.Service.ConnectionStateChanges.Where(csc => csc == ConnectionStateChange.Logout)
                        .ObserveOnDispatcher()
                        .Subscribe(_ => { DbConnectionManager.Instance.CloseConnection(); });
        }

        private void OpenPosShellConnection(string connectionString)
        {
            // Any previous connection is closed first, so a failed Init leaves no connection open
            // and raises no opened notification. The business logic is set up on the new
            // connection before anyone hears of it.
            DbConnectionManager.Instance.CloseConnection();

            if (DbConnectionManager.Instance.Init(connectionString))
            {
                this._context.Resolve<BusinessLogicProvider>().Init();
                this._whenPOSShellConnectionOpened.OnNext(default(Unit));
            }
        }

        // Currently, these are the only commands that need their error message to be displayed
        private static bool CommandShouldShowMessageOnFail(REPLCommandProgress cn)
        {
            // Names are compared lower-cased, so "Cash" matches "cash". FldSetCommand and
            // CreditTypeCommand qualify whatever their name. The result is true only when such a
            // command has status Fail and a non-empty ResultInfo.
            string[] cmdsToShowError = new[] { "cash", "credit", "debit", "check", "gift", "giftcard", "giftcardbalance", "account", "deposit" };
            if ((cn.Command is FldSetCommand || cn.Command is CreditTypeCommand || cmdsToShowError.Contains(cn.Command.Command.ToLower())))
            {
                if (cn.Status == CommandStatus.Fail)
                    return !string.IsNullOrEmpty(cn.ResultInfo);
            }
            return false;
        }

        // Not every call that should show progress will send on command subject
        private static bool FilterProgress(REPLCommandProgress cn)
        {
            // Excludes null results and results that start with "showmodalmode" (case-sensitive),
            // so mode-change text never reaches the progress bar.
            return cn.Status == CommandStatus.Progress && cn.Command.ProgressHandled == false
                && cn.ResultInfo != null && !cn.ResultInfo.StartsWith("showmodalmode");
        }

        // for connection wizard to configure store
        private void LoginToDB(string s)
        {
            // The prefix and the space after it are removed, and the rest is used as the
            // connection string.
            if (s.StartsWith("SYS:LoginToDatabase"))
            {
                var data = s.Substring("SYS:LoginToDatabase ".Length);
                this.OpenPosShellConnection(data);
            }
        }

        /// <summary>
        /// Handles the SYS event SendPOSTelemetryData to send telemetry data to Services
        /// </summary>
        private void SendPOSTelemetryData(string s)
        {
            try
            {
                // The payload after the prefix is a list of items separated by '|'. An item with
                // '=' becomes a name/value pair, and one without it becomes a name with an empty
                // value. For example, "a=1|b" gives (a,1) and (b,""). The merchant account number
                // goes first when it is stored, and any exception is only logged at debug level.
                string eventsList = s.Substring("SYS:SendPOSTelemetryData ".Length);

                if (!string.IsNullOrEmpty(eventsList))
                {
                    var namedValuePair = new List<NameValuePair>();
                    var analyticsLogger = this._context.Resolve<IAnalyticsLogger>();
                    var macnumber = this.Context.Resolve<KeyValueStorage>()["MerchantAccountNumber"];

                    if (!string.IsNullOrEmpty(macnumber))
                    {
                        namedValuePair.Add(NameValuePair.NewPair("MerchantAccountNumber", macnumber));
                    }

                    var errorItems = eventsList.Split('|');

                    // adding name value pair
                    foreach (var item in errorItems)
                    {
                        if (item.IndexOf('=') > -1)
                        {
                            var key_value = item.Split('=');
                            namedValuePair.Add(new NameValuePair(key_value[0], key_value[1]));
                        }
                        else
                        {
                            namedValuePair.Add(new NameValuePair(item, string.Empty));
                        }
                    }

                    // Sent asynchronously; the callback only logs the result it gets back.
                    analyticsLogger.LogInfoAsync((args1, result) => { this._logger.Error(string.Format("Sent:{0}", result)); }, namedValuePair.ToArray());
                }
            }
            catch (Exception exception)
            {
                this._logger.Debug(exception.Message);
            }
        }

        private void HandleSysEvent(string s)
        {
            // Some SYS events are matched exactly and others by prefix. ReloadReports and
            // TRACKDATA are recognized but do nothing, and unknown SYS events are ignored.
            if (s.Equals("SYS:DataOff"))
            {
                this.Service.DataAvailable = false;
            }
            else if (s.Equals("SYS:ReloadPrefs"))
            {
                this.Context.Resolve<Preferences>().LoadData();
            }
            else if (s.Equals("SYS:ReloadSecurity"))
            {
                this.UpdateSecurity();
            }
            else if (s.Equals("SYS:ReplaceStore"))
            {
                // Posted to the main dispatcher because this stream is not observed there. It
                // opens the connection wizard in ReplaceStore mode in the overlay.
                this.Service.MainDispatcher.BeginInvoke(new Action(() =>
                    {
                        var vm = new ConnectionWizardVm(this._context, this.Service.MainDispatcher) { ConnectionWizardType = ConnectionWizardType.ReplaceStore };
                        vm.Reset(null);
                        this._overlay.ShowViewModel(string.Empty, vm);
                    }));
            }
            else if (s.Equals("SYS:ReloadReports"))
            {
            }
            else if (s.StartsWith("SYS:TRACKDATA"))
            {
            }
            else if (s.StartsWith("SYS:Command"))
            {
                // The rest of the event text is sent to the POS as a root command; an empty rest
                // is ignored.
                string args = s.Substring("SYS:Command ".Length);
                if (!string.IsNullOrEmpty(args))
                {
                    this.Service.REPLCommand(new RootCommand(args));
                }
            }
            else if (s.StartsWith("SYS:SettleRequest"))
            {
                // A settle request from the POS is answered with the IdleSettle command.
                this.Service.REPLCommand(new RootCommand("IdleSettle"));
            }
            else if (s.StartsWith("SYS:SendPOSTelemetryData"))
            {
                this.SendPOSTelemetryData(s);
            }
        }

        /// <summary>
        /// A Progress status turns modal mode on only when the service is not in input mode. Any
        /// other status turns it off. Progress during input mode is only logged. A completed
        /// command with a blank result also ends a saved Receipt or Voucher view, and for
        /// "showmodal eod" it signals that the end-of-day dialog closed.
        /// </summary>
        private void HandleShowModal(REPLCommandProgress command)
        {
            LastModalStateName = command.Command.Command;
            if (CommandStatus.Progress == command.Status && !this.Service.IsInputMode)
            {
                this.ShowModalModeActive = true;
            }
            else if (command.Status != CommandStatus.Progress)
            {
                this.ShowModalModeActive = false;
            }
            else
            {
                this.Logger.Debug(string.Format("Wrong showmodal command {0} status: {1}", command, command.Status));
            }

            if (command.IsComplete && string.IsNullOrEmpty(command.ResultInfo.Trim()))
            {
                if (_overlay.LastViewSaved == "Receipt" || _overlay.LastViewSaved == "Voucher")
                {
                    Messenger.SendMessage(new ShowModalState { isCompleted = true });
                    _overlay.LastViewSaved = string.Empty;
                }
                if (command.Command.Command.ToLower() == "showmodal eod")
                {
                    this._whenEODDialogClosed.OnNext(default(Unit));
                }
            }
        }
        
        /// <summary>
        /// Splits the command on spaces and works only on "showmodal" commands; for anything else
        /// both outputs stay null. For example, "showmodal customers 30" gives refSid 30 and area
        /// "customers", with no save trace. "showmodal PO" gives area "POList" and caption
        /// "Purchase Order List", plus a save trace. "showmodal newItem" gives area "Item" and no
        /// save trace.
        /// </summary>
        public static void GetComingfromAndCurrentNavTrace(string replCommand,out NavTrace comingFromTrace, out NavTrace toBeSavedTrace)
        {
            comingFromTrace = null;
            toBeSavedTrace = null;

            replCommand = replCommand.Trim();
            string[] commands = replCommand.Split(' ');

            // Only save history if the command is ShowModal
            if (!string.Equals(commands[0], "showmodal", StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            // refSid stays -1 when there is no third token or when it is not a number, and the
            // branches below use this to tell a list from a single record.
            long refSid = -1;
            if (!(commands.Length > 2 && long.TryParse(commands[2], out refSid)))
            {
                refSid = -1;
            }

            // I need to track property save command e.g showmodal customers 1, 
            // so I will try to convert the second parameter into number

            string area;
            string caption = string.Empty;
            bool neutral = true;

            // The "new" prefix is checked first, so a record-creation command is never treated as
            // a list, even when it has a number.
            if (commands[1].StartsWith("new", StringComparison.CurrentCultureIgnoreCase))
            {
                // "showmodal newItem" or "showmodal newCustomer"
                area = commands[1].Replace("new", string.Empty);

                neutral = false;
            }
            else if (string.Equals(commands[1], "Reports", StringComparison.CurrentCultureIgnoreCase))
            {
                // "showmodal Reports"
                area = "Reports";
                caption = "Reports";

               
            }
            else if (string.Equals(commands[1], "viewAuditLog", StringComparison.CurrentCultureIgnoreCase))
            {
                // "showmodal viewAuditLog"
                area = "Reports";
                caption = "Reports";
                
            }
            else if (string.Equals(commands[1], "dashboard", StringComparison.CurrentCultureIgnoreCase))
            {
                // "showmodal Dashboard"
                area = "Dashboard";
                caption = "Dashboard";
                
            }
            else if (refSid != -1)
            {
                // showmodal items 50
                // showmodal customers 30
                area = commands[1];
                neutral = false;
            }
            else
            {
                // showmodal items
                // showmodal customers
                area = commands[1] + "List";
                caption = SwitchToCaption(commands[1]);
            }

            // The coming-from trace is built for every showmodal command; the save trace is only
            // built for neutral views such as lists, Reports and the Dashboard.
            comingFromTrace = new NavTrace { Area = area, RefSID = refSid };

            if (neutral)
            {
                toBeSavedTrace = new NavTrace
                {
                    Area = area,
                    Caption = caption,
                    When = DateTime.Now,
                    navTraceType = NavigationTraceType.Save,
                    RefSID = refSid,
                    ID = -1
                };
            }
        }
        
        /// <summary>
        /// Handles the QBPOSEXE SwitchTo command processing (only commands to switch to a different view in QBPOSEXE)
        /// </summary>
        /// <param name="cmd">the command that has just completed execution in the POS</param>
        private void ProcessLegacySwitchTo(REPLCommandProgress cmd)
        {
            // Reached only for successful ShowModal or New commands whose result starts with
            // "SwitchTo:" (the constructor filter).
            POSCommands uiCommands = this.Context.Resolve<POSCommands>();

            // Removes the 9 characters of "SwitchTo:", so "SwitchTo:home" becomes "home".
            string commandArgs = cmd.ResultInfo.Remove(0, 9);

            // Going home records navigation: the traces come from the text of the command that
            // just ended, the coming-from trace goes out with InProgressChanged, and the save
            // trace goes to storage. Commands that mention EOD are skipped.
            if (string.Equals(commandArgs, "home", StringComparison.CurrentCultureIgnoreCase))
            {
                var tobeIgnored = REPLCommandTobeIgnored(cmd);

                if (tobeIgnored)
                {
                    return;
                }

                NavTrace comingFromTrace, switchingTotrace;
                GetComingfromAndCurrentNavTrace(cmd.Command.Command, out comingFromTrace, out switchingTotrace);
                Messenger.SendMessage(new InProgressChanged {SwitchToNextWindow = true, SwitchingFrom = comingFromTrace});
                this._navTraceStorage.SaveTrace(switchingTotrace);
            }
            else
            {
                // The target is looked up first as a REPL command and then as a UI command, and
                // the match is run with a null parameter.
                var cmnd = uiCommands.FindReplCommand(commandArgs) ?? (IDesignableCommand)uiCommands.FindUICommand(commandArgs);
                cmnd.Execute(null);
                Messenger.SendMessage(new InProgressChanged());
            }
        }

        private bool REPLCommandTobeIgnored(REPLCommandProgress cmd)
        {
            // True only when the command text contains "EOD" (case-sensitive); if reading the text
            // throws, the result is false.
            bool tobeIgnored = false;
            try
            {
                if (cmd.Command.Command.Contains("EOD"))
                {
                    tobeIgnored = true;
                }
            }
            catch (Exception)
            {
                tobeIgnored = false;
            }

            return tobeIgnored;
        }

        private static string SwitchToCaption(string commandArgs)
        {
            // Known abbreviations get fixed captions; any other argument gets " List" added, so
            // "items" becomes "items List".
            switch (commandArgs)
            {
                case "PO" :
                    return "Purchase Order List";
                case "SO":
                    return "Sales Order List";
                case "WO":
                    return "Work Order List";
                case "qtyAdj":
                    return "Quantity Adjustment History";
                case "costAdj":
                    return "Cost Adjustment History";
                case "heldQtyAdj":
                    return "Held Quantity Memos";
                case "heldCostAdj":
                    return "Held Cost Adjustment Memos";
                case "heldSlip":
                    return "Held Transfer Slips";
                case "slip":
                    return "Transfer History";
                case "PI":
                    return "Physical Inventory";
                default :
                    return commandArgs + " List";
            }
        }

        /// <summary>
        /// Unless ForceClose is set, the first close attempt is always cancelled. An exit command
        /// is sent only when neither the dialog overlay nor the top overlay has a view model. The
        /// window really closes later, after the disconnect raises ServiceDisconnected, which sets
        /// AllowClose and shuts the application down.
        /// </summary>
        private void ShellClosing(object sender, CancelEventArgs e)
        {
            // don't allow close if in modal mode or if we're already shutting down
            if (this.ShellProxy.IsClosing || this.Service.IsInputMode)
            {
                e.Cancel = true;
            }
            else
            {
                // A forced close skips the exit command and disconnects at once with true, then
                // lets this close go ahead.
                if (this.ShellProxy.ForceClose)
                {
                    this.ShellProxy.IsClosing = true;
                    this.Service.Disconnect(true);
                    return;
                }

                // before we exit, gather user input from the form
                this.ShellProxy.UpdateBindingBeforeExit();

                // don't allow user actions to cancel this process
                if (!this.AllowClose)
                {
                    e.Cancel = true;
                    if (this._overlay.DlgOverlay.ViewModel == null)
                    {
                        if (this._overlay.TopOverlay.ViewModel == null)
                        {
                            this.ShellProxy.IsClosing = true;
                            var exit = this.Service.REPLCommand(new ExitCommand(this.ShellProxy.ForceClose));
                            exit.OnComplete().Subscribe(ExitCommandCommandCompleted);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Success leads on to the disconnect and ServiceDisconnected; failure clears IsClosing so
        /// a later close attempt can try again.
        /// </summary>
        private void ExitCommandCommandCompleted(REPLCommandProgress cmd)
        {
            if (cmd.Status == CommandStatus.Success)
                this.Service.Disconnect(false);
            else
                this.ShellProxy.IsClosing = false;
        }

        /// <summary>
        /// AllowClose is set first so the window close during application shutdown is not cancelled
        /// by ShellClosing. NotifyShutDown is raised with null event args, and cleanup and Shutdown
        /// are queued on the shell's dispatcher at Normal priority so they run on the UI thread.
        /// </summary>
        private void ServiceDisconnected(Unit unit)
        {
            this.AllowClose = true;
            this.Logger.Fatal("Closing application");
            if (this.NotifyShutDown != null)
                this.NotifyShutDown(this, null);

            Action close = () =>
                {
                    this.ShellProxy.CleanupBeforeDestroy();
                    Application.Current.Shutdown();
                };
            this._shell.Dispatcher.BeginInvoke(close, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Does nothing once shutdown has begun. Every notification of the logon command goes to
        /// CommandLogonNotify, which ignores Progress.
        /// </summary>
        public void Logon()
        {
            if (this.AllowClose)
            {
                return;
            }

            var logon = this.Service.REPLCommand(new LogonCommand());
            logon.Subscribe(this.CommandLogonNotify);
        }

        /// <summary>
        /// Skipped during shutdown or a forced close. The wizard is shown in the overlay under the
        /// Disconnect state name, and the factory builds a new, reset view model.
        /// </summary>
        public void Connect()
        {
            if (this.AllowClose || this.ShellProxy.ForceClose == true)
            {
                return;
            }
            this._overlay.ShowViewModel<ConnectionWizardVm>(
                "QBPOS\\Disconnect",
                () => {
                    var connectionVm = new ConnectionWizardVm(this._context, this.Service.MainDispatcher);
                    connectionVm.Reset(null);
                    return connectionVm;
                });
        }

        /// <summary>
        /// The first final result hides the splash and refreshes security. A failure with
        /// "Connection Wizard Cancelled" sets AllowClose before calling Close, so ShellClosing lets
        /// the window go.
        /// </summary>
        private void CommandLogonNotify(REPLCommandProgress cmd)
        {
            if (cmd.Status == CommandStatus.Progress)
                return;
            this.HideSplash();

            this.UpdateSecurity();   // this should be called before status check as this is done for first time after logon

            if (cmd.Status == CommandStatus.Fail && cmd.ResultInfo.Equals("Connection Wizard Cancelled", StringComparison.OrdinalIgnoreCase))
            {
                this.AllowClose = true;
                this.Service.Disconnect(false);
                this._shell.Close();
            }
        }

        public ObservableProperty<string> UserName { get; set; }

        /// <summary>
        /// Reads "security/on" and compares it with "true", ignoring case. If it matches, the
        /// current user name is fetched; if not, the name is cleared. Command attributes are then
        /// refreshed, and WPF is asked at Background priority to re-evaluate CanExecute so buttons
        /// follow the new rights.
        /// </summary>
        private void UpdateSecurity()
        {
            var securityIsOn = this.Service.SimpleRESTQuery("security/on", true);
            if (string.Equals(securityIsOn, "true", StringComparison.OrdinalIgnoreCase))
            {
                this.UserName.Value = this.Service.SimpleRESTQuery("security/currentuser");
            }
            else
            {
                this.UserName.Value = string.Empty;
            }

            this.Context.Resolve<POSCommands>().RefreshAttributes();

            this.Service.MainDispatcher.BeginInvoke(new Action(CommandManager.InvalidateRequerySuggested), DispatcherPriority.Background);
            this.Logger.Debug("Security updated");
        }

        /// <summary>
        /// The command is sent and not watched; the later Logout connection-state change closes the
        /// database connection.
        /// </summary>
        public void Logout()
        {
            var logout = new LogoutCommand();
            this.Service.REPLCommand(logout);
        }
        
        public ISplash ApplicationSplash {
            get { return _splash; }
            set { _splash = value; }
        }

        private ISplash _splash;

        /// <summary>
        /// Only marks the splash as dismissed. After FreeSplash drops the reference, this does
        /// nothing.
        /// </summary>
        public void HideSplash() {
            if (_splash != null) {
                this._splash.IsDismissed = true;
            }
        }

        public void FreeSplash() {
            _splash = null;
        }

        private void ShowREPLMessageBox(InputEventArgs args)
        {
            _overlay.DlgOverlay.ShowMessage(args);
        }

        internal void ShowMessageBox(string message)
        {
            _overlay.DlgOverlay.ShowMessage(message);
        }

        /// <summary>
        /// Defer means the dialog appears only when someone subscribes, and once for each
        /// subscription. The caption is "Confirmation" when a cancel button is needed and
        /// "Information" when it is not.
        /// </summary>
        internal IObservable<MessageBoxResult> ShowMessageBoxAsync(string message, bool needsCancel)
        {
            return Observable.Defer(() =>
                {
                    var vm = new MessageBoxDlgVM(message, needsCancel) { Caption = needsCancel ? "Confirmation" : "Information" };
                    _overlay.DlgOverlay.ShowViewModel("", vm);
                    return vm.WhenMessageResult;
                });
        }

        /// <summary>
        /// Same as the overload above, but with custom texts for the OK and Cancel buttons.
        /// </summary>
        internal IObservable<MessageBoxResult> ShowMessageBoxAsync(string message, bool needsCancel, string okButtonText, string cancelButtonText)
        {
            return Observable.Defer(() =>
                {
                    var vm = new MessageBoxDlgVM(message, needsCancel) { Caption = needsCancel ? "Confirmation" : "Information", OKText = okButtonText, CancelText = cancelButtonText };
                    _overlay.DlgOverlay.ShowViewModel("", vm);
                    return vm.WhenMessageResult;
                });
        }

        private NavigationTracePOSStorage _navTraceStorage;

        /// <summary>
        /// A Login input shows the logon form on the top overlay; the logged-out state builds a
        /// LoggedOutVM through the factory. WelcomeForm goes to the dialog overlay, and other input
        /// names are ignored here.
        /// </summary>
        protected override void InputRequested(InputEventArgs args)
        {
            switch (args.InputName)
            {
                case "Login":
                    this.HideSplash();

                    if (args.InputState.Equals("QBPOS\\LoggedOut", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _overlay.TopOverlay.ShowInput<LogonVM>(args,
                            (s, i) => new LoggedOutVM(s, i) { Caption = "Enter user name and password" });
                    }
                    else
                    {
                        _overlay.TopOverlay.ShowInput<LogonVM>(args, "Enter user name and password");
                    }
                    break;
                case "WelcomeForm" :
                    this.ShowREPLMessageBox(args);
                    break;
            }
        }

        /// <summary>
        /// Shared by immediate message inputs and the delayed unhandled-input stream; both hide the
        /// progress bar and then show the input as a dialog.
        /// </summary>
        private void HandleMessages(InputEventArgs args)
        {
            // Hide progress bar when there is a message,for example: subcommand %100
            var progressBar = this.Context.Resolve<IProgressBar>();
            progressBar.IsVisible = false;
            this.ShowREPLMessageBox(args);
        }

        /// <summary>
        /// ForceExit disconnects without forcing. Disconnect opens the connection wizard, LoggedOut
        /// starts a logon, and other states are ignored.
        /// </summary>
        protected override void StateNotify(StateNotifyEventArgs args)
        {
            // this is basically how QBPOS notifies me that a state has reached readiness
            switch (args.ReplState)
            {
                case "QBPOS\\ForceExit" :
                        this.Service.Disconnect(false);
                    break;
                // make sure we show connection wizard when we need to connect to the POS
                case "QBPOS\\Disconnect":
                case "QBPOS\\LoggedOut":
                    if (args.ReplState == "QBPOS\\Disconnect")
                    {
                        this.Connect();
                    }
                    else
                    {
                        this.Logon();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// There is no check for change, so every "visibility ON" event sends UIActivate again.
        /// Hiding clears the overlay's view model, and the field is updated after the side effects.
        /// </summary>
        public bool IsShellVisible
        {
            get
            {
                return this._isShellVisible;
            }

            set
            {
                this._shell.Visibility = value ? Visibility.Visible : Visibility.Hidden;
                if (value)
                {
                    this.Service.REPLCommand(new RootCommand("UIActivate"));
                }
                else
                {
                    this._overlay.ClearViewModel();
                }
                this._isShellVisible = value;
            }
        }

        /// <summary>
        /// Thanks to the early return, the Activated handler is added only when the mode turns on
        /// and removed only when it turns off, so it is never attached twice.
        /// </summary>
        public bool ShowModalModeActive
        {
            get
            {
                return this._showModalModeActive;
            }

            set
            {
                // only process on change
                if (this._showModalModeActive == value)
                {
                    return;
                }

                // manage flags for transition states
                if (value)
                {
                    // turning on show modal flag -> switching screens!
                    // make sure there's no splash window
                    this.HideSplash();
                    this._shell.Activated += this.CurrentApplicationActivated;
                }
                else
                {
                    // Return to normal behavior
                    this._shell.Activated -= this.CurrentApplicationActivated;

                    // force the form to be left in a valid state
                    if (this.LastModalStateName == ImportPrintTemplate || this.LastModalStateName == PrintDesigner)
                    {
                        var documentDesignLogic = ComponentContextProvider.Context.Resolve<BusinessLogicProvider>().DocumentDesignLogic;
                        documentDesignLogic.ApplyCompliance();
                    }

                    // has to be reset after ShowModal since it is triggered while handling Activated
                    this._shell.Activate();
                }

                // set active status -> entering or leaving show modal
                this._shell.IsEnabled = !value;

                // Focus goes back to the shell only when leaving modal mode, after it has been
                // enabled again.
                if (value == false)
                {
                    this._shell.Focus();
                }

                this._showModalModeActive = value;
                this.Logger.Debug(this._showModalModeActive ? "shell modal ON" : "shell modal OFF");
                // Subscribers are told after the field is updated, so reading ShowModalModeActive
                // in a handler gives the new value.
                this._whenShowModalActiveChanged.OnNext(value);
            }
        }

        /// <summary>
        /// Reads the handle from "handle/" only while none is cached. A parse failure returns
        /// without bringing the window forward and leaves the handle at zero, so the next
        /// activation tries again.
        /// </summary>
        private void ActivateLegacyUI()
        {
            if (this._handle == IntPtr.Zero)
            {
                var proc = this.Service.SimpleRESTQuery("handle/");
                try
                {
                    this._handle = (IntPtr)long.Parse(proc);
                }
                catch (Exception)
                {
                    return;
                }
            }

            SetForegroundWindow(this._handle);
        }

        /// <summary>
        /// Runs after SetApplicationready and does nothing when a handle is already cached. On a
        /// parse failure the handle is reset to zero, so ActivateLegacyUI will query it again.
        /// </summary>
        private void InitQBPOSExeHandle()
        {
            if (this._handle != IntPtr.Zero)
            {
                return;
            }

            var proc = this.Service.SimpleRESTQuery("handle/");
            try
            {
                this._handle = (IntPtr)long.Parse(proc);
            }
            catch (Exception)
            {
                this._handle = IntPtr.Zero;
                return;
            }
        }

        /// <summary>
        /// Attached only while modal mode is on, so each activation of the disabled shell brings
        /// the legacy window to the foreground instead.
        /// </summary>
        private void CurrentApplicationActivated(object sender, EventArgs e)
        {
            this.ActivateLegacyUI();
        }


        /// <summary>
        /// Stops the delayed forwarding of pending unhandled input; the repeated stream then starts
        /// waiting for the next input.
        /// </summary>
        public void InputProcessed()
        {
            this._whenInputProcessed.OnNext(default(Unit));
        }
    }
}
