/*
 * Tests orphan-receipt queries, mobile sync reads and navigation traces. The constructor clears
 * the tables and ID ranges these tests fill before each test.
 */
using System;
using System.Linq;
using Xunit;

namespace UnitTests.BusinessLogic
{
    [Collection("CompanyDatabase")]
    public class ReceiptAndSyncTests
    {
        private readonly CompanyDatabase _cd;

        public ReceiptAndSyncTests(CompanyDatabase cd)
        {
            _cd = cd;
            _cd.Db.Execute("delete from Receipt; delete from EftRecord; delete from ReceiptShipTo; delete from Customer where SID = 50; " +
                "delete from KeyValueStorage; delete from Department; delete from Inventory where ItemSID >= 200; delete from NavigationTrace");
        }

        [Fact]
        public void OrphanReceiptsTheirCountAndShippingUsage()
        {
            _cd.Db.Execute("insert into Customer(SID, FName, LName) values (50, 'Ann', 'Lee')");
            // Every receipt bills customer 50, totals 25.5 and has a tax of 1.5. Only the SID,
            // number, tender type, dates and DataState differ between rows.
            const string receipt = "insert into Receipt(SID, ReceiptNum, TenderType, Cashier, Total, ReceiptDate, ReceiptTime, TaxAmount, BillToSID, DataState, IsMobile, CreationDate) values (?, ?, ?, 'Sam', 25.5, ?, ?, 1.5, 50, ?, 0, ?)";
            _cd.Db.Execute(receipt, 11, 501, 3, new DateTime(2026, 3, 4), new DateTime(2026, 3, 4, 13, 5, 9), 2, DateTime.Now);
            _cd.Db.Execute(receipt, 12, 502, 1, DateTime.Today, DateTime.Now, 2, DateTime.Now);
            _cd.Db.Execute(receipt, 13, 503, 5, DateTime.Today, DateTime.Now, 2, DateTime.Now.AddDays(-40));
            _cd.Db.Execute(receipt, 14, 504, 3, DateTime.Today, DateTime.Now, 0, DateTime.Now);
            _cd.Db.Execute(receipt, 15, 505, 1, DateTime.Today, DateTime.Now, 2, DateTime.Now);
            _cd.Db.Execute("insert into EftRecord(EftSID, ReceiptSID, EftCardNumber, EftAmount) values (90, 11, 'xxxx1111', 25.5)");
            _cd.Db.Execute("insert into ReceiptShipTo(SID, ShipCarrier) values (11, 2), (12, 0)");

            var orphans = _cd.Logic.Receipt.GetOrphanReceipts();

            // Only 11 and 13 qualify. Receipt 14 has DataState 0, and 12 and 15 have TenderType 1,
            // which the expected list leaves out. Receipt 13 comes first, since its CreationDate
            // is forty days back.
            Assert.Equal(new[] { "13", "11" }, orphans.Select(o => o.SID));
            var r = orphans[1];
            // Fields come back as text. The date reads month first, the time uses 24 hours, the
            // name joins FName and LName of customer 50, and the card number and EftSID come from
            // the EftRecord that points to receipt 11.
            Assert.Equal(new[] { "501", "03-04-2026", "13:05:09", "1.5", "Ann Lee", "xxxx1111", "90" },
                new[] { r.ReceiptNum, r.RecptDate, r.RecptTime, r.TaxAmount, r.CustomerName, r.EftCardNumber, r.EftSID });
            // The mixed int and decimal values are compared as doubles.
            Assert.Equal(new[] { 3, 25.5, 25.5 }, new[] { r.Tendertype, r.Total, r.EftAmount });
            Assert.Equal(2, _cd.Logic.Receipt.GetOrphanReceiptsCount());
            // Only receipt 11's ship-to row has a nonzero ShipCarrier.
            Assert.Equal(1, _cd.Logic.Receipt.GetShippingMgrUsage());
        }

        [Fact]
        public void MobileSyncKeyValueDepartmentsAndItems()
        {
            _cd.Db.Execute("insert into KeyValueStorage(EntryKey, Value) values ('k1', 'v1')");
            _cd.Db.Execute("insert into Department(SID, DeptName, MobileId, MobileSyncStatus) values (5, 'Tools', 55, 1), (6, 'Toys', 66, 0)");
            _cd.Db.Execute("insert into Inventory(ItemSID, DeptSID, Price1, MobileSyncStatus) values (250, 5, 9.99, 1), (251, 5, 1, 0)");
            var logic = _cd.Logic.MobileSyncLogic;

            Assert.Equal("v1", logic.GetValueFromKey("k1"));
            // A missing key gives null.
            Assert.Null(logic.GetValueFromKey("k2"));
            // Only the department with MobileSyncStatus 1 is returned.
            Assert.Equal("Tools", logic.GetDepartmentsForMobileSync().Single().DeptName);
            var item = logic.GetInventoryForMobileSync().Single();
            // Only item 250 has MobileSyncStatus 1. Its Id is 55, the MobileId of department 5
            // that it belongs to.
            Assert.Equal(new decimal?[] { 250, 55, 9.99m }, new decimal?[] { item.ItemSID, item.Id, item.Price1 });
        }

        [Fact]
        public void NavigationTracesAreTheLiveRows()
        {
            _cd.Db.Execute("insert into NavigationTrace(SID, DataState, CreationDate, Caption) values (1, 0, ?, 'Receipt 501'), (2, 1, ?, 'old')", DateTime.Now, DateTime.Now);

            // The DataState 1 trace is left out.
            Assert.Equal("Receipt 501", _cd.Logic.NavigationBusinessLogic.GetNavigationTraces().Single().Caption);
        }
    }
}
