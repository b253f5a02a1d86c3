/*
 * Customer lookup row whose LastName returns the company name when IsCompany is set.
 */
namespace QBPOSShell.Lookup
{
    public class CustomerLookupEntry : LookupEntryBase
    {
        private string _lastName;

        public string LastName
        {
            get { return IsCompany ? Company : _lastName; }
            set { _lastName = value; }
        }

        public string FirstName { get; set; }

        public string Company { get; set; }

        public bool IsCompany { get; set; }
    }
}
