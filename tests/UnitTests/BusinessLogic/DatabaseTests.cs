using System.Linq;
using System.Threading.Tasks;
using Intuit.LORVIVIO.BusinessLogic;
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;
using Xunit;

namespace UnitTests.BusinessLogic
{
    [Collection("CompanyDatabase")]
    public class DatabaseTests
    {
        private readonly CompanyDatabase _cd;

        public DatabaseTests(CompanyDatabase cd)
        {
            _cd = cd;
        }

        [Fact]
        public void InitWithAWrongPasswordReturnsFalse()
        {
            try
            {
                Assert.False(DbConnectionManager.Instance.Init(CompanyDatabase.ConnectionString.Replace("PWD=", "PWD=wrong")));
            }
            finally
            {
                _cd.Open();
            }
            Assert.Equal(1, _cd.Db.ExecuteScalar<int>("select 1"));
        }

        [Fact]
        public void MarkersBindInOrderAndQuotedTextStaysAsWritten()
        {
            _cd.Db.Execute("delete from KeyValueStorage where EntryKey = ?", "k?");
            _cd.Db.Execute("insert into KeyValueStorage(EntryKey, Value) values (?, 'a@@b ? @1')", "k?");
            _cd.Db.Execute(new Sql("update KeyValueStorage set Value = Value || @1 where EntryKey = @0", "k?", "!"));

            Assert.Equal("a@b ? @1!", _cd.Db.Query<string>("select Value from KeyValueStorage where EntryKey = ?", "k?").Single());
        }

        [Fact]
        public void ProviderBuiltFromTheConnectionManagerCanBeInitialized()
        {
            var provider = new BusinessLogicProvider(DbConnectionManager.Instance);
            provider.Init();

            Assert.NotNull(provider.MTLProcessorLogic);
        }

        [Fact]
        public void QueriesFromSeveralThreadsShareTheConnection()
        {
            Parallel.For(0, 8, i => _cd.Logic.InventoryLogic.GetAllItems(0));
        }
    }
}
