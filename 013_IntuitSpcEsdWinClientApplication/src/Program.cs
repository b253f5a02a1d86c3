using System.ServiceProcess;

namespace Intuit.Spc.Esd.WinClient.Application.UpdateService
{
    static class Program
    {
        /// <summary>
        /// Entry point: the Windows service manager starts the process and the service runs in it.
        /// </summary>
        static void Main()
        {
            ServiceBase.Run(new IntuitUpdateService());
        }
    }
}
