/*
 * Every address property reads IsReal on each get, so changing the flag switches all endpoints
 * together with no cached values. Each property picks between one production and one test address.
 */
using QboSharp;

namespace Intuit.LORVIVIO.QBOEConnector
{
    /// <summary>
    /// Structure to group the OAuth and REST endpoint addresses together,
    /// for either the production or the test environment.
    /// </summary>
    internal class QBOEEnvironment
    {
        /// <summary>
        /// Defaults to false, so a new instance points at the test endpoints until the flag is set.
        /// </summary>
        public bool IsReal { get; set; }

        /// <summary>
        /// Consumer creation address; its query carries an app token that differs between
        /// production and test.
        /// </summary>
        public string AppTokenUri
        {
            get
            {
                return IsReal ?
                    "https://oauth.accounts.example/oauth/v1/create_consumer?appToken=YOUR_APP_TOKEN":
                    "https://oauth-test.accounts.example/oauth/v1/create_consumer?appToken=YOUR_TEST_APP_TOKEN";
            }
        }
        /// <summary>
        /// First OAuth step, which obtains a request token.
        /// </summary>
        public string RequestUri
        {
            get
            {
                return IsReal ?
                    "https://oauth.accounts.example/oauth/v1/get_request_token" :
                    "https://oauth-test.accounts.example/oauth/v1/get_request_token";
            }
        }

        /// <summary>
        /// Page where the user authorizes data sharing, on a portal host and not the OAuth host.
        /// </summary>
        public string UserAuthorizeUri
        {
            get
            {
                return IsReal ?
                    "https://portal.accounts.example/app/Account/DataSharing/Authorize" :
                    "https://portal-test.accounts.example/app/Account/DataSharing/Authorize";
            }
        }

        /// <summary>
        /// In test, the access-token host differs from the host the other test OAuth addresses use.
        /// </summary>
        public string AccessUri
        {
            get
            {
                return IsReal ?
                    "https://oauth.accounts.example/oauth/v1/get_access_token" :
                    "https://access-test.accounts.example/oauth/v1/get_access_token";
            }
        }
        /// <summary>
        /// Production and test REST bases differ in their version path segment as well as in host.
        /// </summary>
        public string RestUri
        {
            get
            {
                return IsReal ?
                    "https://api.accounts.example/qbo30/rest" :
                    "https://api-test.accounts.example/qbo1/rest";
            }
        }
    }
}
