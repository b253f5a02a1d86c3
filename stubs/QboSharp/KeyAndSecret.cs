// Replacement for the QboSharp client library (not available): an OAuth key and its secret,
// as 009's KeyAndSecret.
namespace QboSharp
{
    public class KeyAndSecret
    {
        public string Key { get; private set; }
        public string Secret { get; private set; }

        public KeyAndSecret(string key, string secret)
        {
            Key = key;
            Secret = secret;
        }

        /// <summary>
        /// Parses the "key secret" form written by ToString; null or empty input leaves both null.
        /// </summary>
        public KeyAndSecret(string keyAndSecret)
        {
            if (string.IsNullOrEmpty(keyAndSecret))
                return;
            var data = keyAndSecret.Split(' ');
            Key = data[0];
            Secret = data[1];
        }

        public override string ToString()
        {
            return Key + ' ' + Secret;
        }
    }
}
