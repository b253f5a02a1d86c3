/*
 * Data contracts for a vendor search response. Vendor carries the search string, counts, a status
 * code, an error message and an array of Merchant entries, each holding business, location and
 * industry details. Only members marked DataMember take part in data-contract serialization, and
 * they use the property names exactly as written.
 */
namespace QBPOSShell.ViewModel.Vendors
{
    using System.Runtime.Serialization;

    //Vendor response class
    [DataContract]
    public class Vendor
    {
        [DataMember]
        public string version { get; set; }
        [DataMember]
        public string searchString { get; set; }
        /// <summary>
        /// numSuggestions and numMerchants are separate values from the response, and nothing here
        /// ties numMerchants to the length of the merchants array.
        /// </summary>
        [DataMember]
        public int numSuggestions { get; set; }
        [DataMember]
        public int numMerchants { get; set; }
        [DataMember]
        public Merchant[] merchants { get; set; }
        [DataMember]
        public string errorMessage { get; set; }
        [DataMember]
        public int statusCode { get; set; }
    }

    //Merchant details class
    [DataContract]
    public class Merchant 
    {
        [DataMember]
        public long id { get; set; }        
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public string legalName { get; set; }
        [DataMember]
        public string street { get; set; }
        [DataMember]
        public string city { get; set; }
        [DataMember]
        public string state { get; set; }
        [DataMember]
        public long zip { get; set; }
        [DataMember]
        public string country { get; set; }
        [DataMember]
        public long phoneNumber { get; set; }
        [DataMember]
        public long sic { get; set; }
        [DataMember]
        public long naics { get; set; }
        [DataMember]
        public string qboIndustryType { get; set; }
        [DataMember]
        public double latitude { get; set; }
        [DataMember]
        public double longitude { get; set; }
        [DataMember]
        public string ceoFirstName { get; set; }
        [DataMember]
        public string ceoLastName { get; set; }
        [DataMember]
        public int employeesTotal { get; set; }
        [DataMember]
        public int yearStarted { get; set; }
        [DataMember]
        public bool isHeadquarters { get; set; }
        [DataMember]
        public double solrScore { get; set; }
        [DataMember]
        public double score { get; set; }
        /// <summary>
        /// This property is computed and has no DataMember, so it is not serialized. For example,
        /// street "A", city "B", state "C" and zip 123 give "A, B, C 123".
        /// </summary>
        public string Address { get { return street + ", " + city + ", " + state + " " + zip; } }
    }
}
