/*
 * Holds one grant whose offering id and status are stored upper-cased on assignment.
 */
namespace Intuit.LORVIVIO.WebStorage.Model
{
    public class Grant
    {
        private string _offereingId;
        private string _status;

        public string GrantId { get; set; }

        public string GrantType { get; set; }

        public string OfferingId
        {
            get { return _offereingId; }
            // ToUpper uses the current culture and throws on a null value.
            set { _offereingId = value.ToUpper(); }
        }

        public string Status
        {
            get { return _status; }
            set { _status = value.ToUpper(); }
        }
    }

}
