/*
 * Drives the ecommerce step of the setup interview: it reads cached subscription state from
 * KeyValueStorage into bindable properties and exposes commands that activate an account, verify
 * subscriber settings and open an external link. The constructor resolves its services from the
 * Autofac context, builds the commands, loads the state, subscribes to EcommerceStatusUpdated so
 * later status changes reload it, and then asks EcommerceAuthentication to refresh the status.
 * Activation and verification results come back only through storage keys. SubscriberId gates the
 * commands and IsVerified reads the stored settings flag, so each write is followed by change
 * notifications that re-evaluate the buttons.
 */
namespace QBPOSShell.ViewModel
{
    using Autofac;
    using Intuit.LORVIVIO.Common;
    using Intuit.LORVIVIO.QBPOSInterop;
    using QBPOSShell.CloudSync;
    using QBPOSShell.ViewModel.Ecommerce;
    using System;
    using System.Configuration;
    using System.Diagnostics;
    using System.Reactive.Linq;
    using System.Xml;
    using System.Xml.Linq;

    using ZenvoVel.Logging;
    internal class SetupInterviewEcommerceVM : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// Passed to DoQuickBaseQuery as the database identifier key in DoVerifySettings.
        /// </summary>
        private const string DATABASEID = "QUICKBASE_DATABASE_ID";
        private readonly Logger _logger;
        private readonly IComponentContext _context;
        private readonly POSService _posService;
        private readonly KeyValueStorage _kvs;
        private readonly EcommerceAuthentication _eCommerceAuthentication;
        private readonly QuickBaseAPI _quickBaseAPI;
        string _webgilityPlanName;
        string _subscriberId;
        #endregion
        #region Properties

        public DelegatingCommand ActivateEcommerceCommand { get; private set; }
        public DelegatingCommand VerifySettingsCommand { get; private set; }
        public DelegatingCommand ManageWebgilityCommand { get; private set; }
        /// <summary>
        /// Read by IsHQ for the license edition and the current store.
        /// </summary>
        public Preferences _preferences { get; private set; }
        public string WebgilityIPD { get; private set; }
        public string WebgilityPlaneName
        {
            get
            {
                return _webgilityPlanName;
            }

            private set
            {
                // Notifies only on a real change, so repeated reloads with the same plan name
                // raise no event.
                if (value != _webgilityPlanName)
                {
                    _webgilityPlanName = value;
                    RaisePropertyChanged("WebgilityPlaneName");
                }
            }
        }

        public string SubscriberId
        {
            get
            {
                return _subscriberId;
            }
            private set
            {
                // Unlike the plan name, every assignment notifies, even with an unchanged value.
                // IsActivatedEcommerce and IsVerified derive from this field, and both commands'
                // CanExecute depend on it, so all of them are refreshed here. Both commands must
                // exist before the first assignment, which is why the constructor creates them
                // before calling SetTheProperties.
                _subscriberId = value;
                RaisePropertyChanged("SubscriberId");
                RaisePropertyChanged("IsActivatedEcommerce");
                RaisePropertyChanged("IsVerified");
                this.ActivateEcommerceCommand.RasiseCanExecuteChanged();
                this.VerifySettingsCommand.RasiseCanExecuteChanged();
            }
        }

        public bool IsHQ
        {
            get
            {
                // True for any edition other than Basic. On Basic it is true only when a current
                // store exists and its number is 1, so Basic with store 2 gives false, and Basic
                // with no current store also gives false.
                return (
                    (_preferences.License.Edition != QBPOSEdition.Basic)
                    ||
                    ((_preferences.Stores.CurrentStore != null) && (_preferences.Stores.CurrentStore.StoreNo == 1))
                ) ? true : false;
            }
        }

        public bool IsActivatedEcommerce
        {
            get
            {
                return (!string.IsNullOrEmpty(_subscriberId));
            }
        }

        public bool IsVerified
        {
            get
            {
                // Requires both a non-empty subscriber id and the stored settings flag being
                // exactly bool.TrueString ("True"), which DoVerifySettings writes.
                return (IsActivatedEcommerce && _kvs["Ecommerce_SubScriberSettings"].Equals(bool.TrueString));
            }
        }

        public WV2RuntimeInstallationForEcomVM CurrentContent { get; private set; }

