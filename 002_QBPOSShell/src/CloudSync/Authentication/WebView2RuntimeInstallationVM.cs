/*
 * An empty view model for the runtime-installation view; it holds no state.
 */
using Intuit.LORVIVIO.Common;

namespace QBPOSShell.CloudSync.Authentication
{
    public class WebView2RuntimeInstallationVM : ViewModelBase
    {
		public WebView2RuntimeInstallationVM()
		{

		}
	}
}
