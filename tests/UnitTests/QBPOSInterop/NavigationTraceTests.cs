/*
 * Sends the engine's navigation-trace REST commands to the shared company database and checks what
 * NavigationTracePOSStorage reads back, then checks that memory traces exist only in the storage's
 * in-memory list. The tests share the CompanyDatabase collection fixture, so the constructor
 * resets the table and the static component context before each test.
 */
using System.Linq;
using Autofac;
using Intuit.LORVIVIO.BusinessLogic;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using QBPOS;
using UnitTests.BusinessLogic;
using Xunit;

namespace UnitTests.QBPOSInterop
{
    /// <summary>
    /// Navigation traces: the engine keeps database traces in the company database, where the
    /// storage loads them through the business logic; memory traces stay in the shell.
    /// </summary>
    [Collection("CompanyDatabase")]
    public class NavigationTraceTests
    {
        readonly QBPOSService19 _engine = new QBPOSService19();
        readonly NavigationTracePOSStorage _storage = new NavigationTracePOSStorage(null);

        public NavigationTraceTests(CompanyDatabase database)
        {
            // Each test starts from an empty NavigationTrace table, because the fixture's database
            // outlives a single test.
            database.Db.Execute("truncate NavigationTrace");
            var builder = new ContainerBuilder();
            builder.RegisterInstance(database.Logic);
            // Replaces the static context on every construction, so it holds this fixture's
            // business logic whichever test ran before.
            ComponentContextProvider.Context = builder.Build();
        }

        [Fact]
        public void TracesTheEngineSavedAreLoadedNewestFirst()
        {
            _engine.RESTQuery("post navigationtrace/current <NavigationTrace><DocRefSID>12</DocRefSID><NavigationArea>Receipt</NavigationArea><Caption>Receipt 12</Caption></NavigationTrace>");
            _engine.RESTQuery("post navigationtrace/current <NavigationTrace><DocRefSID>0</DocRefSID><NavigationArea>customersList</NavigationArea><Caption>customers List</Caption></NavigationTrace>");

            // The later post comes first, and RefSID holds the DocRefSID that was posted.
            var traces = _storage.LoadTraces().ToList();
            Assert.Equal(new[] { "customersList", "Receipt" }, traces.Select(t => t.Area).ToArray());
            Assert.Equal(12, traces[1].RefSID);

            // Deleting through the engine by the loaded ID removes only that row.
            _engine.RESTQuery("delete navigationtrace/" + traces[0].ID);
            Assert.Equal("Receipt", _storage.LoadTraces().Single().Area);
        }

        [Fact]
        public void MemoryTracesStayOutOfTheDatabase()
        {
            // Clears memory traces left by earlier saves, so Exists reflects only this test's
            // save.
            _storage.DeleteInMemoryList();
            _storage.SaveTrace(new NavTrace { ID = 5, Area = "Sale", Caption = "Sale", navTraceType = NavigationTraceType.MemoryTrace });
            Assert.True(_storage.Exists("Sale"));
            // LoadTraces returns only database traces, so the memory trace is absent here, while
            // Exists and DeleteTrace find it by its area.
            Assert.Empty(_storage.LoadTraces());
            _storage.DeleteTrace("Sale");
            Assert.False(_storage.Exists("Sale"));
        }
    }
}
