using Intuit.LORVIVIO.WebStorage.Model;

namespace Intuit.LORVIVIO.WebStorage.Serializers
{
    public partial class SalesReceiptDeserializer : JsonDeserializer<SalesReceipt>
    {
    }
}
