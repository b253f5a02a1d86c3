using System;
using System.Diagnostics;

namespace Intuit.Spc.Esd.WinClient.Application.UpdateService
{
    /// <summary>
    /// The service's own error log: writes to the trace listeners of the service process.
    /// </summary>
    public static class Logger
    {
        public static void LogError(string message, Exception ex)
        {
            Trace.TraceError("{0}: {1}", message, ex);
        }
    }
}
