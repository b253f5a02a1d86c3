/*
 * Tests the static logger configuration and the timed rolling file log. The fixture sets
 * Logger.Log to an in-memory sink and the level to Inform, and Dispose puts back null and Verbose,
 * so every test starts from known static state. The Logger collection keeps other tests that write
 * to the same sink from running at the same time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using ZenvoVel.Logging;
using ZenvoVel.Logging.Logs;

namespace UnitTests.Logging
{
    [Collection("Logger")]
    public class LoggerTests : IDisposable
    {
        /// <summary>
        /// Records each message with its level, in order, so asserts can check both.
        /// </summary>
        private class ListLog : Log
        {
            public readonly List<Tuple<string, LogLevel>> Lines = new List<Tuple<string, LogLevel>>();
            public override void WriteLine(string message, LogLevel level) { Lines.Add(Tuple.Create(message, level)); }
        }

        private readonly ListLog _log = new ListLog();

        public LoggerTests()
        {
            Logger.Log = _log;
            Logger.Level = LogLevel.Inform;
        }

        public void Dispose()
        {
            Logger.Log = null;
            Logger.Level = LogLevel.Verbose;
        }

        [Fact]
        public void WritesAtAndBelowTheLevelAndBuildsLazyMessagesOnlyWhenWritten()
        {
            var logger = new Logger(typeof(LoggerTests));
            int built = 0;

            logger.Inform("opened");
            logger.Error(new InvalidOperationException("broken"));
            // At Inform the Debug call is dropped before its delegate runs, so built stays 0.
            logger.Debug(() => { built++; return "detail"; });

            Assert.Equal(0, built);
            Assert.Equal(new List<LogLevel> { LogLevel.Inform, LogLevel.Error }, _log.Lines.ConvertAll(l => l.Item2));
            // Each message carries the logger's type name.
            Assert.Contains("UnitTests.Logging.LoggerTests", _log.Lines[0].Item1);
            Assert.Contains("opened", _log.Lines[0].Item1);
            Assert.Contains("broken", _log.Lines[1].Item1);

            // Raising the level to Debug lets the same call through, and the message is built
            // exactly once.
            Logger.Level = LogLevel.Debug;
            logger.Debug(() => { built++; return "detail"; });
            Assert.Equal(1, built);
            Assert.EndsWith("detail", _log.Lines[2].Item1);
        }

        [Fact]
        public void LevelOutOfRangeIsRefused()
        {
            // Level 6 is outside the enum's range, so the setter throws and Inform stays in place.
            var ex = Assert.Throws<ArgumentOutOfRangeException>(() => Logger.Level = (LogLevel)6);
            Assert.Equal((LogLevel)6, ex.ActualValue);
            Assert.Equal(LogLevel.Inform, Logger.Level);
        }

        private class ClockedLog : TimedRollingFileLog
        {
            public DateTime Clock;
            public ClockedLog(string path, TimedRollingSchedule schedule) : base(path, schedule, TimedRollingTimeBasis.Utc) { }
            /// <summary>
            /// Overrides Now so the test sets the clock instead of using real time.
            /// </summary>
            protected override DateTime Now { get { return Clock; } }
        }

        [Fact]
        public void RollingFileLogStartsANewFileWhenItsPeriodTurns()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            using (var log = new ClockedLog(Path.Combine(folder, "shell"), TimedRollingSchedule.Hourly))
            {
                // On the hourly schedule, 9:10 and 9:59 share one file and 10:00 opens the next;
                // each file name is the base path plus year, month, day and hour.
                log.Clock = new DateTime(2026, 3, 1, 9, 10, 0);
                log.WriteLine("a", LogLevel.Inform);
                log.Clock = new DateTime(2026, 3, 1, 9, 59, 0);
                log.WriteLine("b", LogLevel.Inform);
                log.Clock = new DateTime(2026, 3, 1, 10, 0, 0);
                log.WriteLine("c", LogLevel.Inform);
            }
            Assert.Equal(new[] { "a", "b" }, File.ReadAllLines(Path.Combine(folder, "shell.2026030109.log")));
            Assert.Equal(new[] { "c" }, File.ReadAllLines(Path.Combine(folder, "shell.2026030110.log")));
            // The files are read after the using block, so both have been closed.
            Directory.Delete(folder, true);
        }
    }
}
