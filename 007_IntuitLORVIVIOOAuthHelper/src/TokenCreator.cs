/*
 * Gets an OAuth authorization header value for a consumer key and environment name set by the
 * caller, and also exposes a separate string encryption helper. GetOAuthToken blocks on an async
 * routine that creates the authorization client on first use, checks whether it is signed in, and
 * otherwise signs in with client credentials and reads the header again. The client, the last
 * authorization result and an hourly timer are shared instance state. The timer is started after
 * each client-credential sign-in and signs the client out when it fires, as does SignOut.
 * ConusmerKey and Environment are only read while the client is being created, so they must be set
 * before the first token request.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.InteropServices;
using Intuit.Spc.Authorization;
using System.Threading.Tasks;
using System.Net;
using System.Timers;

namespace Intuit.LORVIVIO.OAuthHelper
{
    /// <summary>
    /// Values are matched by name against the Environment string in Intialize, where Enum.Parse is
    /// case-sensitive, so "QA" parses but "qa" throws.
    /// </summary>
    public enum WebEnvironment
    {
        Prod,
        QA,
        E2E,
        Perf
    }

    [GuidAttribute("BC78AE23-AC33-373D-A7EC-4389E0A289D4")]
    [ComVisible(true)]
    public class TokenCreator
    {
        /// <summary>
        /// Starts empty rather than null so the Trim call in Intialize works when the key was never
        /// set.
        /// </summary>
        private string _consumerKey = string.Empty;
        private string _env = string.Empty;        
        /// <summary>
        /// Its null state is the only trigger for Intialize, so once it exists, later changes to
        /// the key or environment have no effect.
        /// </summary>
        private AuthorizationClient _authClient;
        private CheckAuthorizationResult _authorizationResult;
       /// <summary>
       /// Created together with the client and started only after a client-credential sign-in.
       /// </summary>
       Timer clientSignOutWatecher;

        /// <summary>
        /// Input consumer key to get oAauth token
        /// </summary>
        public string ConusmerKey
        {
            set 
            {
                _consumerKey = value;
            }
        }

        /// <summary>
        /// Input environment to get oAauth token
        /// </summary>
        public string Environment
        {
            set
            {
                _env = value;
            }
        }

        /// <summary>
        /// Initialize OAuthHelper with the properties.
        /// </summary>
        private void Intialize()
        {
            WriteLogFile.WriteLog("TokenCreator:Initialize start");
            // Trimming rejects whitespace-only keys; a null assigned through the setter throws
            // from Trim before this test runs.
            if (string.IsNullOrEmpty(_consumerKey.Trim()))
            {
                WriteLogFile.WriteLog("Initialize:Consumer Key can not be empty");
                throw new Exception("Consumer Key can not be empty");
            }

            if (string.IsNullOrEmpty(_env))
            {
                WriteLogFile.WriteLog("Initialize:Environment can not be empty");
                throw new Exception("Environment can not be empty");
            }

            // The comparison uses the upper-cased, trimmed key, so "abc " matches an entry "ABC",
            // but GetIdentity later appends the key exactly as it was set.
            if (Constants.WHITELISTED_CONSUMERS.Contains(_consumerKey.ToUpper().Trim()))
            {
                WriteLogFile.WriteLog("Initialize: after whitelisted env"+_env);
                // Names outside WebEnvironment throw ArgumentException here, which reaches the
                // catch in generateAndReturnToken.
                WebEnvironment webEnv = (WebEnvironment)Enum.Parse(typeof(WebEnvironment), _env);
                if (_authClient == null)
                {
                    WriteLogFile.WriteLog("Initialize: _authclient is null create new");
                    _authClient = new AuthorizationClient(
                        DataStorageScope.System,
                        GetIdentityEnvironment(webEnv),
                        OAuth2AppToken(webEnv),
                        Constants.APP_OFFERING_ID,
                        GetIdentity(webEnv));
                    WriteLogFile.WriteLog("Initialize: _authclient created ");
                    // 3,600,000 ms is one hour between a sign-in and the automatic sign-out.
                    clientSignOutWatecher = new Timer(3600000);
                    clientSignOutWatecher.Elapsed += clientSignOutWatecher_Elapsed;
                }
            }
            else
            {
                WriteLogFile.WriteLog("Initialize: You are not a permitted consumer to use this class");
                throw new Exception("You are not a permitted consumer to use this class");
            }
            WriteLogFile.WriteLog("TokenCreator:Initialize end");
        }

        /// <summary>
        /// Call this function to get the token from authcore.
        /// </summary>
        public string GetOAuthToken()
        {
            WriteLogFile.WriteLog("GetOauthtoken");
            // Task.Run moves the async work off the caller's synchronization context so .Result
            // can block; failures surface wrapped in an AggregateException.
            return Task.Run(async () => await generateAndReturnToken()).Result;
        }

       /// <summary>
       /// Encrypts Plain Text
       /// </summary>
        public string GetEncryptedString(string plainText,string key)
        {
            // Example: "hello" is 5 UTF-8 bytes, PKCS7 pads it to one 16-byte block, and Base64
            // turns that block into 24 characters.
            byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(Encrypt(plainBytes, GetRijndaelManaged(key)));                      
        }

        private byte[] Encrypt(byte[] plainBytes, RijndaelManaged rijndaelManaged)
        {
           return rijndaelManaged.CreateEncryptor()
                .TransformFinalBlock(plainBytes, 0, plainBytes.Length);
        }

        private RijndaelManaged GetRijndaelManaged(String secretKey)
        {
            // The key is the first 16 UTF-8 bytes of secretKey, zero-filled when shorter; a
            // 10-byte key leaves the last 6 bytes zero, and longer keys are cut off.
            var keyBytes = new byte[16];
            var secretKeyBytes = Encoding.UTF8.GetBytes(secretKey);
            Array.Copy(secretKeyBytes, keyBytes, Math.Min(keyBytes.Length, secretKeyBytes.Length));

            return new RijndaelManaged
            {
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
                KeySize = 128,
                BlockSize = 128,
                Key = keyBytes,
                IV = keyBytes
            };
        }

        private async Task<string> generateAndReturnToken()
        {
            // Stays empty only if the header lookup yields an empty value; every other failure
            // path throws instead.
            string token = string.Empty;

            try
            {
                if (_authClient == null)
                {
                    Intialize();
                }
                WriteLogFile.WriteLog("generateAndReturnToken before CheckAuthorizationAsync");
                // Sets TLS 1.2 process-wide before the network call.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                _authorizationResult = await _authClient.CheckAuthorizationAsync();
                if (_authorizationResult.AuthorizationState == AuthorizationState.SignedIn)
                {
                    WriteLogFile.WriteLog("generateAndReturnToken AuthorizationState.SignedIn");
                    token = _authorizationResult.WebRequestAuthorizationHeaders["Authorization"];
                }
                else
                {
                    WriteLogFile.WriteLog("generateAndReturnToken AuthorizationState not SignedIn");
                    // After signing in, authorization is checked again because the header is read
                    // from the new result.
                    await _authClient.SignInWithClientCredentialsAsync();
                    clientSignOutWatecher.Start();
                    _authorizationResult = await _authClient.CheckAuthorizationAsync();
                    token = _authorizationResult.WebRequestAuthorizationHeaders["Authorization"];
                }
                
                WriteLogFile.WriteLog("generateAndReturnToken completed CheckAuthorizationAsync");
            }
            catch (Exception exception)
            {
                // The message is logged and the exception rethrown, so GetOAuthToken's caller
                // receives it.
                WriteLogFile.WriteLog("generateAndReturnToken Exception:" + exception.Message);
                throw exception;
            }            
            // Only affects logging; an empty token is still returned.
            if (!string.IsNullOrEmpty(token))
            {
                WriteLogFile.WriteLog("generateAndReturnToken token generated successfully");
            }
            return token;
        }

        /// <summary>
        /// QA, E2E and Perf share the pre-production app token; Prod falls to the default branch.
        /// </summary>
        private  string OAuth2AppToken(WebEnvironment environment)
        {
            switch (environment)
            {
                case WebEnvironment.QA:
                case WebEnvironment.E2E:
                case WebEnvironment.Perf:
                    return Constants.OAUTH2_PRE_PROD_APPTOKEN;
                default:
                    return Constants.OAUTH2_PROD_APPTOKEN;
            }
        }

        /// <summary>
        /// Perf maps to the Development identity environment, unlike QA and E2E.
        /// </summary>
        private  IdentityEnvironment GetIdentityEnvironment(WebEnvironment environment)
        {
            switch (environment)
            {
                #region Pre-prod environment
                case WebEnvironment.QA:
                case WebEnvironment.E2E:
                    return IdentityEnvironment.PreProduction_IntuitUsers;
                case WebEnvironment.Perf:
                    return IdentityEnvironment.Development;
                #endregion
                default:
                    return IdentityEnvironment.Production;
            }
        }

        private  string GetIdentity(WebEnvironment environment)
        {
            switch (environment)
            {
                #region Pre-prod environment
                case WebEnvironment.QA:
                case WebEnvironment.E2E:
                case WebEnvironment.Perf:
                    // The consumer key is appended untrimmed, exactly as set through ConusmerKey.
                    return Constants.APP_PRE_PROD_IDENTITY + _consumerKey;
                #endregion
                default:
                    return Constants.APP_PROD_IDENTITY + _consumerKey;
            }
        }

        /// <summary>
        /// The guard is needed because signOutClient dereferences _authClient; the call returns
        /// before sign-out completes, since signOutClient is async void.
        /// </summary>
        public void SignOut()
        {
            if (_authClient != null)
                signOutClient();
        }


        private void clientSignOutWatecher_Elapsed(object sender, ElapsedEventArgs e)
        {
            // signOutClient already stops the timer before signing out, so this Stop repeats it.
            signOutClient();
            clientSignOutWatecher.Stop();
        }

        private async void signOutClient()
        {
            try
            {
                // Stopping first keeps the timer from firing another sign-out while this one runs.
                clientSignOutWatecher.Stop();
                WriteLogFile.WriteLog("signOutClient: About to sign-out");
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                await _authClient.SignOutAsync();
                WriteLogFile.WriteLog("signOutClient: Auth client signed-out");
            }
            catch (Exception exception)
            {
                // Errors are logged and swallowed, so neither SignOut nor the timer handler ever
                // sees them.
                WriteLogFile.WriteLog("signOutClient Exception:" + exception.Message);
            }
        }
    }
}
