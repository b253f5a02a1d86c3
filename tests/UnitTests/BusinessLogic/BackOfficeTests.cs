/*
 * Exercises the custom document designs, the MTL receipt queue and the quick pick layout against
 * the shared company database. xUnit builds a new instance for each test, so the constructor
 * clears these tables before every test and each test inserts only the rows it checks. The classes
 * in the CompanyDatabase collection share one fixture, which means they share one connection and
 * do not run in parallel with each other.
 */
using System;
using System.Linq;
using Intuit.LORVIVIO.Common;
using Xunit;

namespace UnitTests.BusinessLogic
{
    [Collection("CompanyDatabase")]
    public class BackOfficeTests
    {
        private readonly CompanyDatabase _cd;

        public BackOfficeTests(CompanyDatabase cd)
        {
            _cd = cd;
            // Removes only Inventory row 300, the one the layout test inserts, so item rows seeded
            // by other test classes are left alone.
            _cd.Db.Execute("delete from DocumentDesigns; delete from MTLReceiptProcess; delete from QuickPickGroup; delete from QuickPickItem; " +
                "delete from WorkstationLayout; delete from Inventory where ItemSID = 300");
        }

        [Fact]
        public void CustomReceiptDesignsGetTheComplianceChanges()
        {
            const string design = "<Design><Text>Thank you</Text></Design>";
            // Both rows hold the same design, and only Type 1 counts as a custom receipt design,
            // as the later checks show.
            _cd.Db.Execute("insert into DocumentDesigns(Type, DesignFileName, ImageName, DesignText) values (1, 'r.xml', 'logo.png', ?), (2, 'l.xml', 'logo.png', ?)", design, design);
            string expected = "";
            // The expected text comes from the same MiscUtils.ApplyCompliance routine. If that
            // call leaves expected unchanged, the final check expects the design text itself.
            MiscUtils.ApplyCompliance("logo.png", design, ref expected);

            // Only the Type 1 row is listed, although both rows exist.
            Assert.Equal("r.xml", _cd.Logic.DocumentDesignLogic.GetAllCustomDesignFileName().Single().DesignFileName);
            // The call returns the number of rows changed, so exactly one row is rewritten to
            // "<Old/>". The next line puts the design back into every row so that ApplyCompliance
            // starts from known text.
            Assert.Equal(1, _cd.Logic.DocumentDesignLogic.updateCustomTemplate("<Old/>", "r.xml", "logo.png"));
            _cd.Db.Execute("update DocumentDesigns set DesignText = ?", design);
            _cd.Logic.DocumentDesignLogic.ApplyCompliance();

            Assert.Equal(expected == "" ? design : expected, _cd.Db.ExecuteScalar<string>("select DesignText from DocumentDesigns where Type = 1"));
            // The Type 2 row keeps its original text, which shows that ApplyCompliance touches
            // only custom receipt designs.
            Assert.Equal(design, _cd.Db.ExecuteScalar<string>("select DesignText from DocumentDesigns where Type = 2"));
        }

        [Fact]
        public void MtlQueueFromFreshToDoneAndFailed()
        {
            const string row = "insert into MTLReceiptProcess(TxnID, ComputerIdentifier, CreationDate, DataState, MTLSyncStatus, RetryCount) values (?, ?, ?, 0, 0, ?)";
            _cd.Db.Execute(row, "T1", Environment.MachineName, DateTime.Now.AddMinutes(-3), 0);
            _cd.Db.Execute(row, "T2", Environment.MachineName, DateTime.Now.AddMinutes(-2), 0);
            // T3 starts with a RetryCount of 1 and T4 belongs to another computer. Together they
            // test how retries are ordered and how rows are kept to this machine.
            _cd.Db.Execute(row, "T3", Environment.MachineName, DateTime.Now.AddMinutes(-1), 1);
            _cd.Db.Execute(row, "T4", "OTHER", DateTime.Now, 0);
            var mtl = _cd.Logic.MTLProcessorLogic;

            Assert.True(mtl.CheckIfMtlTableExists());
            // The limit of 2 cuts the list to the two oldest rows of this machine; T4 never
            // appears.
            Assert.Equal(new[] { "T1", "T2" }, mtl.GetRecordsForDocServiceProcess(2).Select(r => r.TxnID));
            Assert.Equal(1, mtl.UpdateFailure("T1"));
            // After its failure T1 falls behind T2 although it is older. It joins T3, which
            // already had a retry.
            Assert.Equal(new[] { "T2", "T1", "T3" }, mtl.GetRecordsForDocServiceProcess(50).Select(r => r.TxnID));
            Assert.Equal(1, mtl.UpdateDocServiceSuccess("T2", "DOC-9"));
            // The document ID stored by UpdateDocServiceSuccess carries over into the payapi
            // queue, where T2 is now the only row.
            Assert.Equal("DOC-9", mtl.GetRecordsForPayapiServiceProcess(50).Single().DocumentID);
            Assert.Equal(1, mtl.UpdatePayapiServiceSuccess("T2"));
            Assert.Equal(1, mtl.UpdatePDFNotAvailable("T3"));
            // Only T2, which finished both services, is deleted. T3, marked PDF not available, is
            // kept.
            Assert.Equal(1, mtl.DeleteRecords());
            // The list of TxnIDs is not limited to this computer, so T4 appears. The list is
            // sorted because its order is not part of the contract.
            Assert.Equal(new[] { "T1", "T3", "T4" }, mtl.GetListOfTxnId().OrderBy(t => t));
            Assert.Equal(1, mtl.ClearMTLRecords("T4"));
            Assert.Equal(2, mtl.GetTotalRecordCount());
        }

        [Fact]
        public void LayoutGroupsAndQuickPickItems()
        {
            // Group 3 has DataState 1 and is left out. Group 2 was created after group 1.
            _cd.Db.Execute("insert into QuickPickGroup(SID, DataState, CreationDate) values (1, 0, ?), (2, 0, ?), (3, 1, ?)", DateTime.Now.AddDays(-1), DateTime.Now, DateTime.Now);
            _cd.Db.Execute("insert into Inventory(ItemSID, QtyStore1, Price1, Cost, Desc1) values (300, 4.567, 9.99, 5.125, 'Hammer')");
            _cd.Db.Execute("insert into QuickPickItem(SID, ItemPos, ItemSID) values (1, 3, 300)");
            string computer = Environment.GetEnvironmentVariable("COMPUTERNAME");
            // The layout rows are keyed by COMPUTERNAME, which the fixture sets when the system
            // lacks it.
            _cd.Db.Execute("insert into WorkstationLayout(ComputerName, Area, Layout) values (?, 'QP', '<qp/>'), (?, 'QPTags', '<tags/>')", computer, computer);
            var layout = _cd.Logic.LayoutData;

            // Groups come back newest first by CreationDate, so group 2 comes before group 1.
            Assert.Equal(new long[] { 2, 1 }, layout.GetAllGroups().Select(g => g.SID));
            var item = layout.GetAllQuickPickItems(1).Single();
            // Values are rounded to two places: 4.567 gives 4.57 and 5.125 gives 5.13, so a half
            // rounds up, not to even. ItemPos 3 is compared as a double.
            Assert.Equal(new[] { 3, 4.57, 9.99, 5.13 }, new[] { item.ItemPos, item.QtyStore1, item.Price1, item.Cost });
            // A group without items gives null, not an empty list.
            Assert.Null(layout.GetAllQuickPickItems(2));
            Assert.Equal("<qp/>", layout.GetLayoutItems());
            Assert.Equal("<tags/>", layout.GetLayoutGroups());
        }
    }
}
