// Stands in for the sign-in library Intuit.Spc.Authorization (the client of the identity service behind
// 007 TokenCreator/OauthTokenCreator and 009 POSRest). The identity service is not rebuilt: this plain
// stand-in keeps each identity slot's session in the process, signs in without a server, and hands out
// "Bearer <token>" headers. A sign-in takes its authorization code as the token and the account's id from
// it (the identity service issues "<account id>.<secret>"); a web sign-in lasts the x_expiration_seconds
// its request asked for.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Threading.Tasks;
using System.Web;
using Intuit.Spc.Authorization.Data;

namespace Intuit.Spc.Authorization
{
    public enum DataStorageScope { User, Machine, System }

    public enum IdentityEnvironment { Production, Development, PreProduction_IntuitUsers, Prod, Preprod, Sandbox }

    public enum AuthorizationState { SignedOut, SignedIn }

    public class AuthorizationException : Exception
    {
        public AuthorizationException(string message) : base(message) { }
    }

    public class CheckAuthorizationResult
    {
        public AuthorizationState AuthorizationState { get; set; }
        public NameValueCollection WebRequestAuthorizationHeaders { get; set; }
    }

    public class SignInResult
    {
        public AuthorizationState AuthorizationState { get; set; }
    }

    public class AuthorizationClient
    {
        private class Session
        {
            public string Token;
            public string UserId;
            public DateTime Expires;
        }

        // Stored data of every slot in this process, as the library keeps it per scope and identity.
        private static readonly Dictionary<string, Session> Store = new Dictionary<string, Session>();
        private static readonly Dictionary<string, TimeSpan> PendingWebSignIns = new Dictionary<string, TimeSpan>();
        private static readonly TimeSpan UserSignInLifetime = TimeSpan.FromDays(100);
        private static readonly TimeSpan ClientSignInLifetime = TimeSpan.FromHours(1);

        private readonly string _slotPrefix;
        private readonly string _appToken;
        private string _slot;

        public AuthorizationClient(DataStorageScope storageScope, IdentityEnvironment environment, string appToken,
            string offeringId, string identity)
        {
            if (string.IsNullOrEmpty(appToken)) throw new AuthorizationException("An app token is required");
            _appToken = appToken;
            _slotPrefix = storageScope + "|" + environment + "|" + offeringId + "|";
            _slot = _slotPrefix + identity;
        }

        public Task<string> GetClientIdAsync()
        {
            return Task.FromResult("client-" + _appToken);
        }

        public Task<CheckAuthorizationResult> CheckAuthorizationAsync()
        {
            var result = new CheckAuthorizationResult { WebRequestAuthorizationHeaders = new NameValueCollection() };
            var session = Current();
            if (session != null)
            {
                result.AuthorizationState = AuthorizationState.SignedIn;
                result.WebRequestAuthorizationHeaders["Authorization"] = "Bearer " + session.Token;
            }
            return Task.FromResult(result);
        }

        public Task SignInWithClientCredentialsAsync()
        {
            Save(new Session { Token = Guid.NewGuid().ToString("N"), Expires = DateTime.UtcNow + ClientSignInLifetime });
            return Task.FromResult(0);
        }

        public Task SignInWithAuthorizationCodeAsync(string authorizationCode, Uri redirectUri)
        {
            if (string.IsNullOrEmpty(authorizationCode)) throw new AuthorizationException("No authorization code");
            Save(new Session { Token = authorizationCode, UserId = AccountOf(authorizationCode), Expires = DateTime.UtcNow + UserSignInLifetime });
            return Task.FromResult(0);
        }

        public Task<Uri> CreateWebSignInRequestAsync(Uri signInPage, NameValueCollection queryParameters)
        {
            var state = Guid.NewGuid().ToString("N");
            var query = HttpUtility.ParseQueryString(signInPage.Query);
            query.Add(queryParameters);
            query["client_id"] = "client-" + _appToken;
            query["state"] = state;
            int seconds;
            lock (Store) PendingWebSignIns[state] = int.TryParse(queryParameters["x_expiration_seconds"], out seconds) ? TimeSpan.FromSeconds(seconds) : UserSignInLifetime;
            return Task.FromResult(new UriBuilder(signInPage) { Query = query.ToString() }.Uri);
        }

        public Task<SignInResult> SignInWithWebAuthorizationResponseAsync(Uri response)
        {
            var query = HttpUtility.ParseQueryString(response.Query);
            TimeSpan lifetime;
            if (!string.IsNullOrEmpty(query["error"])) throw new AuthorizationException(query["error"]);
            lock (Store)
            {
                if (query["state"] == null || !PendingWebSignIns.TryGetValue(query["state"], out lifetime))
                    throw new AuthorizationException("The response answers no sign-in request");
                PendingWebSignIns.Remove(query["state"]);
            }
            if (string.IsNullOrEmpty(query["code"])) throw new AuthorizationException("No authorization code");
            Save(new Session { Token = query["code"], UserId = AccountOf(query["code"]), Expires = DateTime.UtcNow + lifetime });
            return Task.FromResult(new SignInResult { AuthorizationState = AuthorizationState.SignedIn });
        }

        public Task<UserInfoResponse> RetrieveUserInfoAsync()
        {
            var session = Current();
            if (session == null) throw new AuthorizationException("Not signed in");
            return Task.FromResult(new UserInfoResponse { UserId = session.UserId });
        }

        public Task SignOutAsync()
        {
            var session = Current();
            if (session != null) session.Token = null;
            return Task.FromResult(0);
        }

        public Task DeleteAllDataAsync()
        {
            lock (Store) Store.Remove(_slot);
            return Task.FromResult(0);
        }

        public Task UpdateAuthorizedIdentitySlotAsync(string identity)
        {
            lock (Store)
            {
                Session session;
                if (Store.TryGetValue(_slot, out session))
                {
                    Store.Remove(_slot);
                    Store[_slotPrefix + identity] = session;
                }
                _slot = _slotPrefix + identity;
            }
            return Task.FromResult(0);
        }

        public Task<TimeSpan> GetTimeUntilAutomaticSignOutAsync()
        {
            var session = Current();
            return Task.FromResult(session == null ? TimeSpan.Zero : session.Expires - DateTime.UtcNow);
        }

        public bool HasAuthorizationFailureResponse(HttpStatusCode statusCode, NameValueCollection headers)
        {
            return statusCode == HttpStatusCode.Unauthorized;
        }

        private static string AccountOf(string code)
        {
            var dot = code.LastIndexOf('.');
            return dot < 0 ? null : code.Substring(0, dot);
        }

        private Session Current()
        {
            Session session;
            lock (Store)
                return Store.TryGetValue(_slot, out session) && session.Token != null && session.Expires > DateTime.UtcNow
                    ? session : null;
        }

        private void Save(Session session)
        {
            lock (Store) Store[_slot] = session;
        }
    }
}

namespace Intuit.Spc.Authorization.Data
{
    public class UserInfoResponse
    {
        public string UserId { get; set; }
    }
}
