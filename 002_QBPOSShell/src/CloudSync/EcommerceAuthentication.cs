/*
 * Keeps an e-commerce subscription in step with a remote portal and a record store, holding every
 * result as a string in the resolved KeyValueStorage. GetAccessToken trades the stored refresh
 * token for an access token. ActivateEcommerce and GetStatusEcommerce then call the subscriber
 * endpoint with that token and copy the returned profile into storage, and
 * SendEcommInfoToQuickBase writes the subscriber's details through either DataExchangerAPI or
 * _QuickBaseAPI. An hourly System.Timers.Timer, started on connection or after activation when the
 * stored flags allow, drives UpdateEcommerceStatus once a day after a configured hour. Analytics
 * pairs build up in one shared list that DoSplunkLogging sends and clears, and
 * EcommerceStatusUpdated tells listeners to re-read storage.
 */
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.Common.AnalyticsLogging;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.WebStorage;
using ZenvoVel.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Reactive.Linq;
using System.Text;
using System.Xml;

namespace QBPOSShell.CloudSync
{
    /// <summary>
    /// One instance owns one timer and one analytics list. The timer raises Elapsed on a
    /// thread-pool thread, so EcommerceStatusUpdated handlers reached through the scheduled path
    /// run on that thread and not on the caller's.
    /// </summary>
    public class EcommerceAuthentication
    {
        /// <summary>
        /// Table id passed with every query, edit and add made through _QuickBaseAPI.
        /// </summary>
        private const string dataBaseId = "<QUICKBASE_TABLE_ID>";
        /// <summary>
        /// User token placed in both query strings and appended as a usertoken element to the add
        /// and edit XML.
        /// </summary>
        private const string EcommerceSubScriberUserToken = "<QUICKBASE_USER_TOKEN>";
        /// <summary>
        /// Subscriber id of the default record. GetMandatoryVerifyQuickBaseQueryString matches it
        /// against field 7, and the DataExchangerAPI branch looks it up to seed the verified
        /// setting when the real subscriber has no record yet.
        /// </summary>
        private const string DEFAULTSUBSRIBERID = "0123456789";

        /// <summary>
        /// Raised with EventArgs.Empty after a token refresh succeeds, after activation succeeds or
        /// fails, after status checks and after record sync. It carries no data, so handlers read
        /// the new state from KeyValueStorage.
        /// </summary>
        public event EventHandler<EventArgs> EcommerceStatusUpdated;

        protected virtual void OnEcommerceStatusUpdated(EventArgs e)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot leave a null to invoke.
            EventHandler<EventArgs> handler = EcommerceStatusUpdated;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        public bool IsInternetConnectionAvailable { get; set; }

        private readonly POSService POSService;

        /// <summary>
        /// Filled by GetAccessToken, GetStatusEcommerce and RemoveSDKCertificate, and emptied only
        /// by DoSplunkLogging. Pairs added by GetAccessToken therefore wait here until the next
        /// GetStatusEcommerce sends them.
        /// </summary>
        private List<NameValuePair> SplunkkeyValuePair;

        /// <summary>
        /// Null until StartTimerToGetEcommerceStatus first runs. Its interval starts at one hour,
        /// and CheckForTime_Elapsed rewrites it to land on the configured hour.
        /// </summary>
        private System.Timers.Timer _checkForTime;

        private readonly IComponentContext _context;
        private readonly Logger _logger;
        /// <summary>
        /// Every value is a string. Flags hold bool.TrueString or bool.FalseString ("True"/"False")
        /// and are compared with case-sensitive Equals, so any other spelling matches neither
        /// check.
        /// </summary>
        private KeyValueStorage _kvs;
        /// <summary>
        /// Sends the XML queries, edits and adds used by the non-DataExchanger branch of
        /// SendEcommInfoToQuickBase.
        /// </summary>
        private QuickBaseAPI _QuickBaseAPI;


        /// <summary>
        /// All three dependencies are resolved eagerly, so the container must already register
        /// KeyValueStorage, POSService and QuickBaseAPI. DataExchangerAPI and IAnalyticsLogger are
        /// resolved later, when first used.
        /// </summary>
        public EcommerceAuthentication(IComponentContext context)
        {
            _logger = new Logger(GetType());
            _context = context;
            _kvs = _context.Resolve<KeyValueStorage>();
            POSService = _context.Resolve<POSService>();
            _QuickBaseAPI = _context.Resolve<QuickBaseAPI>();
            // Only Connected transitions pass the filter. Each one re-runs
            // StartTimerToGetEcommerceStatus, which creates the timer the first time and
            // afterwards only enables or disables it from the stored activation and EOL flags.
            POSService.ConnectionStateChanges
                                            .Where(csc => csc == ConnectionStateChange.Connected)
                                            .Subscribe(csc =>
                                                {
                                                    StartTimerToGetEcommerceStatus();
                                                });

        }

