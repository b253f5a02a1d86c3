using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace ZenvoVel.Logging.Logs
{
    /// <summary>
    ///     A <see cref="Log"/> that appends its lines to a file and starts a new file each time the period of its
    ///     <see cref="TimedRollingSchedule"/> turns; the period's start is part of the file name.
    /// </summary>
    /// <threadsafety>
    ///     All manifest members of this type are thread-safe.
    /// </threadsafety>
    public class TimedRollingFileLog : Log, IDisposable
    {
        private readonly Object _sync = new Object();
        private readonly String _basePath;
        private readonly TimedRollingSchedule _schedule;
        private readonly TimedRollingTimeBasis _timeBasis;
        private String _currentPath;
        private StreamWriter _writer;

        /// <summary>
        ///     Initializes a new log whose files are named <c>basePath.yyyyMMdd[HH].log</c>.
        /// </summary>
        public TimedRollingFileLog(String basePath, TimedRollingSchedule schedule, TimedRollingTimeBasis timeBasis)
        {
            if (String.IsNullOrEmpty(basePath)) { throw new ArgumentNullException("basePath"); }
            _basePath = basePath;
            _schedule = schedule;
            _timeBasis = timeBasis;
        }

        /// <summary>
        ///     Gets the path of the file that a line written now goes to.
        /// </summary>
        public String CurrentPath
        {
            get
            {
                String format = _schedule == TimedRollingSchedule.Hourly ? "yyyyMMddHH" : "yyyyMMdd";
                return _basePath + "." + Now.ToString(format, CultureInfo.InvariantCulture) + ".log";
            }
        }

        /// <summary>
        ///     Gets the time that picks the file, by the log's <see cref="TimedRollingTimeBasis"/>.
        /// </summary>
        protected virtual DateTime Now
        {
            get { return _timeBasis == TimedRollingTimeBasis.Utc ? DateTime.UtcNow : DateTime.Now; }
        }

        /// <inheritdoc/>
        public override void WriteLine(String message, LogLevel level)
        {
            lock (_sync)
            {
                String path = CurrentPath;
                if (_writer == null || path != _currentPath)
                {
                    Close();
                    String folder = Path.GetDirectoryName(Path.GetFullPath(path));
                    Directory.CreateDirectory(folder);
                    _writer = new StreamWriter(new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite), Encoding.UTF8);
                    _writer.AutoFlush = true;
                    _currentPath = path;
                }
                _writer.WriteLine(message);
            }
        }

        /// <summary>
        ///     Closes the current file.
        /// </summary>
        public void Dispose()
        {
            lock (_sync) { Close(); }
        }

        private void Close()
        {
            if (_writer != null) { _writer.Dispose(); _writer = null; }
        }
    }
}
