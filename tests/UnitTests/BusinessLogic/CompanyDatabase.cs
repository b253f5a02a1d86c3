using System;
using Intuit.LORVIVIO.BusinessLogic;
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;
using Xunit;

namespace UnitTests.BusinessLogic
{
    /// <summary>
    /// Opens the company database the way the shell does: DbConnectionManager.Init with the
    /// connection string the engine hands over (here from QBPOS_DB_CONNECTION, which .ci/pg serves),
    /// then BusinessLogicProvider.Init. Empties the tables the tests fill.
    /// </summary>
    public class CompanyDatabase
    {
        public static readonly string ConnectionString = Environment.GetEnvironmentVariable("QBPOS_DB_CONNECTION");
        public BusinessLogicProvider Logic { get; } = new BusinessLogicProvider();

        public CompanyDatabase()
        {
            Assert.False(string.IsNullOrEmpty(ConnectionString), "QBPOS_DB_CONNECTION is not set: run .ci/pg and export it (README)");
            // LayoutData reads the Windows variable COMPUTERNAME, which other systems lack.
            if (Environment.GetEnvironmentVariable("COMPUTERNAME") == null)
                Environment.SetEnvironmentVariable("COMPUTERNAME", Environment.MachineName);
            Open();
            Db.Execute("truncate Inventory, InventoryHistory, InventoryStatistics, InventoryLongDesc, InventoryStore, InventoryPictures, " +
                "InventoryVendor, Customer, CustomerStatistics, Employee, EMVParameter, WorkstationInfo, WorkstationLayout, QuickPickGroup, " +
                "QuickPickItem, KeyValueStorage, Department, NavigationTrace, PaymentsAuthData, Receipt, ReceiptShipTo, EftRecord, " +
                "DocumentDesigns, MTLReceiptProcess");
        }

        public Database Db => DbConnectionManager.Instance.DbConnection;

        public void Open()
        {
            Assert.True(DbConnectionManager.Instance.Init(ConnectionString));
            Logic.Init();
        }
    }

    [CollectionDefinition("CompanyDatabase")]
    public class CompanyDatabaseCollection : ICollectionFixture<CompanyDatabase>
    {
    }
}
