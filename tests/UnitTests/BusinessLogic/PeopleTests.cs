/*
 * Tests customer, employee and payments-auth reads against the shared database. The constructor
 * seeds three customers, of whom Cy has DataState 1, and empties the other tables before each
 * test.
 */
using System.Linq;
using Intuit.LORVIVIO.BusinessLogic.PaymentsAuthInfo;
using Xunit;

namespace UnitTests.BusinessLogic
{
    [Collection("CompanyDatabase")]
    public class PeopleTests
    {
        private readonly CompanyDatabase _cd;

        public PeopleTests(CompanyDatabase cd)
        {
            _cd = cd;
            _cd.Db.Execute("delete from Customer; delete from CustomerStatistics; delete from Employee; delete from PaymentsAuthData");
            _cd.Db.Execute("insert into Customer(SID, FName, LName, Email, DataState) values (1, 'Ann', 'Lee', 'ann@shop.com', 0), (2, 'Bob', 'Ray', 'bob@mail.com', 0), (3, 'Cy', 'Old', 'cy@shop.com', 1)");
        }

        [Fact]
        public void CustomersByDataStateBySidListAndByEmail()
        {
            _cd.Db.Execute("insert into CustomerStatistics(CustSID, This_Sales_Value) values (2, 40.5)");
            var logic = _cd.Logic.CustomerLogic;

            Assert.Equal(new long[] { 1, 2 }, logic.GetAllCustomers(0).Select(c => c.SID).OrderBy(s => s));
            // A SID list, unlike the DataState overload, also returns deleted customer 3 and
            // attaches CustomerStatistics values.
            var bySid = logic.GetAllCustomers("2, 3").OrderBy(c => c.SID).ToList();
            Assert.Equal(40.5m, bySid[0].This_Sales_Value);
            Assert.Equal("Old", bySid[1].LName);
            // Cy's address also contains "@shop", but Cy has DataState 1, so only Ann matches.
            Assert.Equal("Ann", logic.GetEmailMatchingCustomers("@shop").Single().FName);
        }

        [Fact]
        public void EmployeeByLoginName()
        {
            _cd.Db.Execute("insert into Employee(SID, LoginName) values (7, 'jdoe'), (8, 'o''neil')");

            // The stored name contains an apostrophe, so the lookup must keep the quote inside the
            // query text.
            Assert.Equal(8, _cd.Logic.Employee.GetEmployeeDetail("o'neil").SID);
            // A login that matches no one gives null.
            Assert.Null(_cd.Logic.Employee.GetEmployeeDetail("nobody"));
        }

        [Fact]
        public void TextComparesWithoutCaseAsOnSqlAnywhere()
        {
            _cd.Db.Execute("delete from KeyValueStorage; insert into Employee(SID, LoginName) values (7, 'sysadmin'); insert into KeyValueStorage(EntryKey, Value) values ('Realm', '9')");

            // Emails, login names and storage keys all match regardless of case.
            Assert.Equal("Ann", _cd.Logic.CustomerLogic.GetEmailMatchingCustomers("ANN@SHOP").Single().FName);
            Assert.Equal(7, _cd.Logic.Employee.GetEmployeeDetail("Sysadmin").SID);
            Assert.Equal("9", _cd.Logic.MobileSyncLogic.GetValueFromKey("REALM"));
        }

        [Fact]
        public void PaymentsAuthDataIsInsertedUpdatedAndRead()
        {
            var logic = _cd.Logic.PaymentsAuthInfo;
            var ws = new WorkStations { WS = { new WS { WSName = "TILL1" } } }.ToString();

            // An SID of -1 inserts a new row.
            Assert.Equal(1, logic.InsertPaymentsAuthData(-1, 7, "ann@shop.com", "ann", ws));
            var row = logic.GetPaymentsAuthData(7);
            // Passing an existing SID updates that row in place, which is why the table still
            // holds one row at the end.
            Assert.Equal(1, logic.InsertPaymentsAuthData(row.SID, 7, "ann@pay.com", "ann2", ws));

            var updated = logic.GetPaymentsAuthData(7);
            // The object read before the update keeps the old values, so each read returns a new
            // object.
            Assert.Equal("ann@shop.com", row.WebLogin);
            Assert.Equal(new[] { "ann@pay.com", "ann2" }, new[] { updated.WebLogin, updated.UserID });
            Assert.Equal("TILL1", new WorkStations(updated.WSInfo).WS.Single().WSName);
            // CurrentPaymentsLoginDetails is the very object that the latest GetPaymentsAuthData
            // call returned.
            Assert.Same(updated, logic.CurrentPaymentsLoginDetails);
            Assert.Equal(1, _cd.Db.ExecuteScalar<int>("select count(*) from PaymentsAuthData"));
        }
    }
}