        /// <summary>
        /// This method call the web api to get the access token
        /// </summary>
        /// <param name="envrironment">  webenvironment specifies which is URL to be used </param>
        public void GetAccessToken(WebEnvironment envrironment)
        {
            // Any failure is caught, logged and recorded in the analytics list, including the
            // WebException thrown for non-success HTTP codes. Nothing is rethrown, and the stored
            // token is left unchanged when the call fails.
            try
            {
                // The list is not cleared here. These four context pairs are appended on every
                // call and go out with the next DoSplunkLogging run from GetStatusEcommerce.
                if (SplunkkeyValuePair == null)
                {
                    SplunkkeyValuePair = new List<NameValuePair>();
                }
                SplunkkeyValuePair.Add(new NameValuePair("appcontext", "StatusAPICheck"));
                SplunkkeyValuePair.Add(new NameValuePair("Action", "TimerStatusCheck"));
                SplunkkeyValuePair.Add(new NameValuePair("DatabaseId", _kvs["DataBaseInstanceId"]));
                SplunkkeyValuePair.Add(new NameValuePair("EcommerceSubScriberID", _kvs["Ecommerce_SubScriberId"]));



                _logger.Inform("Ecommerce : GetAccessToken API");
                // Only the exact string "False" stops the refresh; an empty or missing flag lets
                // the request go ahead.
                if (_kvs["Ecommerce_IsEnabled"].Equals(bool.FalseString))
                {
                    _logger.Error("Ecommerce Accesstoken API  : Ecommerce Activated state is False, not allowing to get the access token");
                    return;
                }

                // The refresh token is appended to the query string exactly as stored.
                string refreshToken = _kvs["Ecommerce_RefreshToken"];
                Uri uri;
                // Every Alpha variant uses the staging host and Demo uses the dev host. None and
                // any unlisted value fall to the production host, the same mapping
                // ActivateEcommerce and GetStatusEcommerce use for the portal host.
                switch (envrironment)
                {
                    case WebEnvironment.Alpha:
                    case WebEnvironment.Alpha3:
                    case WebEnvironment.Alpha4:
                    case WebEnvironment.Alpha5:
                    case WebEnvironment.Alpha7:
                    case WebEnvironment.Alpha11:
                    case WebEnvironment.Alpha13:
                    case WebEnvironment.Alpha14:
                    case WebEnvironment.Alpha15:
                        {
                            uri = new Uri("https://stagauth.webgility.com/intuit-pos/token?refresh_token=" + refreshToken);
                            break;
                        }
                    case WebEnvironment.Demo:
                        {
                            uri = new Uri("https://devauth.webgility.com/intuit-pos/token?refresh_token=" + refreshToken);
                            break;
                        }
                    case WebEnvironment.None:
                    default:
                        {
                            uri = new Uri("https://auth.webgility.com/intuit-pos/token?refresh_token=" + refreshToken);
                            break;
                        }
                }
                // This is a process-wide setting. Assigning it replaces the protocol choice for
                // every later HttpWebRequest connection in the process, not only this one.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // The as-cast yields null if WebRequest.Create returns a non-HTTP request, and the
                // else branch records that case.
                HttpWebRequest req = WebRequest.Create(uri) as HttpWebRequest;
                if (req != null)
                {
                    req.Method = "GET";
                    // Timeout is in milliseconds; when it runs out, GetResponse throws a
                    // WebException that the catch below handles.
                    req.Timeout = 20000;//20 Seconds
                    req.ContentType = "application/x-www-form-urlencoded";
                    req.Accept = "text/xml";
                    req.UserAgent = "19";
                    // GetLeftPart(UriPartial.Path) keeps scheme, host and path but drops the
                    // query, so the refresh token is written neither to the log nor to the
                    // analytics list.
                    _logger.Debug("Request : " + req.RequestUri.GetLeftPart(UriPartial.Path));
                    _logger.Inform("Ecommerce Accesstoken API Request Sent.");
                    SplunkkeyValuePair.Add(new NameValuePair("AccessTokenAPIRequest", req.RequestUri.GetLeftPart(UriPartial.Path)));
                    // HttpWebRequest throws WebException for 4xx and 5xx replies. The else branch
                    // below therefore only sees other non-200 codes, such as other 2xx statuses.
                    HttpWebResponse resp = req.GetResponse() as HttpWebResponse;
                    if (resp.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream dataStream = resp.GetResponseStream())
                        {
                            var reader = new StreamReader(dataStream);
                            string strResponse = reader.ReadToEnd();
                            // The JSON body carries its own Status field. An HTTP 200 whose body
                            // Status is not 200 is still treated as a failure below.
                            var eCommAuthenticationResp = JsonConvert.DeserializeObject<AccessTokenResp>(strResponse);
                            _logger.Inform("Response Code : " + eCommAuthenticationResp.Status);
                            _logger.Debug("Response : token_type " + eCommAuthenticationResp.token_type + ", expires_in " + eCommAuthenticationResp.expires_in);
                            SplunkkeyValuePair.Add(new NameValuePair("AccessTokenAPIResponse", "Status " + eCommAuthenticationResp.Status + ", " + eCommAuthenticationResp.StatusMessage));
                            // On success four values are stored. For example, expires_in 3600
                            // stores "3600" and a valid-until time one hour ahead, which
                            // IsAccessTokenTimeExpired treats as expired after 57 minutes because
                            // of its three-minute margin.
                            if (eCommAuthenticationResp.Status == 200)
                            {
                                _kvs["Ecommerce_AccessToken"] = eCommAuthenticationResp.access_token;
                                _kvs["Ecommerce_TokenType"] = eCommAuthenticationResp.token_type;
                                _kvs["Ecommerce_RTExpiresOn"] = eCommAuthenticationResp.expires_in.ToString();
                                // Written with DateTime.ToString() in the current culture and read
                                // back with DateTime.Parse in IsAccessTokenTimeExpired, so both
                                // must run under the same culture.
                                _kvs["Ecommerce_AccessTokenValidDateTime"] = System.DateTime.Now.AddSeconds(eCommAuthenticationResp.expires_in).ToString();
                                // The event fires only after the new token is stored, so handlers
                                // see the fresh values.
                                OnEcommerceStatusUpdated(EventArgs.Empty);
                            }
                            else
                            {
                                _logger.Error("Ecommerce Acess Token API Error - StatusCode : " + eCommAuthenticationResp.Status + " , StatusMessage : " + eCommAuthenticationResp.StatusMessage);
                            }
                        }
                    }
                    else
                    {
                        SplunkkeyValuePair.Add(new NameValuePair("AccessTokenAPIResponse", resp.StatusCode.ToString() + ", " + resp.StatusDescription));
                        _logger.Error("Ecommerce Acess Token API Error - " + resp.StatusCode.ToString() + "    " + resp.StatusDescription);
                    }
                    resp.Dispose();
                }
                else
                {
                    SplunkkeyValuePair.Add(new NameValuePair("AccessTokenAPIWebException", "WebResponse is null"));
                    _logger.Error("Ecommerce Acess Token API Error - WebResponse is null");
                }
            }
            catch (WebException ex)
            {
                // ex.Response is null for failures with no HTTP reply, such as timeouts or
                // name-resolution errors. The using statement accepts null, and the else branch
                // logs the exception message instead.
                using (var httpResponse = ex.Response)
                {
                    HttpWebResponse httpErrorResponse = httpResponse as HttpWebResponse;
                    if (httpErrorResponse != null)
                    {
                        // Reading the error body records the server's own explanation next to the
                        // status code.
                        using (Stream data = httpErrorResponse.GetResponseStream())
                        {
                            string strErrResponse = new StreamReader(data).ReadToEnd();
                            SplunkkeyValuePair.Add(new NameValuePair("AccessTokenAPIWebException", httpErrorResponse.StatusCode.ToString() + "," + strErrResponse));
                            _logger.Error("Ecommerce Acess Token API WebException HttpStatusCode : " + httpErrorResponse.StatusCode.ToString() + " , WebException Response :  " + strErrResponse);
                        }
                    }
                    else
                    {
                        SplunkkeyValuePair.Add(new NameValuePair("AccessTokenAPIWebException", ex.Message));
                        _logger.Error("WebException : Ecommerce Accesstoken API Error : " + ex.Message);
                    }
                }
            }
            catch (Exception err)
            {
                // Catches everything else, such as a body that Newtonsoft.Json cannot deserialize;
                // the stored token stays as it was.
                SplunkkeyValuePair.Add(new NameValuePair("AccessTokenAPIException", err.Message));
                _logger.Error("Exception : Ecommerce Accesstoken API Error : " + err.Message);
            }
        }


