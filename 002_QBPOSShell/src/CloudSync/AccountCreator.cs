using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.WebStorage;

namespace QBPOSShell.Util
{
    /// <summary>
    /// The account service's environment infix, as POSRest picks it for its accounts host.
    /// </summary>
    public static class AccountCreator
    {
        public static string WebEnvString()
        {
            return ComponentContextProvider.Context.Resolve<POSRest>().AccountsEnvString();
        }
    }
}
