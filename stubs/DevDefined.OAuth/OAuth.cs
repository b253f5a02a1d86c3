// Small replacement for the OAuth 1.0a consumer library DevDefined.OAuth, with only the members that
// 009 (POSRest.GetOAuthSessionAndLoginUrl, OAuthWebRequestProcessor) calls: a session that signs requests
// with HMAC-SHA1, writes the OAuth "Authorization" header and fetches a request token.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using DevDefined.OAuth.Framework;

namespace DevDefined.OAuth.Framework
{
    public interface IToken
    {
        string Token { get; set; }
        string TokenSecret { get; set; }
        string ConsumerKey { get; set; }
    }

    public class TokenBase : IToken
    {
        public string Token { get; set; }
        public string TokenSecret { get; set; }
        public string ConsumerKey { get; set; }
    }

    public class OAuthContext
    {
        public string RequestMethod { get; set; }
        public Uri RawUri { get; set; }
        public string ConsumerKey { get; set; }
        public string Token { get; set; }
        public string Nonce { get; set; }
        public string Timestamp { get; set; }
        public string SignatureMethod { get; set; }
        public string Signature { get; set; }
        public string CallbackUrl { get; set; }

        public SortedDictionary<string, string> OAuthParameters()
        {
            var parameters = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                {"oauth_consumer_key", ConsumerKey}, {"oauth_nonce", Nonce}, {"oauth_signature_method", SignatureMethod},
                {"oauth_timestamp", Timestamp}, {"oauth_version", "1.0"}
            };
            if (!string.IsNullOrEmpty(Token)) parameters["oauth_token"] = Token;
            if (!string.IsNullOrEmpty(CallbackUrl)) parameters["oauth_callback"] = CallbackUrl;
            return parameters;
        }

        /// <summary>The RFC 5849 signature base string: method, normalized URL and sorted parameters.</summary>
        public string GenerateSignatureBase()
        {
            var all = OAuthParameters().Select(p => new KeyValuePair<string, string>(p.Key, p.Value)).ToList();
            var query = HttpUtility.ParseQueryString(RawUri.Query);
            foreach (string key in query) all.Add(new KeyValuePair<string, string>(key, query[key]));
            var normalized = string.Join("&", all.Select(p => Escape(p.Key) + "=" + Escape(p.Value))
                .OrderBy(x => x, StringComparer.Ordinal));
            var url = RawUri.GetLeftPart(UriPartial.Path);
            return RequestMethod.ToUpperInvariant() + "&" + Escape(url) + "&" + Escape(normalized);
        }

        public string GenerateOAuthParametersForHeader()
        {
            var parameters = OAuthParameters();
            parameters["oauth_signature"] = Signature;
            return "OAuth " + string.Join(",", parameters.Select(p => p.Key + "=\"" + Escape(p.Value) + "\""));
        }

        public static string Escape(string value)
        {
            return Uri.EscapeDataString(value ?? "").Replace("!", "%21").Replace("*", "%2A").Replace("'", "%27")
                .Replace("(", "%28").Replace(")", "%29");
        }
    }
}

namespace DevDefined.OAuth.Consumer
{
    public class OAuthConsumerContext
    {
        public string ConsumerKey { get; set; }
        public string ConsumerSecret { get; set; }
        public string SignatureMethod { get; set; }
        public bool UseHeaderForOAuthParameters { get; set; }

        public void SignContext(OAuthContext context, IToken token)
        {
            // Never read in this stub: every request carries its OAuth parameters in the
            // Authorization header, while DevDefined.OAuth puts them in the query string or form
            // body when this is false.
            if (SignatureMethod != "HMAC-SHA1") throw new NotSupportedException(SignatureMethod);
            context.ConsumerKey = ConsumerKey;
            context.SignatureMethod = SignatureMethod;
            context.Token = token == null ? null : token.Token;
            context.Nonce = context.Nonce ?? Guid.NewGuid().ToString("N");
            context.Timestamp = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
            var key = OAuthContext.Escape(ConsumerSecret) + "&" + OAuthContext.Escape(token == null ? null : token.TokenSecret);
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
                context.Signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(context.GenerateSignatureBase())));
        }
    }

    public interface IConsumerRequest
    {
        OAuthContext Context { get; }
        IConsumerRequest ForMethod(string method);
        IConsumerRequest ForUri(Uri uri);
        IConsumerRequest SignWithToken();
        IConsumerRequest SignWithoutToken();
        NameValueCollection ToBodyParameters();
    }

    public class ConsumerRequest : IConsumerRequest
    {
        private readonly OAuthSession _session;

        public ConsumerRequest(OAuthSession session)
        {
            _session = session;
            Context = new OAuthContext { RequestMethod = "GET" };
        }

        public OAuthContext Context { get; private set; }

        public IConsumerRequest ForMethod(string method) { Context.RequestMethod = method; return this; }

        public IConsumerRequest ForUri(Uri uri) { Context.RawUri = uri; return this; }

        public IConsumerRequest SignWithToken()
        {
            _session.ConsumerContext.SignContext(Context, _session.AccessToken);
            return this;
        }

        public IConsumerRequest SignWithoutToken()
        {
            _session.ConsumerContext.SignContext(Context, null);
            return this;
        }

        /// <summary>Sends the signed request and reads the form-encoded reply.</summary>
        public NameValueCollection ToBodyParameters()
        {
            var request = (HttpWebRequest)WebRequest.Create(Context.RawUri);
            request.Method = Context.RequestMethod;
            request.Headers[HttpRequestHeader.Authorization] = Context.GenerateOAuthParametersForHeader();
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return HttpUtility.ParseQueryString(reader.ReadToEnd());
        }
    }

    public class OAuthSession
    {
        private readonly Uri _requestTokenUri;
        private readonly Uri _callbackUri;

        /// <summary>
        /// userAuthorizeUri and accessTokenUri are taken but dropped, so this session can only
        /// fetch request tokens; DevDefined.OAuth keeps both to build the user authorization link
        /// and to trade a request token for an access token.
        /// </summary>
        public OAuthSession(OAuthConsumerContext consumerContext, Uri requestTokenUri, Uri userAuthorizeUri,
            Uri accessTokenUri, Uri callbackUri)
        {
            ConsumerContext = consumerContext;
            _requestTokenUri = requestTokenUri;
            _callbackUri = callbackUri;
        }

        public OAuthSession(OAuthConsumerContext consumerContext, string requestTokenUrl, string userAuthorizeUrl,
            string accessTokenUrl)
            : this(consumerContext, new Uri(requestTokenUrl), new Uri(userAuthorizeUrl), new Uri(accessTokenUrl), null)
        {
        }

        public OAuthConsumerContext ConsumerContext { get; set; }
        public IToken AccessToken { get; set; }

        public IConsumerRequest Request()
        {
            return new ConsumerRequest(this);
        }

        public IToken GetRequestToken()
        {
            var request = (ConsumerRequest)Request().ForMethod("GET").ForUri(_requestTokenUri);
            request.Context.CallbackUrl = _callbackUri == null ? "oob" : _callbackUri.AbsoluteUri;
            var reply = request.SignWithoutToken().ToBodyParameters();
            if (!string.IsNullOrEmpty(reply["oauth_problem"])) throw new WebException(reply["oauth_problem"]);
            return new TokenBase { Token = reply["oauth_token"], TokenSecret = reply["oauth_token_secret"], ConsumerKey = ConsumerContext.ConsumerKey };
        }
    }
}