        /// <summary>
        /// This method is used to call activate API to acticate the ecommerce feature
        /// </summary>
        /// <param name="envrironment">  webenvironment specifies which is URL to be used </param>
        /// <param name="ActivatekeyValuePair"> Outs the splunk log values, If success then the splunk will be logged by passing this value </param>
        /// <returns> boolean value, it returns "True" if ecommerce activated else "False" </returns>
        public bool ActivateEcommerce(WebEnvironment envrironment,out List<NameValuePair> ActivatekeyValuePair)
        {
            // Stays false unless the body's Status is 200; every failure path returns it
            // unchanged.
            bool activateStatus = false;

            // Created before the try, so the out parameter is assigned and non-null on every
            // return, including the exception paths.
            ActivatekeyValuePair = new List<NameValuePair>();
            try
            {
                _logger.Inform("Ecommerce :  ActivateEcommerce API");
                ActivatekeyValuePair.Add(new NameValuePair("EcommerceActivity3", "Ecommerce Activation API"));
                // The access token must already be in storage, normally put there by
                // GetAccessToken. The stored subscriber id becomes the last segment of the URL.
                string accessToken = _kvs["Ecommerce_AccessToken"];
                string currentSubScriberId = _kvs["Ecommerce_SubScriberId"];
                Uri uri;
                switch (envrironment)
                {
                    case WebEnvironment.Alpha:
                    case WebEnvironment.Alpha3:
                    case WebEnvironment.Alpha4:
                    case WebEnvironment.Alpha5:
                    case WebEnvironment.Alpha7:
                    case WebEnvironment.Alpha11:
                    case WebEnvironment.Alpha13:
                    case WebEnvironment.Alpha14:
                    case WebEnvironment.Alpha15:
                        {
                            uri = new Uri("https://stagingportal-api.webgility.com/intuit-pos/subscriber/" + currentSubScriberId);
                            break;
                        }
                    case WebEnvironment.Demo:
                        {
                            uri = new Uri("https://devportal-api.webgility.com/intuit-pos/subscriber/" + currentSubScriberId);
                            break;
                        }
                    case WebEnvironment.None:
                    default:
                        {
                            uri = new Uri("https://portal-api.webgility.com/intuit-pos/subscriber/" + currentSubScriberId);
                            break;
                        }
                }
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                HttpWebRequest req = WebRequest.Create(uri) as HttpWebRequest;
                if (req != null)
                {
                    req.Method = "POST";
                    req.Timeout = 20000;//20 Seconds
                    req.ContentType = "application/x-www-form-urlencoded";
                    req.Accept = "application/json";
                    req.UserAgent = "19";
                    // The stored token is sent as it is; this method never refreshes it, even when
                    // the portal rejects it.
                    req.Headers.Add("Authorization", "bearer " + accessToken);

                    // Serializes to a one-element JSON array, [{"connectingTo":"POS"}], whose
                    // bytes form the whole POST body.
                    List<object> body = new List<object> { new { connectingTo = "POS" } };
                    var postData = JsonConvert.SerializeObject(body).ToString();
                    // The serialized body holds only ASCII characters, so ASCII encoding keeps it
                    // intact. ContentLength must equal the byte count and be set before
                    // GetRequestStream opens the stream.
                    var data = Encoding.ASCII.GetBytes(postData);
                    req.ContentLength = data.Length;
                    var stream = req.GetRequestStream();
                    stream.Write(data, 0, data.Length);
                    // The request stream is closed before GetResponse so that the full body has
                    // been written when the response is awaited.
                    stream.Close();
                    _logger.Debug("Request : " + req.RequestUri);
                    _logger.Inform("Ecommerce Activate API sent.");
                    ActivatekeyValuePair.Add(new NameValuePair("EcommerceActivity3", "Request : " + req.RequestUri));

                    HttpWebResponse resp = req.GetResponse() as HttpWebResponse;
                    _logger.Inform("Response Code : " + resp.StatusCode);
                    if (resp.StatusCode == HttpStatusCode.OK)
                    {
                        var dataStream = resp.GetResponseStream();
                        var reader = new StreamReader(dataStream);
                        // Handle the response:
                        string strResponse = reader.ReadToEnd();
                        var subscriptionPlan = JsonConvert.DeserializeObject<SubscriptionPlan>(strResponse);
                        ActivatekeyValuePair.Add(new NameValuePair("EcommerceActivity3", "ActivateEcommerce API status : " + subscriptionPlan.Status));
                        ActivatekeyValuePair.Add(new NameValuePair("EcommerceActivity3", "Response : " + subscriptionPlan));
                        _logger.Inform("Response Status : " + subscriptionPlan.Status);
                        _logger.Debug("Response : " + strResponse);
                        // When the body Status is 200, the profile fields are copied into storage.
                        // The plan-active, enabled and show-info flags are set to "True", and the
                        // activation and last-updated times are stamped from the local clock.
                        if (subscriptionPlan.Status == 200)
                        {
                            _kvs["Ecommerce_SubScriberId"] = subscriptionPlan.Profile.SubscriberId;
                            _kvs["Ecommerce_CustomerType"] = subscriptionPlan.Profile.CustomerType;
                            _kvs["Ecommerce_SubScriptionStatus"] = subscriptionPlan.Profile.SubscriptionStatus;
                            _kvs["Ecommerce_PlanName"] = subscriptionPlan.Profile.PlanName;
                            _kvs["Ecommerce_BillingType"] = subscriptionPlan.Profile.BillingType;
                            _kvs["Ecommerce_NextBillingDate"] = subscriptionPlan.Profile.NextBillingDate;
                            _kvs["Ecommerce_CurrentPlanActiveStatus"] = bool.TrueString;
                            _kvs["Ecommerce_IsEnabled"] = bool.TrueString;
                            // Sent later as raw text in field 10 of the XML records. For the
                            // DataExchangerAPI records it is first converted by
                            // ToUnixTimeMilliseconds.
                            _kvs["Ecommerce_ActivationDate"] = DateTime.Now.ToString();
                            _kvs["Ecommerce_CanShowSubScriptionInfo"] = bool.TrueString;
                            // Stamping today here means the timer's next tick sees today's date
                            // and schedules the first status check for the following day.
                            _kvs["Ecommerce_LastUpdatedDateTime"] = DateTime.Now.ToString();
                            _logger.Debug("Ecommerce Subscriber Id : " + subscriptionPlan.Profile.SubscriberId);
                            _logger.Debug("Ecommerce Customer type : " + subscriptionPlan.Profile.CustomerType);
                            _logger.Debug("Ecommerce Subscription Status : " + subscriptionPlan.Profile.SubscriptionStatus);
                            _logger.Debug("Ecommerce PlanName : " + subscriptionPlan.Profile.PlanName);
                            _logger.Debug("Ecommerce BillingType : " + subscriptionPlan.Profile.BillingType);
                            _logger.Debug("Ecommerce NextBillingDate : " + subscriptionPlan.Profile.NextBillingDate);
                            // Listeners are notified before the timer starts. The "True" just
                            // written to Ecommerce_IsEnabled is what lets
                            // StartTimerToGetEcommerceStatus enable the timer, unless
                            // EcommerceEOLKnownAppStatus holds "True".
                            OnEcommerceStatusUpdated(EventArgs.Empty);
                            StartTimerToGetEcommerceStatus();
                            activateStatus = true;
                        }

                        else
                        {
                            ActivatekeyValuePair.Add(new NameValuePair("EcommerceActivity3", "ActivateEcommerce API Response StatusMessage : " + subscriptionPlan.StatusMessage));
                            _logger.Error("Ecommerce Activate API Error - Status Code " + subscriptionPlan.Status.ToString() + " Status message " + subscriptionPlan.StatusMessage);
                            // Failure paths mark the current plan inactive but leave
                            // Ecommerce_IsEnabled untouched.
                            _kvs["Ecommerce_CurrentPlanActiveStatus"] = bool.FalseString;
                            OnEcommerceStatusUpdated(EventArgs.Empty);
                            activateStatus = false;
                        }
                    }
                    else
                    {
                        ActivatekeyValuePair.Add(new NameValuePair("EcommerceActivity3", "ActivateEcommerce  Response API status : " + resp.StatusCode.ToString()));
                        ActivatekeyValuePair.Add(new NameValuePair("EcommerceActivity3", "ActivateEcommerce  Response API StatusDescription : " + resp.StatusDescription));

                        _logger.Error("Ecommerce Activate API Error - " + resp.StatusCode.ToString() + "    " + resp.StatusDescription);
                        _kvs["Ecommerce_CurrentPlanActiveStatus"] = bool.FalseString;
                        OnEcommerceStatusUpdated(EventArgs.Empty);
                        activateStatus = false;
                    }
                    resp.Dispose();
                }
                else
                {
                    SplunkkeyValuePair.Add(new NameValuePair("EcommerceActivity3", "WebResponse is null"));
                    _logger.Error("Ecommerce Acess Token API Error - WebResponse is null");
                }
                return activateStatus;
            }
            catch (WebException ex)
            {
                // Any WebException, including 4xx and 5xx replies, marks the plan inactive and
                // notifies listeners before the error body is read.
                _kvs["Ecommerce_CurrentPlanActiveStatus"] = bool.FalseString;
                ActivatekeyValuePair.Add(new NameValuePair("EcommerceActivity3", "ActivateEcommerce WebException : " + ex.Message));
                OnEcommerceStatusUpdated(EventArgs.Empty);
                using (var httpResponse = ex.Response)
                {
                    HttpWebResponse httpErrorResponse = httpResponse as HttpWebResponse;
                    if (httpErrorResponse != null)
                    {
                        using (Stream dataErrorStream = httpErrorResponse.GetResponseStream())
                        {
                            var readerError = new StreamReader(dataErrorStream);
                            string strWebException = readerError.ReadToEnd();
                            ActivatekeyValuePair.Add(new NameValuePair("EcommerceActivity3", "ActivateEcommerce WebException  Response  : " + strWebException));
                            _logger.Error("Ecommerce Activate API WebException Http Status Code" + httpErrorResponse.StatusCode.ToString() + " " + strWebException);
                        }
                    }
                    else
                    {
                        _logger.Error("Exception : Ecommerce Activate API WebException : " + ex.Message);
                        ActivatekeyValuePair.Add(new NameValuePair("EcommerceActivity3", "ActivateEcommerce  WebException Response  : " + ex.Message));
                    }
                }
                return activateStatus;
            }
            catch (Exception err)
            {
                // Other exceptions are only logged and recorded; storage and listeners are left as
                // they were.
                _logger.Error("Exception : Ecommerce Activate API Error : " + err.Message);
                ActivatekeyValuePair.Add(new NameValuePair("EcommerceActivity3", "ActivateEcommerce  Exception Response  : " + err.Message));
                return activateStatus;
            }
        }


