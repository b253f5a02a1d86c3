/*
 * Wraps an AuthorizationClient so callers can ask whether a user is signed in for payments, fetch
 * an OAuth2 bearer token, and sign out and clear stored data. The public entry points first parse
 * Environment into WebEnvironment, which decides the identity environment and app token used when
 * the client is built. The client is created lazily by IsAuthClientExists on first use and then
 * reused, so changing Environment afterwards does not rebuild it. The sign-in check reports its
 * outcome through WhenTokenExpired.
 */
using Intuit.Spc.Authorization;
using System;
using System.Net;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Intuit.LORVIVIO.OAuthHelper
{
    /// <summary>
    /// The fixed Guid and ComVisible attributes expose this class to COM callers, which is why the
    /// public members are synchronous wrappers over async work.
    /// </summary>
    [Guid("1844BD38-3C40-4C18-B053-A9A8CB563993")]
    [ComVisible(true)]
    public class OauthTokenCreator
    {
        private const string OAUTH2_PROD_APPTOKEN = "<PROD_APP_TOKEN>";
        private const string OAUTH2_PRE_PROD_APPTOKEN = "<PRE_PROD_APP_TOKEN>";
        private const string OfferingId = "<OFFERING_ID>";
        private AuthorizationClient _authClient;
        /// <summary>
        /// Emits true when a sign-in check ends signed out or fails, and false when it finds the
        /// user signed in.
        /// </summary>
        private readonly Subject<bool> _tokenExpired = new Subject<bool>();
        private WebEnvironment WebEnvironment { get; set; }
        public string Environment { get; set; }
        public string PaymentsWebLogin { get; set; }
        public string POSCompanyName { get; set; }
        public string RealmId { get; set; }
        public string POSUserNameForPayments { get; set; }
        public IObservable<bool> WhenTokenExpired { get { return _tokenExpired; } }

        /// <summary>
        /// Gets/sets the AuthorizationClient.
        /// </summary>
        public AuthorizationClient AuthClient
        {
            get
            {
                return _authClient;
            }

            set
            {
                _authClient = value;
            }
        }
        
        private string ClientID { get; set; }

        /// <summary>
        /// Builds the client and fetches the client id, returning true only if both succeed; errors
        /// are logged and turned into false rather than thrown.
        /// </summary>
        private async Task<bool> InitializeAuthClient()
        {
            var isAuthClientInit = false;
            // For example, user "u", company "c" and realm "r" with login "w" give "u-c-r-w",
            // while an empty realm drops the login and gives "u-c--".
            var identity = POSUserNameForPayments + "-" + POSCompanyName + "-" + RealmId + "-" + (String.IsNullOrEmpty(RealmId) ? String.Empty : PaymentsWebLogin);
            try
            {
                WriteLogFile.WriteLog("Initializing the AuthClient...");
                /*
                 * Connections to the service require the TLS1.2 protocol to be used.
                 */
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // AuthClient is assigned before the client id is fetched, so if that fetch throws,
                // this call returns false but later calls still see a non-null client and skip
                // initialization.
                AuthClient = new AuthorizationClient(storageScope: DataStorageScope.Machine,
                                                     environment: GetIdentityEnvironment(),
                                                     appToken: OAuth2AppToken(),
                                                     offeringId: OfferingId,
                                                     identity: identity);
                ClientID = await Task.Run(() => FetchClientId());
                
                isAuthClientInit = true;
            }
            catch (AuthorizationException authException)
            {
                WriteLogFile.WriteLog("AuthClient Initialization failed with authException: " + authException.Message);
            }
            catch (Exception e)
            {
                WriteLogFile.WriteLog("AuthClient Initialization failed with Exception: " + e.Message);
            }

            return isAuthClientInit;
        }

        /// <summary>
        /// The QA, E2E and Perf environments map to Preprod; every other value, including the
        /// default, maps to Prod.
        /// </summary>
        private IdentityEnvironment GetIdentityEnvironment()
        {
            switch (WebEnvironment)
            {
                case WebEnvironment.QA:
                case WebEnvironment.E2E:
                case WebEnvironment.Perf:
                    return IdentityEnvironment.Preprod;
                default:
                    return IdentityEnvironment.Prod;
            }
        }

        /// <summary>
        /// Uses the same grouping as GetIdentityEnvironment, so the app token always matches the
        /// identity environment.
        /// </summary>
        private string OAuth2AppToken()
        {
            switch (WebEnvironment)
            {
                case WebEnvironment.QA:
                case WebEnvironment.E2E:
                case WebEnvironment.Perf:
                    return OAUTH2_PRE_PROD_APPTOKEN;
                default:
                    return OAUTH2_PROD_APPTOKEN;
            }
        }

        /// <summary>
        /// Returns true at once when a client is cached; otherwise it runs initialization
        /// synchronously and returns its result.
        /// </summary>
        private bool IsAuthClientExists()
        {
            bool isAuthClientExists = false;
            if (null != AuthClient)
            {
                isAuthClientExists = true;
            }
            else
            {
                isAuthClientExists = Task.Run(() => InitializeAuthClient()).Result;
            }

            return isAuthClientExists;
        }

        /// <summary>
        /// Sends the current identity string to the client's identity slot, using the same layout
        /// as InitializeAuthClient; any exception makes it return false.
        /// </summary>
        private async Task<bool> UpdateIdentitySlot()
        {
            bool isIdentityUpdated = false;
            string identity = POSUserNameForPayments + "-" + POSCompanyName + "-" + RealmId + "-" + (String.IsNullOrEmpty(RealmId) ? String.Empty : PaymentsWebLogin);
            try
            {
                if (!IsAuthClientExists())
                    return isIdentityUpdated;

                /*
                 * Connections to the service require the TLS1.2 protocol to be used.
                 */
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                
                await Task.Run(async () => await AuthClient.UpdateAuthorizedIdentitySlotAsync(identity));
                    
                isIdentityUpdated = true;
            }
            catch (Exception)
            {
                isIdentityUpdated = false;
            }

            return isIdentityUpdated;
        }
        /// <summary>
        /// Returns whole days until automatic sign-out, or 0 if the client is missing or the call
        /// fails.
        /// </summary>
        private async Task<int> GetTokenExpiryDuration()
        {
            var tokenExpiry = 0;
            try
            {
                if (!IsAuthClientExists())
                    return tokenExpiry;

                /*
                 * Connections to the service require the TLS1.2 protocol to be used.
                 */
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var expireTimeSpan = await Task.Run(async () => await FetchTimeUntilSignOut());
                // TimeSpan.Days drops the remainder, so 1 day 23 hours reports 1, and anything
                // under a day reports 0.
                tokenExpiry = expireTimeSpan.Days;
            }
            catch (Exception e)
            {
                WriteLogFile.WriteLog("Could not retrieve token expiry: " + e.Message);
            }

            return tokenExpiry;
        }
        /// <summary>
        /// Blocks the calling thread until the async check finishes.
        /// </summary>
        public bool IsUserSignedForPayments()
        {
            return Task.Run(() => IsPaymentsSignedIn()).Result;
        }

        private async Task<bool> IsPaymentsSignedIn()
        {
            // Enum.Parse runs outside the try, so a null or unrecognized Environment throws to the
            // caller instead of returning false.
            WebEnvironment = (WebEnvironment)Enum.Parse(typeof(WebEnvironment), Environment);
            var result = false;
            try
            {
                // This early return leaves the method before the OnNext call, so no expiry signal
                // is raised when the client cannot be created.
                if (!IsAuthClientExists())
                    return result;

                /*
                 * Connections to the service require the TLS1.2 protocol to be used.
                 */
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var checkAuthorizationResult = await Task.Run(() => CheckAuthorizationStatus());

                // Only SignedIn yields true; any other state, including the Unauthorized branch,
                // leaves result false.
                if (checkAuthorizationResult.AuthorizationState == AuthorizationState.SignedIn)
                {
                    WriteLogFile.WriteLog("User authorization state is: SignedIn");
                    result = true;
                }
                else if (checkAuthorizationResult.WebRequestAuthorizationHeaders != null &&
                            AuthClient.HasAuthorizationFailureResponse(HttpStatusCode.Unauthorized, checkAuthorizationResult.WebRequestAuthorizationHeaders))
                {
                    WriteLogFile.WriteLog("User authorization state is: SignedOut");
                    result = false;
                }
            }
            catch (Exception e)
            {
                WriteLogFile.WriteLog("Payments SignedIn status check failed with Exception: " + e.Message);
                result = false;
            }
            // Publishes the inverse of the result, so subscribers get true whenever the user is
            // not confirmed signed in.
            _tokenExpired.OnNext(!result);
            return result;
        }

        /// <summary>
        /// Blocks until the token fetch finishes and returns an empty string when no token is
        /// available.
        /// </summary>
        public string GetOAuthToken()
        {
            return Task.Run(() => GetOAuth2BearerToken()).Result;
        }
        private async Task<string> GetOAuth2BearerToken()
        {
            // Parses Environment before building the client, so WebEnvironment is set when
            // IsAuthClientExists first creates it.
            WebEnvironment = (WebEnvironment)Enum.Parse(typeof(WebEnvironment), Environment);
            string bearerToken = string.Empty;
            try
            {
                if (!IsAuthClientExists())
                    return bearerToken;

                WriteLogFile.WriteLog("Trying to fetch bearer token....");
                /*
                 * Connections to the service require the TLS1.2 protocol to be used.
                 */
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                
                CheckAuthorizationResult checkAuthorizationResult = await Task.Run(() => CheckAuthorizationForToken());

                if (checkAuthorizationResult.AuthorizationState == AuthorizationState.SignedIn)
                {
                    WriteLogFile.WriteLog("Sending the bearer token to the caller....");
                    // Returns the value of the first authorization header as the bearer token.
                    bearerToken = checkAuthorizationResult.WebRequestAuthorizationHeaders.Get(0);
                    WriteLogFile.WriteLog("Received Oauth2 token... ");
                }
                else
                {
                    WriteLogFile.WriteLog("User authorization state is: SignedOut");
                }
            }
            catch (Exception e)
            {
                WriteLogFile.WriteLog("Fetaching of bearer token failed with Exception: " + e.Message);
                bearerToken = string.Empty;
            }

            return bearerToken;
        }

        /// <summary>
        /// Signs out first and then deletes stored data; SignOut logs and swallows its own errors,
        /// but DeleteAllData has no existence check or catch, so its exceptions reach the caller.
        /// </summary>
        public async Task DeleteAuthSessionData()
        {
            WebEnvironment = (WebEnvironment)Enum.Parse(typeof(WebEnvironment), Environment);
            await SignOut();
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            await Task.Run(() => DeleteAllData());
        }

        /// <summary>
        /// Any failure, including failure to create the client, is only logged, so the delete that
        /// follows in DeleteAuthSessionData still runs.
        /// </summary>
        private async Task SignOut()
        {
            try
            {
                WriteLogFile.WriteLog("Trying to Sign-Out user...");

                if (!IsAuthClientExists())
                    return;

                /*
                 * Connections to the service require the TLS1.2 protocol to be used.
                 */
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                
                await Task.Run(async () => await SignOutClient());
            }
            catch (Exception e)
            {
                WriteLogFile.WriteLog("User Sign-out operation failed with exception: " + e.Message);
            }
        }

        /// <summary>
        /// Reads the _authClient field directly, so it relies on InitializeAuthClient having
        /// assigned the client just before.
        /// </summary>
        private async Task<string> FetchClientId()
        {
            return await _authClient.GetClientIdAsync();
        }

        private async Task<TimeSpan> FetchTimeUntilSignOut()
        {
            return await AuthClient.GetTimeUntilAutomaticSignOutAsync();
        }

        private async Task<CheckAuthorizationResult> CheckAuthorizationStatus()
        {
            return await AuthClient.CheckAuthorizationAsync();
        }

        /// <summary>
        /// Makes the same CheckAuthorizationAsync call as CheckAuthorizationStatus, here used for
        /// the token path.
        /// </summary>
        private async Task<CheckAuthorizationResult> CheckAuthorizationForToken()
        {
            return await AuthClient.CheckAuthorizationAsync();
        }

        /// <summary>
        /// Runs against the cached AuthClient; DeleteAuthSessionData calls it after SignOut has
        /// tried to create the client if it was missing.
        /// </summary>
        private async Task DeleteAllData()
        {
            await AuthClient.DeleteAllDataAsync();
        }

        private async Task SignOutClient()
        {
            await AuthClient.SignOutAsync();
        }
    }
} 
