using System;
using System.ServiceProcess;
using System.Threading;

namespace Intuit.Spc.Esd.WinClient.Application.UpdateService
{
    /// <summary>
    /// The worker thread owned by the service: created in OnStart, started, and stopped in OnStop.
    /// </summary>
    public class UpdateServiceWorker
    {
        #region Private variables
        private ServiceBase mService;
        private Thread mWorkerThread;
        private ManualResetEvent mStopEvent = new ManualResetEvent(false);
        #endregion

        #region Public methods

        public UpdateServiceWorker(ServiceBase service)
        {
            mService = service;

            // Create the worker thread
            mWorkerThread = new Thread(Run);
            mWorkerThread.Name = mService.ServiceName;
            mWorkerThread.IsBackground = true;
        }

        public void Start()
        {
            mWorkerThread.Start();
        }

        public void Stop()
        {
            // Signal the worker thread and wait until it has ended
            mStopEvent.Set();
            mWorkerThread.Join();
        }

        #endregion

        #region Private methods

        private void Run()
        {
            // The update work itself is not in this assembly: the thread lives until the service stops it.
            mStopEvent.WaitOne();
        }

        #endregion
    }
}
