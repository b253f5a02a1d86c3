/*
 * Tests InventoryLogic reads of items, history pages, history totals, statistics, stores, vendors
 * and image counts. The constructor resets ItemSIDs 100 to 199 before each test and seeds three
 * items. Item 101 is live with CompanyOHQty 10 and QtyStore1 4. Item 102 is live. Item 103 has
 * DataState 1, so lists that drop deleted rows should skip it.
 */
using System;
using System.Linq;
using Xunit;

namespace UnitTests.BusinessLogic
{
    [Collection("CompanyDatabase")]
    public class InventoryTests
    {
        private readonly CompanyDatabase _cd;

        public InventoryTests(CompanyDatabase cd)
        {
            _cd = cd;
            _cd.Db.Execute("delete from Inventory where ItemSID between 100 and 199");
            _cd.Db.Execute("delete from InventoryHistory where ItemSID between 100 and 199");
            _cd.Db.Execute("insert into Inventory(ItemSID, DataState, QBItemType, CompanyOHQty, QtyStore1, Desc2, HasImages) values (101, 0, 0, 10, 4, 'Red', 1), (102, 0, 0, 5, 5, null, 0), (103, 1, 0, 0, 0, null, 1)");
        }

        /// <summary>
        /// Every history row belongs to item 101 and document 1. DocDate falls at midnight, daysAgo
        /// days before today.
        /// </summary>
        private void History(long sid, int store, int docType, decimal qtyDiff, decimal costDiff, decimal extPrice, int daysAgo)
        {
            _cd.Db.Execute("insert into InventoryHistory(HistorySID, ItemSID, DocSID, Store, DocType, QtyDiff, CostDiff, ExtPrice, DocDate) values (?, 101, 1, ?, ?, ?, ?, ?, ?)",
                sid, store, docType, qtyDiff, costDiff, extPrice, DateTime.Today.AddDays(-daysAgo));
        }

        [Fact]
        public void ItemHistoryPagesNewestFirstWithRunningOnHandAndCounts()
        {
            History(1, 1, 0, -2, -6, 20, 1);
            History(2, 1, 2, 5, 15, 0, 2);
            History(3, 2, 4, 3, 9, 0, 3);
            var logic = _cd.Logic.InventoryLogic;

            // Store 255 asks for all stores, and the page size is 2. The running on-hand works
            // backward from CompanyOHQty 10: after sid 1 (-2) it is 10; before that it was 12,
            // which is QtyNew for sid 2.
            var first = logic.GetItemHistoryPage(101, 255, 2, DateTime.Now);
            // Passing the last row of the first page continues after sid 2 and carries 12 forward,
            // so sid 3 (+5 undone) gets 12 - 5 = 7.
            var second = logic.GetItemHistoryPage(101, 255, 2, DateTime.Now, first.Last());

            Assert.Equal(new long[] { 1, 2 }, first.Select(h => h.HistorySID));
            Assert.Equal(new decimal?[] { 10, 12 }, first.Select(h => h.QtyNew));
            Assert.Equal(3, second.Single().HistorySID);
            Assert.Equal(7, second.Single().QtyNew);
            Assert.Equal(3, logic.ItemHistoryCount(101, 255));
            // Store 1 holds sids 1 and 2; sid 3 is in store 2.
            Assert.Equal(2, logic.ItemHistoryCount(101, 1));
            // The date acts as an upper bound. Sids 2 and 3, two and three days back, fall before
            // yesterday minus an hour; sid 1, at yesterday's midnight, does not.
            Assert.Equal(2, logic.ItemHistoryCount(101, 255, DateTime.Today.AddDays(-1).AddHours(-1)));
        }

        [Fact]
        public void HistoryAddendumCountsOutgoingQuantitiesPositiveForAllStoresAndForOne()
        {
            History(1, 1, 0, -2, -6, 20, 1);
            History(2, 1, 1, 1, 3, 8, 1);
            History(3, 1, 2, 5, 15, 0, 2);

            // Sold counts -2 as 2, SalesReturns 1, Received 5. NetSales is 20 - 8 = 12 and
            // CostOfGoods is 6 - 3 = 3.
            var all = _cd.Logic.InventoryLogic.GetItemHistoryAddendum(101, 255);
            var store1 = _cd.Logic.InventoryLogic.GetItemHistoryAddendum(101, 1);
            // Store 2 has no history rows here, so every total stays 0.
            var store2 = _cd.Logic.InventoryLogic.GetItemHistoryAddendum(101, 2);

            Assert.Equal(new double[] { 2, 1, 5, 12, 3 }, new[] { all.Sold, all.SalesReturns, all.Received, all.NetSales, all.CostOfGoods });
            Assert.Equal(new double[] { 2, 1, 5, 12, 3 }, new[] { store1.Sold, store1.SalesReturns, store1.Received, store1.NetSales, store1.CostOfGoods });
            Assert.Equal(0, store2.Sold);
        }