        /// <summary>
        /// This method is used to show the webgility ecommerce subscription status inside the QBPOS
        /// </summary>
        /// <param name="envrironment">  webenvironment specifies which is URL to be used </param>
        public void GetStatusEcommerce(WebEnvironment envrironment)
        {
            // The try/finally makes DoSplunkLogging send and clear the analytics list on every
            // exit, including the early return just below.
            try
            {

                _logger.Inform("Ecommerce : GetStatusEcommerce API");
                // Same gate as GetAccessToken: only an exact "False" skips the request.
                if (_kvs["Ecommerce_IsEnabled"].Equals(bool.FalseString))
                {
                    _logger.Error("Ecommerce Accesstoken API  : Ecommerce Activated state is False, not allowing to get the Ecommerce status");
                    return;
                }

                // The context pairs are added only when the list has never been created. On later
                // runs they come from GetAccessToken, if it ran since the last send.
                if (SplunkkeyValuePair == null)
                {
                    SplunkkeyValuePair = new List<NameValuePair>();
                    SplunkkeyValuePair.Add(new NameValuePair("appcontext", "StatusAPICheck"));
                    SplunkkeyValuePair.Add(new NameValuePair("Action", "TimerStatusCheck"));
                    SplunkkeyValuePair.Add(new NameValuePair("DatabaseId", _kvs["DataBaseInstanceId"]));
                    SplunkkeyValuePair.Add(new NameValuePair("EcommerceSubScriberID", _kvs["Ecommerce_SubScriberId"]));
                }



                string accessToken = _kvs["Ecommerce_AccessToken"];
                string currentSubScriberId = _kvs["Ecommerce_SubScriberId"];

                Uri uri;
                switch (envrironment)
                {
                    case WebEnvironment.Alpha:
                    case WebEnvironment.Alpha3:
                    case WebEnvironment.Alpha4:
                    case WebEnvironment.Alpha5:
                    case WebEnvironment.Alpha7:
                    case WebEnvironment.Alpha11:
                    case WebEnvironment.Alpha13:
                    case WebEnvironment.Alpha14:
                    case WebEnvironment.Alpha15:
                        {
                            uri = new Uri("https://stagingportal-api.webgility.com/intuit-pos/subscriber/" + currentSubScriberId);
                            break;
                        }
                    case WebEnvironment.Demo:
                        {
                            uri = new Uri("https://devportal-api.webgility.com/intuit-pos/subscriber/" + currentSubScriberId);
                            break;
                        }
                    case WebEnvironment.None:
                    default:
                        {
                            uri = new Uri("https://portal-api.webgility.com/intuit-pos/subscriber/" + currentSubScriberId);
                            break;
                        }
                }
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                HttpWebRequest req = WebRequest.Create(uri) as HttpWebRequest;
                if (req != null)
                {
                    req.Method = "GET";
                    req.Timeout = 20000;//20 Seconds
                    req.ContentType = "application/x-www-form-urlencoded";
                    req.Accept = "text/xml";
                    req.UserAgent = "19";
                    req.Headers.Add("Authorization", "bearer " + accessToken);

                    _logger.Debug("Request : " + req.RequestUri);
                    _logger.Inform("Ecommerce Status API sent.");
                    // Unlike GetAccessToken, this records the full URI, which holds the subscriber
                    // id but no token.
                    SplunkkeyValuePair.Add(new NameValuePair("StatusAPIRequest", req.RequestUri.ToString()));
                    HttpWebResponse resp = req.GetResponse() as HttpWebResponse;
                    if (resp.StatusCode == HttpStatusCode.OK)
                    {
                        var dataStream = resp.GetResponseStream();
                        var reader = new StreamReader(dataStream);
                        // Handle the response:
                        string strResponse = reader.ReadToEnd();
                        var subscriptionPlan = JsonConvert.DeserializeObject<SubscriptionPlan>(strResponse);
                        _logger.Inform("Response Code : " + subscriptionPlan.Status);
                        _logger.Debug("Response : " + strResponse);
                        SplunkkeyValuePair.Add(new NameValuePair("StatusAPIResponse", strResponse));
                        if (subscriptionPlan.Status == 200)
                        {
                            _kvs["Ecommerce_SubScriberId"] = subscriptionPlan.Profile.SubscriberId;
                            _kvs["Ecommerce_CustomerType"] = subscriptionPlan.Profile.CustomerType;
                            _kvs["Ecommerce_SubScriptionStatus"] = subscriptionPlan.Profile.SubscriptionStatus;
                            _kvs["Ecommerce_PlanName"] = subscriptionPlan.Profile.PlanName;
                            _kvs["Ecommerce_BillingType"] = subscriptionPlan.Profile.BillingType;
                            _kvs["Ecommerce_NextBillingDate"] = subscriptionPlan.Profile.NextBillingDate;

                            // The comparison ignores case, so "Active" or "ACTIVE" stores "True".
                            // Any other status, for example "Cancelled", stores "False" and
                            // triggers the known-app removal just below.
                            _kvs["Ecommerce_CurrentPlanActiveStatus"] = subscriptionPlan.Profile.SubscriptionStatus.Equals("Active", StringComparison.OrdinalIgnoreCase) ? bool.TrueString : bool.FalseString;
                            // CheckForTime_Elapsed compares this timestamp with today's date to
                            // decide that today's check is done.
                            _kvs["Ecommerce_LastUpdatedDateTime"] = DateTime.Now.ToString();
                            if (_kvs["Ecommerce_CurrentPlanActiveStatus"].Equals(bool.FalseString))
                            {
                                //// Unload the subscriber plan hosted application
                                POSService.RESTQuery("put setup/RemovePOSSDKKnownApps");                                
                                SplunkkeyValuePair.Add(new NameValuePair("RemovePOSSDKKnownApps", "True"));
                            }

                            _logger.Debug("Subscriber Id : " + subscriptionPlan.Profile.SubscriberId);
                            _logger.Debug("Customer Type : " + subscriptionPlan.Profile.CustomerType);
                            _logger.Debug("Subscription Status : " + subscriptionPlan.Profile.SubscriptionStatus);
                            _logger.Debug("Plan Name: " + subscriptionPlan.Profile.PlanName);
                            _logger.Debug("Billing Type : " + subscriptionPlan.Profile.BillingType);
                            _logger.Debug("Next Billing Date : " + subscriptionPlan.Profile.NextBillingDate);
                            _logger.Debug("StatusAPILastRanDateTime : " + _kvs["Ecommerce_LastUpdatedDateTime"]);
                            SplunkkeyValuePair.Add(new NameValuePair("StatusAPILastRanDateTime", _kvs["Ecommerce_LastUpdatedDateTime"]));
                            // Raised after every write above, so handlers see the updated profile.
                            OnEcommerceStatusUpdated(EventArgs.Empty);
                        }
                        else
                        {
                            // When the body Status is not 200, the stored profile and
                            // LastUpdatedDateTime keep their earlier values. The timer therefore
                            // keeps retrying hourly.
                            _logger.Error("Ecommerce Status API Error - Status Code " + subscriptionPlan.Status + " Status message " + subscriptionPlan.StatusMessage);
                            if ((resp.StatusCode == HttpStatusCode.Forbidden) || (resp.StatusCode == HttpStatusCode.Unauthorized))
                            {
                                _kvs["Ecommerce_CurrentPlanActiveStatus"] = bool.FalseString;
                                OnEcommerceStatusUpdated(EventArgs.Empty);
                                POSService.RESTQuery("put setup/RemovePOSSDKKnownApps");
                                SplunkkeyValuePair.Add(new NameValuePair("RemovePOSSDKKnownApps", "True"));
                            }
                        }
                    }
                    else
                    {
                        // An HTTP status other than 200 that did not throw marks the plan inactive
                        // and removes the known apps, as the rejection path in
                        // RemoveSDKCertificate does.
                        _logger.Error("Ecommerce Status API Error - " + resp.StatusCode.ToString() + " ,   " + resp.StatusDescription);
                        _kvs["Ecommerce_CurrentPlanActiveStatus"] = bool.FalseString;
                        POSService.RESTQuery("put setup/RemovePOSSDKKnownApps");
                        OnEcommerceStatusUpdated(EventArgs.Empty);
                    }
                    resp.Dispose();
                }
                else
                {
                    SplunkkeyValuePair.Add(new NameValuePair("StatusAPIWebException", "WebResponse is null"));
                    _logger.Error("StatusAPIWebException : WebResponse is null");
                }

            }
            catch (WebException ex)
            {
                // HTTP error replies go to RemoveSDKCertificate. Failures with no reply only
                // record the message and leave the stored status as it was.
                using (var httpResponse = ex.Response)
                {
                    HttpWebResponse httpErrorResponse = httpResponse as HttpWebResponse;
                    if (httpErrorResponse != null)
                    {
                        RemoveSDKCertificate(httpErrorResponse);
                    }
                    else
                    {
                        SplunkkeyValuePair.Add(new NameValuePair("StatusAPIWebException", ex.Message));
                        _logger.Error("WebException : Ecommerce Status API WebException : " + ex.Message);
                    }
                }
            }
            catch (Exception err)
            {
                // Catches parse failures and other errors; the finally block still sends whatever
                // was recorded.
                SplunkkeyValuePair.Add(new NameValuePair("StatusAPIException", err.Message));
                _logger.Error("Exception : Ecommerce Status API Exception : " + err.Message);
            }
            finally
            {
                DoSplunkLogging();
            }
        }

