/*
 * Converts inventory items in both directions between the web-storage Item model and POS XML
 * elements, and builds Item lists from mobile-sync records. ToPOSXml writes an Item element with
 * the sync token advanced by one and a Price child for each price. ToItem reads an element of that
 * shape and keys the result as "pos:" plus the ItemSID. convertToInventory maps each
 * MobileSyncItem field by field through WebStorageCheckHelper. It turns numeric codes into
 * data-state and item-type strings and expands five fixed price fields into price levels 0 to 4.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Intuit.LORVIVIO.WebStorage.Model;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.BusinessLogic.MobileSync;

namespace QBPOSShell.CloudSync
{
    public static class ItemConvertor
    {
        public static XElement ToPOSXml(this Item item)
        {
            return new XElement(
                "Item",
                item.SID.NonZeroToXml("ItemSID"),
                new XElement("DataState", item.DataState),
                new XElement("MobileSyncToken", item.SyncToken + 1),
                new XElement("MobileId", item.Id),
                new XElement("ItemType", item.ItemType),
                new XElement("IsMobile", item.UseForMobile),
                new XElement("IsTaxable", item.Taxable),
                new XElement("Desc1", item.Name),
                new XElement("Desc2", item.Desc),
                new XElement("Attr", item.ItemAttribute),
                new XElement("Size", item.ItemSize),
                new XElement("ItemNum", item.ItemNumber),
                new XElement("Comments", item.Comments),
                new XElement("Department", item.DepartmentRef),
                item.Prices == null ? null : item.Prices.Select(x => new XElement("Price", new XElement("PriceLevel", x.PriceLevel), new XElement("Amount", x.Amount)))
                );
        }

        public static Item ToItem(this XElement xml)
        {
            return new Item()
            {
                SID = xml.ElementLong("ItemSID"),
                ExternalKey = "pos:" + xml.ElementString("ItemSID"),
                DataState = xml.ElementString("DataState"),
                MetaData = new MetaData
                {                   
                    LastUpdatedTime = xml.ElementDate("LastUpdatedMobile")
                },
                SyncToken = xml.ElementSyncToken("MobileSyncToken"),
                Id = xml.ElementId("MobileId"),
                ItemType = xml.ElementString("ItemType"),
                UseForMobile = xml.ElementBool("IsMobile"),
                Taxable = xml.ElementBool("IsTaxable"),
                Name = xml.ElementStringCloud("Desc1"),
                Desc = xml.ElementStringCloud("Desc2"),
                ItemAttribute = xml.ElementStringCloud("Attr"),
                ItemSize = xml.ElementStringCloud("Size"),
                ItemNumber = xml.ElementInt("ItemNum"),
                Comments = xml.ElementStringCloud("Comments"),
                DepartmentRef = xml.ElementULong("Department"),
                Prices = new List<ItemPrice>(xml.Elements("Price").Select(p => new ItemPrice()
                {
                    PriceLevel = p.ElementInt("PriceLevel"),
                    Amount = p.ElementDouble("Amount")
                }))
            };
        }

        /// <summary>
        /// Appends one Item per MobileSyncItem to posInventory in input order, without clearing
        /// what it already holds. Inventory must be non-null, and posInventory too whenever
        /// Inventory has entries.
        /// </summary>
        public static void convertToInventory(List<Item> posInventory, List<MobileSyncItem> Inventory)
        {
            // Indexed by QBItemType, so the order matters: 0 gives "Inventory" and 5 gives
            // "SpecialOrder". Any value outside 0 to 5 throws IndexOutOfRangeException.
            string[] qbItemTypes = { 
                                       "Inventory",
                                       "NonInventory",
                                       "Service",
                                       "Assembly",
                                       "Group",
                                       "SpecialOrder"
                                   };

            // An entry whose SID equals this value gets DepartmentRef 0 below.
            const long MOBILE_ADDITION = 1000000001;

            foreach (MobileSyncItem inventory in Inventory)
            {
                Item item = new Item();             
                // A DataState code of 1 maps to "Deleted", any other code to "Normal", and a
                // missing code to an empty string.
                if(inventory.DataState!=null)
                {
                    if(inventory.DataState == 1)
                    {
                        item.DataState = "Deleted";
                    }
                    else
                    {
                        item.DataState = "Normal";
                    }                   
                }
                else
                {
                    item.DataState = string.Empty;
                }

                item.SID = WebStorageCheckHelper.checkLong(inventory.ItemSID);
                item.ExternalKey = "pos:" + WebStorageCheckHelper.checkStringReturnNoSpace(inventory.ItemSID.ToString());

                MetaData metaData = new MetaData();               
                metaData.LastUpdatedTime = WebStorageCheckHelper.checkDateTime(inventory.LastUpdateMobile);                
                item.MetaData = metaData;

                item.SyncToken = WebStorageCheckHelper.checkSyncToken(inventory.MobileSyncToken);
                item.Id = WebStorageCheckHelper.checkId(inventory.MobileId);
                item.ItemType = WebStorageCheckHelper.checkStringReturnNoSpace(qbItemTypes[(int)inventory.QBItemType]);
                item.UseForMobile = WebStorageCheckHelper.checkBoolean(Convert.ToBoolean(inventory.IsMobile));
                bool taxRes;
                // With a tax code present, the item is taxable only when that code is 0: a code of
                // 0 gives true and a code of 2 gives false. With no tax code, the IsMobile flag
                // decides instead.
                if (inventory.TaxCode != null)
                {
                    taxRes = inventory.TaxCode == 0;
                }
                else
                {
                    taxRes = Convert.ToBoolean(inventory.IsMobile);
                }

                item.Taxable = WebStorageCheckHelper.checkBoolean(Convert.ToBoolean(taxRes));
                item.Name = WebStorageCheckHelper.checkString(inventory.Desc1);
                item.Desc = WebStorageCheckHelper.checkString(inventory.Desc2);
                item.ItemAttribute = WebStorageCheckHelper.checkString(inventory.Attr);
                item.ItemSize = WebStorageCheckHelper.checkString(inventory.Size);
                item.ItemNumber = WebStorageCheckHelper.checkInt(inventory.ItemNO);
                item.Comments = WebStorageCheckHelper.checkString(inventory.Comments);

                // DepartmentRef takes inventory.Id, except that an Id of 0 or an SID equal to
                // MOBILE_ADDITION both yield 0.
                if (inventory.SID == MOBILE_ADDITION || inventory.Id == 0)
                {
                    item.DepartmentRef = 0;
                }
                else
                {
                    item.DepartmentRef = WebStorageCheckHelper.checkLong(inventory.Id);
                }

                // Price1 through Price5 become levels 0 through 4 in that order, so the list
                // always holds five entries. ToPOSXml later writes each of them as its own Price
                // element.
                List<ItemPrice> prices = new List<ItemPrice>();

                ItemPrice price = new ItemPrice();
                price.PriceLevel = WebStorageCheckHelper.checkInt(0);
                price.Amount = WebStorageCheckHelper.checkDouble(inventory.Price1);
                prices.Add(price);

                ItemPrice price2 = new ItemPrice();
                price2.PriceLevel = WebStorageCheckHelper.checkInt(1);
                price2.Amount = WebStorageCheckHelper.checkDouble(inventory.Price2);
                prices.Add(price2);

                ItemPrice price3 = new ItemPrice();
                price3.PriceLevel = WebStorageCheckHelper.checkInt(2);
                price3.Amount = WebStorageCheckHelper.checkDouble(inventory.Price3);
                prices.Add(price3);

                ItemPrice price4 = new ItemPrice();
                price4.PriceLevel = WebStorageCheckHelper.checkInt(3);
                price4.Amount = WebStorageCheckHelper.checkDouble(inventory.Price4);
                prices.Add(price4);

                ItemPrice price5 = new ItemPrice();
                price5.PriceLevel = WebStorageCheckHelper.checkInt(4);
                price5.Amount = WebStorageCheckHelper.checkDouble(inventory.Price5);
                prices.Add(price5);

                item.Prices = prices;

                posInventory.Add(item);
            }
            
        }
    }
}
