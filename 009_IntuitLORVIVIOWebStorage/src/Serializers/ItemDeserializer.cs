/*
 * Turns a dynamic JSON payload of products into a collection of Item objects, one for each entry
 * under Products.Product. GetData copies each product's fields and metadata, then hands its
 * ProductPrice list to GetProductPrices. A failure while mapping one product is caught, so the
 * partly filled Item still joins the result and carries the exception message in Error.
 */
using Intuit.LORVIVIO.WebStorage.Model;
using System;
using System.Collections.Generic;

namespace Intuit.LORVIVIO.WebStorage.Serializers
{
    public partial class ItemDeserializer : JsonDeserializer<Item>
    {
        public ItemDeserializer()
        {
            // These two names are stored on the base deserializer and are the same for every
            // instance.
            RootElement = "Item";
            ResourceName = "products";
        }

        public override POSCollections<Item> GetData(dynamic data)
        {
            var items = new POSCollections<Item>();
            // A missing level anywhere in the path, or an empty Product list, yields an empty
            // collection rather than null.
            if (data != null && data.Products != null && data.Products.Product != null && data.Products.Product.Count > 0)
            {
                for (var i = 0; i < data.Products.Product.Count; i++) 
                {
                    var obj = new Item();
                    MetaData metaData;
                    try
                    {
                        obj.Id = data.Products.Product[i].Id;
                        obj.SyncToken = data.Products.Product[i].SyncToken;
                        obj.Name = data.Products.Product[i].Name;
                        // The payload's CategoryId is stored as the item's DepartmentRef.
                        obj.DepartmentRef = data.Products.Product[i].CategoryId;
                        obj.Desc = data.Products.Product[i].Description;

                        obj.ExternalKey = data.Products.Product[i].ExternalKey;
                        obj.DataState = data.Products.Product[i].DataState;
                        obj.ItemAttribute = data.Products.Product[i].ItemAttribute;
                        obj.ItemNumber = data.Products.Product[i].ItemNumber;
                        obj.ItemSize = data.Products.Product[i].ItemSize;
                        obj.ItemType = data.Products.Product[i].ItemType;
                        obj.Taxable = data.Products.Product[i].Taxable;
                        obj.UseForMobile = data.Products.Product[i].UseForMobile;

                        //MetaData 

                        metaData = new MetaData();
                        metaData.CreateTime = data.Products.Product[i].Metadata != null ? data.Products.Product[i].Metadata.CreateTime : null;
                        metaData.ServerLastUpdatedTime = data.Products.Product[i].Metadata != null ? data.Products.Product[i].Metadata.ServerLastUpdatedTime : null;
                        // Only the client time is parsed and converted to UTC. CreateTime and
                        // ServerLastUpdatedTime are copied as given, and each time stays null when
                        // Metadata is absent.
                        metaData.LastUpdatedTime = data.Products.Product[i].Metadata != null && data.Products.Product[i].Metadata.ClientLastUpdatedTime != null ? Convert.ToDateTime(data.Products.Product[i].Metadata.ClientLastUpdatedTime).ToUniversalTime() : null;
                        obj.MetaData = metaData;

                        //price

                        obj.Prices = GetProductPrices(data.Products.Product[i].ProductPrice);
                    }
                    catch(Exception ex)
                    {
                        // Fields assigned before the failing line keep their values, and later
                        // ones stay at their defaults.
                        obj.Error = ex.Message;
                        Logger.Debug(string.Format(" An Error occured while syncing item, item id # {0} with error {1}", obj.Id, ex.Message));
                    }

                    // Runs on both success and failure, so the result has one Item for each input
                    // product.
                    items.Add(obj);
                }
            }
            return items;
        }

        private List<ItemPrice> GetProductPrices(dynamic prices)
        {
            List<ItemPrice> _prices = new List<ItemPrice>();
            // A null price list gives an empty list. Each entry maps Price to Amount and keeps
            // PriceLevel unchanged.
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