        [Fact]
        public void AllItemsAndOneItemAndImageCounts()
        {
            _cd.Db.Execute("delete from InventoryPictures");
            _cd.Db.Execute("insert into InventoryPictures(ItemSID, PictureNum, DataState) values (101, 1, 0), (101, 2, 0), (103, 1, 1)");

            // DataState 0 keeps 103 out. The result is sorted because order is not part of the
            // contract.
            Assert.Equal(new long[] { 101, 102 }, _cd.Logic.InventoryLogic.GetAllItems(0).Select(i => i.ItemSID).OrderBy(s => s));
            Assert.Equal(4m, _cd.Logic.InventoryLogic.GetItem(101).QtyStore1);
            // An unknown ItemSID gives null.
            Assert.Null(_cd.Logic.InventoryLogic.GetItem(199));
            // ItemImageCount counts one item, 101, although it has two pictures. TotalImageCount
            // counts the two live pictures and leaves out 103's DataState 1 picture.
            Assert.Equal(1, _cd.Logic.InventoryLogic.ItemImageCount());
            Assert.Equal(2, _cd.Logic.InventoryLogic.TotalImageCount());
        }

        [Fact]
        public void ItemsWithStatisticsLongDescriptionAndStores()
        {
            _cd.Db.Execute("delete from InventoryStatistics; delete from InventoryLongDesc; delete from InventoryStore");
            _cd.Db.Execute("insert into InventoryStatistics(ItemSID, This_Sales_Value) values (101, 12.5)");
            _cd.Db.Execute("insert into InventoryLongDesc(ItemSID, Desc2) values (101, 'Red cotton shirt')");
            _cd.Db.Execute("insert into InventoryStore(ItemSID, Store, ReorderPoint) values (101, 1, 3), (101, 2, 4), (102, 1, 6)");

            // The SIDs go in as one comma-separated string. The flag decides whether store rows
            // are attached.
            var single = _cd.Logic.InventoryLogic.GetMultipleItemsWithItemStores("101,102", false).OrderBy(i => i.ItemSID).ToList();
            var multi = _cd.Logic.InventoryLogic.GetMultipleItemsWithItemStores("101,102", true).OrderBy(i => i.ItemSID).ToList();

            Assert.Equal(12.5, single[0].This_Sales_Value);
            // The long description replaces the "Red" held in Inventory.Desc2.
            Assert.Equal("Red cotton shirt", single[0].Desc2);
            Assert.Equal(new long[] { 101, 102 }, multi.Select(i => i.ItemSID));
            Assert.Equal(new[] { 1, 2 }, multi[0].Stores.Select(s => s.Store).OrderBy(s => s));
            // Item 102's one store row comes back with its reorder point.
            Assert.Equal(6m, multi[1].Stores.Single().ReorderPoint);
        }

        [Fact]
        public void MultiStoreItemsComeBackOnceWithAllTheirStoresWhenStoreRowsWereAddedInTurn()
        {
            _cd.Db.Execute("delete from InventoryStore");
            // The store rows are interleaved between items, so the grouping cannot depend on rows
            // arriving in item order.
            foreach (var row in new[] { "101, 1", "102, 1", "101, 2", "102, 2", "101, 3" })
                _cd.Db.Execute("insert into InventoryStore(ItemSID, Store) values (" + row + ")");

            var items = _cd.Logic.InventoryLogic.GetMultipleItemsWithItemStores("101,102", true);

            Assert.Equal(new long[] { 101, 102 }, items.Select(i => i.ItemSID).OrderBy(s => s));
            // Each item appears once, with all its stores collected.
            Assert.Equal(new[] { 1, 2, 3 }, items.Single(i => i.ItemSID == 101).Stores.Select(s => s.Store).OrderBy(s => s));
        }

        [Fact]
        public void VendorDetailsAreGroupedByItem()
        {
            _cd.Db.Execute("delete from InventoryVendor");
            _cd.Db.Execute("insert into InventoryVendor(ItemSID, VendorPos, VendName) values (101, 0, 'A'), (101, 1, 'B'), (102, 0, 'C')");

            // The result is keyed by ItemSID and holds all vendor rows of each item.
            var vendors = _cd.Logic.InventoryLogic.FetchVendorDetailsForAllItems();

            Assert.Equal(new[] { "A", "B" }, vendors[101].Select(v => v.VendName).OrderBy(n => n));
            Assert.Equal("C", vendors[102].Single().VendName);
        }
    }
}
