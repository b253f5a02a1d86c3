/*
 * Hosts a WebView2 browser that runs an e-commerce account-linking sign-in and turns the tokens it
 * returns into stored settings. InitializeBrowser creates the browser in a temp user-data folder,
 * clears cookies, records context entries and opens the sign-in page for the configured
 * WebEnvironment. Every DOMContentLoaded reads the current URL. If it carries tokens and
 * agreed=yes, the values are saved to KeyValueStorage, ActivateEcommerce runs and the browser is
 * sent to a confirm or error page. The agreed=no, confirmed=yes and error=yes markers end the flow
 * through the view model's CancelCommand. Analytics entries collect in keyValuePair until
 * DoSplunkLogging sends them and clears the list.
 */
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.Common.AnalyticsLogging;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.WebStorage;
using ZenvoVel.Logging;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using QBPOSShell.CloudSync;
using QBPOSShell.Properties;
using QBPOSShell.ViewModel.Ecommerce;

namespace QBPOSShell.View.Ecommerce
{
    /// <summary>
    /// Interaction logic for EcommerceAuthWebView2.xaml
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public partial class EcommerceAuthWebView2 : UserControl
    {
        /// <summary>
        /// Storage that receives the token values under "Ecommerce_" keys and supplies
        /// MerchantAccountNumber for the first analytics batch.
        /// </summary>
        private KeyValueStorage _kvs;
        private EcommerceAuthentication _ecommerceAuthentication;
        private readonly Logger _logger;
        private IAnalyticsLogger analyticsLogger;
        /// <summary>
        /// Result of the "get setup/DBInstance" query, recorded once as the DatabaseId analytics
        /// entry during initialization.
        /// </summary>
        private string dbInstance;
        /// <summary>
        /// Analytics entries gathered between sends. DoSplunkLogging replaces it with a new empty
        /// list after each send, so every entry goes out in one batch only, and the context entries
        /// added at start-up appear only in the first batch.
        /// </summary>
        private List<NameValuePair> keyValuePair;

        /// <summary>
        /// Query-parameter names looked up after the URL is parsed; AccessToken also marks where
        /// parsing of the query string starts.
        /// </summary>
        private const string AccessToken = "access_token";
        private const string RefreshToken = "refresh_token";
        private const string ExpiresIn = "expires_in";
        private const string SubScriberID = "subscriber_id";
        private const string ConfirmationURL = "confirmationURL";
        private const string ErrorURL = "errorURL";
        /// <summary>
        /// Markers searched for case-insensitively anywhere in the current URL; they decide which
        /// branch of CoreWebView2_DOMContentLoaded runs.
        /// </summary>
        private const string AgreedYes = "agreed=yes";
        private const string AgreedNo = "agreed=no";
        private const string ConfirmedYes = "confirmed=yes";
        private const string ErrorYes = "error=yes";

        /// <summary>
        /// Appended as redirect_url to every auth, confirm and error address built in this class.
        /// </summary>
        private const string _redirectionUrl = "https://www.shopvendor.example/pos/ecommerce?posver=19&p_prioritycode=posecombluebuttonv19&state=whatever&response_type=code";
        /// <summary>
        /// Set by InitializeBrowser before the environment is created and read again by
        /// CloseBrowser; it stays empty if initialization never reaches that point.
        /// </summary>
        private string userDataFolder = "";

        /// <summary>
        /// Resolves its services from ComponentContextProvider.Context, so the container must be
        /// built before this control is created. InitializeBrowser is async void, so the
        /// constructor returns at its first await while the browser is still starting. Exceptions
        /// raised after that point surface in InitializeBrowser's own catch, not to the caller.
        /// </summary>
        public EcommerceAuthWebView2()
        {
            InitializeComponent();
            _logger = new Logger(GetType());
            _kvs = ComponentContextProvider.Context.Resolve<KeyValueStorage>();
            _ecommerceAuthentication = ComponentContextProvider.Context.Resolve<EcommerceAuthentication>();
            analyticsLogger = ComponentContextProvider.Context.Resolve<IAnalyticsLogger>();
            keyValuePair = new List<NameValuePair>();
            InitializeBrowser();
        }

        /// <summary>
        /// Method calls after HTML content of the page has been fully received and parsed by WebView2 engine. 
        /// It splits the querystring received to get token and other details which will be used to activate Ecommerce in POS.
        /// If 'agreed=no' is received as query string in url then Policies has been declined by the user 
        /// </summary>
        private void CoreWebView2_DOMContentLoaded(object sender, CoreWebView2DOMContentLoadedEventArgs e)
        {
            _logger.Debug("EcommerceAuthWebView2 CoreWebView2_DOMContentLoaded");
            try
            {
                // Only a CoreWebView2 sender is handled; any other sender makes the method return
                // without logging.
                if (sender is CoreWebView2)
                {
                    string accessToken, refreshToken, subscriberId, expireinSeconds, confirmationURL, errorURL, redirectURL;
                    CoreWebView2 currentWindow = (CoreWebView2)sender;
                    // Connectivity is checked on every page load. When offline, the URL is not
                    // examined and the retry panel replaces the browser.
                    if (MiscUtils.IsConnectedToInternet())
                    {
                        string currentURL = currentWindow.Source.ToString();
                        // The branches are tested in order: tokens with agreed=yes, then
                        // agreed=no, then confirmed=yes, then error=yes. A URL that matches
                        // several markers takes the first branch that applies, and a URL with none
                        // of them changes nothing.
                        if (currentURL.Contains(AccessToken, StringComparison.OrdinalIgnoreCase) && currentURL.Contains(RefreshToken, StringComparison.OrdinalIgnoreCase)
                              && currentURL.Contains(SubScriberID, StringComparison.OrdinalIgnoreCase) && currentURL.Contains(AgreedYes, StringComparison.OrdinalIgnoreCase))
                        {
                            keyValuePair.Add(new NameValuePair("EcommerceActivity2", "Ecommerce Token Received"));
                            // Parsing starts at the first "access_token", so any parameters before
                            // it are dropped. For
                            // "...?state=s&access_token=a%2Bb&refresh_token=r", the segments are
                            // "access_token=a%2Bb" and "refresh_token=r", and the access token
                            // becomes "a+b" after unescaping.
                            string tokenQueryString = currentWindow.Source.ToString().Substring(currentWindow.Source.ToString().IndexOf(AccessToken));
                            string[] tokenResult = tokenQueryString.Split('&');
                            // Splitting with a limit of 2 keeps any '=' inside a value. A segment
                            // without '=', or a name that appears twice, throws here and ends in
                            // the catch block at the bottom with nothing stored.
                            Dictionary<string, string> urlParams = tokenResult.Select(x => x.Split(new[] { '=' }, 2)).ToDictionary(x => x[0], x => Uri.UnescapeDataString(x[1]));
                            // When storage is null, the token branch does nothing at all: no
                            // values are saved, no activation runs and no redirect happens.
                            if (_kvs != null)
                            {
                                var selectedEnv = QBPOSShell.Properties.Settings.Default.WebEnvironment;
                                // TryGetValue leaves the variable null when a name is missing.
                                // Only the three names checked in the condition above are known to
                                // appear; expires_in, confirmationURL and errorURL may be absent.
                                urlParams.TryGetValue(AccessToken, out accessToken);
                                urlParams.TryGetValue(RefreshToken, out refreshToken);
                                urlParams.TryGetValue(ExpiresIn, out expireinSeconds);
                                urlParams.TryGetValue(SubScriberID, out subscriberId);
                                urlParams.TryGetValue(ConfirmationURL, out confirmationURL);
                                urlParams.TryGetValue(ErrorURL, out errorURL);
                                // A non-blank errorURL cuts the flow short. The value is logged,
                                // no tokens are stored, activation is skipped and the browser
                                // loads the environment's error page, which fires this handler
                                // again.
                                if (!string.IsNullOrWhiteSpace(errorURL))
                                {
                                    keyValuePair.Add(new NameValuePair("EcommerceActivity2", "Ecommerce API Error" + errorURL));
                                    // Nine test environments share one host, Dev_Bugbash has its
                                    // own host, and every other value, PROD included, falls to the
                                    // default host. The same mapping is repeated for the sign-in,
                                    // confirm and error pages, so a new environment must be added
                                    // to all four switches.
                                    switch (selectedEnv)
                                    {
                                        case WebEnvironment.SAND:
                                        case WebEnvironment.DIT:
                                        case WebEnvironment.PREPROD:
                                        case WebEnvironment.ITG:
                                        case WebEnvironment.DEV:
                                        case WebEnvironment.PERF:
                                        case WebEnvironment.ITTBUGBASH:
                                        case WebEnvironment.ET:
                                        case WebEnvironment.QA:
                                            redirectURL = @"https://stagauth.webgility.com/intuit-pos/error?redirect_url=" + _redirectionUrl;
                                            break;
                                        case WebEnvironment.Dev_Bugbash:
                                            redirectURL = @"https://devauth.webgility.com/intuit-pos/error?redirect_url=" + _redirectionUrl;
                                            break;
                                        default:
                                            redirectURL = @"https://auth.webgility.com/intuit-pos/error?redirect_url=" + _redirectionUrl;
                                            break;
                                    }

                                    EcommerceLoginWebView2Browser.Source = new Uri(redirectURL);
                                    return;
                                }

                                keyValuePair.Add(new NameValuePair("EcommerceActivity2", "verified the extracted values from the querystring"));
                                // Tokens are written before ActivateEcommerce is called, and
                                // nothing here removes them when activation fails.
                                _kvs["Ecommerce_AccessToken"] = accessToken;
                                _kvs["Ecommerce_RefreshToken"] = refreshToken;
                                // Receives the raw expires_in text, a count of seconds, not a
                                // date.
                                _kvs["Ecommerce_RTExpiresOn"] = expireinSeconds;
                                _kvs["Ecommerce_SubScriberId"] = subscriberId;
                                _kvs["Ecommerce_TokenType"] = "bearer";
                                // The expiry time is computed from the local clock: an expires_in
                                // of "3600" read at 10:00 gives 11:00, stored in the current
                                // culture's DateTime.ToString format. A missing or non-numeric
                                // value leaves any earlier Ecommerce_AccessTokenValidDateTime
                                // untouched.
                                int accessTokenExpireinSeconds = 0;
                                if (Int32.TryParse(expireinSeconds, out accessTokenExpireinSeconds))
                                {
                                    _kvs["Ecommerce_AccessTokenValidDateTime"] = DateTime.Now.AddSeconds(accessTokenExpireinSeconds).ToString();
                                }
                                _logger.Debug("EcommerceActivity2  : Token  and other details received saved to companyfile");
                                // Only whether each token is present is logged, not the token
                                // values themselves.
                                _logger.Debug("Ecommerce Accesstoken received : " + !string.IsNullOrEmpty(accessToken));
                                _logger.Debug("Ecommerce Refreshtoken received : " + !string.IsNullOrEmpty(refreshToken));
                                _logger.Debug("Ecommerce Subscriber ID : " + subscriberId);
                                _logger.Debug("Ecommerce ExpireIn Seconds : " + expireinSeconds);
                                keyValuePair.Add(new NameValuePair("EcommerceActivity2", "Subscriber ID : " + subscriberId));
                                List<NameValuePair> outData = new List<NameValuePair>();
                                // outData may come back null, so it is appended to the analytics
                                // entries only when set.
                                bool isActivationSucceeded = _ecommerceAuthentication.ActivateEcommerce(selectedEnv, out outData);

                                if (isActivationSucceeded)
                                {
                                    // SendEcommInfoToQuickBase runs only after a successful
                                    // activation, before the success entries are recorded.
                                    _ecommerceAuthentication.SendEcommInfoToQuickBase();
                                    keyValuePair.Add(new NameValuePair("EcommerceActivity4", "Successfully Activated Ecommerce"));
                                    if (outData != null)
                                    {
                                        keyValuePair.AddRange(outData);
                                    }

                                    switch (selectedEnv)
                                    {
                                        case WebEnvironment.SAND:
                                        case WebEnvironment.DIT:
                                        case WebEnvironment.PREPROD:
                                        case WebEnvironment.ITG:
                                        case WebEnvironment.DEV:
                                        case WebEnvironment.PERF:
                                        case WebEnvironment.ITTBUGBASH:
                                        case WebEnvironment.ET:
                                        case WebEnvironment.QA:
                                            redirectURL = @"https://stagauth.webgility.com/intuit-pos/confirm?redirect_url=" + _redirectionUrl;
                                            break;
                                        case WebEnvironment.Dev_Bugbash:
                                            redirectURL = @"https://devauth.webgility.com/intuit-pos/confirm?redirect_url=" + _redirectionUrl;
                                            break;
                                        default:
                                            redirectURL = @"https://auth.webgility.com/intuit-pos/confirm?redirect_url=" + _redirectionUrl;
                                            break;
                                    }
                                }
                                else
                                {
                                    keyValuePair.Add(new NameValuePair("EcommerceActivity4", "Failed Ecommerce Activation"));
                                    if (outData != null)
                                    {
                                        keyValuePair.AddRange(outData);
                                    }
                                    switch (selectedEnv)
                                    {
                                        case WebEnvironment.SAND:
                                        case WebEnvironment.DIT:
                                        case WebEnvironment.PREPROD:
                                        case WebEnvironment.ITG:
                                        case WebEnvironment.DEV:
                                        case WebEnvironment.PERF:
                                        case WebEnvironment.ITTBUGBASH:
                                        case WebEnvironment.ET:
                                        case WebEnvironment.QA:
                                            redirectURL = @"https://stagauth.webgility.com/intuit-pos/error?redirect_url=" + _redirectionUrl;
                                            break;
                                        case WebEnvironment.Dev_Bugbash:
                                            redirectURL = @"https://devauth.webgility.com/intuit-pos/error?redirect_url=" + _redirectionUrl;
                                            break;
                                        default:
                                            redirectURL = @"https://auth.webgility.com/intuit-pos/error?redirect_url=" + _redirectionUrl;
                                            break;
                                    }
                                }

                                // Loading the confirm or error page raises DOMContentLoaded again,
                                // and the marker in that page's URL picks the next branch. The
                                // entries gathered so far are not sent here; they wait for the
                                // next DoSplunkLogging call.
                                EcommerceLoginWebView2Browser.Source = new Uri(redirectURL);
                            }
                        }
                        else if (currentURL.Contains(AgreedNo, StringComparison.OrdinalIgnoreCase))
                        {
                            keyValuePair.Add(new NameValuePair("EcommerceActivity5", "Not Accepted Ecommerce integration Policies"));
                            keyValuePair.Add(new NameValuePair("Agreed", "No"));
                            // Stores the text "False" through bool.FalseString, and this happens
                            // before the window is closed.
                            _kvs["Ecommerce_CurrentPlanActiveStatus"] = bool.FalseString;
                            _logger.Debug("Ecommerce Activation flow: Agreed No");
                            CloseCurrentBrowser();
                        }
                        else if (currentURL.Contains(ConfirmedYes, StringComparison.OrdinalIgnoreCase))
                        {
                            // Confirmation only records the outcome and closes the window; storage
                            // is not changed in this branch.
                            keyValuePair.Add(new NameValuePair("EcommerceActivity5", "Accepted Ecommerce integration Policies"));
                            CloseCurrentBrowser();
                        }
                        else if (currentURL.Contains(ErrorYes, StringComparison.OrdinalIgnoreCase))
                        {
                            // An error marker likewise only records the outcome and closes the
                            // window, leaving the stored tokens as they are.
                            keyValuePair.Add(new NameValuePair("EcommerceActivity5", "Recived error from Ecommerce API"));
                            CloseCurrentBrowser();
                        }
                    }
                    else
                    {
                        InternetConnectionFailure();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from parsing, storage, activation or navigation are recorded and sent at
                // once together with every entry gathered so far. The browser stays on the current
                // page and no retry is attempted.
                keyValuePair.Add(new NameValuePair(nameof(EcommerceAuthWebView2), "CoreWebView2_DOMContentLoaded " + ex.Message));
                DoSplunkLogging();
                _logger.Error("EcommerceAuthWebView2: CoreWebView2_DOMContentLoaded " + ex.Message);
            }
        }
        /// <summary>
        /// Method to close the current browser.
        /// </summary>
        private void CloseCurrentBrowser()
        {
            // Closing is delegated to the view model. When DataContext is not an
            // EcommerceAuthWebView2VM, or CancelCommand cannot execute, nothing closes, but the
            // analytics entries are still sent.
            var viewModel = DataContext as EcommerceAuthWebView2VM;
            if (viewModel != null && viewModel.CancelCommand.CanExecute(null))
            {
                viewModel.CancelCommand.Execute(null);
            }
            DoSplunkLogging();
            _logger.Debug("EcommerceAuthWebView2:CloseCurrentBrowser: Sign in Window Closed");
        }
        /// <summary>
        /// This method initialize the browser and renders the Integration page of Ecommerce
        /// </summary>
        private async void InitializeBrowser()
        {
            // Uses default browser arguments and language, with single sign-on through the
            // operating-system account turned off.
            CoreWebView2EnvironmentOptions options = new CoreWebView2EnvironmentOptions(null, null, null, false);
            // The folder is named after the running executable plus ".WebView2" in the temp
            // directory, so every instance of the same executable shares it.
            this.userDataFolder = Environment.GetEnvironmentVariable("temp") + "\\" + Process.GetCurrentProcess().MainModule.ModuleName + ".WebView2";
            // Proxy auto-detection is added only in PROD; every other environment uses the default
            // proxy settings.
            if (QBPOSShell.Properties.Settings.Default.WebEnvironment == WebEnvironment.PROD)
            {
                options.AdditionalBrowserArguments = "--proxy-auto-detect"; ;
            }

            _logger.Debug("EcommerceAuthWebView2:InitializeBrowser:CreateAsync start");
            try
            {
            // A null browser-executable folder makes WebView2 use the installed runtime. A failure
            // here, such as a missing runtime, lands in the catch below and leaves the control
            // blank.
            CoreWebView2Environment environment = await CoreWebView2Environment.CreateAsync(null, this.userDataFolder, options);
            _logger.Debug("EcommerceAuthWebView2:InitializeBrowser:CreateAsync end");
            _logger.Debug("EcommerceAuthWebView2:InitializeBrowser:EnsureCoreWebView2Async start");
            await EcommerceLoginWebView2Browser.EnsureCoreWebView2Async(environment);
            _logger.Debug("EcommerceAuthWebView2:InitializeBrowser:EnsureCoreWebView2Async end");
            // Context menus and developer tools can be changed only after EnsureCoreWebView2Async
            // has finished, because CoreWebView2 is null until then.
            EcommerceLoginWebView2Browser.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            EcommerceLoginWebView2Browser.CoreWebView2.Settings.AreDevToolsEnabled = false;
            _logger.Debug("EcommerceAuthWebView2:InitializeBrowser:clearBrowserCookies start");
            // Cookies are cleared through the DevTools protocol so that a session saved in the
            // shared user-data folder cannot carry over into this sign-in.
            await EcommerceLoginWebView2Browser.CoreWebView2.CallDevToolsProtocolMethodAsync("Network.clearBrowserCookies", "{}");
            _logger.Debug("EcommerceAuthWebView2:InitializeBrowser:clearBrowserCookies end");
                // These context entries stay in keyValuePair until the first DoSplunkLogging call,
                // so only the first batch carries MerchantAccountNumber and DatabaseId.
                dbInstance = ComponentContextProvider.Context.Resolve<POSService>().SimpleRESTQueryStrict("get setup/DBInstance");
                keyValuePair.Add(new NameValuePair("appcontext", "EcommerceWebview2Activation"));
                keyValuePair.Add(new NameValuePair("MerchantAccountNumber", _kvs["MerchantAccountNumber"]));
                keyValuePair.Add(new NameValuePair("DatabaseId", dbInstance));
                keyValuePair.Add(new NameValuePair("EcommerceActivity1", "Ecommerce webview2 Activation flow started"));
                // When offline, no handlers are attached and nothing is loaded, so this control
                // cannot react to any page until it is created again.
                if (MiscUtils.IsConnectedToInternet())
                {
                    var selectedEnv = QBPOSShell.Properties.Settings.Default.WebEnvironment;

                    string signInUrl = string.Empty;
                    switch (selectedEnv)
                    {
                        case WebEnvironment.SAND:
                        case WebEnvironment.DIT:
                        case WebEnvironment.PREPROD:
                        case WebEnvironment.ITG:
                        case WebEnvironment.DEV:
                        case WebEnvironment.PERF:
                        case WebEnvironment.ITTBUGBASH:
                        case WebEnvironment.ET:
                        case WebEnvironment.QA:
                            signInUrl = @"https://stagauth.webgility.com/intuit-pos/auth?redirect_url=" + _redirectionUrl;
                            break;
                        case WebEnvironment.Dev_Bugbash:
                            signInUrl = @"https://devauth.webgility.com/intuit-pos/auth?redirect_url=" + _redirectionUrl;
                            break;
                        default:
                            signInUrl = @"https://auth.webgility.com/intuit-pos/auth?redirect_url=" + _redirectionUrl;
                            break;
                    }

                    _logger.Debug("EcommerceAuthWebView2:InitializeBrowser:Completed init");
                    // The handlers are attached before Source is set, so DOMContentLoaded for the
                    // first page is not missed.
                    EcommerceLoginWebView2Browser.CoreWebView2.DOMContentLoaded += CoreWebView2_DOMContentLoaded;
                    EcommerceLoginWebView2Browser.CoreWebView2.ProcessFailed += CoreWebView2_ProcessFailed;
                    EcommerceLoginWebView2Browser.Source = new Uri(signInUrl);
                    // Unloaded is subscribed only on the online path, so CloseBrowser never runs
                    // from this event after an offline start.
                    EcommerceLoginWebView2Browser.Unloaded += LoginWebBrowser_Unloaded;

                }
                else
                {
                    InternetConnectionFailure();
                }
            }
            catch (Exception ex)
            {
                // Catches failures from every await above and from the setup query. The control is
                // left without a working page, and the gathered entries are sent.
                keyValuePair.Add(new NameValuePair("EcommerceError:WebView2", "InitializeBrowser Error " + ex.Message));
                DoSplunkLogging();
                _logger.Error("Ecommerce:WebView2:InitializeBrowser " + ex.Message);
            }

        }

        /// <summary>
        /// When a browser process fails, the control is disposed and a separate analytics report
        /// goes out from the finally block. That report includes the process details and any
        /// exception raised by Dispose. It does not use keyValuePair, so pending entries stay
        /// unsent.
        /// </summary>
        private void CoreWebView2_ProcessFailed(object sender, CoreWebView2ProcessFailedEventArgs e)
        {
            var ExceptionOnSigninclose = string.Empty;
            try
            {
                _logger.Debug("EcommerceAuthWebView2 CoreWebView2_ProcessFailed");
                _logger.Debug("EcommerceAuthWebView2:ProcessDescription=" + e.ProcessDescription + " ProcessFailedKind=" + e.ProcessFailedKind + " Reason=" + e.Reason);
                EcommerceLoginWebView2Browser.Dispose();
            }
            catch (Exception ex)
            {
                ExceptionOnSigninclose = ex.Message;
                _logger.Error("EcommerceAuthWebView2 CoreWebView2_ProcessFailed " + ex.Message);
            }
            finally
            {
                IAnalyticsLogger analyticsLogger = ComponentContextProvider.Context.Resolve<IAnalyticsLogger>();
                // The callback logs the send result at Error level, whether or not the send
                // succeeded.
                analyticsLogger.LogInfoAsync(
                    (args2, result) =>
                    {
                        _logger.Error(string.Format("Sent:{0}", result));
                    },
                    NameValuePair.NewPair("appcontext", "EcommerceWebview2Activation"),
                    NameValuePair.NewPair("Status", "ProcessFailed"),
                    NameValuePair.NewPair("ProcessDescription", e.ProcessDescription),
                    NameValuePair.NewPair("ProcessFailedKind", e.ProcessFailedKind.ToString()),
                    NameValuePair.NewPair("Reason", e.Reason.ToString()),
                    NameValuePair.NewPair("ExceptionOnSigninclose", ExceptionOnSigninclose)
                );
            }
        }
        /// <summary>
        /// On Unload of LoginWebBrowser, the browser process is to be closed
        /// </summary>
        private void LoginWebBrowser_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unloading the control ends the browser's own process instead of waiting for WebView2
            // to shut it down.
            _logger.Debug("OAuthLoginWebView2:LoginWebBrowser_Unloaded");
            CloseBrowser();
        }
        /// <summary>To close the browser </summary>
        public void CloseBrowser()
        {
            try
            {
                _logger.Inform("CloseBrowser started");

                _logger.Inform("CloseBrowser BrowserProcessId");
                // If the browser never finished initializing, CoreWebView2 is null, reading
                // BrowserProcessId throws, and the catch only logs it.
                this.KillProcess(EcommerceLoginWebView2Browser.CoreWebView2.BrowserProcessId);
                _logger.Inform("CloseBrowser KillProcess completed");

                var deviceDirInfo = new DirectoryInfo(this.userDataFolder);
                _logger.Inform("EcommerceAuthWebView2 : CloseBrowser RecursiveDelete completed");
            }
            catch (Exception ex)
            {
                _logger.Error("EcommerceAuthWebView2 : CloseBrowser " + ex.Message);
            }
        }

        /// <summary>
        /// Scans all running processes and kills the first one whose Id equals pid. If no process
        /// matches, nothing happens. Errors such as access denied or a process that has already
        /// exited are logged and not rethrown.
        /// </summary>
        private void KillProcess(uint pid)
        {
            try
            {
                var proces = Process.GetProcesses();
                foreach (var process in proces)
                {
                    if (process.Id == pid)
                    {
                        process.Kill();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("EcommerceAuthWebView2: KillProcess " + ex.Message);
            }
        }
        /// <summary>
        /// This method shows meaningful message when there is no internet connection and asks users to retry.
        /// </summary>
        private void InternetConnectionFailure()
        {
            // Records and sends the failure, then shows the retry panel in place of the browser.
            // Nothing in this class switches the two back.
            keyValuePair.Add(new NameValuePair("EcommerceAuthWebView2: EcommerceError", "Internet connectivity problem while activation of Ecommerce"));
            DoSplunkLogging();
            InternetErrorStockPanel.Visibility = Visibility.Visible;
            EcommerceLoginWebView2Browser.Visibility = Visibility.Collapsed;
            _logger.Debug("EcommerceAuthWebView2: Internet connectivity Problem, Please retry later");
            return;
        }
        /// <summary>
        /// This method invoke the events and passes the values listed through the splunk logging mechanism.
        /// </summary>
        private void DoSplunkLogging()
        {
            // The current entries are copied to an array and sent asynchronously, with the
            // callback logging the result. The list is replaced even when it was empty, so each
            // entry is sent at most once.
            NameValuePair[] data = new NameValuePair[keyValuePair.Count];
            if (keyValuePair != null && keyValuePair.Count > 0)
            {
                data = keyValuePair.ToArray();
                analyticsLogger.LogInfoAsync((args2, result) =>
                {
                    _logger.Error(string.Format("Sent:{0}", result));
                }, data);
            }
            keyValuePair = new List<NameValuePair>();
        }
        /// <summary>
        /// This method deletes the temporary folder location created when browser is initialized
        /// </summary>
        /// <param name="baseDir"></param>
        private void RecursiveDelete(DirectoryInfo baseDir)
        {
            try
            {
                // A missing directory returns at once, so calling this on an already-deleted
                // folder does nothing.
                if (!baseDir.Exists)
                    return;

                // The walk is depth-first: subdirectories are emptied before this directory's own
                // files.
                foreach (var dir in baseDir.EnumerateDirectories())
                {
                    RecursiveDelete(dir);
                }
                var files = baseDir.GetFiles();

                // Files are deleted one by one so that a single locked file is logged and skipped
                // without stopping the rest.
                foreach (var file in files)
                {
                    try
                    {
                        file.Delete();
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("EcommerceAuthWebView2 : RecursiveDelete " + ex.Message);
                    }
                }
                try
                {
                    // A recursive delete then removes the directory and anything left in it. If
                    // something is still locked, it throws, and the failure is only logged.
                    baseDir.Delete(true);
                }
                catch (Exception ex)
                {
                    _logger.Error("EcommerceAuthWebView2: RecursiveDelete " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("EcommerceAuthWebView2: RecursiveDelete " + ex.Message);
            }
        }
    }
}
