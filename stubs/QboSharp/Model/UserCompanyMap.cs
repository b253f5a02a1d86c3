// Replacement for the QboSharp client library (not available): a company the user may open.
namespace QboSharp.Model
{
    public class UserCompanyMap
    {
        public string BaseURI { get; set; }
        public string CompanyId { get; set; }
        public string CompanyName { get; set; }
    }
}
