using Intuit.LORVIVIO.WebStorage.Model;
using System.Collections.Generic;

namespace Intuit.LORVIVIO.WebStorage.Serializers
{
    public partial class ItemDeserializer : JsonDeserializer<Item>
    {
        /// <summary>
        /// Walks a dynamic price list and copies each element's Price and PriceLevel into a new
        /// ItemPrice; members are bound at run time, so a missing one throws then.
        /// </summary>
        private List<ItemPrice> GetProductPrices(dynamic prices)
        {
            List<ItemPrice> _prices = new List<ItemPrice>();
            // A null price list skips the loop and returns an empty list, never null.
            if (prices != null)
            {
                for (int i = 0; i < prices.Count; i++)
                {
                    _prices.Add(new ItemPrice()
                    {
                        Amount = prices[i].Price,
                        PriceLevel = prices[i].PriceLevel
                    });
                }
            }
            return _prices;
        }
    }

}