        /// <summary>
        /// Handles an HTTP error reply from the status call. It records the body, then, unless the
        /// code is 200 or 202, marks the plan inactive, notifies listeners and removes the known
        /// apps. Because it is reached from a WebException, the codes it sees are mostly 4xx or
        /// 5xx, so a 401 or a 500 both lead to removal.
        /// </summary>
        private void RemoveSDKCertificate(HttpWebResponse httpResponse)
        {
            // The body is read and its stream disposed before the status code decides anything.
            using (Stream data = httpResponse.GetResponseStream())
            {
                string strWebException = new StreamReader(data).ReadToEnd();
                SplunkkeyValuePair.Add(new NameValuePair("StatusAPIException", strWebException));
                _logger.Error("Ecommerce Status API WebException Http Status Code" + httpResponse.StatusCode.ToString() + "  Response : " + strWebException);
            }
            if ((httpResponse.StatusCode != HttpStatusCode.Accepted) && (httpResponse.StatusCode != HttpStatusCode.OK))
            {
                _kvs["Ecommerce_CurrentPlanActiveStatus"] = bool.FalseString;
                OnEcommerceStatusUpdated(EventArgs.Empty);
                POSService.RESTQuery("put setup/RemovePOSSDKKnownApps");
            }
        }


        /// <summary>
        /// Sends the gathered pairs through IAnalyticsLogger. The finally block then empties the
        /// list whether the send worked, failed, or was skipped because the list was empty.
        /// </summary>
        private void DoSplunkLogging()
        {
            try
            {
                if ((SplunkkeyValuePair != null) && (SplunkkeyValuePair.Count > 0))
                {
                    var splunkLogger = _context.Resolve<IAnalyticsLogger>();
                    // ToArray copies the pairs into a new array, so the Clear in finally cannot
                    // change what the asynchronous send carries. The callback logs the returned
                    // result at Error level.
                    splunkLogger.LogInfoAsync((args, result) =>
                    {
                        _logger.Error(string.Format("Sent:{0}", result));
                    }, SplunkkeyValuePair.ToArray());
                }
            }
            catch (Exception err)
            {
                _logger.Error("Exception : Unable do the splunk logging " + err.Message);
            }
            finally
            {
                if (SplunkkeyValuePair != null)
                {
                    SplunkkeyValuePair.Clear();
                }
            }
        }

        /// <summary>
        /// The timer and its Elapsed handler are created only once, so repeated calls from the
        /// connection subscription and from ActivateEcommerce never attach a second handler. Later
        /// calls only switch Enabled.
        /// </summary>
        private void StartTimerToGetEcommerceStatus()
        {

            if (_checkForTime == null)
            {
                _checkForTime = new System.Timers.Timer();
                // 3600000 ms is one hour. Enabling a System.Timers.Timer does not fire it at once,
                // so the first check comes one interval after it starts.
                _checkForTime.Interval = 3600000;// Run it every hour config hour will verify at the time of api run
                _checkForTime.Elapsed += CheckForTime_Elapsed;
            }
            // Empty or whitespace flags count as "False". The timer runs only when activation is
            // "True" and the EOL flag is "False"; for example, IsEnabled "True" with EOL "True"
            // disables it.
            string EcommerceActivation = !string.IsNullOrWhiteSpace(_kvs["Ecommerce_IsEnabled"]) ? _kvs["Ecommerce_IsEnabled"] : bool.FalseString;
            string EcommerceEOLFlag = !string.IsNullOrWhiteSpace(_kvs["EcommerceEOLKnownAppStatus"]) ? _kvs["EcommerceEOLKnownAppStatus"] : bool.FalseString;
            if (EcommerceActivation.Equals(bool.TrueString) && EcommerceEOLFlag.Equals(bool.FalseString))
            {
                _checkForTime.Enabled = true;
            }
            else
            {
                _checkForTime.Enabled = false;
                _logger.Inform("Ecommerce : QuickBase Ecommerce Status API is stopped running due to Ecommerce Activation : " + EcommerceActivation + " EOL status : " + EcommerceEOLFlag);
            }
        }

        /// <summary>
        /// Builds the query XML that matches field 8 exactly (EX) against the stored subscriber id.
        /// Doubled braces are string.Format escapes for literal braces, so an id of 42 yields
        /// {'8'.EX.42}. The first attribute of the returned record is then used as the record id.
        /// </summary>
        public string GetQuickBaseQueryString()
        {
            string ecomQueryStr =
                 @"<qdbapi><usertoken>{0}</usertoken><query>{{'8'.EX.{1}}}</query><includeRids>1</includeRids></qdbapi>";

            // GetAddNewRecordParameters writes this same subscriber id into field 8, so the query
            // finds records created by earlier adds.
            string SubscriberId = _kvs["Ecommerce_SubScriberId"];

            // A missing id (storage answers "" for a missing key) stops the query.
            if (string.IsNullOrEmpty(SubscriberId))
            {
                _logger.Error("Exception : QuickBase Ecommerce subscriber ID is empty it is exiting from the API_DoQuery");
                // Callers check for null. SendEcommInfoToQuickBase then skips the lookup, the
                // write and the event.
                return null;
            }
            return string.Format(ecomQueryStr, EcommerceSubScriberUserToken, SubscriberId);
        }

        /// <summary>
        /// Same query shape, but it matches field 7 against DEFAULTSUBSRIBERID. It reads no stored
        /// state, so it always returns a string.
        /// </summary>
        public string GetMandatoryVerifyQuickBaseQueryString()
        {
            string ecomQueryStr =
                 @"<qdbapi><usertoken>{0}</usertoken><query>{{'7'.EX.{1}}}</query><includeRids>1</includeRids></qdbapi>";
            return string.Format(ecomQueryStr, EcommerceSubScriberUserToken, DEFAULTSUBSRIBERID);
        }

        /// <summary>
        /// Returns "" for blank input or any parse failure, so callers get an empty value instead
        /// of an exception. Otherwise the parsed time is rendered as milliseconds since the Unix
        /// epoch.
        /// </summary>
        private string ToUnixTimeMilliseconds(string datetimeStr)
        {
            string strUnixTimeMilliseconds = string.Empty;
            try
            {
                if (string.IsNullOrWhiteSpace(datetimeStr))
                {
                    _logger.Debug("SendEcommInfoToQuickBase:ToUnixTimeMilliseconds Empty ActivatedOn");
                    return string.Empty;
                }
                DateTime dt = DateTime.Parse(datetimeStr);
                // DateTime.Parse returns an unspecified-kind time, and new DateTimeOffset applies
                // the local offset to it, so the result is measured from the epoch in UTC. Parse
                // uses the current culture, matching how the date was written.
                strUnixTimeMilliseconds = Convert.ToString(new DateTimeOffset(dt).ToUnixTimeMilliseconds());
            }
            catch (Exception err)
            {
                _logger.Debug("SendEcommInfoToQuickBase:ToUnixTimeMilliseconds " + err.Message);
            }
            return strUnixTimeMilliseconds;
        }

