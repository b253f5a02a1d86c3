using Intuit.LORVIVIO.WebStorage.Model;
using Intuit.LORVIVIO.WebStorage.ViewModels;

namespace Intuit.LORVIVIO.WebStorage.Serializers
{
    public partial class ItemDeserializer : JsonDeserializer<Item>
    {
        /// <summary>
        /// Sets the JSON root element and resource this deserializer reads items from.
        /// </summary>
        public ItemDeserializer()
        {
            RootElement = "Item";
            ResourceName = "products";
        }
    }
}
