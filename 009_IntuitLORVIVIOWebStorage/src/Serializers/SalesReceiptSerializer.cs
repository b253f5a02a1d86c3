/*
 * Sets the root element and resource name that the inherited serializer uses for sales receipts.
 */
using Intuit.LORVIVIO.WebStorage.Model;

namespace Intuit.LORVIVIO.WebStorage.Serializers
{
    public class SalesReceiptSerializer : POSSerializer<SalesReceipt>
    {
        public SalesReceiptSerializer()
        {
            RootElement = "SalesReceipt";
            ResourceName = "receipt";
        }
    }
}
