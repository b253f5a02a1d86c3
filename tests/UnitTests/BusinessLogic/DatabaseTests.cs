/*
 * Checks that DbConnectionManager.Init reports a bad password by returning false, and that the
 * shared connection stands up to concurrent queries.
 */
using System.Threading.Tasks;
using Intuit.LORVIVIO.BusinessLogic;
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
                // The finally block reopens the fixture connection even if the assertion fails,
                // because the later tests in the collection rely on it.
                _cd.Open();
            }
            Assert.Equal(1, _cd.Db.ExecuteScalar<int>("select 1"));
        }

        [Fact]
        public void QueriesFromSeveralThreadsShareTheConnection()
        {
            // Eight parallel reads on the one connection; the test passes if none of them throws.
            Parallel.For(0, 8, i => _cd.Logic.InventoryLogic.GetAllItems(0));
        }
    }
}