        /// <summary>
        /// This method retrieves existing subscriber details, if record doesnt exist it adds new record for
        /// subscriber Id. If record exists it updates it with the current Ecommerce_SubscriberId details and
        /// stores the verified flag in the Ecommerce_SubScriberSettings kvs variable.
        /// </summary>
        public void SendEcommInfoToQuickBase()
        {
            // The outer catch logs any failure at Inform level and swallows it, including
            // bool.Parse errors or missing XML nodes below.
            try
            {
                // This is an exact, case-sensitive match: only "FALSE" takes the DataExchangerAPI
                // path. Any other value, including empty or "False", takes the XML path below.
                if (_kvs["QBPOS_KEY_USEQBFORECOMMERCE"] == "FALSE")
                {
                    var dataExchangerAPI = _context.Resolve<DataExchangerAPI>();

                    var subscriberId = _kvs["Ecommerce_SubScriberId"];
                    // Defaulting to "False" first keeps bool.Parse below from throwing on an empty
                    // setting.
                    if (string.IsNullOrWhiteSpace(_kvs["Ecommerce_SubScriberSettings"]))
                    {
                        _kvs["Ecommerce_SubScriberSettings"] = bool.FalseString;
                    }

                    // A non-empty answer means the subscriber already has a record. The answer
                    // also carries the verified value, compared with "TRUE" below.
                    var ecommerceStatus = dataExchangerAPI.GetECommerceSubsriberSetting(subscriberId);
                    _logger.Inform("SendEcommInfoToQuickBase:Get ecommerce subsrber status from databaseSubScriberID" + subscriberId +
                   " get query response" + ecommerceStatus);


                    if (!string.IsNullOrEmpty(ecommerceStatus)) //record exists in DB so edit
                    {
                        // The activation date is sent as Unix milliseconds, or as empty when it
                        // cannot be parsed.
                        var date = ToUnixTimeMilliseconds(_kvs["Ecommerce_ActivationDate"]); 
                        if (dataExchangerAPI.UpdateECommerceRecords(subscriberId, _kvs["DataBaseInstanceId"], _kvs["Ecommerce_PlanName"], date))
                        {
                            _logger.Debug("SendEcommInfoToQuickBase:DataExchangers API Edit Request has completed");
                        }
                        else
                        {
                            _logger.Debug("SendEcommInfoToQuickBase:DataExchangers API Edit Request has failed");
                        }
                        // The local setting follows the remote answer: exactly "TRUE" stores
                        // "True" and anything else stores "False", whether or not the update
                        // succeeded.
                        _kvs["Ecommerce_SubScriberSettings"] = ecommerceStatus == "TRUE" ? bool.TrueString : bool.FalseString;
                    }
                    else //adding new record
                    {
                          _logger.Inform("SendEcommInfoToQuickBase:QuickBase API going to Request to add new record in Quickbase since rid is null");
                        // With no record yet, the default record's answer seeds the verified flag.
                        // A blank answer keeps the earlier value, which is at least "False".
                        string defaultEcommerceStatus = dataExchangerAPI.GetECommerceSubsriberSetting(DEFAULTSUBSRIBERID);
                        _logger.Inform(defaultEcommerceStatus);                        
                        if (!string.IsNullOrWhiteSpace(defaultEcommerceStatus))
                        {
                            _kvs["Ecommerce_SubScriberSettings"] = defaultEcommerceStatus == "TRUE" ? bool.TrueString : bool.FalseString;
                        }

                        var date= ToUnixTimeMilliseconds(_kvs["Ecommerce_ActivationDate"]);
                        var dataCollection = new List<ECommerceDataCollection>();
                        // Verified is sent as "1" or "0" from the stored setting. bool.Parse
                        // accepts "True" and "False" in any letter case.
                        dataCollection.Add(new ECommerceDataCollection { DbId = _kvs["DataBaseInstanceId"], SubscriberId = _kvs["Ecommerce_SubScriberId"],
                            PlanName = _kvs["Ecommerce_PlanName"], ActivatedOn = date, CreatedBy="QBPOSDesktop", UpdatedBy ="QBPOSDesktop",
                       Verified = bool.Parse(_kvs["Ecommerce_SubScriberSettings"])?"1":"0"});
                        
                        // The request wraps this single record for the "Ecommerce" table and asks
                        // for all attributes back.
                        var ecommercelist = new ECommerceTable();
                        ecommercelist.data = dataCollection;
                        ecommercelist.table = "Ecommerce";
                        ecommercelist.attributesToReturn = new List<string>() { "*" };

                       

                        _logger.Inform("SendEcommInfoToQuickBase:DataExchangers API add Request has completed");
                        if (dataExchangerAPI.AddNewECommerceRecordIntoDB(ecommercelist))
                        {
                            _logger.Inform("SendEcommInfoToQuickBase:DataExchangers API add Request has completed");
                        }
                        else
                        {
                            _logger.Inform("SendEcommInfoToQuickBase:DataExchangers API add Request has failed");
                        }                        
                    }
                    // Fires after the update or add has been attempted, whatever its result; the
                    // return then ends this branch.
                    OnEcommerceStatusUpdated(EventArgs.Empty);
                    return;
                }


                else //dataexchanger is flase
                {


                // Null when no subscriber id is stored; the null check below then skips the whole
                // XML branch.
                string ecomQueryStr = GetQuickBaseQueryString();



                XmlDocument XmlEditRecordResponse = null;
                XmlDocument xmlDataResponse = null;

                // Defaulted here so that GetAddNewRecordParameters always has a value for field
                // 11.
                if (string.IsNullOrWhiteSpace(_kvs["Ecommerce_SubScriberSettings"]))
                {
                    _kvs["Ecommerce_SubScriberSettings"] = bool.FalseString;
                }
                if (ecomQueryStr != null)
                {
                    XmlDocument xmlDoc = _QuickBaseAPI.DoQuickBaseQuery(ecomQueryStr, dataBaseId);
                    string queryErrCode = xmlDoc.SelectSingleNode("qdbapi/errcode").InnerText;
                    // An errcode of "0" means the query itself succeeded; any other code only logs
                    // the response in the else branch below.
                    if (queryErrCode.Equals("0"))
                    {
                        XmlNode recordNode = xmlDoc.SelectSingleNode("qdbapi/record");
                        if (recordNode!=null) //record exists
                        {
                            // The record's first attribute is taken as its record id, which
                            // GetEditRecordParameters places in the rid element.
                            string EcommerceSubScriberInfoRId = xmlDoc.SelectSingleNode("qdbapi/record").Attributes[0].Value;
                            if (EcommerceSubScriberInfoRId != null)
                            {
                                // The edit writes fields 7 to 10 only. The remote verified field
                                // keeps its value, and after a successful edit that value is
                                // copied into the local setting.
                                XmlEditRecordResponse = GetEditRecordParameters(EcommerceSubScriberInfoRId);
                                xmlDataResponse = _QuickBaseAPI.EditQuickBaseRecord(XmlEditRecordResponse, dataBaseId);
                                if (xmlDataResponse != null)
                                {
                                    string EditRecordErrCode = xmlDataResponse.SelectSingleNode("qdbapi/errcode").InnerText;
                                    if (EditRecordErrCode == "0")
                                    {
                                        //Added because of code review comment -to ensure verified field value remains same with multiple POS
                                        string verifed = xmlDoc.SelectSingleNode("qdbapi/record").SelectNodes("verified")[0].InnerText;
                                        // "1" stores "True" and anything else stores "False". The
                                        // value comes from the query response read before the
                                        // edit.
                                        if (verifed.Equals("1"))
                                        {
                                            _kvs["Ecommerce_SubScriberSettings"] = bool.TrueString;
                                        }
                                        else
                                        {
                                            _kvs["Ecommerce_SubScriberSettings"] = bool.FalseString;
                                        }
                                    }
                                    else
                                    {
                                        _logger.Error("QuickBase API Error Response" + Convert.ToString(xmlDataResponse.InnerText));
                                    }

                                }
                                else
                                {
                                    _logger.Error("QuickBase API Error : While Editing record,  xmlDataResponse is null");
                                }
                            }
                            else
                            {
                                _logger.Inform("QuickBase API going to Request to add new record in Quickbase since rid is null");
                                _logger.Inform("QuickBase API Response" + Convert.ToString(xmlDoc.InnerText));
                                MandatoryVerificationIsRequired();
                                XmlEditRecordResponse = GetAddNewRecordParameters();
                                xmlDataResponse = _QuickBaseAPI.AddNewQuickBaseRecord(XmlEditRecordResponse, dataBaseId);
                                _logger.Inform("QuickBase API add Request has completed");
                                _logger.Inform("QuickBase API has responded :" + Convert.ToString(xmlDataResponse.InnerText));
                            }
                        }
                        else  //record null
                        {
                            // No matching record exists. The verified setting is first taken from
                            // the default record, then a new record is added carrying fields 7 to
                            // 11, with that setting in field 11.
                            _logger.Inform("QuickBase API going to Request to add new record in Quickbase");
                            _logger.Inform("QuickBase API Response" + Convert.ToString(xmlDoc.InnerText));
                            // This must run before GetAddNewRecordParameters, because that method
                            // reads Ecommerce_SubScriberSettings to build field 11.
                            MandatoryVerificationIsRequired();
                            XmlEditRecordResponse = GetAddNewRecordParameters();
                            xmlDataResponse = _QuickBaseAPI.AddNewQuickBaseRecord(XmlEditRecordResponse, dataBaseId);
                            _logger.Inform("QuickBase API add Request has completed");
                            _logger.Inform("QuickBase API has responded :" + Convert.ToString(xmlDataResponse.InnerText));
                        }                        
                       
                        // Raised only when the query succeeded, whether the record was edited or
                        // added.
                        OnEcommerceStatusUpdated(EventArgs.Empty);
                    }
                    else
                    {
                        // A non-zero errcode logs the response and skips both the write and the
                        // event.
                        _logger.Error("QuickBase Query API Error :" + Convert.ToString(xmlDoc.InnerText));
                    }
                }

      }//dataexchanger flase
            }
            catch (Exception err)
            {
                _logger.Inform("QuickBase API : Error " + err.Message);
            }
        }

