/*
 * Holds the names, company and phone of one vendor for the vendor lookup.
 */
namespace QBPOSShell.Lookup
{
    public class VendorLookupEntry : LookupEntryBase
    {
        public string LastName          { get; set; }
        public string FirstName         { get; set; }

        public string Company           { get; set; }

        public string Phone             { get; set; }
    }
}
