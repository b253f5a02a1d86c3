/*
 * Serializes a collection of products to JSON shaped as {"Products":{"Product":[...]}}. It
 * registers rename and ignore rules on the inherited resolver, then serializes with that resolver
 * and the inherited converter. The renames give Item and price fields their output names; for
 * example, Desc becomes Description and ItemPrice.Amount becomes Price.
 */
using System.Collections.Generic;
using Intuit.LORVIVIO.WebStorage.Model;
using Newtonsoft.Json;

namespace Intuit.LORVIVIO.WebStorage.Serializers
{
    public class ItemJsonSerializer : JsonSerializers<Item>
    {
        #region Nested type: Items

        public class Products
        {
            public List<Item> Product { get; set; }
        }

        #endregion

        #region Nested type: PosItems

        public class PosProducts
        {
            public Products Products { get; set; }
        }

        #endregion

        public ItemJsonSerializer()
        {
            ResourceName = "product";
        }

        #region IExtendedSerializer<Item> Members

        public override string SerializeData(POSCollections<Item> content)
        {
            var posProducts = new PosProducts {Products = new Products {Product = LoadItemData(content)}};

            // One call takes several names, and each is added to the POSEntity set; repeats on
            // later calls are absorbed.
            jsonResolver.IgnoreProperty(typeof (POSEntity), "SyncTokenSpecified", "SID", "IdSpecified");

            jsonResolver.IgnoreProperty(typeof (MetaData), "CreateTimeSpecified",
                                        "LastUpdatedTimeSpecified", "ServerLastUpdatedTimeSpecified");
            jsonResolver.RenameProperty(typeof (MetaData), "LastUpdatedTime", "ClientLastUpdatedTime");
            jsonResolver.RenameProperty(typeof (Item), "Desc", "Description");
            jsonResolver.RenameProperty(typeof (Item), "Prices", "ProductPriceList");
            jsonResolver.RenameProperty(typeof (Item), "DepartmentRef", "CategoryId");
            // This applies to the MetaData property that POSEntity declares, so every serialized
            // entity gets it, not only Item.
            jsonResolver.RenameProperty(typeof (POSEntity), "MetaData", "Metadata");
            jsonResolver.RenameProperty(typeof (ItemPrice), "Amount", "Price");

            var settings = new JsonSerializerSettings
            {
                ContractResolver = jsonResolver,
                Converters = new List<JsonConverter> {jsonFormatter}
            };

            var json = JsonConvert.SerializeObject(posProducts, settings);
            return json;
        }

        #endregion

        /// <summary>
        /// Copies the collection into a List for the Products wrapper; null content makes AddRange
        /// throw.
        /// </summary>
        private List<Item> LoadItemData(POSCollections<Item> content)
        {
            var result = new List<Item>();
            result.AddRange(content);
            return result;
        }
    }
}
