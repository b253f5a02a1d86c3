/*
 * Looks up businesses through a remote HTTPS search service and deserializes the JSON reply into a
 * Vendor. A lazily created singleton, guarded by a lock, picks the base host from the
 * SangriaEnvironment setting in its constructor. GetBusinessesFromSangria builds the query URL and
 * signs it with OAuth 1.0 HMAC-SHA1 using static credentials. It then appends the oauth parameters
 * and sends a GET with a three-second timeout. An access-control check can block the search, and
 * every failure is logged and returned as null rather than thrown.
 */
using ZenvoVel.Logging;
using QBPOSShell.Properties;
using QBPOSShell.ViewModel.Vendors;
using OAuth;
using Intuit.LORVIVIO.QBPOSInterop.ACL;
using Intuit.LORVIVIO.Common;
using Autofac;
using System.Runtime.Serialization.Json;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace QBPOSShell.Utils
{
    public class Sangria
    {
        private static Sangria SangriaInstance;
        private ZenvoVel.Logging.Logger _logger;

        private static object syncRoot = new Object();


        private static string consumerKey = "YOUR_CONSUMER_KEY";
        private static string consumerSecret = "YOUR_CONSUMER_SECRET";
        private static string token = "YOUR_ACCESS_TOKEN";
        private static string tokenSecret = "YOUR_TOKEN_SECRET";

        /// <summary>
        /// Static, but assigned in the instance constructor; it stays null if the setting matches
        /// none of the four cases.
        /// </summary>
        private static string host;

        private Sangria()
        {
            switch (Settings.Default.SangriaEnvironment)
            {
                case SangriaEnvironment.DEV:
                    host = "https://sangria-dev.example/Sangria/v0/businesses";
                    break;
                case SangriaEnvironment.QA:
                    host = "https://sangria-qa.example/Sangria/v0/businesses";
                    break;
                case SangriaEnvironment.PREPROD:
                    host = "https://sangria-preprod.example/Sangria/v0/businesses";
                    break;
                case SangriaEnvironment.PROD:
                    host = "https://sangria-prod.example/Sangria/v0/businesses";
                    break;
            }
            this._logger = new Logger(this.GetType());
        }

        /// <summary>
        /// The lock ensures a single instance under concurrent first calls, so the environment
        /// setting is read only once and later changes to it do not move the host.
        /// </summary>
        public static Sangria GetSangriaInstance()
        {
            lock (syncRoot)
            {
                if (SangriaInstance == null)
                {
                    SangriaInstance = new Sangria();
                }                
            }
            return SangriaInstance;            
        }

        public Vendor GetBusinessesFromSangria(string text, string city, string state, string zip)
        {
            // here aname is the keyterm for using URI in the sangria(prod).
            Uri2 fullRequest = new Uri2(host + "?aname=" + Uri.EscapeDataString(text) + "&city=" + city + "&state=" + state + "&zip=" + zip);

            // A fresh nonce and timestamp are generated per request, and the signature covers the
            // full URL including the search parameters.
            OAuthBase oAuthBase = new OAuthBase();
            string nonce = oAuthBase.GenerateNonce();
            string timeStamp = oAuthBase.GenerateTimeStamp();
            string normalizedUrl, normalizedRequestParameters;

            string signature = oAuthBase.GenerateSignature(fullRequest, consumerKey, consumerSecret, token, tokenSecret,
                "GET", timeStamp, nonce, out normalizedUrl, out normalizedRequestParameters);

            // The Base64 signature can contain '+', '/' and '=', which must be escaped to survive
            // in the query string.
            signature = HttpUtility.UrlEncode(signature);
            // Uri2.ToString returns AbsoluteUri, the escaped form, whereas Uri.ToString would
            // unescape it and break the signed URL.
            StringBuilder requestUri = new StringBuilder(fullRequest.ToString());
            // Starts with '&' because the request URL already carries a query string.
            requestUri.AppendFormat("&oauth_consumer_key={0}&", consumerKey);
            requestUri.AppendFormat("oauth_token={0}&", token);
            requestUri.AppendFormat("oauth_nonce={0}&", nonce);
            requestUri.AppendFormat("oauth_timestamp={0}&", timeStamp);
            requestUri.AppendFormat("oauth_signature_method={0}&", "HMAC-SHA1");
            requestUri.AppendFormat("oauth_version={0}&", "1.0");
            requestUri.AppendFormat("oauth_signature={0}", signature);
            // This setting is process-wide, so it also affects every later web request in the
            // application.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestUri.ToString());

            request.Method = "GET";
            // Milliseconds, so the request is abandoned after 3 seconds.
            request.Timeout = 3000;
            Vendor response = null;

            try
            {
                var acl = ComponentContextProvider.Context.Resolve<AccessControlList>();
                // The thrown exception is caught by the general handler below, so the message is
                // only logged and the caller gets null.
                if (acl.EOLcl["Sangria"])
                {
                   throw new Exception("The version of QuickBooks Desktop Point of Sale you are using does not support Sangria (Vendor) search anymore. Please consider upgrading your QuickBooks Desktop Point of Sale to latest version.");
                }

                using (HttpWebResponse webResponse = (HttpWebResponse)request.GetResponse())
                {
                    // GetResponse usually throws for error statuses itself; this also rejects
                    // non-OK success codes such as 204.
                    if (webResponse.StatusCode != HttpStatusCode.OK)
                    {
                        string message = String.Format("GET failed. Received HTTP {0}", webResponse.StatusCode);
                        throw new ApplicationException(message);
                    }

                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(Vendor));                    
                    // The 'as' cast yields null if the deserialized object is not a Vendor.
                    response = ser.ReadObject(webResponse.GetResponseStream()) as Vendor;                    
                }
            }
            catch (WebException wex)
            {
                // Timeouts and HTTP error statuses arrive here as WebException.
                _logger.Error(wex.Message + " while making a request for text:" + text);
            }
            catch (Exception exception)
            {
                _logger.Error(exception.Message + " while making a request for text:" + text);
            }
            // Null when the search was blocked, failed, or returned nothing usable.
            return response;            
        }      
             
        /// <summary>
        /// Exists only so that string conversion yields the escaped absolute URI.
        /// </summary>
        private class Uri2 : Uri
        {
            public Uri2(string url) : base(url) { }
            public override string ToString()
            {
                return this.AbsoluteUri;
            }
        }

    }
}
