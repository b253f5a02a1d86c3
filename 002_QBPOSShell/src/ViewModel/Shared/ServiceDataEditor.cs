/*
 * Tracks the editing of one ServiceData row at a time through a ListRowEditor made by the injected
 * factory. It reports edit state and the SIDs that editing produced. Row editors push command
 * streams into _processes. These run one after another through one shared published stream, whose
 * values set IsRunningCommands and feed EditedSIDs. BeginEdit marks the data schema typeless;
 * EndEdit commits and CancelEdit rolls back, and both clear the editor and push false to
 * WhenEditing.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using ZenvoVel.Logging;

namespace QBPOSShell.ViewModel.Shared
{
    public class ServiceDataEditor : IServiceDataEditor, IDisposable
    {
        private readonly Logger _logger;

        /// <summary>
        /// Each inner observable is one command process; Concat subscribes to them in order, so a
        /// later process starts only after the previous one completes.
        /// </summary>
        private readonly Subject<IObservable<long?>> _processes = new Subject<IObservable<long?>>();
        /// <summary>
        /// Starts false and replays the latest value to new subscribers.
        /// </summary>
        private readonly BehaviorSubject<bool> _whenEditing = new BehaviorSubject<bool>(false);

        private Func<ServiceData, IObserver<IObservable<long?>>, ListRowEditor> _rowEditorFactory;

        /// <summary>
        /// Current row editor; non-null means an edit is open.
        /// </summary>
        private ListRowEditor _editor;
        private bool _isRunningCommands;
        /// <summary>
        /// Schema taken from the first data passed to BeginEdit and kept for later toggling.
        /// </summary>
        private ServiceSchema _dataSchema;

        public bool IsEditing
        {
            get
            {
                return _editor != null || IsRunningCommands;
            }
        }
        private bool IsRunningCommands
        {
            get
            {
                return _isRunningCommands;
            }
            set
            {
                if (_isRunningCommands == value)
                    return;

                _isRunningCommands = value;

                // Typeless is cleared only when commands stop and no editor is open, so an edit
                // begun in the meantime keeps the schema typeless.
                if (!_isRunningCommands && _editor == null)
                    _dataSchema.IsTypeless = false;

                _logger.Debug("IsRunningCommands " + value);
            }
        }

        public IObservable<long?> EditedSIDs { get; private set; }

        public IObservable<bool> WhenEditing
        {
            get
            {
                return _whenEditing;
            }
        }

        public ServiceDataEditor(Func<ServiceData, IObserver<IObservable<long?>>, ListRowEditor> rowEditorFactory)
        {
            _logger = new Logger(GetType());

            _rowEditorFactory = rowEditorFactory;

            // Publish with an immediate Connect makes one shared subscription to the concatenated
            // processes from construction on, so both subscribers below see the same values.
            var process = _processes.Concat().Publish();
            process.Connect();
            // A non-null value marks commands as running; null marks them done.
            process.Subscribe(x => IsRunningCommands = x.HasValue);

            // Repeated values are removed before Previous, and only non-null results reach
            // subscribers.
            EditedSIDs = process.DistinctUntilChanged().Previous().Where(x => x.HasValue);
        }

        public void BeginEdit(ServiceData serviceData)
        {
            // A call with the same data does nothing; different data first rolls back the open
            // edit.
            if (_editor != null && _editor.Data == serviceData)
                return;

            if (_editor != null)
            {
                _logger.Error("BeginEdit data mismatch");
                _editor.Rollback();
            }

            _logger.Debug("BeginEdit");

            // The editor gets _processes as its observer, so its commands join the shared queue.
            _editor = _rowEditorFactory(serviceData, _processes);
            _whenEditing.OnNext(true);

            // Only the first data's schema is stored; later BeginEdit calls toggle that same
            // schema.
            if (_dataSchema == null)
                _dataSchema = serviceData.DataSchema;

            _dataSchema.IsTypeless = true;
        }
        public void EndEdit(ServiceData serviceData)
        {
            if (_editor == null)
                return;

            _logger.Debug("EndEdit");
            // Set through the field, not the property, so the setter's schema reset and logging
            // are skipped here.
            _isRunningCommands = true;

            // Commits only when the caller ends the same data that was begun; otherwise the edit
            // is rolled back.
            if (_editor.Data == serviceData)
            {
                _editor.Commit();
            }
            else
            {
                _logger.Error("EndEdit data mismatch");
                _editor.Rollback();
            }

            _editor = null;
            _whenEditing.OnNext(false);

            if (!_isRunningCommands)
                _dataSchema.IsTypeless = false;
        }
        public void CancelEdit(ServiceData serviceData)
        {
            if (_editor == null)
                return;

            _logger.Debug("CancelEdit");
            _isRunningCommands = true;

            _editor.Rollback();
            _editor = null;
            _whenEditing.OnNext(false);

            if (!_isRunningCommands)
                _dataSchema.IsTypeless = false;
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Passing null still rolls back any open edit, because CancelEdit does not compare the
            // data.
            CancelEdit(null);
            _rowEditorFactory = null;
        }

        #endregion
    }
}
