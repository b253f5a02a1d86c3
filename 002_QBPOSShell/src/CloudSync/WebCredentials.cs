/*
 * Holds a login name and password as plain settable strings.
 */
namespace QBPOSShell.CloudSync
{
    public class WebCredentials
    {
        public string Login { get; set; }
        public string Password { get; set; }
    }
}
