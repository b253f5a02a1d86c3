using Intuit.LORVIVIO.AddonContracts;
using Intuit.LORVIVIO.AddonContracts.Host;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.Addons;
using ZenvoVel.Logging;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace QBPOSShell.ViewModel.Shared
{
    /// <summary>
    /// Edits a single record on behalf of add-ons.
    /// Provides mechanism for marshalling field changes to the POS service.
    /// </summary>
    public class ListRowEditor : IPOSEntity
    {
        private readonly Logger _logger;

        /// <summary>
        /// Queue used to schedule POS service commands.
        /// </summary>
        private readonly IObserver<IObservable<long?>> _queue;

        /// <summary>
        /// Gets the data associated with the entity.
        /// </summary>
        public ServiceData Data { get; private set; }

        /// <summary>
        /// POS service to which API calls will be made.
        /// </summary>
        private readonly POSService _service;

        /// <summary>
        /// Name of entity being edited. Used when marshalling entity modifications.
        /// </summary>
        private readonly string _entityName;

        /// <summary>
        /// Name of entity edit state. Used when marshalling entity modifications.
        /// </summary>
        private readonly string _entityEditState;

        /// <summary>
        /// Change event observer. Triggered when a record is modified through a modal UI.
        /// </summary>
        private readonly IObserver<IPOSEntity> _changeObserver;

        /// <summary>
        /// Subscription to service state which should always be the edit state for the entity.
        /// </summary>
        private readonly IObservable<string> _whenState;

        /// <summary>
        /// Set to true when the underlying record is being modified.
        /// </summary>
        private bool _isEditing = false;

        /// <summary>
        /// Container for our event subscriptions that need concluded.
        /// </summary>
        private readonly CompositeDisposable _subscriptions;

        /// <summary>
        /// Initializes a new instance of the <see cref="ListRowEditor"/> class.
        /// </summary>
        /// <param name="data">Data of the record being edited.</param>
        /// <param name="queue">Queue to schedule REPL commands.</param>
        /// <param name="service">POS service to which commands are sent.</param>
        /// <param name="entityName">Name of the entity being edited.</param>
        /// <param name="entityEditState">Name of the entity edit state.</param>
        /// <param name="changeObserver">Observer notified when the record changes.</param>
        public ListRowEditor(
            ServiceData data,
            IObserver<IObservable<long?>> queue,
            POSService service,
            string entityName,
            string entityEditState,
            IObserver<IPOSEntity> changeObserver)
        {
            _logger = new Logger(GetType());
            Data = data;
            _queue = queue;
            _service = service;
            _entityName = entityName;
            _entityEditState = entityEditState;
            _changeObserver = changeObserver;
            _whenState = service.StateSub.Where(state => state == entityEditState);

            _subscriptions = new CompositeDisposable();
            // Field changes are mirrored to the POS service; this subscription is disposed on
            // Commit or Rollback, so edits made afterwards are no longer sent.
            _subscriptions.Add(data.NotifyFieldModify.Subscribe(FieldModify));
            // Only state notifications equal to the entity edit state reach ProcessState, which
            // re-reads the record and raises the change event.
            _subscriptions.Add(_whenState.Subscribe(ProcessState));

            _logger.Debug("Starting record " + Data.Id);
        }

        private void ProcessState(string state)
        {
            Data.ReRead();
            _changeObserver.OnNext(this);
        }

        private void ScheduleREPLCommand(REPLCommand command)
        {
            // Defer postpones the REPL call until the queue subscribes to this item, so commands
            // run in the order they were queued rather than when they were scheduled.
            _queue.OnNext(Observable.Defer(() =>
                _service.REPLCommand(command).Select(_ => Data.Id)));
        }

        private void FieldModify(FieldModifyEventArgs args)
        {
            // The Edit command is sent only before the first field change; later changes reuse the
            // open edit session.
            if (!_isEditing)
            {
                _isEditing = true;
                ScheduleREPLCommand(new RootCommand($"Edit {Data.Id} {_entityName}"));
            }

            _logger.Debug("Modifying record " + Data.Id);
            ScheduleREPLCommand(new FldSetCommand(_entityEditState, args.FieldName, args.Value));
            // After each field set, the queue waits for the next edit-state notification before
            // moving on, so the following command starts only once the service has taken the
            // change.
            _queue.OnNext(Observable.Defer(() => _whenState.Take(1).Select(_ => Data.Id)));
        }

        public void Commit()
        {
            // Subscriptions are disposed first so that no field change queued after this point can
            // follow the Save.
            _subscriptions.Dispose();

            if (_isEditing)
            {
                _logger.Debug("Saving record " + Data.Id);
                // Save is sent only if an Edit was issued; a record with no field changes sends
                // nothing to the service.
                ScheduleREPLCommand(new REPLCommand(_entityEditState, "Save"));
            }

            // A null id is always queued last, whether or not anything was saved, and marks the
            // end of this editor's commands.
            _queue.OnNext(Observable.Return<long?>(null));
        }

        public void Rollback()
        {
            // Subscriptions are disposed first so that no field change queued after this point can
            // follow the Close.
            _subscriptions.Dispose();

            if (_isEditing)
            {
                _logger.Debug("Cancelling record " + Data.Id);
                ScheduleREPLCommand(new REPLCommand(_entityEditState, "Close"));
            }

            _queue.OnNext(Observable.Return<long?>(null));
        }

        public string GetFieldString(string fieldName)
        {
            return (string)Data.GetFieldValue(fieldName);
        }

        public T GetFieldValue<T>(string fieldName)
        {
            object val = Data.GetFieldValue(fieldName);

            // Reference types are cast even when null. A null value for a value type returns
            // default(T), for example 0 for int, because unboxing null would throw.
            if (typeof(T).IsClass || val != null)
            {
                return (T)val;
            }
            else
            {
                return default(T);
            }
        }

        public IObservable<IPOSAsyncResult> SetFieldString(string fieldName, string value)
        {
            // This only changes local data. The resulting field-modify event, if raised, is what
            // queues the REPL command, so the returned result reports success without waiting for
            // the service.
            Data.SetFieldValue(fieldName, value);
            return Observable.Return<POSAsyncResult>(new POSAsyncResult()
            {
                IsSuccess = true
            });
        }

        public IObservable<IPOSAsyncResult> SetFieldValue<T>(string fieldName, T value)
        {
            Data.SetFieldValue(fieldName, value);
            return Observable.Return<POSAsyncResult>(new POSAsyncResult()
            {
                IsSuccess = true
            });
        }

        public POSSchemaType SchemaType
        {
            get
            {
                return AddonMapper.SchemaToAddonSchema(Data.SchemaType);
            }
        }

        public bool IsNew
        {
            get
            {
                return Data.IsBrandNew;
            }
        }

        public bool IsModified
        {
            get
            {
                return Data.IsModified;
            }
        }
    }
}
