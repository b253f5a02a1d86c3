/*
 * Holds a key and secret pair, given separately or parsed from one space-separated string, and
 * writes it back in that same form through ToString.
 */
namespace Intuit.LORVIVIO.WebStorage
{
    public class KeyAndSecret
    {
        public string Key { get; private set; }
        public string Secret { get; private set; }
        public string Error { get; set; }

        public KeyAndSecret(string key, string secret)
        {
            Key = key;
            Secret = secret;
        }

        public KeyAndSecret(string keyAndSecret)
        {
            if (string.IsNullOrEmpty(keyAndSecret))
                return;
            // Splits on each space, so "abc def" gives Key "abc" and Secret "def"; null or empty
            // input leaves both null, which IsInvalid reports.
            var data = keyAndSecret.Split(' ');
            Key = data[0];
            Secret = data[1];
        }

        public override string ToString()
        {
            return Key + ' ' + Secret;
        }

        public bool IsInvalid()
        {
            return string.IsNullOrEmpty(Key) || string.IsNullOrEmpty(Secret);
        }
    }
}
