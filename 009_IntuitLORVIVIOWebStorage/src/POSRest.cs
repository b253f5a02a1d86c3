/*
 * Wraps the web calls the POS client makes to the payments and identity services: OAuth1 consumer
 * activation and token exchange, the OAuth2 sign-in flow through an AuthorizationClient, realm
 * lookup with grant-based filtering, and paged create and query calls for POS entities. Most REST
 * clients are built fresh on each call from WebEnvironment. CustomUri or CustomOAuthUri, when set,
 * override the host, and most clients get an OAuth2 bearer header fetched synchronously from
 * AuthClient. OAuth1 state must be set up in order: SetActivation stores the consumer key and
 * secret, then SetAccessToken builds the authenticator and the signing processor.
 * MigrateTokenToAuth2 needs that processor to get an authorization code for
 * SignInWithAuthorizationCode. Outcomes callers must react to, such as a 401 reply, a failed
 * migration, a received code or an expired token, are pushed through Rx subjects rather than
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using DevDefined.OAuth.Consumer;
using DevDefined.OAuth.Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.WebStorage.Model;
using Intuit.LORVIVIO.WebStorage.Serializers;
using RestSharp;
using RestSharp.Authenticators;
using System.Web;
using RestSharp.Deserializers;
using RestSharp.Extensions;
using RestSharp.Serializers;
using ZenvoVel.Logging;
using Intuit.Spc.Authorization;
using System.Reactive.Subjects;
using System.Reactive;
using System.Reactive.Linq;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading.Tasks;
using Intuit.Spc.Authorization.Data;
using System.Collections;
using System.Configuration;
using System.Threading;

namespace Intuit.LORVIVIO.WebStorage
{
    /// <summary>
    /// Instances hold mutable session state: consumer keys, realm, user id and auth client. Each
    /// public call reads that state as it is at the moment of the call.
    /// </summary>
    public class POSRest
    {
        /// <summary>
        /// Application tokens for the OAuth1 consumer-creation call; AppToken picks one of these by
        /// WebEnvironment.
        /// </summary>
        private const string AppTokenDev = "YOUR_APP_TOKEN_DEV";
        private const string AppTokenPerf = "YOUR_APP_TOKEN_PERF";
        private const string AppTokenProd = "YOUR_APP_TOKEN_PROD";
        /// <summary>
        /// OAuth2 application tokens. OAuth2AppToken returns the pre-production one for QA, QA2,
        /// PTC and Perf, and the production one otherwise.
        /// </summary>
        private const string OAUTH2_PROD_APPTOKEN = "YOUR_OAUTH2_PROD_APP_TOKEN";
        private const string OAUTH2_PRE_PROD_APPTOKEN = "YOUR_OAUTH2_PRE_PROD_APP_TOKEN";
        /// <summary>
        /// Offering id sent in the OAuth1 login URL, in the grant lookup header and to the
        /// AuthorizationClient constructor.
        /// </summary>
        private const string OfferingId = "YOUR_OFFERING_ID";
        /// <summary>
        /// Offering id of the payments merchant-account grant; the payments filter drops realms
        /// whose grant for this offering is not ACTIVE.
        /// </summary>
        private const string IntuitPayment_OfferID = "INTUIT.SBG.PAYMENTS.MERCHANTACCOUNT";
        /// <summary>
        /// Consumer key and secret from Activate, stored by SetActivation. Every OAuth1 call
        /// dereferences it, so SetActivation must run first.
        /// </summary>
        private KeyAndSecret _consumerKS;
        /// <summary>
        /// OAuth1 authenticator for protected resources; whether it is set alone decides
        /// IsAuthenticated.
        /// </summary>
        private OAuth1Authenticator _authenticator;
        private readonly Logger _logger;
        private AuthorizationClient _authClient;
        /// <summary>
        /// Sign-in session lifetime in seconds, sent as x_expiration_seconds: 31104000 / 86400 =
        /// 360 days. OAuthTokensExpiration reads and writes it.
        /// </summary>
        private int _expirationSeconds = 31104000;

        /// <summary>
        /// Signs OAuth1 headers for MigrateTokenToAuth2. SetAccessToken sets it, and it is null
        /// whenever no valid access token is held.
        /// </summary>
        public OAuthWebRequestProcessor OAuthWebReqProcessor;

        public WebEnvironment WebEnvironment { get; set; }
        /// <summary>
        /// Timeout given to every RestClient built here. RestSharp reads it as milliseconds, so
        /// 20000 is 20 seconds. It is static, so a change affects all instances.
        /// </summary>
        public static int TimeoutValue = 20000;

        /// <summary>
        /// Resolves the XML and JSON serializers for each entity type used by the Post and Query
        /// methods.
        /// </summary>
        private readonly Container _container = new Container();
        /// <summary>
        /// Subjects behind the When* observables. Nothing here calls OnCompleted on them, so
        /// subscribers stay attached for the object's lifetime.
        /// </summary>
        private readonly Subject<Unit> _whenAuthFailure = new Subject<Unit>();
        private readonly Subject<Unit> _authCodeReceived = new Subject<Unit>();
        private readonly Subject<Unit> _migrationFailure = new Subject<Unit>();
        private readonly Subject<bool> _tokenExpired = new Subject<bool>();
        /// <summary>
        /// Holds the OAuth1 consumer and token keys that OAuthWebRequestProcessor signs with; it is
        /// reset together with the authenticator.
        /// </summary>
        private OAuthCredentials OAuthCreds = new OAuthCredentials();

        public POSRest()
        {
            _logger = new Logger(GetType());
                       // PVersion is set only when the POS executable is in the startup folder.
                       // Otherwise it keeps its earlier value, which is null if no instance has
                       // set it, because the property is static.
                       if (File.Exists(Application.StartupPath + @"\QBPOS.exe"))
            {
                try
                {
                    var version = FileVersionInfo.GetVersionInfo(Application.StartupPath + @"\QBPOS.exe");
                    // The product version, with spaces removed, is later sent as the
                    // intuit_appversion header by the JSON calls.
                    PVersion = version.ProductVersion.Replace(" ", string.Empty);
                }
                catch (Exception e)
                {
                    // A failed read still sets a value, so the header is sent as NA instead of
                    // staying unset.
                    PVersion = "NA";
                    _logger.Error("Failed to get the app version" + e.Message);
                }
            }            
        }

        /// <summary>
        /// Fires when any call that routes its errors through CommunicationError gets an HTTP 401.
        /// </summary>
        public IObservable<Unit> WhenAuthFailure
        {
            get { return _whenAuthFailure; }
        }

        public IObservable<Unit> WhenAuthCodeReceived
        {
            get { return _authCodeReceived; }
        }

        public IObservable<Unit> WhenMigrationFailure
        {
            get { return _migrationFailure; }
        }

        /// <summary>
        /// Fires on every IsPaymentsSignedIn call, with true when the user is not signed in.
        /// </summary>
        public IObservable<bool> WhenTokenExpired
        {
            get { return _tokenExpired; }
        }

        /// <summary>
        /// True once SetAccessToken has succeeded; it says nothing about OAuth2 sign-in.
        /// </summary>
        public bool IsAuthenticated
        {
            get { return _authenticator != null; }
        }
        /// <summary>
        /// Also requires a realm, because company-scoped URLs use RealmId as CompanyId.
        /// </summary>
        public bool IsConnected
        {
            get { return IsAuthenticated && !string.IsNullOrEmpty(RealmId); }
        }

        public string RealmId { get; set; }

        /// <summary>
        /// Requests a new OAuth1 consumer key and secret. The reply is form encoded. If ParseKeys
        /// marks it invalid, the raw reply text becomes the exception message and the observable
        /// errors.
        /// </summary>
        public IObservable<KeyAndSecret> Activate()
        {
            var restClient = OAuthClient();
            var restRequest = new RestRequest(string.Format("oauth/v1/create_consumer?appToken={0}", AppToken()), Method.GET);
            return restClient.ExecuteRx(restRequest).Select(x =>
                                               {
                                                   var response = ParseKeys(x, "oauth_consumer_key", "oauth_consumer_secret");
                                                   if (!response.IsInvalid()) return response;
                                                   throw new Exception(x);
                                               });
        }

        public string CustomUri { get; set; }

        public string CustomOAuthUri { get; set; }

        public string NativeRedirectUri { get { return "https://oauth2.vendor.example/nativeredirect/v1"; } }

        /// <summary>
        /// Builds an OAuth1 session and the browser sign-in URL. It calls the request-token
        /// endpoint synchronously, so it blocks and throws on network failure, and it needs
        /// SetActivation to have run. The request-token URL is passed as both the request and the
        /// authorize endpoint.
        /// </summary>
        public OAuthSession GetOAuthSessionAndLoginUrl(string oAuthCallback, string userId, bool isUserIdReadonly, out IToken requestToken,
            out string loginUrl)
        {
            var requestEndpoint = new Uri(new Uri(OAuthUrl()), "/oauth/v1/get_request_token");
            var consumerContext = new OAuthConsumerContext
            {
                ConsumerKey = _consumerKS.Key,
                ConsumerSecret = _consumerKS.Secret,
                SignatureMethod = "HMAC-SHA1"
            };
            var accessEndpoint = new Uri(new Uri(OAuthUrl()), "/oauth/v1/get_access_token");
            var oauthSession = new OAuthSession(consumerContext, requestEndpoint, requestEndpoint, accessEndpoint,
                                                new Uri(Uri.EscapeUriString(oAuthCallback)));
            requestToken = oauthSession.GetRequestToken();

            // A null user id becomes empty so that EscapeDataString does not throw; the login page
            // then gets an empty user name.
            if (string.IsNullOrEmpty(userId))
                userId = string.Empty;
            var loginBaseUrl = AccountsUrl() + "/plain-oauth-signin.html?offering_id={0}&username={1}&userid_readonly={2}" +
                               "&oauth_token={3}&x_expiration_seconds={4}&x_oauth_scope={5}";
            // Placeholders are filled in this order: offering id, escaped user id, read-only flag
            // as true or false, request token, lifetime in seconds, and the escaped callback as
            // the scope.
            loginUrl = string.Format(loginBaseUrl, OfferingId, Uri.EscapeDataString(userId), isUserIdReadonly ? "true" : "false",
                requestToken.Token, _expirationSeconds, Uri.EscapeUriString(oAuthCallback));
            return oauthSession;
        }

        /// <summary>
        /// Must be called before GetOAuthSessionAndLoginUrl, GetAccessToken or SetAccessToken,
        /// which all read the stored consumer key and secret.
        /// </summary>
        public void SetActivation(KeyAndSecret activation)
        {
            _consumerKS = activation;
        }

        /// <summary>
        /// Exchanges a user name and password for an OAuth1 token pair, using client authentication
        /// on top of the consumer keys.
        /// </summary>
        public IObservable<KeyAndSecret> GetAccessToken(string userName, string password)
        {
            var restClient = OAuthClient();
            var restRequest = new RestRequest("oauth/v1/get_access_token_by_intuit_credentials", Method.GET);
            restClient.Authenticator = OAuth1Authenticator.ForClientAuthentication(
                _consumerKS.Key, _consumerKS.Secret, userName, password);
            return restClient.ExecuteRx(restRequest)
                .Select(x =>
                            {
                                var response = ParseKeys(x, "oauth_token", "oauth_token_secret");
                                if (!response.IsInvalid()) return response;
                                // ParseKeys may leave Error empty; the full reply is then used as
                                // the message.
                                if (string.IsNullOrEmpty(response.Error)) response.Error = x;
                                // IsInvalidLogin is true only for the three codes for a wrong
                                // password, a refused user or a wrong login name, so callers can
                                // tell bad credentials apart from service faults.
                                throw new POSAuthException(response.Error)
                                          {
                                              IsInvalidLogin = response.Error == "xoauth_password"
                                                               || response.Error == "user_refused"
                                                               || response.Error == "xoauth_login_name"
                                          };
                            });
        }

        /// <summary>
        /// Installs or clears the OAuth1 credentials. A null argument, or any exception while
        /// building them, clears the authenticator, the keys and the request processor together, so
        /// they always agree.
        /// </summary>
        public void SetAccessToken(KeyAndSecret authentication)
        {
            if (authentication == null)
            {
                SetAuthenticator(null);
                OAuthCreds.ResetKeys();
                OAuthWebReqProcessor = null;
                return;
            }

            try
            {
                // Throws NullReferenceException when SetActivation has not run; the catch below
                // handles it.
                SetAuthenticator(OAuth1Authenticator.ForProtectedResource(
                                     _consumerKS.Key, _consumerKS.Secret, authentication.Key, authentication.Secret));
                OAuthCreds.SetOauthKeys(_consumerKS.Key, _consumerKS.Secret, authentication.Key, authentication.Secret);
                OAuthWebReqProcessor = new OAuthWebRequestProcessor(OAuthCreds);
            }
            catch (Exception)
            {
                SetAuthenticator(null);
                OAuthCreds.ResetKeys();
                OAuthWebReqProcessor = null;
            }
        }

        private void SetAuthenticator(OAuth1Authenticator authenticator)
        {
            _authenticator = authenticator;
        }

        /// <summary>
        /// Fetches the user over the gateway REST client. A 401 also raises WhenAuthFailure, and
        /// the error still reaches the subscriber.
        /// </summary>
        public IObservable<User> GetUserInfo()
        {
            var request = new RestRequest("user/v1/info");
            return RestClient().ExecuteRx<User>(request).Do(x => { }, CommunicationError);
        }

        /// <summary>
        /// Makes no network call. It emits one User that carries only the current RealmId, then
        /// completes. Each subscription reads RealmId at that moment.
        /// </summary>
        public IObservable<User> GetBoundUserInfo()
        {
            return Observable.Create<User>(O =>
                                                {
                                                    O.OnNext(new User { CurrentRealmId = RealmId });
                                                    O.OnCompleted();
                                                    return () => { };
                                                });
        }

        /// <summary>
        /// Same as the parameterless form, but the realm id comes from the argument, as its decimal
        /// string.
        /// </summary>
        public IObservable<User> GetBoundUserInfo(long realmId)
        {
            return Observable.Create<User>(O =>
                                                {
                                                    O.OnNext(new User { CurrentRealmId = realmId.ToString() });
                                                    O.OnCompleted();
                                                    return () => { };
                                                });
        }

        /// <summary>
        /// Derives the ticket locally from the bound user through MASTicket; no request is sent.
        /// </summary>
        public IObservable<string> GetSessionTicket()
        {
            return GetBoundUserInfo().Select(x => x.MASTicket());
        }

        /// <summary>
        /// Retrieves realms.
        /// </summary>
        public IObservable<Realms> GetRealms()
        {
            // An unknown user id is looked up first, and the request waits for it.
            if (string.IsNullOrEmpty(OIIUserId))
            {
                // Blocks the calling thread until the lookup finishes. If the lookup fails,
                // OIIUserId stays unset when it is put into the URL below.
                Task.Run(async () =>
                {
                    await GetOIIUserId();
                }).Wait();
            }
            var request = new RestSharp.RestRequest("v1/users/{userId}/bulk_lookup_realms");
            request.AddUrlSegment("userId", OIIUserId);

            // default realmidFilter ACTIVE's not working, so explicitly sending ALL.
            request.AddParameter("realmIdRealmFilter", "ALL");
            // Role types are sent as one comma-separated value.
            request.AddParameter("roleTypesRoleFilter", "QBN, OFFERING, FEATURE");
            // Blocks on the OAuth2 bearer token while the client is built. The body is parsed with
            // default Json.NET settings, not the camel-case resolver used for grants, and a 401
            // raises WhenAuthFailure.
            return AccountsRestClient().ExecuteRx(
                request).Do(
                    x =>
                    {
                    }, CommunicationError).Select(
                        response => JsonConvert.DeserializeObject<Realms>(response));
        }

        /// <summary>
        /// call RG service to get Grants of all the realms
        /// </summary>
        /// <param name="realmList"> list of realmids</param>
        /// <returns></returns>
        public RealmGrantResp GetListofRealmGrants(IList<Realm> realmList)
        {
            // Stays null for any non-OK reply or exception. ApplyGrantFiltersonRealms treats null
            // as leave the realm list untouched.
            RealmGrantResp grantResp = null;
            
            try
            {
                List<long> realmIdList = realmList.Select(x => x.Id).ToList();
                _logger.Debug("GetListofRealmGrants for grant bulk_lookup_realm_grants- " + String.Join(",", realmIdList));
                var request = new RestSharp.RestRequest("v1/realms/bulk_lookup_realm_grants", Method.POST);
                request.AddHeader("Accept", "application/json");
                request.AddHeader("content-type", "application/json");
                request.AddHeader("intuit_offeringId", OfferingId);
                request.RequestFormat = DataFormat.Json;
                // The body is {realmIds: [...], checkNonOAuthAuthorized: "false"}; the flag is
                // sent as a string, not a boolean.
                var reqObjStr = new { realmIds = realmIdList, checkNonOAuthAuthorized = "false" };
                request.AddParameter("application/json", JsonConvert.SerializeObject(reqObjStr), ParameterType.RequestBody);
                // A synchronous call, unlike the Rx methods. It blocks for up to TimeoutValue, and
                // a 401 here does not reach CommunicationError.
                var response = AccountsRestClient().Execute(request);
                if (response != null && response.StatusCode == HttpStatusCode.OK)
                {
                    _logger.Debug("GetListofRealmGrants web response RealmGrants content:" + response.Content);
                    grantResp = JsonConvert.DeserializeObject<RealmGrantResp>(response.Content, new JsonSerializerSettings
                    {
                        ContractResolver = new CamelCasePropertyNamesContractResolver()
                    });
                }
                else
                {
                    _logger.Debug("GetListofRealmGrants: response status " + (response != null ? response.StatusCode.ToString() : "null response "));
                }
            }
            catch (Exception ex)
            {
                _logger.Debug("GetListofRealmGrants Exception: " + ex.Message);
            }
           
            return grantResp;
        }

        /// <summary>
        /// API call to RG Service to GET all Payment subscribed companies
        /// apply filter on the realmlist, per intuitpayments active 
        /// if active realm grants found then remove other grants on the realm
        /// returns true if any realmgrant found with intuitpayments active
        /// </summary>
        /// <param name="realmList"></param>
        /// <param name="grantResponse"></param>
        /// <returns></returns>
        private bool ApplyFilterIntuitPaymentActive(ref IList<Realm> realmList,ref RealmGrantResp grantResponse)
        {
            bool isActiveGrantFound = false;
            // Removes every realm-grant entry in which some grant has the payments offering with a
            // status other than ACTIVE. Entries with no payments grant are kept. Example: realm 1
            // has payments ACTIVE, realm 2 has payments with another status, realm 3 has only
            // other offerings; realms 1 and 3 remain.
            grantResponse.RealmGrants.RemoveAll(
                x => (x.Grant.Exists(y => (y.OfferingId==IntuitPayment_OfferID & y.Status != "ACTIVE"))));
            if (grantResponse.RealmGrants.Count > 0)
            {
                // Keeps only realms whose Id appears among the remaining entries, compared as
                // strings. The ref parameter lets the caller see the new list.
                var temp = grantResponse.RealmGrants.Select(x => x.RealmId.ToString()).ToList();
                realmList = realmList.Where(x => temp.Exists(y => y.Equals(x.Id.ToString()))).ToList();
                isActiveGrantFound = true;
            }
            else
                realmList.Clear();
            _logger.Debug("ApplyFilterIntuitPaymentActive Intuitpayment Active RealmGrants count :" +
                          grantResponse.RealmGrants.Count.ToString()+ " and realm list  "+String.Join(",", grantResponse.RealmGrants.Select(x => x.RealmId).ToList()));
            return isActiveGrantFound;
        }

        /// <summary>
        /// apply other filters on RealmGrant
        /// they are only when show all paymentsaccounts flag = false
        /// </summary>
        /// <param name="realmList"></param>
        /// <param name="grantResponse"></param>
        private void ApplyFilterExcludeOtherGrants(ref IList<Realm> realmList, RealmGrantResp grantResponse)
        {
            // The WhiteListedGrantsForOII setting lists allowed grant combinations: groups
            // separated by | and offering ids within a group separated by commas. A missing or
            // blank setting leaves the list unchanged.
            string grantsConfig = ConfigurationManager.AppSettings.Get("WhiteListedGrantsForOII") ?? string.Empty;
            grantsConfig = string.IsNullOrWhiteSpace(grantsConfig) ? string.Empty : grantsConfig.Trim();
            _logger.Debug("ApplyFilterExcludeOtherGrants: List of realm grant status to display configuration:" + grantsConfig);
            if (string.IsNullOrWhiteSpace(grantsConfig))
            {
                return;
            }
            string[] grantfiltersArray = grantsConfig.Split('|');
            // Each group is upper-cased here, so offering ids in the grants must already be
            // upper-case to match.
            var grantfilterlist = grantfiltersArray.Select(x => x.Trim().ToUpper()).ToList();
            // Empty groups, such as one left by a trailing |, are dropped.
            grantfilterlist.RemoveAll(x => string.IsNullOrWhiteSpace(x.Trim()));
            if (grantfilterlist != null && grantfilterlist.Count > 0)
            {

                RealmGrantResp tempgrantResponse = new RealmGrantResp();
                tempgrantResponse.RealmGrants = new List<RealmGrant>();
                foreach (string filter in grantfilterlist)
                {
                    _logger.Debug("ApplyFilterExcludeOtherGrants filters:" + filter);
                    string[] temparr = filter.Split(',');
                    var grantfilters = temparr.Select(x => x.Trim()).ToList();
                    grantfilters.RemoveAll(x => string.IsNullOrWhiteSpace(x.Trim()));
                    if (grantfilters.Count > 0) {
                        // A realm entry matches a group when every grant's offering id is in the
                        // group and its grant count equals the group size. Example: group "A, B"
                        // gives [A, B]; grants {A, B} match, {A} does not (1 vs 2), {A, C} does
                        // not. An entry matching two groups is added twice, which is harmless
                        // because only membership is tested next.
                        tempgrantResponse.RealmGrants.AddRange(grantResponse.RealmGrants.Where(x => x.Grant.All(y => grantfilters.Contains(y.OfferingId)) &&
                                                                              x.Grant.Count == grantfilters.Count()));
                        _logger.Debug("ApplyFilterExcludeOtherGrants after filters applied: " + String.Join(",", tempgrantResponse.RealmGrants.Select(x => x.RealmId).ToList()));
                    }
                }
                // If no group matched, the list is emptied; otherwise only the matched realms
                // stay.
                if (tempgrantResponse.RealmGrants.Count > 0)
                {
                    var temp = tempgrantResponse.RealmGrants.Select(x => x.RealmId.ToString()).ToList();
                    realmList = realmList.Where(x => temp.Exists(y => y.Equals(x.Id.ToString()))).ToList();
                }
                else
                    realmList.Clear();
            }
        }

        /// <summary>
        /// set grant offeringids in realm object
        /// </summary>
        /// <param name="realmList"></param>
        /// <param name="grantResponse"></param>
        private void FillGrantFilterOffereingIDs(ref IList<Realm> realmList, RealmGrantResp grantResponse)
        {
            RealmGrant temprealmgrants;
            foreach (Realm realm in realmList)
            {
                // Single throws if a realm has no entry, or several entries, in grantResponse. The
                // exception ends ApplyGrantFiltersonRealms in its catch, with the list already
                // filtered.
                temprealmgrants = grantResponse.RealmGrants.Where(x => x.RealmId == realm.Id.ToString()).Single();
                // Stores the offering ids as one comma-separated string; grants A and B give
                // "A,B".
                realm.GrantOffereingIds = String.Join(",", temprealmgrants.Grant.Select(x => x.OfferingId).ToList());
            }
        }

        /// <summary>
        /// handler to filter behaviors based on RealmGrants from RG service 
        /// </summary>
        /// <param name="realmList"></param>
        /// <param name="showAllPaymentLinkedAccount">
        /// flag to set to whether exclude files set or not
        /// intuitpayments active filter will be applied in any case
        /// </param>
        public void ApplyGrantFiltersonRealms(
            ref IList<Realm> realmList, bool showAllPaymentLinkedAccount)
        {
            // Order matters. The payments filter runs first and ends the method when no realm is
            // active. The whitelist filter runs only when not showing all linked accounts.
            // Offering ids are filled last, on whichever realms remain. Exceptions are logged and
            // swallowed, so the list may be left partly filtered.
            _logger.Debug("ApplyGrantFiltersonRealms:start");

            try
            {
                //call RG Service  ,POST v1/realms/bulk_lookup_realm_grants 
                RealmGrantResp grantResponse = GetListofRealmGrants(realmList);
                // No grant data, including a failed lookup, leaves the realm list exactly as it
                // was passed in.
                if (grantResponse == null || grantResponse.RealmGrants == null || grantResponse.RealmGrants.Count == 0)
                {
                    return;
                }
                _logger.Debug("ApplyGrantFiltersonRealms apply filter Intuitpayment Active RealmGrants count :" +
                                grantResponse.RealmGrants.Count.ToString() + " and realm list  " + String.Join(",", grantResponse.RealmGrants.Select(x => x.RealmId).ToList()));
                // When this returns false, the payments filter has already cleared the list.
                if (!ApplyFilterIntuitPaymentActive(ref realmList, ref grantResponse))
                    return;

                if (!showAllPaymentLinkedAccount)
                {
                    ApplyFilterExcludeOtherGrants(ref realmList, grantResponse);
                }
                else
                {
                    _logger.Debug("ApplyGrantFiltersonRealms: " + grantResponse.RealmGrants.Count.ToString() +
                        "  Show All PaymentLinkedAccount=" + showAllPaymentLinkedAccount.ToString());

                }
                //fill other offereingids from grants
                FillGrantFilterOffereingIDs(ref realmList, grantResponse);
            }
            catch (Exception ex)
            {
                _logger.Debug("ApplyGrantFiltersonRealms Exception: " + ex.Message);
            }
            _logger.Debug("ApplyGrantFiltersonRealms:End");
        }

        /// <summary>
        /// Reads the signed-in user's profile from the accounts service with the OAuth2 bearer
        /// header; a 401 raises WhenAuthFailure.
        /// </summary>
        public IObservable<PaymentsUserInfo> GetPaymentsUserName()
        {
            var request = new RestSharp.RestRequest("v1/users/me");
            return AccountsRestClient().ExecuteRx(
                request).Do(
                    x => { }, CommunicationError).Select(
                        response => JsonConvert.DeserializeObject<PaymentsUserInfo>(response));
            }

        /// <summary>
        /// QA, QA2 and PTC share the development token, Perf has its own, and Prod and every other
        /// environment use the production token.
        /// </summary>
        private string AppToken()
        {
            switch (WebEnvironment)
            {
                case WebEnvironment.QA:
                case WebEnvironment.QA2:
                case WebEnvironment.PTC:
                    return AppTokenDev;
                case WebEnvironment.Perf:
                    return AppTokenPerf;
            }
            return AppTokenProd;
        }

        /// <summary>
        /// CustomOAuthUri, when set, takes precedence over WebEnvironment. QA, QA2 and PTC share
        /// one host; Perf and all other environments share another.
        /// </summary>
        private RestClient OAuthClient()
        {
            if (!string.IsNullOrEmpty(CustomOAuthUri)) return new RestClient(CustomOAuthUri);
            switch (WebEnvironment)
            {
                case WebEnvironment.QA:
                case WebEnvironment.QA2:
                case WebEnvironment.PTC:
                    return new RestClient("https://idfede2e2web.vendor.example");
                case WebEnvironment.Perf:
                    return new RestClient("https://oauth.vendor.example");
            }
            return new RestClient("https://oauth.vendor.example");
        }

        /// <summary>
        /// Same mapping as OAuthClient, returned as a string for building OAuth1 endpoint URIs.
        /// </summary>
        private string OAuthUrl()
        {
            if (!string.IsNullOrEmpty(CustomOAuthUri)) return CustomOAuthUri;
            switch (WebEnvironment)
            {
                case WebEnvironment.QA:
                case WebEnvironment.QA2:
                case WebEnvironment.PTC:
                    return "https://idfede2e2web.vendor.example";
                case WebEnvironment.Perf:
                    return "https://oauth.vendor.example";
            }
            return "https://oauth.vendor.example";
        }

        /// <summary>
        /// The subdomain is accounts plus AccountsEnvString. Every listed pre-production
        /// environment shares one host, and Prod or any other environment uses the bare name.
        /// </summary>
        public string AccountsUrl()
        {
            return "https://accounts" + AccountsEnvString() + ".vendor.example";
        }

        public string AccountsEnvString()
        {
            switch (WebEnvironment)
            {
                case WebEnvironment.QA:
                    return "-e2e";
                case WebEnvironment.QA2:
                    return "-e2e";
                case WebEnvironment.PTC:
                    return "-e2e";
                case WebEnvironment.Perf:
                    return "-e2e";
            }
            return "";
        }

        /// <summary>
        /// Parses a form-encoded OAuth1 reply. If oauth_problem is present, it returns an empty key
        /// and secret with an Error: the problem itself when it is user_refused, else the rejected
        /// parameter names, else the whole reply. Otherwise it returns the two named values, null
        /// where a value is absent.
        /// </summary>
        private static KeyAndSecret ParseKeys(string response, string name1, string name2)
        {
            var reply = HttpUtility.ParseQueryString(response);
            var problem = reply["oauth_problem"];
            if (!string.IsNullOrEmpty(problem))
            {
                var rejected = reply["oauth_parameters_rejected"];
                var error = problem == "user_refused"
                                ? problem
                                : (string.IsNullOrEmpty(rejected) ? response : rejected);
                return new KeyAndSecret("", "") { Error = error };
            }
            return new KeyAndSecret(reply[name1], reply[name2]);
        }

        /// <summary>
        /// Same environment mapping as RestClient, but for the mobile payment path used for sales
        /// receipts. An environment outside the listed cases throws ArgumentOutOfRangeException.
        /// </summary>
        public RestClient RestClientForReceipt()
        {
            string baseUrl;
            switch (WebEnvironment)
            {
                case WebEnvironment.QA:
                case WebEnvironment.QA2:
                    baseUrl = "https://qal.api.vendor.example/gopayment/gpservices/payment/mobile";
                    break;
                case WebEnvironment.PTC:
                    baseUrl = "https://e2e.api.vendor.example/gopayment/gpservices/payment/mobile";
                    break;
                case WebEnvironment.Perf:
                    baseUrl = "https://prf.api.vendor.example/gopayment/gpservices/payment/mobile";
                    break;
                case WebEnvironment.Prod:
                    baseUrl = "https://api.vendor.example/gopayment/gpservices/payment/mobile";
                    break;
                case WebEnvironment.STGQ:
                    baseUrl = "https://api.vendor.example/gopayment/stgq/gpservices/payment/mobile";
                    break;
                case WebEnvironment.STGV:
                    baseUrl = "https://api.vendor.example/gopayment/stgv/gpservices/payment/mobile";
                    break;
                case WebEnvironment.STGF:
                    baseUrl = "https://api.vendor.example/gopayment/stgf/gpservices/payment/mobile";
                    break;
                case WebEnvironment.STGL:
                    baseUrl = "https://api.vendor.example/gopayment/stgl/gpservices/payment/mobile";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // CustomUri replaces the scheme and host but keeps the environment's path, so the
            // custom host must serve that path.
            if (!string.IsNullOrEmpty(CustomUri)) baseUrl = CustomUri + new Uri(baseUrl).AbsolutePath;

            var client = new RestClient(baseUrl) { Timeout = TimeoutValue };
            // Blocks on the OAuth2 bearer token. When the user is not signed in, the header is
            // sent with an empty value.
            client.AddDefaultHeader(HttpRequestHeader.Authorization.ToString(), Task.Run(async () => { return await GetOAuth2BearerToken(); }).Result);
            return client;
        }

        /// <summary>
        /// Base client for the POS gateway API, used by the entity Post and Query methods. Each
        /// call builds a new client and fetches a fresh bearer token.
        /// </summary>
        public RestClient RestClient()
        {
            string baseUrl;
            switch (WebEnvironment)
            {
                case WebEnvironment.QA:
                case WebEnvironment.QA2:
                    baseUrl = "https://qal.api.vendor.example/gopayment/gpservices/pos";
                    break;
                case WebEnvironment.PTC:
                    baseUrl = "https://e2e.api.vendor.example/gopayment/gpservices/pos";
                    break;
                case WebEnvironment.Perf:
                    baseUrl = "https://prf.api.vendor.example/gopayment/gpservices/pos";
                    break;
                case WebEnvironment.Prod:
                    baseUrl = "https://api.vendor.example/gopayment/gpservices/pos";
                    break;
                case WebEnvironment.STGQ:
                    baseUrl = "https://api.vendor.example/gopayment/stgq/gpservices/pos";
                    break;
                case WebEnvironment.STGV:
                    baseUrl = "https://api.vendor.example/gopayment/stgv/gpservices/pos";
                    break;
                case WebEnvironment.STGF:
                    baseUrl = "https://api.vendor.example/gopayment/stgf/gpservices/pos";
                    break;
                case WebEnvironment.STGL:
                    baseUrl = "https://api.vendor.example/gopayment/stgl/gpservices/pos";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            if (!string.IsNullOrEmpty(CustomUri)) baseUrl = CustomUri + new Uri(baseUrl).AbsolutePath;

            var client = new RestClient(baseUrl) {Timeout = TimeoutValue};
            client.AddDefaultHeader(HttpRequestHeader.Authorization.ToString(), Task.Run(async () => { return await GetOAuth2BearerToken(); }).Result);
            return client;
        }

        /// <summary>
        /// Fills the EntityName and CompanyId placeholders; CompanyId is read from RealmId when the
        /// request is built.
        /// </summary>
        private RestRequest NewRequest(Method method, string entityName, string resource)
        {
            var request = new RestRequest(resource, method);
            request.AddUrlSegment("EntityName", entityName);
            request.AddUrlSegment("CompanyId", RealmId);
            return request;
        }

        /// <summary>
        /// Creates or updates one entity with the XML serializer for T. When Id has a value it is
        /// appended, so Id 42 gives {EntityName}/v1/{CompanyId}/42; otherwise the bare collection
        /// path is used.
        /// </summary>
        public IObservable<T> PostAsync<T>(T content) where T : POSEntity, new()
        {
            var serializer = _container.Resolve<IPOSSerializer<T>>();
            var template = "{EntityName}/v1/{CompanyId}";
            if (content.Id.HasValue)
            {
                template += "/" + content.Id;
            }
            var request = NewRequest(Method.POST, serializer.ResourceName, template);
            request.XmlSerializer = serializer;
            request.AddBody(content);
            return RestClient().ExecuteRx<T>(request);
        }

        /// <summary>
        /// Posts a whole collection to the plural resource and reads the reply as generic CdmObject
        /// entries.
        /// </summary>
        public IObservable<POSCollections<CdmObject>> PostAsync<T>(POSCollections<T> content)
            where T : POSEntity
        {
            var serializer = _container.Resolve<IPOSSerializer<T>>();
            var request = NewRequest(Method.POST, serializer.ResourceNamePlural, "{EntityName}/v1/{CompanyId}");
            request.XmlSerializer = serializer;
            request.AddBody(content);
            return RestClient().ExecuteRx<POSCollections<CdmObject>>(request);
        }

        /// <summary>
        /// Despite its name, sends the collection as a JSON body with PUT on the v2 path, and
        /// parses the reply with the registered CdmObject JSON deserializer.
        /// </summary>
        public IObservable<POSCollections<CdmObject>> PostAsyncWithJson<T>(POSCollections<T> content)
          where T : POSEntity
        {
            var serializer = _container.Resolve<IJsonSerializer<T>>();
            var deserializer = _container.Resolve<IJsonDeserializer<CdmObject>>();
            var request = NewRequest(Method.PUT, serializer.ResourceNamePlural, "{EntityName}/v2/{CompanyId}");
            var client = RestClient();
            // Default headers go on this client only, which works because RestClient returns a new
            // client on every call.
            client.AddDefaultHeader("intuit_appversion", PVersion);
            client.AddDefaultHeader("Accept", "application/json");
            client.AddDefaultHeader("Content-Type", "application/json");
            client.AddHandler("application/json", deserializer);
            request.RequestFormat = DataFormat.Json;
            request.AddParameter("application/json", serializer.Serialize(content), ParameterType.RequestBody);
            return client.ExecuteRx<POSCollections<CdmObject>>(request);
        }


        /// <summary>
        /// Reads all pages of 100 items in order. Repeat resubscribes to the deferred request, and
        /// pageNum advances after each reply. TakeWhileInclusive stops after the first short or
        /// null page, still emitting it. Example: 250 items take pages 1, 2 and 3, holding 100, 100
        /// and 50. Exactly 200 items need a third, empty page to stop.
        /// </summary>
        public IObservable<T> QueryAsync<T>(Dictionary<string, string> parameters = null) where T : POSEntity, new()
        {
            var serializer = _container.Resolve<IPOSSerializer<T>>();
            var client = RestClient();

            // Captured by the closure, so a second subscription to the returned observable
            // continues from the page already reached.
            var pageNum = 1;
            Func<int, RestRequest> getRequest = pageNumber =>
            {
                var request = NewRequest(Method.GET, serializer.ResourceNamePlural, "{EntityName}/v1/{CompanyId}");
                if (parameters != null) parameters.ForEach(p => request.AddParameter(p.Key, p.Value));
                request.AddParameter("PageNumber", pageNumber.ToString());
                request.AddParameter("PageSize", 100.ToString());
                return request;
            };

            // An error ends the sequence; a 401 also raises WhenAuthFailure.
            return Observable.Repeat(Observable.Defer(() => client.ExecuteRx<QueryResponce<T>>(getRequest(pageNum))
                                                                            .Do(x => pageNum++, CommunicationError)))
                        .TakeWhileInclusive(x => x.CdmCollections != null && x.CdmCollections.Count == 100)
                        .SelectMany(x => x.CdmCollections ?? Enumerable.Empty<T>());
        }

        /// <summary>
        /// Sales receipts use the receipt client and the v2/{CompanyId}/{EntityName} order; item
        /// images use a page size of 20 instead of 100. The offset sent is offset * max, so the
        /// first request asks for offset 0.
        /// </summary>
        public IObservable<T> QueryAsyncWithJson<T>(Dictionary<string, string> parameters = null) where T : POSEntity, new()
        {
            RestClient client;
            var resource = "{EntityName}/v2/{CompanyId}";
            var jsonDeSerializer = _container.Resolve<IJsonDeserializer<T>>();
            if (jsonDeSerializer.GetType() == typeof(SalesReceiptDeserializer))
            {
                client = RestClientForReceipt();
                resource = "v2/{CompanyId}/{EntityName}";
            }
            else
            {
                client = RestClient();
            }
            client.AddDefaultHeader("intuit_appversion", PVersion);
            client.AddDefaultHeader("Accept", "application/json");
            client.AddDefaultHeader("Content-Type", "application/json");
            client.AddHandler("application/json", jsonDeSerializer);

            var max = 100;
            var offset = 0;
            if (jsonDeSerializer.GetType() == typeof(ItemImageDeserializer))
            {
                max = 20;
            }

            Func<int, RestRequest> getRequest = pageNumber =>
            {
                var request = NewRequest(Method.GET, jsonDeSerializer.ResourceName, resource);
                if (parameters != null) parameters.ForEach(p => request.AddParameter(p.Key, p.Value));
                request.AddParameter("offset", (offset * max).ToString());
                request.AddParameter("max", max.ToString());
                return request;
            };

            // Makes a single request; Defer delays it until subscription, and a null reply yields
            // no items.
            return
                Observable.Defer(() => client.ExecuteRx<POSCollections<T>>(getRequest(offset)).Do(x => offset++, CommunicationError))
                           .SelectMany(x => x ?? Enumerable.Empty<T>())
                ;
        }

        /// <summary>
        /// Fetches one sales receipt by id and blocks until the first reply arrives. It returns
        /// null if the sequence ends empty, and an error is thrown to the caller.
        /// </summary>
        public POSCollections<SalesReceipt> QueryAsyncForReceiptWithJson<T>(string receiptId)
        {
            RestClient client;
            var resource = "v2/{CompanyId}/{EntityName}/{Id}";
            var jsonDeSerializer = _container.Resolve<IJsonDeserializer<SalesReceipt>>();
            client = RestClientForReceipt();
            client.AddDefaultHeader("intuit_appversion", PVersion);
            client.AddDefaultHeader("Accept", "application/json");
            client.AddDefaultHeader("Content-Type", "application/json");
            client.AddHandler("application/json", jsonDeSerializer);
            Func<RestRequest> getRequest = () =>
            {
                var request = NewRequest(Method.GET, jsonDeSerializer.ResourceName, resource);
                request.AddUrlSegment("Id", receiptId);
                return request;
            };

            return
                client.ExecuteRx<POSCollections<SalesReceipt>>((getRequest())).FirstOrDefault();
        }

        /// <summary>
        /// Used as the error handler in Do, so it only reports and the error still reaches the
        /// subscriber. Only a POSRestException with a 401 status raises WhenAuthFailure.
        /// </summary>
        private void CommunicationError(Exception exception)
        {
            var restException = exception as POSRestException;
            if (restException != null && restException.Code == HttpStatusCode.Unauthorized)
                _whenAuthFailure.OnNext(new Unit());
        }

        /// <summary>
        /// Adds ModifyDateMin as UTC in the yyyy-MM-ddTHH:mm:ss pattern followed by -0000. It
        /// writes into the caller's dictionary, and Add throws if that key is already present.
        /// </summary>
        public IObservable<T> QueryAsync<T>(DateTime timeMarker, Dictionary<string, string> parameters = null) where T : POSEntity, new()
        {
            var query = parameters ?? new Dictionary<string, string>();
            query.Add("ModifyDateMin", timeMarker.ToUniversalTime().ToString("s") + "-0000");
            return QueryAsync<T>(query);
        }

        /// <summary>
        /// JSON counterpart of the time-marker query, with the same effect on the caller's
        /// dictionary.
        /// </summary>
        public IObservable<T> QueryAsyncWithJson<T>(DateTime timeMarker, Dictionary<string, string> parameters = null) where T : POSEntity, new()
        {
            var query = parameters ?? new Dictionary<string, string>();
            query.Add("ModifyDateMin", timeMarker.ToUniversalTime().ToString("s") + "-0000");
            return QueryAsyncWithJson<T>(query);
        }

        #region OAuth2.0 relevant methods

        /// <summary>
        /// Sets the environment to the right platform URL which will help in resolving the appropriate auth2.0 entities to use  for ClientID & REST URL calls
        /// </summary>
        /// <returns></returns>
        private string OAuth2URL()
        {
            // CustomOAuthUri overrides every environment; unlisted environments get the production
            // host.
            if (!string.IsNullOrEmpty(CustomOAuthUri)) return CustomOAuthUri;
            switch (WebEnvironment)
            {
                case WebEnvironment.QA:
                case WebEnvironment.QA2:
                    return "https://oauth-qal.platform.vendor.example";
                case WebEnvironment.PTC:
                    return "https://oauth-e2e.platform.vendor.example";
                case WebEnvironment.Perf:
                    return "https://oauth-prf.platform.vendor.example";
                default:
                    return "https://oauth.platform.vendor.example";
            }
        }

        /// <summary>
        /// Sets the environment to the right platform URL which will help in resolving the appropriate auth2.0 entities to use  for ClientID & REST URL calls
        /// </summary>
        /// <returns></returns>
        private string OAuth2AccountsURL()
        {
            // Same override rule as OAuth2URL; this base URL is used by AccountsRestClient.
            if (!string.IsNullOrEmpty(CustomOAuthUri)) return CustomOAuthUri;
            switch (WebEnvironment)
            {
                case WebEnvironment.QA:
                case WebEnvironment.QA2:
                    return "https://accounts-qal.platform.vendor.example";
                case WebEnvironment.PTC:
                    return "https://accounts-e2e.platform.vendor.example";
                case WebEnvironment.Perf:
                    return "https://accounts-prf.platform.vendor.example";
                default:
                    return "https://accounts.platform.vendor.example";
            }
        }

        /// <summary>
        /// Returns an AppToken based on the environment
        /// </summary>
        /// <returns></returns>
        private string OAuth2AppToken()
        {
            switch (WebEnvironment)
            {
                case WebEnvironment.QA:
                case WebEnvironment.QA2:
                case WebEnvironment.PTC:
                case WebEnvironment.Perf:
                    return OAUTH2_PRE_PROD_APPTOKEN;
                default:
                    return OAUTH2_PROD_APPTOKEN;
            }
        }

        /// <summary>
        /// Sets the environment for the auth Client
        /// </summary>
        /// <returns></returns>
        private IdentityEnvironment GetIdentityEnvironment()
        {
            // QA, QA2 and PTC map to Sandbox, Perf to Development, and all others to Production.
            switch (WebEnvironment)
            {
                case WebEnvironment.QA:
                case WebEnvironment.QA2:
                case WebEnvironment.PTC:
                    return IdentityEnvironment.Sandbox;
                case WebEnvironment.Perf:
                    return IdentityEnvironment.Development;
                default:
                    return IdentityEnvironment.Production;
            }
        }

        /// <summary>
        /// REST Client for building out use cases to Accounts (Open Identity) Services
        /// </summary>
        /// <returns></returns>
        public RestClient AccountsRestClient()
        {
            _logger.Debug("Initializing REST Client with OAuth2 accounts URL with timeout :" + TimeoutValue);

            // Each call builds a new client and blocks on the bearer token, so calling it while
            // signed out sends an empty Authorization value.
            var client = new RestClient(OAuth2AccountsURL()) { Timeout = TimeoutValue };
            client.AddDefaultHeader(HttpRequestHeader.Authorization.ToString(), Task.Run(async () => { return await GetOAuth2BearerToken(); }).Result);
            return client;
        }

        /// <summary>
        /// Initializes the client with specific configuration required for an integration workflow with OAuth2           
        /// </summary>
        public async Task<bool> InitializeAuthClient()
        {
            // Builds the AuthorizationClient and fetches its client id. The identity slot is
            // user-company-realm-login, with the login left out when no realm is set: user u,
            // company c and no realm give u-c--. Returns false on any exception, leaving ClientID
            // unchanged.
            var result = false;
            try
            {
                _logger.Debug("Initializing the AuthClient...");

                // Assigned before the first await, so the AuthClient getter sees it as soon as
                // this method has been called.
                AuthClient = new AuthorizationClient(DataStorageScope.User, GetIdentityEnvironment(), OAuth2AppToken(), OfferingId,
                    POSUserNameForPayments + "-" + POSCompanyName + "-" + RealmId + "-" + (string.IsNullOrEmpty(RealmId) ? string.Empty : PaymentsWebLogin));
                ClientID = await Task.Run(() => AuthClient.GetClientIdAsync());
                result = true;
            }
            catch (AuthorizationException authException)
            {
                _logger.Error("AuthClient Initialization failed with authException: " + authException.Message);
                result = false;
            }
            catch (Exception e)
            {
                _logger.Error("AuthClient Initialization failed with Exception: " + e.Message);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Obtains a migration token used to migrate from OAuth1.0 to OAuth2.0
        /// </summary>
        /// <returns>The migration response, or null if the request could not be created. Errors are also logged to the standard logs</returns>
        public IObservable<string> MigrateTokenToAuth2()
        {
            // Requests an OAuth2 authorization code using the OAuth1 token. SetAccessToken must
            // have succeeded so that OAuthWebReqProcessor exists. Otherwise the catch reports a
            // migration failure and null is returned.
            try
            {
                var client = new RestClient(OAuth2URL()) { Timeout = TimeoutValue };
                var request = new RestRequest("oauth2/v1/tokens/migrate", Method.POST);
                // The URI is taken before the form parameters are added, so the signature covers
                // only the endpoint.
                var uri = client.BuildUri(request).AbsoluteUri;

                request.AddParameter("client_id", ClientID);
                request.AddParameter("redirect_uri", NativeRedirectUri);

                //OAuth1 signed header to allow migration request to the platform
                request.AddHeader(HttpRequestHeader.Authorization.ToString(),
                    OAuthWebReqProcessor.GenerateOAuthHeader(uri, Method.POST.ToString()));

                return client.ExecuteRx(request).Do(x =>
                {
                }, e =>
                {
                    _logger.Error("Migration request failed with exception :" + e.Message);
                    _migrationFailure.OnNext(new Unit());
                }).Select(response => {
                    // A reply with no code or an empty one counts as a failure. A code that is
                    // present is stored for SignInWithAuthorizationCode and announced on
                    // WhenAuthCodeReceived.
                    AuthorizationCode = JsonConvert.DeserializeObject<MigrationResponse>(response).code;
                    if (!string.IsNullOrEmpty(AuthorizationCode))
                    {
                        _logger.Debug("Obtained the authorization code");
                        _authCodeReceived.OnNext(new Unit());
                    }
                    else
                    {
                        _logger.Debug("Could not get the authorization code. Marking migration as failed");
                        _migrationFailure.OnNext(new Unit());
                    }

                    return response;
                });
            }
            catch (Exception e)
            {
                _logger.Error("Migration request failed with exception: " + e.Message);
                _migrationFailure.OnNext(new Unit());
            }
            return null;
        }

        /// <summary>
        /// Sign-in with Authorization code for an OAuth2.0 integration with Payments
        /// </summary>
        /// <returns>A flag to indicate if the Sign-In succeeded</returns>
        public async Task<bool> SignInWithAuthorizationCode()
        {
            // Uses AuthorizationCode from MigrateTokenToAuth2. Success is set as soon as sign-in
            // returns. The user-id refresh after it cannot make the method return false, because
            // GetUserInformation catches its own errors.
            var signInSuccessfull = false;

            try
            {
                _logger.Debug("Trying to Sign-In with authorization code...");
                await Task.Run(async () =>
                {
                    await AuthClient.SignInWithAuthorizationCodeAsync(
                        AuthorizationCode, new Uri(NativeRedirectUri));
                });

                //Sign-In succeeded. Get a flag int he affirmative
                signInSuccessfull = true;

                //Checkpoint to ensure local OII slot is always in sync with the auth slot and get the OII relevant details.
                await GetOIIUserId();
            }
            catch (Exception e)
            {
                _logger.Error("Sign-in with authorization code failed with exception: " + e.Message);
                signInSuccessfull = false;
            }
            return signInSuccessfull;
        }

        /// <summary>
        /// Sign-in with Web Authorization response for an OAuth2.0 integration with Payments
        /// </summary>
        /// <returns>A flag to indicate if the Sign-In succeeded</returns>
        public async Task<bool> SignInWithWebAuthorizationResponse(Uri uri)
        {
            // Returns false when AuthClient is null. Success is judged by a fresh
            // CheckAuthorizationAsync, not by the sign-in result, which is never read.
            var signInSuccessfull = false;

            try
            {
                SignInResult signInResult;
                CheckAuthorizationResult checkAuthstate;
                if (AuthClient != null)
                {
                    _logger.Debug("Trying to Sign-In with web authorization response...");
                    await Task.Run(async () =>
                    {
                        signInResult = await AuthClient.SignInWithWebAuthorizationResponseAsync(uri);
                    });

                    checkAuthstate = await Task.Run(() => AuthClient.CheckAuthorizationAsync());

                    if (checkAuthstate.AuthorizationState == AuthorizationState.SignedIn)
                    {
                        _logger.Debug("User authorization state is: SignedIn");
                        signInSuccessfull = true;

                        //Checkpoint to ensure local OII slot is always in sync with the auth slot and get the OII relevant details.
                        await GetOIIUserId();
                    }
                    else
                    {
                        _logger.Debug("User authorization state is: SignedOut");
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error("Sign-in with web authorization response failed with exception: " + e.Message);
                signInSuccessfull = false;
            }
            return signInSuccessfull;
        }

        /// <summary>
        /// Gets the User Information
        /// </summary>
        /// <returns></returns>
        public async Task<UserInfoResponse> GetUserInformation()
        {
            // Null both when signed out and on any error, so callers cannot tell the two apart.
            UserInfoResponse authUserInfo = null;
            try
            {
                var result = await Task.Run(() => AuthClient.CheckAuthorizationAsync());

                if (result.AuthorizationState == AuthorizationState.SignedIn)
                {
                    _logger.Debug("User authorization state is: SignedIn");

                    await Task.Run(async () =>
                    {
                    authUserInfo = await AuthClient.RetrieveUserInfoAsync();
                    });
                    
                }
                else
                {
                    _logger.Debug("User authorization state is: SignedOut");
                }
            }
            catch (Exception e)
            {
                _logger.Error("Retrieval of UserInfo failed with exception: " + e.Message);
            }
            return authUserInfo;
        }

        /// <summary>
        /// Initializes the Client and gets the OIIUserId for the active user
        /// </summary>
        /// <returns></returns>
        public async Task GetOIIUserId()
        {
            // A null result keeps the previous OIIUserId.
            var result = await GetUserInformation();

            if (result != null)
            {
                OIIUserId = result.UserId;
            }
        }

        /// <summary>
        /// Sign-Out the user.
        /// </summary>
        public async Task SignOut()
        {
            // Errors are logged, not thrown.
            _logger.Debug("Trying to Sign-Out user...");
            try
            {
                await Task.Run(async () =>
                {
                    await AuthClient.SignOutAsync();
                });
            }
            catch (Exception e)
            {
                _logger.Error("User Sign-out operation failed with exception: " + e.Message);
            }
        }

        /// <summary>
        /// Signs out the user and deletes the authentication session data
        /// </summary>
        public async Task DeleteAuthSessionData()
        {
            // Signs out first, and a failure there is only logged, so deletion still runs. Errors
            // from deletion propagate to the caller.
            await SignOut();
            await Task.Run(async () =>
            {
                await AuthClient.DeleteAllDataAsync();
            });
        }

        /// <summary>
        /// Gets the OAuth2.0 login URL containing the url and the token used for generating the welcome page on Payments
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetOAuth2LoginUrl(string userId, bool isUserIdReadonly)
        {
            // Returns the sign-in URL with its query fully unescaped, or an empty string on any
            // error. A null userId makes EscapeDataString throw, so it also yields an empty
            // string. The read-only flag is true only when requested and userId is not empty.
            var result = string.Empty;
            Uri loginUri;
            NameValueCollection queryParameters = null;


            try
            {
                _logger.Debug("Trying to fetch OAuth2Login URI");
                queryParameters = new NameValueCollection
                {
                    {"username", Uri.EscapeDataString(userId)},
                    {"userid_readonly", isUserIdReadonly && !string.IsNullOrEmpty(userId) ? "true" : "false"},
                    {"x_expiration_seconds", _expirationSeconds.ToString()}
                };

                var baseUrl = AccountsUrl() + "/plain-oauth-signin.html";

                loginUri = await Task.Run(() => AuthClient.CreateWebSignInRequestAsync(new Uri(baseUrl), queryParameters));
                return (result = Uri.UnescapeDataString(loginUri.AbsoluteUri));
            }
            catch (Exception e)
            {
                _logger.Error("The creation of OAuth2LoginUri failed with exception: " + e.Message);
                result = string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Gets an oauth2 token as a string that contains an OAuth2 token. the Token parameter indicates the "Bearer" used for API Gateway authorization.    
        /// </summary>
        /// <returns>A string represented by "Bearer %Token%"</returns>
        public async Task<string> GetOAuth2BearerToken()
        {
            // Returns the first authorization header value when signed in, otherwise an empty
            // string. Most REST client builders here send this value as their Authorization
            // header.
            var result = string.Empty;
            try
            {
                _logger.Debug("Trying to fetch bearer token....");

                CheckAuthorizationResult signInResult = await Task.Run(() => AuthClient.CheckAuthorizationAsync());
                if (signInResult.AuthorizationState == AuthorizationState.SignedIn)
                {
                    _logger.Debug("Sending the bearer token to the caller....");
                    result = signInResult.WebRequestAuthorizationHeaders.Get(0);
                }
                else
                {
                    _logger.Debug("User authorization state is: SignedOut");
                }
            }
            catch (Exception e)
            {
                _logger.Error("Fetaching of bearer token failed with Exception: " + e.Message);
                result = string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Checks if the user is signed into Payments. Sends a notification to the subscriber in case of a completion/failure scenario
        /// </summary>
        /// <returns></returns>
        public async Task<bool> IsPaymentsSignedIn()
        {
            // Publishes !result on WhenTokenExpired on every call, including after errors. The
            // second check only adds a log line, since result is already false when not signed in.
            var result = false;
            try
            {
                var authStatus = await Task.Run(() => AuthClient.CheckAuthorizationAsync());

                if (authStatus.AuthorizationState == AuthorizationState.SignedIn)
                {
                    _logger.Debug("User authorization state is: SignedIn");
                    result = true;
                }
                else
                {
                    if (authStatus.WebRequestAuthorizationHeaders != null &&
                        AuthClient.HasAuthorizationFailureResponse(HttpStatusCode.Unauthorized,
                        authStatus.WebRequestAuthorizationHeaders))
                    {
                        _logger.Debug("User authorization state is: SignedOut");
                        result = false;
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error("Payments SignedIn status check failed with Exception: " + e.Message);
                result = false;
            }

            _tokenExpired.OnNext(!result);

            return result;
        }

        public async Task<bool> UpdateIdentitySlot()
        {
            // Sets the identity slot to the same user-company-realm-login form that
            // InitializeAuthClient uses. Returns false on any error, without logging it.
            bool result = false;
            
            string identity;
            identity = POSUserNameForPayments + "-" + POSCompanyName + "-" + RealmId +
                "-" + (string.IsNullOrEmpty(RealmId) ? string.Empty : PaymentsWebLogin);
            try
            {
                await Task.Run(async () =>
                {
                    await AuthClient.UpdateAuthorizedIdentitySlotAsync(identity);
                });

                result = true;
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        public async Task<int> GetTokenExpiryDuration()
        {
            // Returns whole days left before automatic sign-out, truncated, so 2 days 23 hours
            // gives 2. Returns zero on error.
            var result = 0;
            try
            {
                TimeSpan duration;
                await Task.Run(async () =>
                {
                    duration = await AuthClient.GetTimeUntilAutomaticSignOutAsync();
                    result = duration.Days;
                });
                return result;
            }
            catch (Exception e)
            {
                _logger.Error("Could not retrieve token expiry: " + e.Message);
            }
            return result;
        }

        /// <summary>
        /// Static and shared by all instances; the JSON calls send it as the intuit_appversion
        /// header.
        /// </summary>
        public static string PVersion { get; set; }

        public string POSUserNameForPayments { get; set; }
        public string PaymentsWebLogin { get; set; }
        public string ClientID { get; set; }
        public string AuthorizationCode { get; set; }

        public AuthorizationClient AuthClient
        {
            get
            {
                // Calls InitializeAuthClient without awaiting it. That method assigns the field
                // before its first await, so the field is normally set on return, while ClientID
                // arrives later. If construction throws, null is returned.
                if (_authClient == null)
                {
                    InitializeAuthClient();
                }
                return _authClient;
            }
            set { _authClient = value; }
        }

        public string POSCompanyName { get; set; }
        public string OIIUserId { get; set; }

        /// <summary>
        /// In seconds; used as the login URL's x_expiration_seconds.
        /// </summary>
        public int OAuthTokensExpiration
        {
            get { return _expirationSeconds; }
            set { _expirationSeconds = value; }
        }

        #endregion
    }
}
