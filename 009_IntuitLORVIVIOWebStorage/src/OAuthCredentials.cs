/*
 * Holds the consumer and access key pairs used to sign requests. The fields are public and can be
 * set directly or through SetOauthKeys.
 */
namespace Intuit.LORVIVIO.WebStorage
{
    public class OAuthCredentials
    {
        public string ConsumerKey;
        public string ConsumerKeySecret;
        public string AccessKey;
        public string AccessKeySecret;

        public void SetOauthKeys(string consumerKey, string consumerSecret, string accessToken,string accessTokenSecret )
        {
            ConsumerKey = consumerKey;
            ConsumerKeySecret = consumerSecret;
            AccessKey = accessToken;
            AccessKeySecret = accessTokenSecret;
        }

        public void ResetKeys()
        {
            // After a reset the keys are empty strings, not null.
            ConsumerKey = string.Empty;
            ConsumerKeySecret = string.Empty;
            AccessKey = string.Empty;
            AccessKeySecret = string.Empty;
        }
    }
}
