/*
 * Checks the extension-method converters between cloud records and the engine's XML in both
 * directions, and the bulk converters from mobile-sync database rows. The item, image, setting,
 * department and receipt converters all write MobileSyncToken as SyncToken plus one. Going to the
 * engine, an item or department with SID 0 gets no SID element. Coming back, ExternalKey is pos:
 * plus the SID, a MobileId of 0 gives a null Id, and empty elements give null. The receipt tests
 * also pin the element order the engine receives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Intuit.LORVIVIO.BusinessLogic.MobileSync;
using Intuit.LORVIVIO.WebStorage.Model;
using QBPOSShell.CloudSync;
using Xunit;
using MobileSyncDepartment = Intuit.LORVIVIO.BusinessLogic.Model.Department;

namespace UnitTests.Shell.CloudSync
{
    /// <summary>
    /// The converters between the engine's XML (and the database's mobile-sync rows) and the cloud
    /// records.
    /// </summary>
    public class ConvertorTests
    {
        [Fact]
        public void ItemGoesToTheEngineWithTheNextSyncTokenAndItsPrices()
        {
            // SID 0 means the engine has no key for the item yet, so no ItemSID is written.
            var xml = new Item { SID = 0, SyncToken = 3, Id = 9, Name = "Hat", DepartmentRef = 5,
                Prices = new List<ItemPrice> { new ItemPrice { PriceLevel = 1, Amount = 2.5 } } }.ToPOSXml();
            Assert.Null(xml.Element("ItemSID"));
            Assert.Equal("4", (string)xml.Element("MobileSyncToken"));
            Assert.Equal("Hat", (string)xml.Element("Desc1"));
            Assert.Equal("5", (string)xml.Element("Department"));
            Assert.Equal("2.5", (string)xml.Element("Price").Element("Amount"));
            // An item without prices gets no Price element, and a nonzero SID is written as
            // ItemSID.
            Assert.Null(new Item { SID = 42 }.ToPOSXml().Element("Price"));
            Assert.Equal("42", (string)new Item { SID = 42 }.ToPOSXml().Element("ItemSID"));
        }

        [Fact]
        public void ItemFromTheEngineKeysOnItsSidAndLeavesEmptyFieldsOut()
        {
            // Desc2 is empty, so Desc stays null; with no MobileSyncToken element, SyncToken is
            // null too.
            var item = XElement.Parse("<Item><ItemSID>42</ItemSID><MobileId>0</MobileId><Desc1>Hat</Desc1><Desc2></Desc2><ItemNum>7</ItemNum>" +
                "<IsTaxable>true</IsTaxable><Department>5</Department><Price><PriceLevel>2</PriceLevel><Amount>9.5</Amount></Price></Item>").ToItem();
            Assert.Equal("pos:42", item.ExternalKey);
            Assert.Null(item.Id);
            Assert.Null(item.SyncToken);
            Assert.Null(item.Desc);
            Assert.Equal(7, item.ItemNumber);
            Assert.True(item.Taxable);
            Assert.Equal(5UL, item.DepartmentRef);
            Assert.Equal(9.5, item.Prices.Single(p => p.PriceLevel == 2).Amount);
        }

        [Fact]
        public void MobileSyncItemsBecomeCloudItems()
        {
            // The three rows cover deleted, normal and unset data states, three item types, and
            // both mobile and non-mobile rows.
            var rows = new List<MobileSyncItem>
            {
                new MobileSyncItem { ItemSID = 1, DataState = 1, QBItemType = 3, TaxCode = 0, IsMobile = 0, Id = 8, Price3 = 4m, Desc1 = "" },
                new MobileSyncItem { ItemSID = 2, DataState = 0, QBItemType = 0, TaxCode = 2, IsMobile = 1, Id = 0, MobileId = 6, MobileSyncToken = 2 },
                new MobileSyncItem { ItemSID = 3, QBItemType = 1, IsMobile = 1, SID = 1000000001, Id = 8 },
            };
            var items = new List<Item>();
            // Appends one item per row to the given list, in row order.
            ItemConvertor.convertToInventory(items, rows);

            Assert.Equal(new[] { "Deleted", "Normal", "" }, items.Select(i => i.DataState));
            Assert.Equal(new[] { "Assembly", "Inventory", "NonInventory" }, items.Select(i => i.ItemType));
            // A tax code of 0 is taxable, another code is not, none follows IsMobile.
            Assert.Equal(new[] { true, false, true }, items.Select(i => i.Taxable));
            // No department for a mobile addition or a department never synced.
            Assert.Equal(new ulong?[] { 8, 0, 0 }, items.Select(i => i.DepartmentRef));
            // Price3 of 4 appears at level 2, the third of five levels 0 to 4, and every unset
            // price gives 0.
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, items[0].Prices.Select(p => p.PriceLevel));
            Assert.Equal(new[] { 0, 0, 4d, 0, 0 }, items[0].Prices.Select(p => p.Amount));
            Assert.Equal("pos:1", items[0].ExternalKey);
            // An empty Desc1 gives a null Name; this non-mobile row with Id 8 gets no Id but shows
            // 8 as its DepartmentRef.
            Assert.Null(items[0].Name);
            Assert.Null(items[0].Id);
            // A mobile row takes MobileId as Id and MobileSyncToken as SyncToken unchanged, with
            // no plus one in this direction.
            Assert.Equal(6UL, items[1].Id);
            Assert.Equal(2U, items[1].SyncToken);
        }

        [Fact]
        public void ImagesGoBothWays()
        {
            // ItemRef goes out as ItemId, and SyncToken 0 goes out as token 1.
            var xml = new ItemImage { SyncToken = 0, Id = 3, ItemRef = 9, Type = "Main", Image = "AAAA" }.ToPOSXml();
            Assert.Null(xml.Element("ItemSID"));
            Assert.Equal("1", (string)xml.Element("MobileSyncToken"));
            Assert.Equal("9", (string)xml.Element("ItemId"));

            var image = XElement.Parse("<ItemImage><ItemSID>7</ItemSID><PictureType>Main</PictureType><ItemId>9</ItemId><Picture></Picture></ItemImage>").ToItemImage();
            // The key joins the item SID and the picture type, and an empty Picture gives a null
            // Image.
            Assert.Equal("pos:7:Main", image.ExternalKey);
            Assert.Equal(9UL, image.ItemRef);
            Assert.Null(image.Image);
        }

        [Fact]
        public void SettingKeysTakeTheWebPrefixToTheEngineAndLoseItBack()
        {
            var xml = new Setting { Key = "Tip", Value = "10", SyncToken = 1 }.ToPOSXml();
            // Keys gain the web_ prefix going to the engine; coming back, only that prefix is
            // removed, and other keys pass unchanged.
            Assert.Equal("web_Tip", (string)xml.Element("Key"));
            Assert.Equal("2", (string)xml.Element("MobileSyncToken"));
            Assert.Equal("Tip", XElement.Parse("<Setting><Key>web_Tip</Key><Value>10</Value></Setting>").ToSetting().Key);
            Assert.Equal("Other", XElement.Parse("<Setting><Key>Other</Key><Value></Value></Setting>").ToSetting().Key);
            // An empty Value comes back as null.
            Assert.Null(XElement.Parse("<Setting><Key>Other</Key><Value></Value></Setting>").ToSetting().Value);
        }

        [Fact]
        public void DepartmentsGoBothWays()
        {
            var xml = new Department { SID = 4, SyncToken = 1, Id = 2, Name = "Hats", Code = "H" }.ToPOSXml();
            Assert.Equal("4", (string)xml.Element("DeptSID"));
            Assert.Equal("2", (string)xml.Element("MobileSyncToken"));
            Assert.Equal("Hats", (string)xml.Element("DeptName"));
            // The default SID of 0 writes no DeptSID.
            Assert.Null(new Department().ToPOSXml().Element("DeptSID"));

            // DeptSID forms ExternalKey pos:4, MobileId 0 leaves Id null, and the empty DeptCode
            // leaves Code null.
            var dept = XElement.Parse("<Department><DeptSID>4</DeptSID><MobileId>0</MobileId><DeptName>Hats</DeptName><DeptCode></DeptCode></Department>").ToDepartment();
            Assert.Equal("pos:4", dept.ExternalKey);
            Assert.Null(dept.Id);
            Assert.Null(dept.Code);
            Assert.Equal("Hats", dept.Name);
        }

        [Fact]
        public void MobileSyncDepartmentsBecomeCloudDepartments()
        {
            var departments = new List<Department>();
            // Id comes from MobileId only when it is nonzero; a SyncToken of 3 is kept even though
            // MobileId is 0, and an unset token gives null.
            DepartmentConvertor.convertToDepartment(departments, new List<MobileSyncDepartment>
            {
                new MobileSyncDepartment { SID = 4, DataState = 1, DeptName = "Hats", DeptCode = "", MobileId = 0, MobileSyncToken = 3 },
                new MobileSyncDepartment { SID = 5, DataState = 0, MobileId = 7 },
                new MobileSyncDepartment { SID = 6 },
            });
            Assert.Equal(new[] { "Deleted", "Normal", "" }, departments.Select(d => d.DataState));
            Assert.Equal(new ulong?[] { null, 7, null }, departments.Select(d => d.Id));
            Assert.Equal(new uint?[] { 3, null, null }, departments.Select(d => d.SyncToken));
            Assert.Equal("pos:4", departments[0].ExternalKey);
            Assert.Null(departments[0].Code);
        }

        [Fact]
        public void ReceiptGoesToTheEngineWithTendersThenDiscountsThenItems()
        {
            // Lines come in the order item, discount, payment, item; only the first item has an
            // ItemRef and a taxable Tax of 8 percent.
            var receipt = new SalesReceipt
            {
                SyncToken = 1, Id = 5, Type = "Sale", MetaData = new MetaData { CreateTime = new DateTime(2024, 1, 2) },
                SalesReceiptHeader = new SalesReceiptHeader { DocNumber = 12, ReceiptStatus = "Open" },
                Lines = new List<Line>
                {
                    new Line { Amount = 3, SalesItem = new SalesItem { ItemRef = 9, Qty = 1, Tax = new Tax { Percent = 8, Taxable = true } } },
                    new Line { Discount = new Discount { Amount = new Money(0), Percent = 10, DiscountType = "Promo" } },
                    new Line { Amount = 3, Payment = new Payment { Type = "Card", EntryMethod = "SWIPE" } },
                    new Line { Amount = 1, SalesItem = new SalesItem { Qty = 2 } },
                }
            };
            var xml = receipt.ToPOSXml();
            Assert.Equal("2", (string)xml.Element("MobileSyncToken"));
            Assert.Equal("12", (string)xml.Element("Number"));
            // TaxPercent comes from the taxable line, and the item line with no Tax makes
            // HasNonTax true.
            Assert.Equal("8", (string)xml.Element("TaxPercent"));
            Assert.Equal("true", (string)xml.Element("HasNonTax"));
            // From the first Tender on, the engine gets tenders, then discounts, then items,
            // whatever the line order; the discount with a zero amount writes only its percent and
            // reason.
            var names = xml.Elements().Select(e => e.Name.LocalName).SkipWhile(n => n != "Tender").ToArray();
            Assert.Equal(new[] { "Tender", "DiscountPercent", "DiscountReason", "Item", "Item" }, names);
            // SWIPE is written as entry method code 2.
            Assert.Equal("2", (string)xml.Element("Tender").Element("EntryMethod"));
            Assert.Equal("9", (string)xml.Element("Item").Element("ItemId"));
            // A sales line without an ItemRef gets no ItemId.
            Assert.Null(xml.Elements("Item").Last().Element("ItemId"));
        }

        [Fact]
        public void ReceiptParts()
        {
            // A zero amount with no percent or type writes nothing, and a default Tax writes only
            // IsTaxable.
            Assert.Empty(new Discount { Amount = new Money(0) }.ToPOSXml());
            Assert.Equal(new[] { "IsTaxable" }, new Tax().ToPOSXml().Select(e => e.Name.LocalName));
            // TaxPercent is null when no line carries a Tax.
            Assert.Null(new SalesReceipt { Lines = new List<Line> { new Line { SalesItem = new SalesItem() } } }.TaxPercent());
            // A receipt without lines gives only its header.
            var header = new SalesReceipt { MetaData = new MetaData(), SalesReceiptHeader = new SalesReceiptHeader() }.ToPOSXml();
            // With no lines, HasNonTax is false and no TaxPercent element is written.
            Assert.Equal(new[] { "false", null }, new[] { (string)header.Element("HasNonTax"), (string)header.Element("TaxPercent") });
            // Contact and contactless chip are 4, swipe 2, fallback 5; manual, empty and unknown 0.
            Assert.Equal(new[] { 4, 4, 2, 5, 0, 0, 0 },
                new[] { "EMV", "CONTACTLESS_EMV", "SWIPE", "FALLBACK_SWIPE", "MANUAL", "", "TAP" }.Select(m => m.GetEntryMethodCode()));
        }
    }
}