        #endregion
        public SetupInterviewEcommerceVM(IComponentContext context)
        {
            _context = context;
            _logger = new Logger(GetType());
            _posService = _context.Resolve<POSService>();
            _kvs = _context.Resolve<KeyValueStorage>();
            _preferences = _context.Resolve<Preferences>();
            _eCommerceAuthentication = _context.Resolve<EcommerceAuthentication>();
            _quickBaseAPI = _context.Resolve<QuickBaseAPI>();

            // Both state-dependent commands get the SelectedTabChanged trigger and a CanExecute
            // delegate. ManageWebgilityCommand gets neither, so it is never gated.
            ActivateEcommerceCommand = new DelegatingCommand(CanExecuteChangeTrigger.SelectedTabChanged)
            {
                ExecuteRequested = this.DoActivateEcommerce,
                CanExecuteRequested = this.CanActivateEcommerceAccount
            };

            VerifySettingsCommand = new DelegatingCommand(CanExecuteChangeTrigger.SelectedTabChanged)
            {
                ExecuteRequested = this.DoVerifySettings,
                CanExecuteRequested = this.CanVerifySettings
            };

            ManageWebgilityCommand = new DelegatingCommand { ExecuteRequested = this.DoManageWebgility };
            EcommerceAuthentication eCommerceAuthentication = _context.Resolve<EcommerceAuthentication>();
            // Loads cached state before subscribing and before the status refresh, so the view has
            // values even if the refresh is skipped or fails.
            SetTheProperties();
            // The subscription is made on the instance resolved just above, and each raised event
            // reloads the properties through SetTheProperties.
            eCommerceAuthentication.EcommerceStatusUpdated += OnEcommerceStatusUpdated;
            UpdateEcommerceStatus();
        }
        private void UpdateEcommerceStatus()
        {
            try
            {
                // A missing or blank status counts as bool.FalseString, so only an explicit "True"
                // skips the refresh.
                string value = string.IsNullOrWhiteSpace(_kvs["EcommerceEOLKnownAppStatus"]) ? bool.FalseString : _kvs["EcommerceEOLKnownAppStatus"];

                if (value.Equals(bool.TrueString))
                {
                    return;
                }

                _logger.Inform("SetupInterviewEcommerceVM.UpdateEcommerceStatus Invoked");
                _eCommerceAuthentication.UpdateEcommerceStatus();
                _logger.Inform("SetupInterviewEcommerceVM.UpdateEcommerceStatus completed");
            }
            catch (Exception exe)
            {
                // Errors are only logged, so the constructor, which calls this method, does not
                // fail.
                _logger.Error("SetupInterviewEcommerceVM : Exception :" + exe.Message);
            }
        }

        private void DoManageWebgility(object obj)
        {
            try
            {
                // Uses the same status key as UpdateEcommerceStatus. When it is "True", the user
                // is told the integration is unsupported and nothing else happens, so the click
                // count is not touched.
                if (_kvs["EcommerceEOLKnownAppStatus"].Equals(bool.TrueString))
                {
                    _context.Resolve<IMessageBox>().ShowMessage("The version of QuickBooks Desktop Point of Sale you are using does not support Ecommerce integration via Intuit Service anymore. Please consider upgrading your QuickBooks Desktop Point of Sale to latest version.");
                    return;
                }

                // The counter is kept as a decimal string. A blank value starts it at "1";
                // otherwise it is parsed and incremented, so "4" becomes "5". A non-numeric value
                // throws and lands in the catch, which skips opening the link.
                if (string.IsNullOrWhiteSpace(_kvs["EcommerceDiscoveryHardwareSetupWizardClickCount"]))
                {
                    var value = 1;
                    _kvs["EcommerceDiscoveryHardwareSetupWizardClickCount"] = Convert.ToString(value);                
                }               
                else
                {
                    _kvs["EcommerceDiscoveryHardwareSetupWizardClickCount"] = Convert.ToString((Convert.ToInt64(_kvs["EcommerceDiscoveryHardwareSetupWizardClickCount"])+1));
                }

                // The POS service returns XML. XElement.Value concatenates all text under the root
                // element, and that text is used as the link.
                var result = _posService.RESTQuery("IPD/109");
                var message = XElement.Parse(result);
                WebgilityIPD = message.Value;
                if (!string.IsNullOrWhiteSpace(WebgilityIPD))
                {
                    // The link is opened only when the text is non-blank, by handing it to
                    // Process.Start.
                    Process.Start(WebgilityIPD);
                }
            }
            catch(Exception exe)
            {
                _logger.Error("Exception: Ecommerce IPD Error: " + exe.Message);
            }
        }

