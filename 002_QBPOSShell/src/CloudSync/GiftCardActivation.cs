/*
 * Looks up the gift card store id for the current realm by sending an authorized GET to a payment
 * account service and reading the reply. ActivateGift builds a reactive pipeline: for each realm
 * it gets the bound user, creates the request through CreateAccountRequest's chain down to
 * CreateUARequest, sends it with ProcessRequest, and turns each response into a
 * GiftCardActivationStatus with ParseGiftActivationResponse. Nothing is sent until the returned
 * observable is subscribed.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Net;
using System.IO;
using Autofac;
using Newtonsoft.Json;
using Intuit.LORVIVIO.WebStorage;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.WebStorage.Model;
using System.Threading.Tasks;
using System.Reactive;
using ZenvoVel.Logging;

namespace QBPOSShell.CloudSync
{
    /// <summary>
    /// Activation Status.
    /// </summary>
    public class GiftCardActivationStatus
    {
        /// <summary>
        /// Holds the HTTP status description, copied from every parsed response.
        /// </summary>
        public string httpMessage { get; set; }

        public System.Net.HttpStatusCode httpStatusCode { get; set; }

        /// <summary>
        /// Set only when a gift card entry has the status SUBSCRIBED; otherwise it stays null.
        /// </summary>
        public string giftStoreId { get; set; }

        /// <summary>
        /// Stays at the enum's default value when no branch of the parser sets it, for example on a
        /// non-OK response or when PaymentMethods is absent.
        /// </summary>
        public GiftCardActivationStatusCode giftCardActivationStatusCode { get; set; }
    }

    /// <summary>
    /// This is the entry point for Gift Card Activation.
    /// This call reaches out to the payment account service & retrieves the Gift Card Store Id.
    /// </summary>
    public static class GiftCardActivation
    {
        #region Private Variables

        /// <summary>
        /// One logger is shared by every method in this class.
        /// </summary>
        private static Logger _logger = new Logger("GiftCardActivation");

        #endregion

        public static IObservable<GiftCardActivationStatus> ActivateGift(IComponentContext context)
        {
            try
            {
                // A failed Resolve throws here and is logged by the catch below. Errors raised
                // later, while the pipeline runs, reach subscribers through OnError instead.
                var realmFlow = context.Resolve<RealmFlow>();
                var posRest = context.Resolve<POSRest>();
                GiftCardActivationStatus giftCardActivationStatus = new GiftCardActivationStatus();

                var keyValueStorage = context.Resolve<KeyValueStorage>();

                var uaResult
                    = realmFlow.Flow
                        .SelectMany(realm => posRest.GetBoundUserInfo(), (realm, user) =>
                                {
                                    return user;
                                }).UnauthorizedRestart();

                // Every user produces one account request with a one-minute timeout, with the
                // bearer token fetched (blocking) for that request, so a token renewed after an
                // unauthorized restart is used. The shared status variable is overwritten by each
                // parsed response and then emitted.
                return uaResult
                    .SelectMany(
                    user => user.CreateGiftActivateRequest(posRest.WebEnvironment, Task.Run(async () => await posRest.GetOAuth2BearerToken()).Result).ProcessRequest(TimeSpan.FromMinutes(1))
                    .Select(x => giftCardActivationStatus = x.ParseGiftActivationResponse()),
                    (user, uaResponse) => giftCardActivationStatus);
            }
            catch (System.Exception ex)
            {
                _logger.Error("Gift Card activation error - " + ex.Message);
                throw ex;
            }
        }

        #region Private Methods

        /// <summary>
        /// Chooses the base address from the web environment, adds the realm-scoped account path,
        /// and returns a GET request that has not been sent yet.
        /// </summary>
        private static WebRequest CreateUARequest(this User userInfo, WebEnvironment webEnv, string oAuth2BearerToken)
        {
            try
            {
                string endpoint = String.Empty;
                switch (webEnv)
                {
                    case WebEnvironment.Prodint:
                    case WebEnvironment.Sdecert:
                        endpoint = "https://paymentaccount-qal.api.example";
                        break;
                    case WebEnvironment.Vendelink:
                        endpoint = "https://paymentaccount-e2e.api.example";
                        break;
                    case WebEnvironment.Prf:
                        endpoint = "https://paymentaccount-prf.api.example";
                        break;
                    // Any environment not listed above, including ones added to the enum later,
                    // goes to the default address.
                    default:
                        endpoint = "https://paymentaccount.api.example";
                        break;
                }

                endpoint += $"/v2/accounts/{userInfo.CurrentRealmId}?id_type=realmId";

                // This setting applies to the whole process, so it affects every later connection
                // that goes through ServicePointManager, not just this request.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                HttpWebRequest request = WebRequest.Create(endpoint) as HttpWebRequest;
                request.Method = "GET";
                request.Referer = endpoint;

                _logger.Debug("GiftCardActivation URL - " + endpoint + " GET ");

                // The token is added unchanged, so any scheme prefix the server expects must
                // already be in the string.
                request.Headers.Add(HttpRequestHeader.Authorization, oAuth2BearerToken);

                // Each request gets a new GUID, which is logged so the request can be matched with
                // its log entries.
                string tId = Guid.NewGuid().ToString();
                request.Headers.Add("tid", tId);
                _logger.Debug("GiftCardActivation tid - " + tId);

                return request;
            }
            catch (Exception ex)
            {
                _logger.Error("Gift Card activation error - " + ex.Message);
                throw ex;
            }
        }

        private static WebRequest CreateGiftActivateRequest(this User userInfo, WebEnvironment webEnv, string oAuth2BearerToken)
        {
            return CreateUARequest(userInfo, webEnv, oAuth2BearerToken);
        }

        /// <summary>
        /// This public entry goes through the private extension to CreateUARequest, so outside
        /// callers get the same request that ActivateGift builds.
        /// </summary>
        public static WebRequest CreateAccountRequest(User userInfo, WebEnvironment webEnv, string oAuth2BearerToken)
        {
            return CreateGiftActivateRequest(userInfo, webEnv, oAuth2BearerToken);
        }

        private static GiftCardActivationStatus ParseGiftActivationResponse(this WebResponse response)
        {
            try
            {
                HttpWebResponse resp = (HttpWebResponse)response;
                GiftCardActivationStatus result = new GiftCardActivationStatus();
                result.httpStatusCode = resp.StatusCode;
                result.httpMessage = resp.StatusDescription;

                // Only a 200 response has its body read. For other statuses, only the status code
                // and description are returned.
                if (resp.StatusCode == HttpStatusCode.OK)
                {
                    var dataStream = new StreamReader(response.GetResponseStream());
                    string apiResponse = dataStream.ReadToEnd();
                    _logger.Debug("AMS API response - " + apiResponse);

                    dynamic data = JsonConvert.DeserializeObject(apiResponse);

                    if (data.PaymentMethods != null)
                    {
                        dynamic paymentMethods = data.PaymentMethods;

                        if (paymentMethods.GiftCards != null)
                        {
                            dynamic accountInfo = paymentMethods.GiftCards;
                            // If several entries are SUBSCRIBED, the last one wins. For example,
                            // if entries 0 and 2 are subscribed, the store id comes from entry 2.
                            for (int i = 0; i < accountInfo.Count; i++)
                            {
                                if (accountInfo[i].PaymentMethodStatus == "SUBSCRIBED")
                                {
                                    result.giftStoreId = accountInfo[i].storeId;
                                    result.giftCardActivationStatusCode = GiftCardActivationStatusCode.SubscribedGiftCardAccountFound;
                                }
                            }

                            // If the list has entries but none is subscribed, the result is
                            // AllGiftCardAccountsCancelled. An empty list leaves the status code
                            // at its default.
                            if (String.IsNullOrEmpty(result.giftStoreId) && accountInfo.Count > 0)
                            {
                                result.giftCardActivationStatusCode = GiftCardActivationStatusCode.AllGiftCardAccountsCancelled;
                            }
                        }
                        else
                        {
                            result.giftCardActivationStatusCode = GiftCardActivationStatusCode.NoGiftCardAccounts;
                        }
                    }
                }
                else
                {
                    _logger.Error("AMS API Error - " + resp.StatusCode + "    " + resp.StatusDescription);
                }

                return result;

            }
            catch (Exception ex)
            {
                _logger.Error("AMS API Error - " + ex.Message);
                throw ex;
            }
        }

        #endregion

        /// <summary>
        /// Wraps the Begin/End response calls as an observable that emits at most one response. If
        /// nothing arrives before the timeout, the sequence completes empty, so ActivateGift emits
        /// no status for that request.
        /// </summary>
        public static IObservable<WebResponse> ProcessRequest(this WebRequest wr, TimeSpan timeout)
        {
            return System.Reactive.Linq.Observable.FromAsyncPattern<WebResponse>(wr.BeginGetResponse, wr.EndGetResponse)()
                .Timeout(timeout, Observable.Empty<WebResponse>());
        }
    }
}
