using Autofac;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.Utils
{
    public static class CommonUtils
    {
        /// <summary>
        /// The engine's answer to the setup query of that name ("RBAVersion",
        /// "GetPinpadDeviceSerialNumber", …); null when it fails, e.g. with no PIN pad.
        /// </summary>
        public static string GetRestQueryResult(IComponentContext context, string name)
        {
            return context.Resolve<POSService>().SimpleRESTQuery("setup/" + name, true);
        }
    }
}