        private void OnEcommerceStatusUpdated(object sender, EventArgs e)
        {
            SetTheProperties();
        }

        private void SetTheProperties()
        {
            // A blank status leaves both properties as they were. "True" copies the stored id and
            // plan name. Any other value clears both, and through the SubscriberId setter this
            // disables verification and re-enables activation.
            if (!string.IsNullOrWhiteSpace(_kvs["Ecommerce_CurrentPlanActiveStatus"]))
            {
                if (_kvs["Ecommerce_CurrentPlanActiveStatus"].Equals(bool.TrueString))
                {
                    SubscriberId = _kvs["Ecommerce_SubScriberId"];
                    WebgilityPlaneName = _kvs["Ecommerce_PlanName"];
                }
                else
                {
                    WebgilityPlaneName = SubscriberId = string.Empty;
                }
            }
        }

        private bool CanActivateEcommerceAccount(object arg)
        {
            // Activation stays available until a subscriber id is present.
            return !IsActivatedEcommerce;
        }

        private void DoActivateEcommerce(object obj)
        {
            KeyValueStorage keyValue = Intuit.LORVIVIO.Common.ComponentContextProvider.Context.Resolve<KeyValueStorage>();
            // The WebView2 path needs two settings to be positive: the app.config
            // BrowserControlOption, and QBPOS_BrowserControlOption taken from storage or, when
            // that is empty, from DataExchangerAPI.
            string strControlOption = System.Configuration.ConfigurationManager.AppSettings.Get("BrowserControlOption");
            string controlOption = keyValue["QBPOS_BrowserControlOption"];
            int useCEF = 0;
            int useWV2 = 0;
            // A missing app setting defaults to 1. A present but non-numeric value fails TryParse
            // and leaves 0.
            if (string.IsNullOrEmpty(strControlOption))
            {
                useCEF = 1;
            }
            else
            {
                int.TryParse(strControlOption, out useCEF);
            }
            if (string.IsNullOrEmpty(controlOption))
            {
                controlOption = Intuit.LORVIVIO.Common.ComponentContextProvider.Context.Resolve<QBPOSShell.CloudSync.DataExchangerAPI>().GetApplicationSettingToken("QBPOS_BrowserControlOption", true).Trim();

                if (string.IsNullOrEmpty(controlOption))
                {
                    // When neither source sets the option, it defaults to "1". So with no
                    // configuration at all, both values are 1 and WebView2 is used.
                    controlOption = "1";
                }
            }
            int.TryParse(controlOption, out useWV2);

            // For example, an absent app setting (1) with a stored option of "0" gives useWV2 0,
            // so the EcommerceAuthVM branch below runs.
            if (useCEF > 0 && useWV2 > 0)
            {
                EcommerceAuthWebView2VM eCommerceAuthView = new EcommerceAuthWebView2VM(this._context, true);
                try
                {
                   // If the WebView2 runtime check fails, an installation view model is shown
                   // instead of the authentication view.
                   if( eCommerceAuthView.CheckWebview2RuntimeInstalledVersion())
               {
                    _context.Resolve<ShellVM>().DlgOverlay.ShowViewModel<string>("", eCommerceAuthView);
                   }
                   else
                   {
                     eCommerceAuthView= null;
                    WV2RuntimeInstallationForEcomVM viewContent = new WV2RuntimeInstallationForEcomVM(this._context, true);

                    _context.Resolve<ShellVM>().DlgOverlay.ShowViewModel<string>("", viewContent);
                  }
                }
                catch(Exception webView2Ex)
                {
                   // Failures in the WebView2 branch are only logged; no dialog is shown.
                   _logger.Error("SetupInterviewEcommerce:Webview2: DoActivateEcommerce failed" + webView2Ex);
                }
            }
            else
            {
            EcommerceAuthVM eCommerceAuthView = new EcommerceAuthVM(this._context, true);
                _context.Resolve<ShellVM>().DlgOverlay.ShowViewModel<string>("", eCommerceAuthView);
            }
        }

