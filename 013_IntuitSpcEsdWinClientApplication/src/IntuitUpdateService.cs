/*
 * Hosts a Windows service that creates and starts an UpdateServiceWorker when the service starts
 * and stops it when the service stops, logging any exception instead of letting it escape.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;

namespace Intuit.Spc.Esd.WinClient.Application.UpdateService
{
    public class IntuitUpdateService : ServiceBase
    {
        #region Private variables
        private IContainer components;
        #endregion

        #region Private methods

        /// <summary>
        /// Assigned only in OnStart, passing this service to the worker; stays null if OnStart
        /// never ran or the worker constructor threw.
        /// </summary>
        private UpdateServiceWorker mUpdateServiceWorker;

        protected override void Dispose(bool disposing)
        {
            // disposing is false on the finalizer path, where managed members must not be touched.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "Intuit Update Service";
        }

        #endregion

        #region Public methods

        public IntuitUpdateService()
        {
            InitializeComponent();
        }
        #endregion

        #region Protected methods

        protected override void OnStart(string[] args)
        {
            try
            {
                // Create the worker thread
                mUpdateServiceWorker = new UpdateServiceWorker(this);

                // Start the worker threaed
                mUpdateServiceWorker.Start();
            }
            catch (Exception ex)
            {
                // Swallowing the exception means OnStart returns normally, so the service still
                // reports a successful start.
                Logger.LogError("Failed to start Intuit Update Service v4", ex);
            }


        }

        protected override void OnStop()
        {
            try
            {
                // Guards the case where no worker was ever created.
                if (mUpdateServiceWorker != null)
                {
                    mUpdateServiceWorker.Stop();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Failed to stop Intuit Update Service v4", ex);
            }
        }

        #endregion
    }
}
