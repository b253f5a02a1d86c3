// Replacement for the QboSharp client library (not available): an online customer.
namespace QboSharp.Model
{
    public class Customer : QboEntity
    {
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
    }
}
