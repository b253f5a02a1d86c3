using Intuit.LORVIVIO.WebStorage.Model;
using RestSharp.Deserializers;

namespace Intuit.LORVIVIO.WebStorage.Serializers
{
    public class SalesReceiptDeserializer : JsonDeserializer<SalesReceipt>
    {
        public SalesReceiptDeserializer()
        {
            // Reads each record from the "receipt" element inside the "receipts" collection.
            this.RootElement = "receipt";
            this.ResourceName = "receipts";
        }
    }
}
