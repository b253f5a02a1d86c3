/*
 * Serializes a collection of item images to JSON shaped as {"Images":{"ProductImage":[...]}}. It
 * first registers rename and ignore rules on the inherited contract resolver, then serializes with
 * that resolver and the inherited converter. The rules map CLR property names to their output
 * names and drop sync, SID and metadata fields. LoadItemImageData only copies the collection into
 * a List that the wrapper types can hold.
 */
using System.Collections.Generic;
using Intuit.LORVIVIO.WebStorage.Model;
using Newtonsoft.Json;

namespace Intuit.LORVIVIO.WebStorage.Serializers
{
    public class ItemImageJsonSerializer : JsonSerializers<ItemImage>
    {
        public ItemImageJsonSerializer()
        {
            ResourceName = "image";
        }

        #region IExtendedSerializer<T> Members

        public override string SerializeData(POSCollections<ItemImage> content)
        {
            var posImages = new PosImages {Images = new ItemImages {Images = LoadItemImageData(content)}};

            // Only the inner list key becomes ProductImage; the outer PosImages.Images key stays
            // Images.
            jsonResolver.RenameProperty(typeof (ItemImages), "Images", "ProductImage");
            jsonResolver.RenameProperty(typeof (ItemImage), "Image", "ImageBytes");
            // Listed names are not dropped outright; the resolver decides per instance, and for
            // ItemImage it drops them.
            jsonResolver.IgnoreProperty(typeof (ItemImage), "DataState");
            jsonResolver.RenameProperty(typeof (ItemImage), "ItemRef", "ProductId");

            // POSEntity and MetaData rules reach only properties that those types declare
            // themselves, because the resolver matches on the declaring type.
            jsonResolver.IgnoreProperty(typeof (POSEntity), "SyncTokenSpecified");
            jsonResolver.IgnoreProperty(typeof (MetaData), "CreateTimeSpecified");
            jsonResolver.IgnoreProperty(typeof (MetaData), "LastUpdatedTimeSpecified");

            jsonResolver.IgnoreProperty(typeof (MetaData), "ServerLastUpdatedTimeSpecified");
            // ServerLastUpdatedTime is dropped here, whereas the product serializer leaves it in.
            jsonResolver.IgnoreProperty(typeof (MetaData), "ServerLastUpdatedTime");
            // Rename keys are CLR property names, so LastUpdatedTime goes out as ClientLastUpdatedTime;
            // the ignore rules still see the original name.
            jsonResolver.RenameProperty(typeof (MetaData), "LastUpdatedTime", "ClientLastUpdatedTime");
            jsonResolver.IgnoreProperty(typeof (POSEntity), "SID");
            jsonResolver.IgnoreProperty(typeof (POSEntity), "IdSpecified");
            jsonResolver.IgnoreProperty(typeof (ItemImage), "ItemName");


            var settings = new JsonSerializerSettings
            {
                ContractResolver = jsonResolver,
                Converters = new List<JsonConverter> {jsonFormatter}
            };

            var json = JsonConvert.SerializeObject(posImages, settings);
            return json;
        }

        #endregion

        /// <summary>
        /// Copies the elements in enumeration order; a null collection makes AddRange throw.
        /// </summary>
        private List<ItemImage> LoadItemImageData(POSCollections<ItemImage> content)
        {
            var result = new List<ItemImage>();
            result.AddRange(content);

            return result;
        }

        #region Nested type: ItemImages

        /// <summary>
        /// Wrapper types that exist to give the JSON its two nesting levels.
        /// </summary>
        public class PosImages
        {
            public ItemImages Images { get; set; }
        }

        public class ItemImages
        {
            public List<ItemImage> Images { get; set; }
        }

        #endregion
    }
}
