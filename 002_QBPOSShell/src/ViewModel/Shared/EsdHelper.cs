using System;
using System.ComponentModel;
using System.ServiceProcess;
using System.Windows;

namespace QBPOSShell.ViewModel.Shared
{
    public enum EsdAction { CheckForUpdates, Preferences, History }

    /// <summary>
    /// The client of the update service (013), which downloads and installs updates on its own: a
    /// check asks the shell whether it may go ahead and then starts the service if it is stopped.
    /// The result is 0 (the shell need not exit), since the shell installs nothing itself.
    /// </summary>
    public class EsdHelper
    {
        private readonly string _serviceName;

        public EsdHelper(string serviceName)
        {
            _serviceName = serviceName;
        }

        public int CheckForUpdates(IntPtr owner, bool interactive, CancelEventHandler initiating, bool silent)
        {
            var args = new CancelEventArgs();
            initiating(this, args);
            if (!args.Cancel && Status() == ServiceControllerStatus.Stopped)
                using (var service = new ServiceController(_serviceName))
                    service.Start();
            return 0;
        }

        public void ShowHistory(IntPtr owner)
        {
            ShowStatus();
        }

        public void ShowPreferences(IntPtr owner)
        {
            ShowStatus();
        }

        private void ShowStatus()
        {
            var status = Status();
            MessageBox.Show(status == null ? "The update service is not installed." : "The update service is " + status + ".");
        }

        /// <summary>The service's state, null when it isn't installed.</summary>
        private ServiceControllerStatus? Status()
        {
            using (var service = new ServiceController(_serviceName))
            {
                try { return service.Status; }
                catch (InvalidOperationException) { return null; }
            }
        }
    }
}