        /// <summary>
        /// This method will check the value of Ecommerce_SubScriberSettings flag value 
        /// from the QB by entering the default value queryString defined in 
        /// GetMandatoryVerifyQuickBaseQueryString() method
        /// </summary>
        private void MandatoryVerificationIsRequired()
        {
            // The setting changes only when this query succeeds and returns a record: verified "1"
            // stores "True", any other value "False". A failed query or an empty result keeps the
            // earlier value, which the caller has already defaulted to "False".
            string ecomQueryStr = GetMandatoryVerifyQuickBaseQueryString();

            XmlDocument VerifyXmlDoc = _QuickBaseAPI.DoQuickBaseQuery(ecomQueryStr, dataBaseId);
            string queryErrCode = VerifyXmlDoc.SelectSingleNode("qdbapi/errcode").InnerText;
            if (queryErrCode.Equals("0"))
            {

                XmlNode recordNode = VerifyXmlDoc.SelectSingleNode("qdbapi/record");
                if (recordNode!=null)
                {
                    string verified = VerifyXmlDoc.SelectSingleNode("qdbapi/record").SelectNodes("verified")[0].InnerText;
                    if (verified.Equals("1"))
                    {
                        _kvs["Ecommerce_SubScriberSettings"] = bool.TrueString;
                        return;
                    }
                    else
                    {
                        _kvs["Ecommerce_SubScriberSettings"] = bool.FalseString;
                    }
                }
            }  
        }

        /// <summary>
        /// Builds a qdbapi element with one field element per value, each carrying its fid,
        /// followed by a usertoken element. fieldTags and fieldValues are parallel arrays read by
        /// the same index, so any new value needs a matching tag at the same position.
        /// </summary>
        private XmlDocument GetAddNewRecordParameters()
        {
            string[] fieldTags = { "7", "8", "9", "10", "11" };

            // Field 10 receives the activation date as stored text, not the Unix milliseconds used
            // on the DataExchangerAPI path. Field 11 receives "True" or "False".
            string[] fieldValues = { _kvs["DataBaseInstanceId"], _kvs["Ecommerce_SubScriberId"], _kvs["Ecommerce_PlanName"], _kvs["Ecommerce_ActivationDate"], _kvs["Ecommerce_SubScriberSettings"] };
            XmlDocument XmlEditRecordResponse;
            XmlEditRecordResponse = new XmlDocument();
            XmlNode qdbapinode, fieldnode, temp1;
            XmlAttribute tempattr;

            qdbapinode = XmlEditRecordResponse.CreateElement("qdbapi");
            XmlEditRecordResponse.AppendChild(qdbapinode);

            for (int count = 0; count < fieldValues.Length; count++)
            {
                fieldnode = XmlEditRecordResponse.CreateElement("field");
                tempattr = XmlEditRecordResponse.CreateAttribute("fid");
                tempattr.Value = fieldTags[count];
                fieldnode.Attributes.Append(tempattr);
                // Setting InnerText escapes XML special characters, so stored values cannot break
                // the element structure.
                fieldnode.InnerText = fieldValues[count];
                qdbapinode.AppendChild(fieldnode);
            }
            temp1 = XmlEditRecordResponse.CreateElement("usertoken");
            temp1.InnerText = EcommerceSubScriberUserToken;
            qdbapinode.AppendChild(temp1);
            return XmlEditRecordResponse;
        }

        /// <summary>
        /// Same layout as GetAddNewRecordParameters, but it starts with a rid element naming the
        /// record to edit and has no field 11. An edit therefore never overwrites the remote
        /// verified value.
        /// </summary>
        private XmlDocument GetEditRecordParameters(string EditRecordrid)
        {
            string[] fieldTags = { "7", "8", "9", "10" };

            string[] fieldValues = { _kvs["DataBaseInstanceId"], _kvs["Ecommerce_SubScriberId"], _kvs["Ecommerce_PlanName"], _kvs["Ecommerce_ActivationDate"] };
            XmlDocument XmlEditRecordResponse;
            XmlEditRecordResponse = new XmlDocument();
            XmlNode qdbapinode, fieldnode, temp, temp1;
            XmlAttribute tempattr;

            qdbapinode = XmlEditRecordResponse.CreateElement("qdbapi");
            XmlEditRecordResponse.AppendChild(qdbapinode);
            temp = XmlEditRecordResponse.CreateElement("rid");
            temp.InnerText = EditRecordrid;
            qdbapinode.AppendChild(temp);
            for (int count = 0; count < fieldValues.Length; count++)
            {
                fieldnode = XmlEditRecordResponse.CreateElement("field");
                tempattr = XmlEditRecordResponse.CreateAttribute("fid");
                tempattr.Value = fieldTags[count];
                fieldnode.Attributes.Append(tempattr);
                fieldnode.InnerText = fieldValues[count];
                qdbapinode.AppendChild(fieldnode);
            }
            temp1 = XmlEditRecordResponse.CreateElement("usertoken");
            temp1.InnerText = EcommerceSubScriberUserToken;
            qdbapinode.AppendChild(temp1);
            return XmlEditRecordResponse;
        }

