namespace QBPOSShell.ViewModel.Ecommerce
{
    using System;
    using Intuit.LORVIVIO.Common;
    using Autofac;
    using ZenvoVel.Logging;
    using Microsoft.Web.WebView2.Core;


    /// <summary>
    /// Authorisation dialog that also checks the WebView2 runtime version before use.
    /// </summary>
    internal class EcommerceAuthWebView2VM : ViewModelDlgBase
    {
        public bool FromSetup { get; private set; }

        /// <summary>
        /// 31104000 seconds is 360 days × 86400.
        /// </summary>
        private int _expirationSeconds = 31104000;

        private readonly ZenvoVel.Logging.Logger _logger;
        private readonly IComponentContext _context;
        private const String minimumVersionText = "86.0.616.0";

        public EcommerceAuthWebView2VM(IComponentContext context, bool fromSetup)
        {
            this.FromSetup = fromSetup;

            _logger = new ZenvoVel.Logging.Logger(GetType());

            this._context = context;
        }

        public int OAuthTokensExpiration
        {
            get
            {
                return this._expirationSeconds;
            }
            set { this._expirationSeconds = value; }
        }

        /// <summary>
        /// Returns true only if a runtime is found and its version is at least minimumVersionText;
        /// any exception, including no runtime found or a non-numeric version string, is logged and
        /// yields false.
        /// </summary>
        public Boolean CheckWebview2RuntimeInstalledVersion()
        {
            Boolean flag = false;
            try
            {
                String runtime_InstalledVersion = CoreWebView2Environment.GetAvailableBrowserVersionString(null);
                _logger.Inform(runtime_InstalledVersion);

                if (CoreWebView2Environment.CompareBrowserVersions(runtime_InstalledVersion, minimumVersionText) >= 0)
                {
                    flag = true;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("GetWebview2RuntimeInstalledVersion " + ex.Message);
            }

            return flag;
        }

        /// <summary>
        /// The dialog's Cancel, by the name the view calls it.
        /// </summary>
        public System.Windows.Input.ICommand CancelCommand
        {
            get { return Cancel; }
        }
    }
}
