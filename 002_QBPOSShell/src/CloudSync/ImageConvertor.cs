/*
 * Converts item images in both directions between the web-storage ItemImage model and POS XML
 * elements, as extension methods. ToPOSXml writes an ItemImage element from the model. ToItemImage
 * reads an element into a new ItemImage and builds its external key from the SID and picture type.
 */
using System;
using System.Xml.Linq;
using Intuit.LORVIVIO.WebStorage.Model;
using Intuit.LORVIVIO.Common;

namespace QBPOSShell.CloudSync
{
    public static class ImageConvertor
    {
        public static XElement ToPOSXml(this ItemImage itemImage)
        {
            return new XElement(

                "ItemImage",
                itemImage.SID.NonZeroToXml("ItemSID"),
                new XElement("DataState", itemImage.DataState),
                new XElement("MobileSyncToken", itemImage.SyncToken + 1),
                new XElement("MobileId", itemImage.Id),
                new XElement("ItemId", itemImage.ItemRef),
                new XElement("Type", itemImage.Type),
                new XElement("Picture", itemImage.Image)
                );
        }

        public static ItemImage ToItemImage(this XElement xml)
        {
            return new ItemImage()
            {
                SID = xml.ElementLong("ItemSID"),
                ExternalKey = "pos:" + xml.ElementString("ItemSID") + ":" + xml.ElementString("PictureType"),
                DataState = xml.ElementString("DataState"),
                MetaData = new MetaData { LastUpdatedTime = xml.ElementDate("LastUpdated") },
                SyncToken = xml.ElementSyncToken("MobileSyncToken"),
                Id = xml.ElementId("MobileId"),
                ItemRef = xml.ElementULong("ItemId"),
                Type = xml.ElementString("PictureType"),
                Image = xml.ElementStringCloud("Picture"),
                ItemName = xml.ElementString("ItemName")
            };
        }
    }
}
