/*
 * Runs an e-commerce account authorization flow inside an embedded web browser. The constructor
 * resolves its services and starts navigation to an environment-specific auth page, and each later
 * Navigated event inspects the URL the browser landed on. A URL carrying tokens and agreed=yes has
 * its query values parsed and stored, then drives an activation call, after which the browser is
 * sent to a confirm or error page. URLs with agreed=no, confirmed=yes or error=yes close the view
 * through the view model's CancelCommand. Analytics name-value pairs collect in a shared list that
 * DoSplunkLogging sends and then clears, and without internet the browser is swapped for an error
 * panel.
 */
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.Common.AnalyticsLogging;
using Intuit.LORVIVIO.QBPOSInterop;
using ZenvoVel.Logging;
using QBPOSShell.CloudSync;
using QBPOSShell.ViewModel.Ecommerce;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Navigation;
using Intuit.LORVIVIO.WebStorage;

namespace QBPOSShell.View.Ecommerce
{    
    /// <summary>
    /// Ecommerce Client Authentication Screen
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public partial class EcommerceAuthView : UserControl
    {
        /// <summary>
        /// Created only when InitializeBrowser runs while online, and used to suppress script error
        /// prompts in the hosted browser.
        /// </summary>
        private WebBrowserHostUiHandler _wbHandler;
        /// <summary>
        /// Resolved from the container in the constructor. It receives tokens and status under the
        /// "Ecommerce_" keys and supplies MerchantAccountNumber for the analytics context.
        /// </summary>
        private KeyValueStorage _kvs;
        private EcommerceAuthentication _ecommerceAuthentication;
        private readonly Logger _logger;
        private IAnalyticsLogger analyticsLogger;
        private string dbInstance;
        /// <summary>
        /// Pending analytics entries that every method appends to. DoSplunkLogging sends the
        /// contents and replaces the list with a new empty one, so each entry is sent in exactly
        /// one batch.
        /// </summary>
        private List<NameValuePair> keyValuePair;

        /// <summary>
        /// The first six are query parameter names read back from the landing URL. The last four
        /// are markers matched anywhere in the URL, ignoring case.
        /// </summary>
        private const string AccessToken = "access_token";
        private const string RefreshToken = "refresh_token";
        private const string ExpiresIn = "expires_in";
        private const string SubScriberID = "subscriber_id";
        private const string ConfirmationURL = "confirmationURL";
        private const string ErrorURL = "errorURL";
        private const string AgreedYes = "agreed=yes";
        private const string AgreedNo = "agreed=no";
        private const string ConfirmedYes = "confirmed=yes";
        private const string ErrorYes = "error=yes";

        /// <summary>
        /// Appended unencoded as the redirect_url value of every auth, confirm and error page URL
        /// built below.
        /// </summary>
        private const string _redirectionUrl = "https://quickbooks.intuit.com/pos/ecommerce?posver=19&p_prioritycode=posecombluebuttonv19&state=whatever&response_type=code";
        /// <summary>
        /// Ecommerce Client Authentication Screen constructor
        /// </summary>
        public EcommerceAuthView()
        {
             
            // The order matters here. The Navigated handler must be attached, and _kvs and
            // keyValuePair must exist, before InitializeBrowser runs, because it reads _kvs, adds
            // entries, and starts the first navigation.
            InitializeComponent();
            _logger = new Logger(GetType());
            EcommerceLoginWebBrowser.Navigated += webBrowser_Navigated;
            _kvs = ComponentContextProvider.Context.Resolve<KeyValueStorage>();
            _ecommerceAuthentication = ComponentContextProvider.Context.Resolve<EcommerceAuthentication>();
            analyticsLogger = ComponentContextProvider.Context.Resolve<IAnalyticsLogger>();
            keyValuePair = new List<NameValuePair>();
            InitializeBrowser();
        }
        
        /// <summary>
        /// Navigation of URL in the login browser
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Navigation Event</param>
        private void webBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            try
            {
                if (sender is WebBrowser)
                {
                    WebBrowser wbBrowser = (WebBrowser)sender;
                    // Connectivity is checked on every navigation. While offline, the URL is not
                    // inspected and the error panel replaces the browser.
                    if (MiscUtils.IsConnectedToInternet())
                    {
                        var url = wbBrowser.Source.OriginalString;
                        var comparision = StringComparison.OrdinalIgnoreCase;

                        // All four markers must be present for this branch. A URL that matches it
                        // never reaches the agreed=no, confirmed=yes or error=yes checks below.
                        // These are plain substring tests, so a marker also matches inside a
                        // longer parameter.
                        if (url.Contains(AccessToken, comparision) && url.Contains(RefreshToken, comparision) && url.Contains(SubScriberID, comparision) && url.Contains(AgreedYes, comparision))
                        {
                            keyValuePair.Add(new NameValuePair("EcommerceActivity2", "Ecommerce Token Received"));
                            // Only the text from the first "access_token" onward is parsed, so
                            // parameters before it are dropped. For example,
                            // "?x=1&access_token=a%2Bb&expires_in=3600&agreed=yes" yields the keys
                            // access_token, expires_in and agreed, with values "a+b", "3600" and
                            // "yes".
                            var queryStringValues = wbBrowser.Source.OriginalString.Substring(wbBrowser.Source.OriginalString.IndexOf(AccessToken));
                            // Each '&' segment is split on its first '=' only, so a value may
                            // itself contain '=', and values are percent-decoded. A segment
                            // without '=' or a repeated key throws, and the outer catch logs it.
                            var tokenDict =
                            queryStringValues.Split('&').Select(x => x.Split(new[] { '=' }, 2)).ToDictionary(x => x[0], x => Uri.UnescapeDataString(x[1]));
                            string accessToken, refreshToken, subScriberId, confirmationURL, errorURL, expireIn;
                            // If storage could not be resolved, nothing is stored or activated and
                            // the browser stays on the page it reached.
                            if (_kvs != null)
                            {
                                WebEnvironment connectionType = Properties.Settings.Default.WebEnvironment;
                                // TryGetValue leaves an absent parameter as null. For example,
                                // errorURL and confirmationURL stay null when the URL does not
                                // carry them.
                                tokenDict.TryGetValue(AccessToken, out accessToken);
                                tokenDict.TryGetValue(RefreshToken, out refreshToken);
                                tokenDict.TryGetValue(ExpiresIn, out expireIn);
                                tokenDict.TryGetValue(SubScriberID, out subScriberId);
                                tokenDict.TryGetValue(ConfirmationURL, out confirmationURL);
                                tokenDict.TryGetValue(ErrorURL, out errorURL);

                                // A non-blank errorURL parameter aborts the flow before any token
                                // is stored. Its value is only logged, and the browser goes to the
                                // environment's error page instead.
                                if (!string.IsNullOrWhiteSpace(errorURL))
                                {
                                    keyValuePair.Add(new NameValuePair("EcommerceActivity2", "Ecommerce API Error" + errorURL));
                                    string errorRedirectURL;
                                    // The nine listed environments map to the staging host and Dev
                                    // maps to the development host. Any other value falls to the
                                    // default host without a prefix. The same mapping is repeated
                                    // in each switch below.
                                    switch (connectionType)
                                    {
                                        case WebEnvironment.Stage:
                                        case WebEnvironment.Perf:
                                        case WebEnvironment.PerfBeta:
                                        case WebEnvironment.Rye:
                                        case WebEnvironment.Eagle:
                                        case WebEnvironment.Wombat:
                                        case WebEnvironment.Penguin:
                                        case WebEnvironment.Dodo:
                                        case WebEnvironment.Falcon:
                                            errorRedirectURL = "https://stagauth.webgility.com/intuit-pos/error?redirect_url=" + _redirectionUrl;
                                            break;
                                        case WebEnvironment.Dev:
                                            errorRedirectURL = "https://devauth.webgility.com/intuit-pos/error?redirect_url=" + _redirectionUrl;
                                            break;
                                        default:
                                            errorRedirectURL = "https://auth.webgility.com/intuit-pos/error?redirect_url=" + _redirectionUrl;
                                            break;
                                    }
                                    EcommerceLoginWebBrowser.Navigate(errorRedirectURL);
                                    return;
                                }

                                keyValuePair.Add(new NameValuePair("EcommerceActivity2", "verified the extracted values from the querystring"));
                                // Any of these may be stored as null when its parameter was
                                // absent. The token type is always written as bearer.
                                _kvs["Ecommerce_AccessToken"] = accessToken;
                                _kvs["Ecommerce_RefreshToken"] = refreshToken;
                                _kvs["Ecommerce_RTExpiresOn"] = expireIn;
                                _kvs["Ecommerce_SubScriberId"] = subScriberId;
                                _kvs["Ecommerce_TokenType"] = "bearer";
                                // For example, expires_in "3600" received at 10:00:00 stores
                                // 11:00:00 local time, formatted as text in the current culture. A
                                // missing or non-numeric value leaves
                                // Ecommerce_AccessTokenValidDateTime untouched.
                                int seconds = 0;
                                if (int.TryParse(expireIn, out seconds))
                                {
                                    _kvs["Ecommerce_AccessTokenValidDateTime"] = DateTime.Now.AddSeconds(seconds).ToString();
                                }
                                _logger.Debug("EcommerceActivity2  : " + string.Format("Token  and other details received saved to companyfile"));
                                _logger.Debug("Ecommerce Subscriber ID : " + subScriberId);
                                _logger.Debug("Ecommerce ExpireIn Seconds : " + expireIn);
                                keyValuePair.Add(new NameValuePair("EcommerceActivity2", "Subscriber ID : " + subScriberId));
                                var exceptionOccured = new List<NameValuePair>();
                                // Activation runs after the storage writes above. Any extra
                                // analytics pairs it returns through exceptionOccured are appended
                                // on both outcomes when not null.
                                var activated = _ecommerceAuthentication.ActivateEcommerce(connectionType, out exceptionOccured);
                                if (activated)
                                {
                                    // This runs only on success, and the browser then moves to the
                                    // confirm page. A later navigation whose URL contains
                                    // confirmed=yes closes the view.
                                    _ecommerceAuthentication.SendEcommInfoToQuickBase();
                                    keyValuePair.Add(new NameValuePair("EcommerceActivity4", "Successfully Activated Ecommerce"));
                                    if(exceptionOccured != null)
                                        keyValuePair.AddRange(exceptionOccured);
                                    switch (connectionType)
                                    {
                                        case WebEnvironment.Stage:
                                        case WebEnvironment.Perf:
                                        case WebEnvironment.PerfBeta:
                                        case WebEnvironment.Rye:
                                        case WebEnvironment.Eagle:
                                        case WebEnvironment.Wombat:
                                        case WebEnvironment.Penguin:
                                        case WebEnvironment.Dodo:
                                        case WebEnvironment.Falcon:
                                            // This overwrites any confirmationURL parsed from the
                                            // query string, so the parsed value is never used for
                                            // navigation.
                                            confirmationURL = "https://stagauth.webgility.com/intuit-pos/confirm?redirect_url=" + _redirectionUrl;
                                            break;
                                        case WebEnvironment.Dev:
                                            confirmationURL = "https://devauth.webgility.com/intuit-pos/confirm?redirect_url=" + _redirectionUrl;
                                            break;
                                        default:
                                            confirmationURL = "https://auth.webgility.com/intuit-pos/confirm?redirect_url=" + _redirectionUrl;
                                            break;
                                    }
                                    EcommerceLoginWebBrowser.Navigate(confirmationURL);
                                }
                                else
                                {
                                    // On failure the browser goes to the error page, and a later
                                    // URL containing error=yes closes the view.
                                    keyValuePair.Add(new NameValuePair("EcommerceActivity4", "Failed Ecommerce Activation"));
                                    if (exceptionOccured != null)
                                        keyValuePair.AddRange(exceptionOccured);
                                    string errorRedirectURL;
                                    switch (connectionType)
                                    {
                                        case WebEnvironment.Stage:
                                        case WebEnvironment.Perf:
                                        case WebEnvironment.PerfBeta:
                                        case WebEnvironment.Rye:
                                        case WebEnvironment.Eagle:
                                        case WebEnvironment.Wombat:
                                        case WebEnvironment.Penguin:
                                        case WebEnvironment.Dodo:
                                        case WebEnvironment.Falcon:
                                            errorRedirectURL = "https://stagauth.webgility.com/intuit-pos/error?redirect_url=" + _redirectionUrl;
                                            break;
                                        case WebEnvironment.Dev:
                                            errorRedirectURL = "https://devauth.webgility.com/intuit-pos/error?redirect_url=" + _redirectionUrl;
                                            break;
                                        default:
                                            errorRedirectURL = "https://auth.webgility.com/intuit-pos/error?redirect_url=" + _redirectionUrl;
                                            break;
                                    }
                                    EcommerceLoginWebBrowser.Navigate(errorRedirectURL);
                                }
                            }
                        }
                        else if (url.Contains(AgreedNo, comparision))
                        {
                            // Declining records two analytics entries, marks the plan inactive in
                            // storage, and closes the view.
                            keyValuePair.Add(new NameValuePair("EcommerceActivity5", "Not Accepted Ecommerce integration Policies"));
                            keyValuePair.Add(new NameValuePair("Agreed", "No"));
                            _kvs["Ecommerce_CurrentPlanActiveStatus"] = bool.FalseString;
                            _logger.Debug("Ecommerce Activation flow: Agreed No");
                            CloseCurrentBrowser();
                            return;
                        }
                        else if (url.Contains(ConfirmedYes, comparision))
                        {
                            // This is the landing point after the confirm page: the view closes
                            // and the pending entries are flushed.
                            keyValuePair.Add(new NameValuePair("EcommerceActivity5", "Accepted Ecommerce integration Policies"));
                            CloseCurrentBrowser();
                            return;
                        }
                        else if (url.Contains(ErrorYes, comparision))
                        {
                            // This is the landing point after an error page: the entry is
                            // recorded, and closing flushes it.
                            keyValuePair.Add(new NameValuePair("EcommerceActivity5", "Recived error from Ecommerce API"));
                            CloseCurrentBrowser();
                            return;
                        }

                    }
                    else
                    {
                        // An offline navigation does not close the view. It only shows the error
                        // panel and flushes.
                        InternetConnectionFailure();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from parsing, storage or activation ends here. The view stays open
                // and the pending entries, including this one, are flushed.
                keyValuePair.Add(new NameValuePair("EcommerceError", "Ecommerce webBrowser_Navigated " + ex.Message));
                DoSplunkLogging();
                _logger.Error("Ecommerce: webBrowser_Navigated " + ex.Message);
            }
        }

        /// <summary>
        /// Closes the view only through CancelCommand, and only when DataContext is an
        /// EcommerceAuthVM whose command can execute. Analytics are flushed and the close is logged
        /// either way.
        /// </summary>
        private void CloseCurrentBrowser()
        {
            var dataContext = DataContext as EcommerceAuthVM;
            if (dataContext != null && dataContext.CancelCommand.CanExecute(null))
            {
                dataContext.CancelCommand.Execute(null);
            }
            DoSplunkLogging();
            _logger.Debug("Ecommerce: Sign in Window Closed");
        }

        /// <summary>
        /// initializes sign in browser for Ecommerve 
        /// </summary>
        private void InitializeBrowser()
        {
            try
            {
                // The database instance query runs first. If it throws, the catch below logs the
                // error and the browser never navigates.
                dbInstance = ComponentContextProvider.Context.Resolve<POSService>().SimpleRESTQueryStrict("get setup/DBInstance");
                

                // These context entries appear only in the first flushed batch, because
                // DoSplunkLogging clears the list afterwards.
                keyValuePair.Add(new NameValuePair("appcontext", "EcommerceActivation"));
                keyValuePair.Add(new NameValuePair("MerchantAccountNumber", _kvs["MerchantAccountNumber"]));
                keyValuePair.Add(new NameValuePair("DatabaseId", dbInstance));
                keyValuePair.Add(new NameValuePair("EcommerceActivity1", "Ecommerce Activation flow started"));

                //monitor internet connection while onBoarding  
                if (MiscUtils.IsConnectedToInternet())
                {
                    WebEnvironment connType = Properties.Settings.Default.WebEnvironment;
                    string ecommerceBaseURL = string.Empty;
                    switch (connType)
                    {
                        case WebEnvironment.Stage:
                        case WebEnvironment.Perf:
                        case WebEnvironment.PerfBeta:
                        case WebEnvironment.Rye:
                        case WebEnvironment.Eagle:
                        case WebEnvironment.Wombat:
                        case WebEnvironment.Penguin:
                        case WebEnvironment.Dodo:
                        case WebEnvironment.Falcon:
                            ecommerceBaseURL = "https://stagauth.webgility.com/intuit-pos/auth?redirect_url=" + _redirectionUrl;
                            break;
                        case WebEnvironment.Dev:
                            ecommerceBaseURL = "https://devauth.webgility.com/intuit-pos/auth?redirect_url=" + _redirectionUrl;
                            break;
                        default:
                            ecommerceBaseURL = "https://auth.webgility.com/intuit-pos/auth?redirect_url=" + _redirectionUrl;
                            break;
                    }
                    // The handler is attached and script errors are suppressed before the first
                    // Navigate call.
                    _wbHandler = new WebBrowserHostUiHandler(EcommerceLoginWebBrowser);
                    _wbHandler.ScriptErrorsSuppressed = true;

                    EcommerceLoginWebBrowser.Navigate(ecommerceBaseURL);

                }
                else
                {
                    InternetConnectionFailure();
                }


            }
            catch (Exception ex)
            {
                keyValuePair.Add(new NameValuePair("EcommerceError", "InitializeBrowser Error" + ex.Message));
                DoSplunkLogging();
                _logger.Error("Ecommerce: InitializeBrowser " + ex.Message);
            }
        }

        /// <summary>
        /// Called both at startup and on any offline navigation. It swaps the browser for the error
        /// panel and flushes the pending entries, but it does not retry.
        /// </summary>
        private void InternetConnectionFailure()
        {
            keyValuePair.Add(new NameValuePair("EcommerceError", "Internet connectivity problem while activation of Ecommerce"));
            DoSplunkLogging();
            InternetErrorStockPanel.Visibility = Visibility.Visible;
            EcommerceLoginWebBrowser.Visibility = Visibility.Collapsed;
            _logger.Debug("Ecommerce: Internet connectivity Problem, Please retry later");
        }

        /// <summary>
        /// Sends a snapshot array of the pending entries asynchronously, and the callback logs the
        /// send result. With no entries nothing is sent, and a new empty list is always started
        /// afterwards.
        /// </summary>
        private void DoSplunkLogging()
        {
            var arr = new NameValuePair[keyValuePair.Count];
            if (keyValuePair != null && keyValuePair.Count > 0)
            {
                arr = keyValuePair.ToArray();
                analyticsLogger.LogInfoAsync((args, result) =>
                {
                    _logger.Error(string.Format("Sent:{0}", result));
                }, arr);
            }
            keyValuePair = new List<NameValuePair>();
        }
    }
}
