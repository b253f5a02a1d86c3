/*
 * Sets up a vendor lookup that requests the vendor SID, names and company. It orders entries by
 * company and maps each returned XML property onto a VendorLookupEntry.
 */
using System;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.Lookup
{
    public class VendorLookup : LookupBase<VendorLookupEntry>
    {
        public VendorLookup(POSService posService) : base(posService)
        {
            // Field names are separated by %2C, the URL encoding of a comma.
            Fields = "VndrSID%2CFName%2CLName%2CCompany";
            SchemaType = SchemaType.Vendor;
            OrderSelector = (i) => i.Company;
        }

        /// <summary>
        /// Property names without a case are ignored, leaving that field unset. A VndrSID that is
        /// not an integer makes Int64.Parse throw.
        /// </summary>
        protected override void ReadXMLProperty(VendorLookupEntry entry, string name, string value)
        {
            switch (name)
            {
                case "VndrSID":
                    entry.SID = Int64.Parse(value);
                    break;
                case "LName":
                    entry.LastName = value;
                    break;
                case "FName":
                    entry.FirstName = value;
                    break;
                case "Company":
                    entry.Company = value;
                    break;
                case "Phone1":
                    entry.Phone = value;
                    break;
            }
        }
    }
}
