/*
 * Tests the dynamic configuration engine's singletons: loading a local config file, feature-flag
 * checks, rule evaluation, checksums and download scheduling. Private members are reached by
 * reflection through Field and Call. The static constructor gives the machine registry a browser
 * version before any test runs. Because ConfigEngine, FileParser, FileDownload and Scheduler are
 * process-wide instances, each test sets the state it reads, and the loading test restores
 * ConfigPath in a finally block.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Intuit.LORVIVIO.DynamicConfigEngine;
using Intuit.LORVIVIO.DynamicConfigEngine.Utils;
using Intuit.LORVIVIO.DynamicConfigEngine.Utils.Downloader;
using Xunit;

namespace UnitTests.DynamicConfigEngine
{
    // Same collection as the Logging tests: the engine writes to the shared Logger sink.
    [Collection("Logger")]
    public class ConfigEngineTests
    {
        /// <summary>
        /// A config whose checksum does not verify: the loading test expects the engine to reject
        /// it, and the checksum test expects NO_CHECKSUM_FIELD for it.
        /// </summary>
        private const string Config = "{ \"checksum\": { \"value\": \"c2lnbmVk\" }, \"Version\": \"3\", \"keywords\": \"us\"," +
            " \"frequency\": \"1440\", \"Retryfrequency\": \"10\", \"rules\": { \"all\": \"version = 19\" }," +
            " \"apply\": { \"all\": { \"Title\": \"Store\", \"FeatureFlag\": { \"GiftCard\": { \"MajorVersion\": \"19\", \"MinorVersion\": \"0\" } } } } }";

        static ConfigEngineTests()
        {
            // The one machine fact whose absence throws off Windows: the IE version, given through Mono's registry store.
            string store = Path.Combine(Path.GetTempPath(), "DceRegistry");
            string key = Path.Combine(store, "LocalMachine", "software", "microsoft", "internet explorer");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"Version\" type=\"string\">11.0</value></values>");
            // Points Mono's registry at the temporary folder, so the value file written above is
            // read as the LocalMachine key.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", store);
        }

        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// Reads a private instance field by name; with a misspelled name GetField returns null and
        /// the call throws.
        /// </summary>
        private static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, Private).GetValue(target);
        }

        private static object Call(object target, string name, params object[] args)
        {
            // Unwraps TargetInvocationException so that Assert.Throws sees the invoked method's
            // own exception type.
            try { return target.GetType().GetMethod(name, Private).Invoke(target, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        [Fact]
        public void LocalConfigFailingItsChecksumLeavesTheEngineFailedAndForcesADownload()
        {
            var engine = ConfigEngine.Instance;
            string saved = engine.ConfigPath;
            // Points the singleton at a temporary copy of Config; the finally block deletes the
            // file and restores the old path even if InitDCEConfig throws.
            engine.ConfigPath = Path.GetTempFileName();
            File.WriteAllText(engine.ConfigPath, Config);
            // Cleared first so the assert below proves that the failed load forced a download.
            FileDownload.Instance.IsScheduledDownloadForced = false;
            try { engine.InitDCEConfig(); }
            finally { File.Delete(engine.ConfigPath); engine.ConfigPath = saved; }

            Assert.Equal(ConfigEngine.ConfigEngineStatus.FAILED, engine.GetConfigEngineStatus());
            // The last analytics entry records the FAILED status.
            Assert.Equal("FAILED", (string)engine.AnalyticsLogList.Last()[0]["configEngineStatus"]);
            Assert.True(FileDownload.Instance.IsScheduledDownloadForced);
            // A failed load exposes no values, nested ones included.
            Assert.Null(engine.GetValue("Title"));
            Assert.Null(engine.GetValue("FeatureFlag", "GiftCard", "MajorVersion"));
        }

        [Fact]
        public void FeatureFlagWithoutConfigComparesTheDefaultWithTheProductVersion()
        {
            // No QBPOS.exe beside the host: the product is 19.0 R1, so the current version is 19.1.
            var engine = ConfigEngine.Instance;
            // With the default flag, versions up to the current 19.1 count as enabled and anything
            // newer does not.
            Assert.True(engine.IsFeatureEnabled("GiftCard", 18, 9));
            Assert.True(engine.IsFeatureEnabled("GiftCard", 19, 1));
            Assert.False(engine.IsFeatureEnabled("GiftCard", 19, 2));
            Assert.False(engine.IsFeatureEnabled("GiftCard", 20, 0));
        }

        [Fact]
        public void MajorVersionReadsTheSameInEveryCulture()
        {
            var saved = Thread.CurrentThread.CurrentCulture;
            // Runs under de-DE, whose decimal separator is a comma, to show that the version is
            // read the same regardless of culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try { Assert.Equal(19m, (decimal)DCE.LocalUtils.Utils.GetQBMajorVersion()); }
            finally { Thread.CurrentThread.CurrentCulture = saved; }
        }

        [Theory]
        [InlineData("Version = 19 and SlipStream >= R1", null, true)]
        [InlineData("version > 19", null, false)]
        [InlineData("sku = * and country = US", null, true)]
        [InlineData("activationdate = '01/01/2020' and expirationdate = '01/01/2100'", null, true)]
        [InlineData("activationdate = * and maxthrottle = *", null, true)]
        [InlineData("merchantaccountnumber = {7,100-200}", "150", true)]
        public void RuleIsEvaluatedWithTheMachineFacts(string rule, string merchant, bool expected)
        {
            // Set for each case because FileParser is shared; only the last case supplies a
            // merchant number, and the rule in that case matches it.
            FileParser.Instance.MerchantAccountNumber = merchant;
            // Called by reflection because ProcessRule is private; the result is cast to a
            // nullable bool.
            Assert.Equal(expected, (bool?)Call(FileParser.Instance, "ProcessRule", rule, new[] { "us" }));
        }

        [Fact]
        public void MalformedRuleThrows()
        {
            Assert.Throws<SyntaxErrorException>(() => (bool?)Call(FileParser.Instance, "ProcessRule", "version >", new string[0]));
        }

        [Fact]
        public void ChecksumFollowsItsRules()
        {
            // Null and empty input map to fixed seven-digit strings.
            Assert.Equal("0000000", Checksum.GetChecksum((string)null));
            Assert.Equal("9999999", Checksum.GetChecksum(""));
            // "A25041978": 9 +65 +50 *53 *48 *52 *49 *57 +55 *56 = 2565671789576, last 7 digits.
            Assert.Equal("1789576", Checksum.GetChecksum("A"));
            Assert.Equal("3904264", Checksum.GetChecksumOfPair("a", "b"));
        }

        [Fact]
        public void ContentWithoutAVerifiableChecksumIsRefused()
        {
            // Unparseable JSON, and JSON with no checksum object, report their reason in the
            // Checksum field instead of a value.
            Assert.Equal("BAD_JSON_DATA", Checksum.GenerateChecksumFromJsonContent("{ not json").Checksum);
            Assert.Equal("NO_CHECKSUM_FIELD", Checksum.GenerateChecksumFromJsonContent("{ \"Version\": \"3\" }").Checksum);
            var signed = Checksum.GenerateChecksumFromJsonContent(Config);
            // Config has a checksum object yet still reports NO_CHECKSUM_FIELD and fails
            // verification.
            Assert.Equal("NO_CHECKSUM_FIELD", signed.Checksum);
            Assert.False(signed.IsChecksumOk);
        }

        [Fact]
        public void DownloadIsScheduledAfterTheFrequencyOrTheRetryFrequency()
        {
            FileParser.Instance.Frequency = 1440;
            FileParser.Instance.RetryFrequency = 10;
            Scheduler.Instance.ScheduleDownload();
            // The timer field is private; it is stopped at once so it cannot fire during the test.
            var timer = Field<System.Timers.Timer>(Scheduler.Instance, "_timer");
            timer.Stop();
            // A Frequency of 1440 minutes gives a one-day interval.
            Assert.Equal(TimeSpan.FromDays(1).TotalMilliseconds, timer.Interval);
            Assert.False(FileDownload.Instance.IsScheduledDownloadForced);

            // The timer is read again after ScheduleDownloadNow instead of reusing the earlier
            // reference; this time the interval comes from RetryFrequency, 10 minutes, and the
            // download is marked as forced.
            Scheduler.Instance.ScheduleDownloadNow();
            timer = Field<System.Timers.Timer>(Scheduler.Instance, "_timer");
            Assert.True(timer.Enabled);
            timer.Stop();
            Assert.Equal(TimeSpan.FromMinutes(10).TotalMilliseconds, timer.Interval);
            Assert.True(FileDownload.Instance.IsScheduledDownloadForced);
        }

        [Fact]
        public void ScheduledDownloadRaisesTheHostCallbackAndEndsTheTimer()
        {
            int called = 0;
            ConfigEngine.Instance.CallbackEvent = (s, e) => called++;
            // Hooks CallbackEvent to the download, so firing the timer below reaches the counter.
            ConfigEngine.Instance.AddFileDownloadCallback();
            Scheduler.Instance.StartDownloadScheduler(60);
            var timer = Field<System.Timers.Timer>(Scheduler.Instance, "_timer");

            // Invokes the elapsed handler directly, with both arguments null, instead of waiting
            // for the timer.
            Call(Scheduler.Instance, "timer_Elapsed", null, null);

            Assert.Equal(1, called);
            // After one elapsed event the timer is no longer enabled.
            Assert.False(timer.Enabled);
        }
    }
}