        /// <summary>
        /// Reads EcommerceStatusAPITriggerHour from the config of QBPOSShell.exe in the executing
        /// assembly's folder. The config is reopened on every tick, so an edited value takes effect
        /// at the next tick. A missing key gives 12; for example "6" gives 6, while "0" and "30"
        /// are both reset to 12.
        /// </summary>
        private double GetConfigEcommerceStatusAPITriggerHourValue()
        {
            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "QBPOSShell.exe"));
            String configHourString = config.AppSettings.Settings["EcommerceStatusAPITriggerHour"] != null ? config.AppSettings.Settings["EcommerceStatusAPITriggerHour"].Value : "12";

            double timeHour = 0;
            // A string that fails to parse leaves timeHour at 0, which the range check below
            // resets to 12. Parsing follows the current culture's number format.
            double.TryParse(configHourString, out timeHour);
            if (timeHour < 1 || timeHour > 24)
            {
                timeHour = 12;
                _logger.Inform("Ecommerce Status API config hour reset to : " + timeHour.ToString());
            }
            _logger.Inform("Ecommerce Status API config triggered hour is : " + timeHour.ToString());
            return timeHour;
        }
        /// <summary>
        /// Each tick decides whether today's check is due. If the last update was on an earlier day
        /// and the configured hour has passed, it runs UpdateEcommerceStatus. If the hour has not
        /// come yet, it sets the interval to reach that hour and returns. After a run, a success
        /// stamped today moves the next tick to tomorrow's hour; otherwise it retries hourly.
        /// </summary>
        private void CheckForTime_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                _logger.Inform("Ecommerce Status API Schedular :  checkForTime_Elapsed");
                double timeHour = GetConfigEcommerceStatusAPITriggerHourValue();
                // For example, hour 12 gives noon today. Hour 24 gives the next midnight, whose
                // TimeOfDay is zero, so the time comparison below is true at any time of day.
                DateTime scheduledRun = DateTime.Today.AddHours(timeHour);
                // ActivateEcommerce and GetStatusEcommerce write this value with
                // DateTime.Now.ToString(). A value Parse cannot read throws into the catch below,
                // and the interval stays unchanged.
                DateTime lastRunDate = DateTime.Parse(_kvs["Ecommerce_LastUpdatedDateTime"]);
                _logger.Debug("Ecommerce Status API last ran at :" + lastRunDate.Date.ToString());
                DateTime current = System.DateTime.Now;
                if (!current.Date.Equals(lastRunDate.Date))
                {
                    // Only times of day are compared. With hour 12, a tick at 14:00 runs the check
                    // and a tick at 09:30 waits.
                    if (current.TimeOfDay >= scheduledRun.TimeOfDay)
                    {
                        UpdateEcommerceStatus();
                        _logger.Inform("Ecommerce Status API : Successfully attempted.");
                    }
                    else
                    {
                        // For example, at 09:30 with hour 12 the interval becomes 2.5 hours
                        // (9,000,000 ms), so the next tick lands at noon.
                        TimeSpan ts = NextEcommerceStatusAPISchedularTimeSpan(scheduledRun);
                        _checkForTime.Interval = ts.TotalMilliseconds;
                        _logger.Debug("Ecommerce Status API  next call scheduled at :" + scheduledRun.Date.ToString());

                        _logger.Inform("Ecommerce Status API Schedular : Skipped");
                        return;
                    }
                }
                // Re-read here because UpdateEcommerceStatus may have just stamped today's time.
                DateTime LastUpdatedDateTime = DateTime.Parse(_kvs["Ecommerce_LastUpdatedDateTime"]);
                if (LastUpdatedDateTime.Date.Equals(current.Date))
                {
                    //Run next day
                    scheduledRun = scheduledRun.AddDays(1);
                    // For example, at 14:00 with hour 12 after a successful check, scheduledRun
                    // becomes noon tomorrow and the interval becomes 22 hours.
                    TimeSpan ts = NextEcommerceStatusAPISchedularTimeSpan(scheduledRun);
                    _checkForTime.Interval = ts.TotalMilliseconds;
                    _logger.Inform("Ecommerce Status API  next call scheduled at :" + scheduledRun.Date.ToString());
                }
                else
                {
                    // If the check failed or was skipped, LastUpdatedDateTime still holds an
                    // earlier day, so the timer falls back to hourly retries.
                    _checkForTime.Interval = 3600000;//run every hour try for the latest data to get the Ecommerce status
                    _logger.Inform("Ecommerce Status API doesn't have today updated date : " + LastUpdatedDateTime.ToString() + " so it will try to run for every 1 hour till to get the latest updated Ecommerce status");
                }

            }
            catch (Exception err)
            {
                _logger.Error("Ecommerce Status API call Scheduler Exception :" + err.Message);
            }
        }

        /// <summary>
        /// Both callers pass a time later than now, either today's hour not yet reached or
        /// tomorrow's. That keeps the result positive, as Timer.Interval requires.
        /// </summary>
        private TimeSpan NextEcommerceStatusAPISchedularTimeSpan(DateTime scheduledRun)
        {
            TimeSpan ts = scheduledRun - System.DateTime.Now;
            return ts;
        }

        /// <summary>
        /// This method checks whether if the portal access token time is expired or not
        /// </summary>
        /// <returns> returns true if it expired else false</returns>
        private bool IsAccessTokenTimeExpired()
        {
            // The token counts as expired when fewer than three minutes remain or the time has
            // already passed; for example, 2.5 minutes left gives true and 10 minutes gives false.
            // A missing or unreadable stored time makes DateTime.Parse throw to the caller.
            DateTime accessTokenValidTime = DateTime.Parse(_kvs["Ecommerce_AccessTokenValidDateTime"]);
            if ((accessTokenValidTime - DateTime.Now).TotalMinutes < 3)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Entry point for the timer and for any other caller. It requires internet, an activation
        /// flag of "True" and an EOL flag of "False". It refreshes the token when it is near expiry
        /// and then always runs GetStatusEcommerce, which sends the analytics gathered by both
        /// calls.
        /// </summary>
        public void UpdateEcommerceStatus()
        {
            _logger.Inform("Ecommerce : UpdateEcommerceStatus invoked, To get the current status from webgility");
            if (MiscUtils.IsConnectedToInternet())
            {
                string EcommerceActivation = !string.IsNullOrWhiteSpace(_kvs["Ecommerce_IsEnabled"]) ? _kvs["Ecommerce_IsEnabled"] : bool.FalseString;
                string EcommerceEOLFlag = !string.IsNullOrWhiteSpace(_kvs["EcommerceEOLKnownAppStatus"]) ? _kvs["EcommerceEOLKnownAppStatus"] : bool.FalseString;
                if (EcommerceActivation.Equals(bool.TrueString) && EcommerceEOLFlag.Equals(bool.FalseString))
                {
                    // The environment comes from application settings, so both calls below use the
                    // same host family.
                    WebEnvironment envrironment = QBPOSShell.Properties.Settings.Default.WebEnvironment;
                    if (IsAccessTokenTimeExpired())
                    {
                        _logger.Inform("UpdateEcommerceStatus : Ecommerce Access token, stored Access token time is expired so trying to get a new access token");
                        // The refresh must finish first, because GetStatusEcommerce reads
                        // Ecommerce_AccessToken from storage. If the refresh fails, the older
                        // token is sent.
                        GetAccessToken(envrironment);
                    }
                    else
                    {
                        _logger.Inform("UpdateEcommerceStatus : Ecommerce Access token, stored Access token time is not expired so using the same access token");
                    }

                    GetStatusEcommerce(envrironment);
                }
                else
                {
                    // Stops further ticks when the feature is off or at end of life.
                    // StartTimerToGetEcommerceStatus turns the timer back on at the next
                    // connection or activation if the flags allow.
                    _checkForTime.Enabled = false;
                    _logger.Inform("UpdateEcommerceStatus : It does not called the Ecommerce Status API, Reason is  EcommerceActivation :" + EcommerceActivation + ", EcommerceEOLFlag :"+ EcommerceEOLFlag);
                }
            }
            else
            {
                // Without a connection nothing is sent and LastUpdatedDateTime keeps its earlier
                // day, so CheckForTime_Elapsed keeps retrying hourly.
                _logger.Error("Ecommerce status API Error : Internet connectivity problem, Please check your internet connection");
            }
        }

    }
}
