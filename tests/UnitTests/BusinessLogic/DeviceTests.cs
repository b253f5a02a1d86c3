/*
 * Tests EMV parameter storage for each device serial number, with a fallback default, and the
 * single WorkstationInfo row. The constructor empties both tables before every test.
 */
using System.Linq;
using Intuit.LORVIVIO.BusinessLogic.WorkstationInformation;
using Xunit;

namespace UnitTests.BusinessLogic
{
    [Collection("CompanyDatabase")]
    public class DeviceTests
    {
        private readonly CompanyDatabase _cd;

        public DeviceTests(CompanyDatabase cd)
        {
            _cd = cd;
            _cd.Db.Execute("delete from EMVParameter; delete from WorkstationInfo");
        }

        [Fact]
        public void EmvParametersPerDeviceWithDefaultsResetAndRewrite()
        {
            var emv = _cd.Logic.EMVParameter;
            emv.WriteDefault("1", null, "5", "default", 0, "L5000");
            // A second WriteDefault for the same key reports one row. Later reads return
            // "default2", so the newer default is the one that counts.
            Assert.Equal(1, emv.WriteDefault("1", null, "6", "default2", 1, "L5000"));
            emv.Write("SN1", "100", "c1", 0, "L5000");
            emv.Write("SN1", "200", "c2", 1, "L5000");
            emv.Write("SN1", "300", "c3", 0, "L5000");

            // SN1 gets its latest write, c3. SN9, which has no rows of its own, falls back to the
            // default.
            Assert.Equal("c3", emv.GetEMVParameterContent("SN1").Content);
            Assert.Equal("default2", emv.GetEMVParameterContent("SN9").Content);
            // c1 is missing because c3 came later with the same 0 in the fourth argument. The list
            // holds the latest row for each value of that argument.
            Assert.Equal(new[] { "c3", "c2" }, emv.GetEMVParameterContentForLane5000("SN1").Select(p => p.Content));
            Assert.Equal("default2", emv.GetEMVParameterContentForLane5000("SN9").Single().Content);
            // The reset touches all three SN1 rows, and for SN9 only the default row it falls back
            // on.
            Assert.Equal(3, emv.ResetTimestampLane5000ContactLimit("SN1"));
            Assert.Equal(1, emv.ResetTimestampLane5000ContactLimit("SN9"));
            var all = emv.GetAllRecords();
            // After both resets, every stored Timestamp reads "0".
            Assert.Equal(new[] { "0" }, all.Select(p => p.Timestamp).Distinct());
            emv.WriteAllRecords(all);
            Assert.Equal(7, emv.GetAllRecords().Count);
        }

        [Fact]
        public void WorkstationInfoIsUpsertedReadAndMigrated()
        {
            var ws = _cd.Logic.Workstation;
            string preMfa = new PreMFAInfo { State = "Done" }.ToString();
            ws.InsertWorkStationInfo(3, "a", 0, preMfa);

            // A second insert still reports one row, and the read then shows WSNo 4, so the single
            // row is overwritten.
            Assert.Equal(1, ws.InsertWorkStationInfo(4, "b", 0, preMfa));
            var info = ws.GetWorkstationInfo();
            Assert.Equal(new object[] { 4, "b", (byte)0 }, new object[] { info.WSNo, info.Preference, info.AuthMigrated });
            // PreMFAInfo round-trips: ToString stores it and the string constructor reads it back.
            Assert.Equal("Done", new PreMFAInfo(info.PreMFACounters).State);
            Assert.Equal(1, ws.SetAuthMigrated());
            // AuthMigrated goes from 0 to 1.
            Assert.Equal(1, ws.GetWorkstationInfo().AuthMigrated);
        }
    }
}
