/*
 * On startup the app first looks for a running process with the same name and file major version
 * that already has a main window; if one exists it restores that window, brings it to the front,
 * and shuts down. Otherwise it must acquire a named mutex and then an exclusive lock file before
 * running the bootstrapper, and it shuts down if either step fails. OnExit releases the lock file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using Intuit.LORVIVIO.Common;

namespace QBPOSShell
{
    using System.Diagnostics.CodeAnalysis;

    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public partial class App : Application
    {
        /// <summary>
        /// Held open with FileShare.None while the app runs so that any other open of the same path
        /// fails; disposed in OnExit.
        /// </summary>
        private FileStream _lockFile;

        [DllImport("User32", CharSet = CharSet.Unicode, EntryPoint = "OpenIcon")]
        private static extern int OpenIcon(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        protected override void OnStartup(
            StartupEventArgs e)
        {
            base.OnStartup(e);

            FrameworkCompatibilityPreferences.KeepTextBoxDisplaySynchronizedWithTextProperty = false;

            var currentProcess = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(currentProcess.ProcessName);

            // Processes without a main window or with a different major version are skipped, so
            // another major version running does not block startup.
            foreach(var process in processes.Where((Process t) =>
            t.MainWindowHandle != IntPtr.Zero
            && t.MainModule.FileVersionInfo.FileMajorPart == currentProcess.MainModule.FileVersionInfo.FileMajorPart))
            {
                var hWnd = process.MainWindowHandle;

                // Restores a minimized window before it is brought forward.
                var result = OpenIcon(hWnd);
                SetForegroundWindow(hWnd);
                Current.Shutdown();
                return;
            }        

            bool created = true;
            // If another holder already created this name, created is false and this instance
            // exits.
            Mutex appMutex = new Mutex(initiallyOwned: true, name: "Intuit.LORVIVIO.QBPOSShell.V19", createdNew: out created);

            if (!created)
            {
                Current.Shutdown();
                return;
            }

            // Prevent additional instances of this app on this workstation by holding an exclusive lock file.
            var lockFilePath = Bootstrapper.DataFolder() + "QBPOSRun.lck";
            try
            {
                // FileMode.Create creates or truncates the file; while another process holds it,
                // this open throws and the catch reports an instance already running.
                _lockFile = new FileStream(
                    path: lockFilePath,
                    mode: FileMode.Create,
                    access: FileAccess.Write,
                    share: FileShare.None);
            }
            catch (Exception)
            {
                MessageBox.Show(
                    "QuickBooks Desktop Point of Sale is already running on this workstation." +
                    " Switch to the running copy of QuickBooks Desktop Point of Sale (may be running under another user login)" +
                    " or close that instance and then try again.");
                Current.Shutdown();
                return;
            }

            var bootstrapper = new Bootstrapper();
            bootstrapper.Run();
            // Reached only after Run returns.
            appMutex.ReleaseMutex();

        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Null when startup shut down before the lock file was opened.
            if (_lockFile != null)
            {
                _lockFile.Dispose();
            }
            base.OnExit(e);
        }
    }
}
