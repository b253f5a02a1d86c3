/*
 * Wraps service control, sc.exe and netsh for setup steps. Each method reports success as a bool
 * and turns any exception into false, so callers get no reason for a failure. The firewall methods
 * act on every .exe directly in the application's base directory and name each rule after the file
 * name without its extension. They stop at the first program that fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.ServiceProcess;

namespace Intuit.LORVIVIO.QBPOSInterop.Admin
{
    /// <summary>
    /// Administrative tasks of the connection wizard on Windows: the database and entitlement
    /// services, and the firewall exceptions of the programs installed beside this one.
    /// </summary>
    public class QBPOSAdminHelper
    {
        static readonly TimeSpan ServiceTimeout = TimeSpan.FromSeconds(60);

        public bool IsServiceRunning(string serviceName)
        {
            try
            {
                // Any error, such as a service that is not installed, gives false, the same as a
                // stopped service.
                using (var service = new ServiceController(serviceName))
                    return service.Status == ServiceControllerStatus.Running;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True when the current user may manage services (is in the Administrators group).
        /// </summary>
        public bool GetServiceAdministrator()
        {
            try
            {
                // Checks the current process's token, so the answer reflects the rights the
                // process runs with.
                return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool StartService(string serviceName)
        {
            try
            {
                using (var service = new ServiceController(serviceName))
                {
                    // An already running service counts as success without a start. Otherwise the
                    // wait lasts up to 60 seconds, and a timeout throws and so returns false.
                    if (service.Status != ServiceControllerStatus.Running)
                    {
                        service.Start();
                        service.WaitForStatus(ServiceControllerStatus.Running, ServiceTimeout);
                    }
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool ChangeServiceStartupTypeToAutomaticDelayed(string serviceName)
        {
            // sc.exe needs the space after start=, and the tool's exit code alone decides the
            // result.
            return Run("sc.exe", string.Format("config \"{0}\" start= delayed-auto", serviceName));
        }

        public bool IsAllQBPOSApplicationsInFirewallExceptions()
        {
            // Exit code 0 of the show command counts as the rule being present. With no .exe
            // files, All gives true.
            return Applications().All(app => Run("netsh", string.Format("advfirewall firewall show rule name=\"{0}\"", RuleName(app))));
        }

        public bool RegisterFirewall()
        {
            return Applications().All(app => Run("netsh", string.Format(
                "advfirewall firewall add rule name=\"{0}\" dir=in action=allow program=\"{1}\" enable=yes", RuleName(app), app)));
        }

        static string[] Applications()
        {
            return Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.exe");
        }

        static string RuleName(string application)
        {
            // Example: Shell.exe gives the rule name Shell.
            return Path.GetFileNameWithoutExtension(application);
        }

        static bool Run(string program, string arguments)
        {
            try
            {
                using (var process = Process.Start(new ProcessStartInfo(program, arguments) { CreateNoWindow = true, UseShellExecute = false }))
                {
                    // Waits with no time limit for the tool to finish.
                    process.WaitForExit();
                    return process.ExitCode == 0;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