        private void DoVerifySettings(object obj)
        {
            // Connectivity is checked first so that neither verification path runs offline. The
            // notice's result is filtered to OK and otherwise ignored.
            if (!MiscUtils.IsConnectedToInternet())
            {
                string ErrorMsg;
                ErrorMsg = "It appears you are not connected to the Internet, Please try again when you are online";
                _context.Resolve<IMessageBox>().ShowMessageAsync(ErrorMsg, false, "OK", "No").
                Where(y => y == System.Windows.MessageBoxResult.OK).
                Subscribe(messageBoxResult => { });
                _logger.Error("QuickBase API Error - InternetConnectivity Problem");
                return;
            }

            // Only an exact match on "FALSE" selects the DataExchangerAPI lookup. Any other value,
            // including blank, takes the QuickBase query path.
            if (_kvs["QBPOS_KEY_USEQBFORECOMMERCE"] == "FALSE")
            {
                var dxAPI = _context.Resolve<DataExchangerAPI>();
                var ecommerceSubsriberSetting = dxAPI.GetECommerceSubsriberSetting(_kvs["Ecommerce_SubScriberId"]);
                // Only the exact string "TRUE" counts as verified. Anything else stores False and
                // shows the contact message.
                if (ecommerceSubsriberSetting == "TRUE")
                {
                    _kvs["Ecommerce_SubScriberSettings"] = bool.TrueString;
                }
                else
                {
                    _kvs["Ecommerce_SubScriberSettings"] = bool.FalseString;
                    string responseMessage = "Please contact the QuickBooks Point of Sale Care Team at 555-0100 or care@example.com to have your Webgility settings verified.";
                    _context.Resolve<IMessageBox>().ShowMessageAsync(responseMessage, false, "OK", "No").
                    Where(y => y == System.Windows.MessageBoxResult.OK).
                    Subscribe(messageBoxResult => { });
                }
                // Refreshes the button and IsVerified after the stored flag changes, since neither
                // of them observes storage.
                this.VerifySettingsCommand.RasiseCanExecuteChanged();
                RaisePropertyChanged("IsVerified");
            }
            else
            {
                string query = _eCommerceAuthentication.GetQuickBaseQueryString();
                if (query != null)
                {
                    XmlDocument QuickBaseAPIResponse = this._quickBaseAPI.DoQuickBaseQuery(query, DATABASEID);
                    // A null response ends the method silently and leaves the stored flag
                    // unchanged.
                    if (QuickBaseAPIResponse == null)
                        return;
                    string errorcode = QuickBaseAPIResponse.SelectSingleNode("qdbapi/errcode").InnerText;
                    // Only errcode "0" updates the flag. Any other code is logged and the flag
                    // stays as it was.
                    if (errorcode == "0")
                    {
                        var nodeResponseRow = QuickBaseAPIResponse.SelectSingleNode("qdbapi/record");
                        if (nodeResponseRow != null)
                        {
                            // Reads the first verified element of the record, and only "1" marks
                            // the subscriber as verified.
                            string responseSetting = QuickBaseAPIResponse.SelectSingleNode("qdbapi/record").SelectNodes("verified")[0].InnerText;
                            if (responseSetting != null && responseSetting == "1")
                            {
                                _kvs["Ecommerce_SubScriberSettings"] = bool.TrueString;
                            }
                            else
                            {
                                _kvs["Ecommerce_SubScriberSettings"] = bool.FalseString;
                                string responseMessage = "Please contact the QuickBooks Point of Sale Care Team at 555-0100 or care@example.com to have your Webgility settings verified.";
                                _context.Resolve<IMessageBox>().ShowMessageAsync(responseMessage, false, "OK", "No").
                                Where(y => y == System.Windows.MessageBoxResult.OK).
                                Subscribe(messageBoxResult => { });
                            }
                        }
                        else
                            this._kvs["Ecommerce_SubScriberSettings"] = bool.FalseString;
                        // Both record outcomes reach this refresh, and so does the no-record
                        // branch, which stores False without showing a message.
                        this.VerifySettingsCommand.RasiseCanExecuteChanged();
                        this.RaisePropertyChanged("IsVerified");
                    }
                    else
                    {
                        _logger.Error("QuickBase API Response" + Convert.ToString(QuickBaseAPIResponse));
                    }
                }
                else
                {
                    _logger.Inform("QuickBase API : Query parameter is null");
                }
            }
        }

        private bool CanVerifySettings(object arg)
        {
            // Verification is enabled only for an activated account that is not yet verified.
            if (!this.IsActivatedEcommerce)
            {
                return false;
            }
            return !this.IsVerified;
        }
    }
}
