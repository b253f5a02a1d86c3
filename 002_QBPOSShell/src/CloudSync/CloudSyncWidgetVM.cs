using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Windows.Input;
using Autofac;
using Intuit.LORVIVIO.Common;
using ZenvoVel.Logging;

namespace QBPOSShell.CloudSync
{
    /// <summary>
    /// The cloud sync widget: runs a sync of departments, items, images, receipts and settings
    /// with GPSynchronizer and shows its counts, and schedules the MTL receipt upload while
    /// payments are connected. Opened on the dialog layer, it closes on Cancel.
    /// </summary>
    public class CloudSyncWidgetVM : ViewModelDlgBase
    {
        /// <summary>
        /// How often the MTL upload runs while payments are connected (inferred: nothing in the
        /// tree names a period).
        /// </summary>
        private static readonly TimeSpan MTLPeriod = TimeSpan.FromMinutes(5);
        private static readonly string[] Kinds = { "Items", "Images", "Receipts", "Settings", "Departments" };

        private readonly Logger _logger = new Logger(typeof(CloudSyncWidgetVM));
        private readonly IComponentContext _context;
        private Timer _mtlTimer;
        private bool _isSyncing;
        private string _status;

        public CloudSyncWidgetVM(IComponentContext context)
        {
            _context = context;
            SyncCommand = new DelegatingCommand(1000) { ExecuteRequested = _ => Sync(), CanExecuteRequested = _ => !IsSyncing };
            ClearStatistics();
        }

        public DelegatingCommand SyncCommand { get; private set; }

        public bool IsSyncing
        {
            get { return _isSyncing; }
            private set
            {
                _isSyncing = value;
                RaisePropertyChanged("IsSyncing");
                SyncCommand.RasiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// The last run's outcome, for the widget and the header.
        /// </summary>
        public string Status
        {
            get { return _status; }
            private set { _status = value; RaisePropertyChanged("Status"); }
        }

        /// <summary>
        /// One row per kind: sent new, sent changed, received new, received changed.
        /// </summary>
        public SyncStatistic[] Statistics { get; private set; }

        public int NumberOfErrors { get; private set; }

        public DateTime? LastSync { get; private set; }

        public void ClearStatistics()
        {
            Statistics = Kinds.Select(k => new SyncStatistic { Kind = k }).ToArray();
            NumberOfErrors = 0;
            RaisePropertyChanged("Statistics");
            RaisePropertyChanged("NumberOfErrors");
        }

        private void Sync()
        {
            var synchronizer = _context.Resolve<GPSynchronizer>();
            IsSyncing = true;
            Status = "Syncing…";
            synchronizer.Start().LastOrDefaultAsync().ObserveOnDispatcher().Subscribe(ok =>
            {
                var stats = synchronizer.Stats;
                Statistics = Kinds.Select((k, i) => new SyncStatistic
                {
                    Kind = k, SentNew = stats[i, 0], SentChanged = stats[i, 1], ReceivedNew = stats[i, 2], ReceivedChanged = stats[i, 3]
                }).ToArray();
                NumberOfErrors = synchronizer.NumberOfErrors;
                LastSync = DateTime.Now;
                Status = !ok ? "Sync failed" : NumberOfErrors > 0 ? $"Synced with {NumberOfErrors} errors" : "Synced";
                IsSyncing = false;
                RaisePropertyChanged("Statistics");
                RaisePropertyChanged("NumberOfErrors");
                RaisePropertyChanged("LastSync");
            });
        }

        /// <summary>
        /// Starts the MTL upload (at once, then every MTLPeriod) when payments connect; stops it when
        /// they disconnect. MTLProcessor itself checks the connection before each run.
        /// </summary>
        public void StartMTLScheduler(bool start)
        {
            lock (this)
            {
                if (start && _mtlTimer == null)
                {
                    var processor = _context.Resolve<MTLProcessor>();
                    _mtlTimer = new Timer(_ => processor.MTLPdfProcessing(), null, TimeSpan.Zero, MTLPeriod);
                    _logger.Debug("MTL scheduler started");
                }
                else if (!start && _mtlTimer != null)
                {
                    _mtlTimer.Dispose();
                    _mtlTimer = null;
                    _logger.Debug("MTL scheduler stopped");
                }
            }
        }
    }

    public class SyncStatistic
    {
        public string Kind { get; set; }
        public int SentNew { get; set; }
        public int SentChanged { get; set; }
        public int ReceivedNew { get; set; }
        public int ReceivedChanged { get; set; }
    }
}
