/*
 * Holds a signed-in user's login name, auth id, ticket and current realm.
 */
namespace Intuit.LORVIVIO.WebStorage.Model
{
    public class User
    {
        public string LoginName { get; set; }
        public string AuthId { get; set; }
        public string Ticket { get; set; }
        public string CurrentRealmId { get; set; }
    }
}
