/*
 * Wraps the QBPOS service object: its three callbacks (commands, states, events) become Rx
 * streams, and it sends REPL commands and REST-style queries to the service. Each sent command
 * stays in a pending list until a notification with a final status matches it, and every step is
 * published on CommandSub. Queries go into a queue that one background worker drains, so they run
 * one at a time, while synchronous callers wait with a timeout. State notifications feed input
 * requests and connection-state transitions. Once DataAvailable turns on, they also drive polling
 * of the change log into ChangeSub. The constructor wires all streams, and AttachCallbacks must
 * follow before any notification can arrive.
 */
using Intuit.LORVIVIO.Common;
using ZenvoVel.Logging;
using QBPOS;
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Linq;
using Intuit.LORVIVIO.Common.AnalyticsLogging;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// The three IServiceCallback methods are implemented explicitly and are reached only through
    /// that interface; ExecuteQuery and ProcessInput serve IServiceStorage.
    /// </summary>
    public class POSService : IServiceCallback, IServiceStorage
    {


        #region Streams

        /// <summary>
        /// Captured from the constructing thread, so filtered-out commands report their failure on
        /// that thread's dispatcher.
        /// </summary>
        public Dispatcher MainDispatcher { get; private set; }

        /// <summary>
        /// Raw command notification strings pushed by CommandNotify; SubscribeCommands parses them
        /// and matches them to pending commands.
        /// </summary>
        private readonly Subject<string> _rawCommandSub = new Subject<string>();
        /// <summary>
        /// Receives both the New entry that REPLCommand emits on send and each later parsed
        /// progress step; it is exposed unchanged as CommandSub.
        /// </summary>
        private readonly Subject<REPLCommandProgress> _whenCommandProgress = new Subject<REPLCommandProgress>();
        /// <summary>
        /// Event strings are forwarded from EventNotify without parsing.
        /// </summary>
        private readonly Subject<string> _eventSub = new Subject<string>();
        private readonly Subject<POSLogChange> _changeSub = new Subject<POSLogChange>();
        /// <summary>
        /// Fired only by RaiseDisconnected; it is merged into ConnectionStateChanges as a
        /// Disconnect.
        /// </summary>
        private readonly Subject<Unit> _disconnectedSub = new Subject<Unit>();
        /// <summary>
        /// Gets a state string only for non-input states that carry no default value.
        /// </summary>
        private readonly Subject<string> _stateSub = new Subject<string>();
        /// <summary>
        /// Input requests built in StateNotify, plus replays from CheckReplayInput.
        /// </summary>
        private readonly Subject<InputEventArgs> _inputSub = new Subject<InputEventArgs>();

        /// <summary>
        /// Not marshalled to the dispatcher, so subscribers run on whichever thread emits: the
        /// callback thread or the dispatcher for rejected commands.
        /// </summary>
        public IObservable<REPLCommandProgress> CommandSub { get; private set; }

        public IObservable<string> EventSub => _eventSub;
        public IObservable<POSLogChange> ChangeSub => _changeSub;

        public IObservable<ConnectionStateChange> ConnectionStateChanges { get; private set; }
        public IObservable<Unit> DisconnectedSub => _disconnectedSub;

        /// <summary>
        /// ObserveOnDispatcher is applied in the constructor, so subscribers receive states on the
        /// dispatcher of the constructing thread.
        /// </summary>
        public IObservable<string> StateSub { get; private set; }

        /// <summary>
        /// Input requests merged with plain states and reduced by DistinctSections on the
        /// (InputName, InputKey) pair, then delivered on the dispatcher.
        /// </summary>
        public IObservable<InputEventArgs> InputSub { get; private set; }

        // not nice, the following info initialized from the wiring and try to use
        // to detect input state on getting ConnectionStateChange.Login event
        InputEventArgs _lastInput;

        // return true when in input (i.e. dialog) mode
        public bool IsInputMode
        {
            // _lastInput is only set by the merged input stream; before any state or input event
            // there is no input.
            get { return _lastInput != null && !string.IsNullOrEmpty(_lastInput.InputName); }
        }

        #endregion

        #region Singleton and Initialization

        /// <summary>
        /// Set to null by Disconnect; queued queries check it when they run and IsServiceConnected
        /// reports it.
        /// </summary>
        private IQBPOSService _posService;
        private readonly Logger _logger;
        public bool IsLoggingREST;
        private readonly StateParser _stateParser;
        private readonly CommandParser _commandParser;
        /// <summary>
        /// Static, so each new instance rewrites the same value from the ini file, with 30000 ms as
        /// the floor.
        /// </summary>
        public static int MaxRestTimeout;
        /// <summary>
        /// True while a worker is draining _storage; it is read and written only under _restLock so
        /// at most one worker exists.
        /// </summary>
        private bool _isRestRunning;
        /// <summary>
        /// Base position for the changes/search query; it advances to the highest ID of each batch
        /// and is reset by ResetChangesTracking.
        /// </summary>
        private int _lastChangeID;
        /// <summary>
        /// Holds the default value of the last non-input state, which is attached as the message of
        /// the next input request and then cleared.
        /// </summary>
        private readonly ObservableProperty<string> _lastMessage;
        private bool _dataAvailable;

        /// <summary>
        /// Pending commands awaiting notifications, guarded by locking the list itself because
        /// sends and notifications can arrive on different threads.
        /// </summary>
        private readonly List<REPLCommand> _commands = new List<REPLCommand>();
        /// <summary>
        /// Unstarted query tasks in arrival order; ProcessRESTQueue starts and awaits them one by
        /// one.
        /// </summary>
        private readonly ConcurrentQueue<Task> _storage = new ConcurrentQueue<Task>();
        private readonly object _restLock = new object();

        public Intuit.LORVIVIO.Common.AnalyticsLogging.IAnalyticsLogger analyticsLogger { get; set; }

        Preferences _prefs;

        string _databaseId = string.Empty, _dbInstance = string.Empty;

        public Preferences PosPreferences
        {
            get { return _prefs; }
            // Setting also runs a blocking strict query: it throws if the reply is not a success
            // or not XML, and leaves _dbInstance null if the query times out.
            set
            {
                _prefs = value;
                // A null value records the empty GUID as the database ID, but the DBInstance query
                // still runs.
                _databaseId = _prefs == null ? Guid.Empty.ToString() : _prefs.License.DatabaseID.ToString();
                _dbInstance = SimpleRESTQueryStrict("get setup/DBInstance");
            }
        }

        public bool ExtraCommandEnable=true;

        /// <summary>
        /// Order matters: the timeout is read before any query can run, and the input pipeline is
        /// connected before the service exists, so no early input is missed.
        /// </summary>
        public POSService()
        {
            _logger = new Logger(GetType());
            MainDispatcher = Dispatcher.CurrentDispatcher;
            _stateParser = new StateParser();
            _commandParser = new CommandParser();

            StateSub = _stateSub.ObserveOnDispatcher();
            CommandSub = _whenCommandProgress;

           
            // A missing or non-numeric value leaves 0, which the floor below lifts. For example,
            // "10000" becomes 30000, while "60000" is kept.
            int.TryParse(INIHelper.GetInstance().IniReadValue("General", "TimeoutInMilliseconds", "posshell.ini", ""), out MaxRestTimeout);
            if (MaxRestTimeout < 30000)
                MaxRestTimeout = 30000;
            _logger.Debug(string.Format("Starting with Timeout :{0}", MaxRestTimeout));

            _lastMessage = new ObservableProperty<string>();

            // Each plain state becomes an InputEventArgs, so a state change also updates
            // _lastInput and can end input mode.
            var whenMergedInput=_inputSub.Merge(_stateSub.Select(state => new InputEventArgs(state))).
                DistinctSections(args => Tuple.Create(args.InputName, args.InputKey)).Publish();

            // track last input event
            whenMergedInput.Subscribe(x => _lastInput = x);
            // Publish makes the _lastInput tracker and all InputSub subscribers share one
            // subscription to the merged source; Connect comes after both are attached.
            InputSub = whenMergedInput.ObserveOnDispatcher();
            whenMergedInput.Connect();
            
            // The service exists from here on, but it sends no callbacks until AttachCallbacks
            // registers this object.
            _posService = new QBPOSService19();

            SubscribeCommands();
            SubscribeConnectionStates();

            // InputRequested uses the raw input subject, so it fires for every request, including
            // replays, and not only distinct ones.
            _inputSub.ObserveOnDispatcher()
              .Subscribe(args => { if (InputRequested != null) InputRequested(this, args); });

            StateSub.Subscribe(state => { if (StateNotify != null) StateNotify(this, new StateNotifyEventArgs(state)); });

            

        }

        /// <summary>
        /// Registers this object as the callback target and then sends "init" through the tracked
        /// path, so its progress appears on CommandSub like any other command.
        /// </summary>
        public void AttachCallbacks()
        {
            _posService.AttachCallback(this);

            REPLCommand("init");
        }

        /// <summary>
        /// Re-sends the last input request so a new view can show the pending dialog again; nothing
        /// happens when no input name is recorded.
        /// </summary>
        public void CheckReplayInput()
        {
            if (IsInputMode)
            {
                _inputSub.OnNext(_lastInput);
            }
        }

        public enum WebSyncLogType
        {
            ShellOnly,
            Start,
            Stop,
            Error,
            Info
        }



        /// <summary>
        /// Always writes to the local debug log. Every type except ShellOnly also posts the message
        /// through a synchronous query, which blocks the caller for up to MaxRestTimeout.
        /// </summary>
        private void Log(WebSyncLogType logType, string message)
        {
            _logger.Debug(message);
            switch (logType)
            {
                case WebSyncLogType.Start:
                    RESTQuery("post log/websync start/" + message);
                    break;
                case WebSyncLogType.Stop:
                    RESTQuery("post log/websync stop/" + message);
                    break;
                case WebSyncLogType.Error:
                    RESTQuery("post log/websync error/" + message);
                    break;
                case WebSyncLogType.Info:
                    RESTQuery("post log/websync info/" + message);
                    break;
            }
        }

        #endregion

        #region Connection states

        /// <summary>
        /// Maps state strings to three connection states and emits the transitions between them.
        /// Each subscription keeps its own lastState, which starts at Disconnected; Publish below
        /// keeps it to one subscription.
        /// </summary>
        private void SubscribeConnectionStates()
        {
            // DistinctUntilChanged works on the raw strings, so two different logged-in screens
            // both map to LogedIn and emit nothing.
            var connectionStates = StateSub.DistinctUntilChanged();
            var connectionStateChanges = Observable.Create<ConnectionStateChange>(observer =>
            {
                var lastState = ConnectionState.Disconnected;

                return connectionStates.Subscribe(state =>
                {
                    // Any state other than the two named strings counts as logged in. For example,
                    // a first screen state after start goes from Disconnected to LogedIn and emits
                    // Connect and then Login.
                    var currentState = state == "QBPOS\\Disconnect" ? ConnectionState.Disconnected :
                        (state == "QBPOS\\LoggedOut" ? ConnectionState.LoggedOut : ConnectionState.LogedIn);

                    switch (currentState)
                    {
                        case ConnectionState.LogedIn:
                            switch (lastState)
                            {
                                case ConnectionState.Disconnected:
                                    observer.OnNext(ConnectionStateChange.Connect);
                                    observer.OnNext(ConnectionStateChange.Login);
                                    break;
                                case ConnectionState.LoggedOut:
                                    observer.OnNext(ConnectionStateChange.Login);
                                    break;
                            }
                            break;
                        case ConnectionState.Disconnected:
                            switch (lastState)
                            {
                                case ConnectionState.LogedIn:
                                    observer.OnNext(ConnectionStateChange.Logout);
                                    observer.OnNext(ConnectionStateChange.Disconnect);
                                    break;
                                case ConnectionState.LoggedOut:
                                    observer.OnNext(ConnectionStateChange.Disconnect); break;
                            }
                            break;
                        case ConnectionState.LoggedOut:
                            switch (lastState)
                            {
                                case ConnectionState.LogedIn:
                                    // Static flag set only on a LogedIn to LoggedOut transition.
                                    // The Log call below posts synchronously, so it blocks the
                                    // dispatcher thread this runs on until the query ends or times
                                    // out.
                                    IsSyncEnabledforDownLoadandSave = true;
                                    Log(WebSyncLogType.Info, string.Format("Mobile Sync stopped due to initiate a transaction or change of account. It will resume automatically with the auto sync.", ""));
                                    _logger.Debug("POSServiceAppHandler:  Sync stopped as POSService.IsSyncEnabledforDownLoadandSave is to set true, due to initiate a transaction or change of account.");
                                    observer.OnNext(ConnectionStateChange.Logout);
                                    break;
                                case ConnectionState.Disconnected:
                                    observer.OnNext(ConnectionStateChange.Connect); break;
                            }
                            break;
                    }
                    lastState = currentState;
                });
            });

            // A successful SwitchUser command counts as a Login, and a manual Disconnect counts as
            // a Disconnect, in addition to the transitions derived from state strings.
            ConnectionStateChanges = connectionStateChanges.Merge(
                CommandSub.Where(cmd => cmd.Command.Command == "SwitchUser" &&
                    cmd.Status == CommandStatus.Success).Select(_ => ConnectionStateChange.Login))
                .Merge(DisconnectedSub.Select(_ => ConnectionStateChange.Disconnect)).Publish();

            // Any Connect or Login turns on DataAvailable; on a false to true change, that resets
            // change tracking and enables ProcessChanges.
            ConnectionStateChanges.Where(csc => csc == ConnectionStateChange.Connect || csc == ConnectionStateChange.Login)
                .Subscribe(_ => { DataAvailable = true; });

            ((IConnectableObservable<ConnectionStateChange>)ConnectionStateChanges).Connect();
        }

        #endregion

        #region Command subscription

        /// <summary>
        /// Builds the single pipeline that turns raw notifications into progress events for pending
        /// commands and drives change polling after modal commands.
        /// </summary>
        private void SubscribeCommands()
        {
            // Synchronize serializes notifications that may arrive on several threads, which
            // ParseCommand needs because it reuses one parser instance.
            IObservable<ParsedCommand> parsedCommands = _rawCommandSub.Synchronize().Select(ParseCommand);

            var commandProgress = Observable.Create<REPLCommandProgress>(observer => parsedCommands.Subscribe(pcmd =>
            {
                if (pcmd == null)
                    return;

                lock (_commands)
                {
                    // Only the first pending command that matches the state and command name is
                    // chosen, so duplicates are served in the order they were sent.
                    var command = _commands.Find(cmd => cmd.Match(pcmd.State, pcmd.Command));
                    if (command == null)
                    {
                        // A notification with no pending command is logged and dropped, and no
                        // progress event is produced.
                        _logger.Warn(string.Format("Command tracking failure ({0} {1})", pcmd.State, pcmd.Command));
                        return;
                    }

                    // Any final status, whether success or failure, ends tracking; Progress keeps
                    // the command pending for further notifications.
                    if (pcmd.Status != CommandStatus.Progress)
                    {
                        _commands.Remove(command);
                    }

                    var progress = command.ProcessProgress(pcmd.Status, pcmd.ResultInfo);
                    observer.OnNext(progress);
                }
            }));

            // The Create pipeline is cold, so this subscription is the only one that parses
            // notifications.
            commandProgress.Subscribe(_whenCommandProgress);

            // Commands whose name starts with ShowModal, passed through OnComplete, trigger a
            // change-log poll.
            CommandSub.Where(cn => cn.Command.Command.StartsWith("ShowModal"))
                .OnComplete().
                Subscribe(_ => { ProcessChanges(); });
        }

        /// <summary>
        /// Runs on the service's callback thread and only queues the raw string into the parsing
        /// pipeline.
        /// </summary>
        void IServiceCallback.CommandNotify(string command)
        {
            _rawCommandSub.OnNext(command);
        }

        /// <summary>
        /// Returns null for text that does not parse, and the pipeline skips nulls. The parser
        /// holds its last result, so its fields are copied into a new object at once.
        /// </summary>
        ParsedCommand ParseCommand(string rawCommand)
        {
            if (!_commandParser.Parse(rawCommand))
            {
                _logger.Error(rawCommand);
                return null;
            }

            // Commands matched by FilterOutDebugCommand are kept out of the debug log, and others
            // are passed through CheckLogEncode before logging.
            if (!Intuit.LORVIVIO.QBPOSInterop.REPLCommand.FilterOutDebugCommand(rawCommand))
            {
                _logger.Debug(string.Format("<<Cmd: \"{0}\"", Intuit.LORVIVIO.QBPOSInterop.REPLCommand.CheckLogEncode(rawCommand)));
            }

            return new ParsedCommand
            {
                Command = _commandParser.Command,
                ResultInfo = _commandParser.ResultInfo,
                State = _commandParser.State,
                Status = _commandParser.Status
            };
        }

        /// <summary>
        /// Joins the level and the command with "&gt;". For example, "Main" and "init" give
        /// "Main&gt;init", while a null or empty level sends the command alone. The service's
        /// direct reply is only logged.
        /// </summary>
        void InternalREPLCommand(string replState, string command)
        {
            var fullCommand = !string.IsNullOrEmpty(replState) ? replState + ">" + command : command;
            fullCommand = fullCommand.Trim();
            if (!Intuit.LORVIVIO.QBPOSInterop.REPLCommand.FilterOutDebugCommand(fullCommand))
            {
                _logger.Debug(string.Format(">>Cmd: \"{0}\"", Intuit.LORVIVIO.QBPOSInterop.REPLCommand.CheckLogEncode(fullCommand)));
            }


            var res = _posService.REPLCommand(fullCommand);
            if (!string.IsNullOrEmpty(res))
            {
                _logger.Debug(Intuit.LORVIVIO.QBPOSInterop.REPLCommand.CheckLogEncode(res));
            }
        }


        // Operations with REPL commands

        /// <summary>
        /// Executes a command on the current REPL level. 
        /// </summary>
        /// <param name="command">Command</param>
        public void REPLCommand(string command)
        {
            REPLCommand(new REPLCommand(null, command));
        }

        /// <summary>
        /// Executes a command on a specified REPL level. 
        /// </summary>
        /// <param name="replState">REPL level</param>
        /// <param name="command">Command</param>
        public void REPLCommand(string replState, string command)
        {
            REPLCommand(new REPLCommand(replState, command));
        }

        /// <summary>
        /// Executes a command queded from another place.
        /// </summary>
        /// <param name="command">REPLCommandBase object that reflects the command</param>
        public IObservable<REPLCommandProgress> REPLCommand(REPLCommand command)
        {
            // Added before sending because the service may notify while the synchronous send is
            // still in progress, and the notification must find a match.
            lock (_commands)
                _commands.Add(command);

            _whenCommandProgress.OnNext(new REPLCommandProgress(command, CommandStatus.New, ""));

            // allow addonsto control commands

            if (AddonsCommandsFilter != null && !AddonsCommandsFilter(command))
            {
                // A rejected command is removed at once, but its Fail is posted to the dispatcher;
                // a caller on that thread can subscribe to the returned Notify before the Fail
                // arrives.
                var action = new Action(() => _whenCommandProgress.OnNext(command.ProcessProgress(CommandStatus.Fail, "")));

                lock (_commands)
                    _commands.Remove(command);

                MainDispatcher.BeginInvoke(action, DispatcherPriority.Normal);
            }
            else
            {
                InternalREPLCommand(command.REPLState, command.Command);
            }
            // Progress for this command is also available through Notify.
            return command.Notify;
        }

        /// <summary>
        /// Returning false rejects a command before it reaches the service; when unset, every
        /// command is sent.
        /// </summary>
        public Func<REPLCommand,bool> AddonsCommandsFilter { get; set; }

        /// <summary>
        /// Executes external (not with Quickbooks COM Interop) command if supported
        /// </summary>
        /// <param name="command">Command</param>
        /// <param name="param"></param>
        public void Execute(string command, string param)
        {
            // Passes straight to the service without command tracking, so no progress appears on
            // CommandSub.
            _posService.Execute(command, param);
        }

        /// <summary>
        /// Cancels an input request. Must be sent in response to input_request event.
        /// </summary>
        public void SendREPLCancel()
        {
            // Goes through the tracked path, so the cancel has its own progress events.
            REPLCommand("cancelinput");
        }

        #endregion

        #region Restful query

        /// <summary>
        /// Sends a query. Does not guarantee the order of query processing.
        /// </summary>
        /// <param name="query">Restful query</param>
        /// <returns>Query response</returns>
        public string RESTQuery(string query)
        {
            return RESTQuery(query, false);
        }

        /// <summary>
        /// Sends a query. Does not guarantee the order of query processing.
        /// </summary>
        /// <param name="query">Restful query</param>
        /// <param name="skipLogging"></param>
        /// <returns>Query response</returns>
        public string RESTQuery(string query, bool skipLogging)
        {
            return RESTQuery(query, skipLogging, MaxRestTimeout);
        }

        /// <summary>
        /// Sends a query. Does not guarantee the order of query processing.
        /// </summary>
        /// <param name="query">Restful query</param>
        /// <returns>Query response</returns>
        public string RESTQuery(RESTQuery query)
        {
            // we never skip logging when RESTQuery object is used
            return RESTQuery(query.Statement, false, query.Timeout);
        }

        /// <summary>
        /// Queues the query and waits up to timeOut ms. On timeout it returns null, while the task
        /// stays queued and still runs later with its result discarded. A fault inside the service
        /// surfaces from the wait as an AggregateException.
        /// </summary>
        string RESTQuery(string query, bool skipLogging, int timeOut)
        {
            var start = DateTime.Now;
            var task = QueueRESTQuery(query);
            if (!task.Wait(timeOut))
            {
                _logger.Error("REST query timeout: " + query);

                if (analyticsLogger != null)
                    analyticsLogger.LogInfoAsync(
                    (args, result) => _logger.Error(string.Format("Sent:{0}", result)),
                    NameValuePair.NewPair("appcontext", "resttimeout"),
                    NameValuePair.NewPair("query", query),
                    NameValuePair.NewPair("timeout", timeOut),
                     NameValuePair.NewPair("RunningOn", PosPreferences != null ? PosPreferences.InstallType : "not_available"),
                    NameValuePair.NewPair("DatabaseId", _dbInstance),
                    NameValuePair.NewPair("posshellmemoryusedinbytes", Process.GetCurrentProcess().WorkingSet64),
                    NameValuePair.NewPair("posmemoryusedinbytes", MiscUtils.GetMemoryUsedbyPos())
                    );
                return null;
            }

            // The measured time includes waiting in the queue behind other queries, not only the
            // service call.
            var t = (int)(DateTime.Now - start).TotalMilliseconds;
            if (!skipLogging)
            {
                if (IsLoggingREST)
                    _logger.Debug(string.Format("REST query \"{0}\" Time:{1}", query.Substring(0, Math.Min(query.Length, 255)), t));
                // Over 100 ms is logged even when IsLoggingREST is off. For example, a 150 ms
                // query is logged once as slow, and twice if REST logging is on; only the first
                // 255 characters of the query are shown.
                if (t > 100)
                    _logger.Debug(string.Format("SLOW REST query \"{0}\" Time:{1}", query.Substring(0, Math.Min(query.Length, 255)), t));
            }
            return task.Result;
        }

        /// <summary>
        /// Expects an XML root whose Result attribute is "success" in any case, and returns its
        /// Response attribute. A timeout gives null under every ErrorAction, including Throw, and
        /// non-XML text always throws RESTParseException.
        /// </summary>
        public string SimpleRESTQuery(RESTQuery query)
        {
            var res = RESTQuery(query);
            if (res == null)
            {
                _logger.Error("Null REST error response to " + query);
                return null;
            }

            XElement xml;
            try
            {
                xml = XElement.Parse(res);
            }
            catch (Exception)
            {
                throw new RESTParseException(res);
            }

            var resultAttr = xml.Attribute("Result");
            var respAttr = xml.Attribute("Response");
            if (resultAttr != null && resultAttr.Value.Equals("success", StringComparison.OrdinalIgnoreCase))
            {
                return respAttr != null ? respAttr.Value : null;
            }

            // Log records the reason and returns null, Throw raises it, and None returns null
            // silently.
            switch (query.ErrorAction)
            {
                case RestErrorAction.Log:
                    _logger.Error(respAttr == null ? "Unknown REST error response" : respAttr.Value);
                    break;
                case RestErrorAction.Throw:
                    throw new Exception(respAttr == null ? "Unknown REST error response" : respAttr.Value);
            }
            return null;
        }

        public string SimpleRESTQuery(string query, bool ignoreFailures)
        {
            // With ignoreFailures true, failed replies return null without logging.
            return SimpleRESTQuery(new RESTQuery(query) { ErrorAction = ignoreFailures ? RestErrorAction.None : RestErrorAction.Log });
        }

        public string SimpleRESTQuery(string query)
        {
            return SimpleRESTQuery(new RESTQuery(query) { ErrorAction = RestErrorAction.Log }); // by default we check for errors
        }

        public string SimpleRESTQueryStrict(string query)
        {
            return SimpleRESTQuery(new RESTQuery(query) { ErrorAction = RestErrorAction.Throw });
        }

        /// <summary>
        /// No timeout and no timing log apply: the observable yields the result whenever the worker
        /// reaches the query, or an error if it faults.
        /// </summary>
        public IObservable<string> RESTQueryAsync(string query)
        {
            return QueueRESTQuery(query).ToObservable();
        }

        Task<string> QueueRESTQuery(string query)
        {
            // Created unstarted so that only the queue worker runs it; the null check happens at
            // run time, so queries queued before a Disconnect return null.
            var task = new Task<string>(() =>
            {
                if (_posService == null)
                {
                    _logger.Debug(string.Format("Attemt to query in a disconnected mode: {0}", query));
                    return null;
                }
                return _posService.RESTQuery(query);
            });
            // Enqueued before the worker check so that a worker that is running or about to start
            // will see it.
            _storage.Enqueue(task);
            CheckMonitorRunninng();
            return task;
        }

        /// <summary>
        /// Starts a worker only if none is running. The worker clears the flag under the same lock
        /// as its empty dequeue, so an item is either taken by the old worker or starts a new one,
        /// and is never left stranded.
        /// </summary>
        void CheckMonitorRunninng()
        {
            lock (_restLock)
            {
                if (_isRestRunning)
                    return;
                _isRestRunning = true;
            }

            Task.Factory.StartNew(ProcessRESTQueue);
        }


        /// <summary>
        /// Runs queued queries strictly one after another on a pool thread and exits when the queue
        /// is empty. A failed query is logged here, and its waiting caller sees the failure too.
        /// </summary>
        void ProcessRESTQueue()
        {
            Task task;
            while (true)
            {
                // The dequeue result is stored straight into the running flag, so an empty queue
                // ends the worker and clears the flag in one locked step.
                lock (_restLock) if (!(_isRestRunning = _storage.TryDequeue(out task))) break;
                task.Start();
                try
                {
                    task.Wait();
                }
                catch (AggregateException ex)
                {
                    _logger.Error(string.Format("REST query failed: {0}", ex.InnerException != null ? ex.InnerException.Message : ex.Message));
                }
            }
        }

        #endregion

        #region State events

        /// <summary>
        /// An input state becomes an input request carrying any stored message and returns early.
        /// Other states either store their default value as the next message or publish the state,
        /// and then poll the change log.
        /// </summary>
        void IServiceCallback.StateNotify(string newState)
        {
            var pstate = ParseState(newState);
            if (pstate == null)
                return;


            if (pstate.IsInput)
            {
                // The message belongs to one input request: it is read and then cleared so that a
                // later dialog does not show it again.
                var msg = _lastMessage.Value;
                if (!string.IsNullOrEmpty(msg))
                    _lastMessage.Value = "";

                var inputArgs = new InputEventArgs(pstate.State, pstate.InputState, pstate.InputName,
                    pstate.InputRequest, pstate.InputKey, pstate.InputChoices,
                    pstate.DefaultValue, msg, pstate.DefaultButton);

                _inputSub.OnNext(inputArgs);
                return;
            }
            else
            {
                // A state with a default value carries only a message, so no state event is
                // published for it.
                if (!string.IsNullOrEmpty(pstate.DefaultValue))
                {
                    _lastMessage.Value = pstate.DefaultValue;
                }
                else
                {
                    _stateSub.OnNext(_stateParser.State);
                }
            }

            ProcessChanges();
        }


        /// <summary>
        /// Returns null and logs the text when parsing fails. Otherwise it copies the shared
        /// parser's fields into a new object, because the next Parse overwrites them.
        /// </summary>
        ParsedState ParseState(string state)
        {
            if (!_stateParser.Parse(state))
            {
                _logger.Error(state);
                return null;
            }
            _logger.Debug(string.Format("State: \"{0}\"", state));
            return new ParsedState
            {
                State = _stateParser.State,
                DefaultValue = _stateParser.DefaultValue,
                IsInput = _stateParser.IsInput,
                InputRequest = _stateParser.InputRequest,
                InputState = _stateParser.InputState,
                InputName = _stateParser.InputName,
                InputKey = _stateParser.InputKeyName,
                InputChoices = _stateParser.InputChoices,
                DefaultButton = _stateParser.DefaultButton
            };
        }

        void IServiceCallback.EventNotify(string eventStr)
        {
            _eventSub.OnNext(eventStr);
        }

        /// <summary>
        /// A normal disconnect emits Disconnect on ConnectionStateChanges and detaches the
        /// callback. A forced one only drops the reference, with no notification. Later calls
        /// return at once, and queued queries then return null.
        /// </summary>
        public void Disconnect(bool force = false)
        {
            if (_posService == null) return;

            if (!force)
            {
                RaiseDisconnected();
                _posService.AttachCallback(null);
            }

            _posService = null;
        }


        public event EventHandler<StateNotifyEventArgs> StateNotify;
        public event EventHandler<InputEventArgs> InputRequested;

        void RaiseDisconnected()
        {
            _disconnectedSub.OnNext(Unit.Default);
        }

        #endregion

        #region IServiceStorage members

        public string ExecuteQuery(string query)
        {
            // Synchronous, with the default timeout, so it returns null on timeout.
            return RESTQuery(query);
        }

        /// <summary>
        /// Sends one command per parameter pair built as level, key, "&gt;" and value. For example,
        /// a level of "S" and the pair ("K", "V") send "SK&gt;V". A null parameter list sends
        /// nothing.
        /// </summary>
        public void ProcessInput(IREPLInput replInput)
        {
            var pars = replInput.Parameters();
            if (pars == null) return;

            foreach (var res in pars)
            {
                REPLCommand(string.Format("{0}{1}>{2}", replInput.Args.ReplStateNoKey(), res.Item1, res.Item2));
            }
        }

        #endregion

        #region Change management

        /// <summary>
        /// Does nothing until DataAvailable is on. It then fetches, asynchronously, every change
        /// after _lastChangeID and publishes each one on ChangeSub.
        /// </summary>
        public void ProcessChanges()
        {
            if (!DataAvailable)
                return;
            
            RESTQueryAsync(string.Format("changes/search?base={0}", _lastChangeID)).
                Subscribe(resp =>
                {
                    if (resp == null)
                        return;

                    var changes = ParseChanges(resp);

                    if (changes.Count() == 0)
                        return;
                    // The position advances to the highest ID in the batch before publishing, so
                    // the next poll starts after this batch.
                    _lastChangeID = changes.Max(ch => ch.ID);

                    // Process reset conditions (over 50 changes to one entity)
                    var bulkResets = changes.GroupBy(ch => ch.EntityType)
                        .Where(gr => gr.Count() > 50)
                        .Select(gr => gr.Key).ToList();
                    // Each entity type with more than 50 changes in one batch is replaced by a
                    // single Reset appended at the end. For example, 60 item updates and 3
                    // customer inserts publish 3 customer changes and then one item Reset.
                    if (bulkResets.Count > 0)
                        changes = changes.Where(ch => bulkResets.IndexOf(ch.EntityType) < 0).Concat(
                            bulkResets.Select(et =>
                                new POSLogChange { ChangeType = LogChangeType.Reset, EntityType = et }));

                    changes.ForEach(change =>
                    {
                        // Changes of unknown entity type are logged differently but still
                        // published.
                        if (change.EntityType == SchemaType.Unknown)
                            _logger.Debug(string.Format("Unprocessable entity in the change log: probably PO or SO"));
                        else
                            _logger.Debug(string.Format("Changes processed: {0}/{1}/{2}", change.ID, SchemaHelper.GetEntityName(change.EntityType), change.SID));
                        _changeSub.OnNext(change);
                    });
                });
        }

        /// <summary>
        /// Reads every Change element from the reply. Entries whose attributes fail to parse, or
        /// whose type is not Insert, Update or Delete, are logged and skipped. An Update with sid 0
        /// is treated as a Reset of that entity type.
        /// </summary>
        private IEnumerable<POSLogChange> ParseChanges(string xml)
        {

            var result = new Collection<POSLogChange>();

            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                while (reader.Read())
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "Change")
                    {
                        try
                        {
                            var change = new POSLogChange
                            {
                                EntityType = SchemaHelper.GetEntityType(reader["entity"]),
                                ID = int.Parse(reader["id"]),
                                SID = long.Parse(reader["sid"]),
                                Computer = reader["computer"],
                            };
                            switch (reader["type"])
                            {
                                case "Insert":
                                    change.ChangeType = LogChangeType.Insert;
                                    break;
                                case "Update":
                                    change.ChangeType = change.SID == 0 ? LogChangeType.Reset : LogChangeType.Update;
                                    break;
                                case "Delete":
                                    change.ChangeType = LogChangeType.Delete;
                                    break;
                                default:
                                    throw new Exception();
                            }
                            result.Add(change);
                        }
                        catch (Exception)
                        {
                            // ReadFrom consumes the whole failing element, so reading resumes
                            // after it.
                            _logger.Error(string.Format("Error parsing change log entry: {0}", XNode.ReadFrom(reader)));
                        }
                    }
            }
            return result;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Starts false and replays the current value to each new subscriber.
        /// </summary>
        private readonly BehaviorSubject<bool> _whenDataAvailable = new BehaviorSubject<bool>(false);
        public IObservable<bool> WhenDataAvailable { get { return _whenDataAvailable; } }

        /// <summary>
        /// Setting the same value does nothing. Turning it on first moves change tracking to the
        /// current log position, so only changes made from then on are published.
        /// </summary>
        public bool DataAvailable
        {
            get { return _dataAvailable; }
            set
            {
                if (_dataAvailable == value)
                    return;

                if (value)
                {
                    ResetChangesTracking();
                }

                _dataAvailable = value;
                _logger.Debug(_dataAvailable ? "Data On" : "Data Off");
                _whenDataAvailable.OnNext(value);

            }
        }
        /// <summary>
        /// Static, so it is shared by all instances.
        /// </summary>
        public static bool IsSyncEnabledforDownLoadandSave = false;

        /// <summary>
        /// False after any Disconnect, forced or not.
        /// </summary>
        public bool IsServiceConnected => _posService != null;

        public void ResetChangesTracking()
        {
            // Starts tracking from the current log position, so changes made while data was
            // unavailable are never published. If the query fails and returns null, the previous
            // position is kept.
            int currentID;
            if (int.TryParse(SimpleRESTQuery("changes/current"), out currentID))
                _lastChangeID = currentID;
        }

        #endregion
    }
}
