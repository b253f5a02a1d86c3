/*
 * Turns a dynamic JSON payload of product images into a collection of ItemImage objects. GetData
 * walks Images.ProductImage in order, copies each entry's fields and metadata times onto a new
 * ItemImage, and adds one result per entry. A failure while reading one entry is recorded on that
 * item's Error instead of stopping the loop, so the output has as many items as the input list.
 */
using Intuit.LORVIVIO.WebStorage.Model;
using Newtonsoft.Json;
using System;

namespace Intuit.LORVIVIO.WebStorage.Serializers
{
    public class ItemImageDeserializer : JsonDeserializer<ItemImage>
    {
        #region Public Constructor

        /// <summary>
        /// Sets the inherited RootElement and ResourceName that name this deserializer's image
        /// payload.
        /// </summary>
        public ItemImageDeserializer()
        {
            RootElement = "ItemImage";
            ResourceName = "images";
        }

        #endregion

        #region Overrides

        public override POSCollections<ItemImage> GetData(dynamic data)
        {
            POSCollections<ItemImage> result = new POSCollections<ItemImage>();

            // A null payload, a missing Images or ProductImage member, or an empty list all return
            // an empty collection.
            if (data != null && data.Images != null && data.Images.ProductImage != null && data.Images.ProductImage.Count > 0)
            {
                for (int i = 0; i < data.Images.ProductImage.Count; i++)
                {
                    ItemImage temp = new ItemImage();
                    try
                    {
                        temp.Id = (ulong?)data.Images.ProductImage[i].Id;
                        // ProductId is cast to a non-nullable ulong, so a null value throws and
                        // the entry goes to the catch with ItemRef left unset.
                        temp.ItemRef = (ulong)data.Images.ProductImage[i].ProductId;
                        temp.SyncToken = (uint?)data.Images.ProductImage[i].SyncToken;
                        temp.ItemName = (String)data.Images.ProductImage[i].Name;
                        temp.Image = (String)data.Images.ProductImage[i].ImageBytes;
                        temp.ExternalKey = (String)data.Images.ProductImage[i].ExternalKey;
                        temp.DataState = (String)data.Images.ProductImage[i].DataState;
                        temp.MetaData = new MetaData();
                        // When Metadata is absent, both times stay null instead of throwing.
                        temp.MetaData.CreateTime = (DateTime?)(data.Images.ProductImage[i].Metadata != null ? data.Images.ProductImage[i].Metadata.CreateTime : null);
                        temp.MetaData.ServerLastUpdatedTime = (DateTime?)(data.Images.ProductImage[i].Metadata != null ? data.Images.ProductImage[i].Metadata.ServerLastUpdatedTime : null);
                        // The client update time comes as ClientLastUpdatedTime, the name the
                        // serializer sends. Only it is converted to UTC; a value read as local
                        // time, such as 10:00 at UTC+2, is stored as 08:00.
                        temp.MetaData.LastUpdatedTime = (DateTime?)((data.Images.ProductImage[i].Metadata != null && data.Images.ProductImage[i].Metadata.ClientLastUpdatedTime != null) ? Convert.ToDateTime(data.Images.ProductImage[i].Metadata.ClientLastUpdatedTime).ToUniversalTime() : null);
                        temp.DataState = (String)data.Images.ProductImage[i].DataState;
                        temp.Type = (String)data.Images.ProductImage[i].Type;
                    }
                    catch (Exception ex)
                    {
                        // Fields assigned before the failing line are kept, so the log shows Id
                        // when it was read before the failure.
                        temp.Error = ex.Message;
                        Logger.Debug(string.Format("An Error occured while syncing Image, Image id # {0} with error {1}", temp.Id, ex.Message));
                    }
                    // The item is added even after an error, so callers must check Error on each
                    // item.
                    result.Add(temp);
                }
            }         
            return result;
        }
        #endregion
    }
}
