/*
 * Builds an OAuth 1.0 header value for a URL and HTTP method with the DevDefined library. It reads
 * the four keys from the shared Credentials object on every call, so they must be set before
 * calling.
 */
using System;

namespace Intuit.LORVIVIO.WebStorage
{
    public class OAuthWebRequestProcessor
    {
        public OAuthWebRequestProcessor(OAuthCredentials credentials)
        {
            this.Credentials = credentials;
        }

        public OAuthCredentials Credentials { get; set; }

        string _OAuthUrl = "https://oauth.intuit.com";
        
        /// <summary>
        /// This method generates the OAuth header
        /// </summary>
        public string GenerateOAuthHeader(string url, string requestMethod)
        {
            string oauthHeaderValue = string.Empty;

            try
            {
                var oAuthconsumerContext = new DevDefined.OAuth.Consumer.OAuthConsumerContext();
                oAuthconsumerContext.ConsumerKey = Credentials.ConsumerKey;
                oAuthconsumerContext.ConsumerSecret = Credentials.ConsumerKeySecret;

                // The HMAC-SHA1 signature over the request is keyed by the consumer and token
                // secrets.
                oAuthconsumerContext.SignatureMethod = "HMAC-SHA1";

                // The same base URL fills all three endpoint arguments, and no token exchange
                // happens because the session only signs.
                var oAuthSession = new DevDefined.OAuth.Consumer.OAuthSession(oAuthconsumerContext, _OAuthUrl, _OAuthUrl, _OAuthUrl);

                oAuthSession.AccessToken = new DevDefined.OAuth.Framework.TokenBase();
                oAuthSession.AccessToken.Token = Credentials.AccessKey;
                oAuthSession.AccessToken.ConsumerKey = oAuthSession.ConsumerContext.ConsumerKey;
                oAuthSession.AccessToken.TokenSecret = Credentials.AccessKeySecret;

                oAuthSession.ConsumerContext.UseHeaderForOAuthParameters = true;

                var req = oAuthSession.Request();
                // A new GUID nonce on each call keeps two signatures of the same request distinct.
                req.Context.Nonce = Guid.NewGuid().ToString();

                Uri requestUrl = new Uri(url);
                req = req.ForMethod(requestMethod).ForUri(requestUrl).SignWithToken();
                oauthHeaderValue = req.Context.GenerateOAuthParametersForHeader();
            }
            catch (Exception)
            {
                // Any failure, such as a malformed or null url, yields an empty string, which
                // callers must check for.
                oauthHeaderValue = string.Empty;
            }
            return oauthHeaderValue;
        }

    }
}
