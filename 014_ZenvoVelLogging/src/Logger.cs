using System;
using System.Globalization;
using ZenvoVel.Logging.Logs;
using ZenvoVel.Logging.Util;

namespace ZenvoVel.Logging
{
    /// <summary>
    ///     Writes the log lines of one class, or of one named part of the program, to the shared <see cref="Log"/>.
    /// </summary>
    /// <remarks>
    ///     Every logger writes through <see cref="Logger.Log"/>, which the program's start sets; until then it is
    ///     <see cref="NullLog.Instance"/>. Lines more detailed than <see cref="Logger.Level"/> are not written.
    /// </remarks>
    public class Logger
    {
        private static Log _log = NullLog.Instance;
        private static LogLevel _level = LogLevel.Verbose;

        /// <summary>
        ///     Gets or sets the log that every logger writes to; <see langword="null"/> sets the <see cref="NullLog"/>.
        /// </summary>
        public static Log Log
        {
            get { return _log; }
            set { _log = value ?? NullLog.Instance; }
        }

        /// <summary>
        ///     Gets or sets the most detailed level that is written.
        /// </summary>
        public static LogLevel Level
        {
            get { return _level; }
            set { _level = value.Valid("value"); }
        }

        /// <summary>
        ///     Gets or sets how a message becomes the line that is written.
        /// </summary>
        public static MessageFormatter MessageFormatter { get; set; } = FormatMessage;

        /// <summary>
        ///     Gets or sets how an exception becomes the line that is written.
        /// </summary>
        public static ExceptionFormatter ExceptionFormatter { get; set; } = FormatException;

        /// <summary>
        ///     Initializes a logger named after the given <paramref name="type"/>.
        /// </summary>
        public Logger(Type type)
            : this(type == null ? null : type.FullName)
        {
        }

        /// <summary>
        ///     Initializes a logger with the given <paramref name="name"/>.
        /// </summary>
        public Logger(String name)
        {
            Name = new LoggerName(name);
        }

        /// <summary>
        ///     Gets the name this logger writes its lines under.
        /// </summary>
        public LoggerName Name { get; private set; }

        public void Fatal(String message) { Write(LogLevel.Fatal, message); }
        public void Fatal(Exception ex) { Write(LogLevel.Fatal, ex); }
        public void Error(String message) { Write(LogLevel.Error, message); }
        public void Error(Exception ex) { Write(LogLevel.Error, ex); }
        public void Warn(String message) { Write(LogLevel.Warn, message); }
        public void Warn(Exception ex) { Write(LogLevel.Warn, ex); }
        public void Inform(String message) { Write(LogLevel.Inform, message); }
        public void Inform(Exception ex) { Write(LogLevel.Inform, ex); }
        public void Debug(String message) { Write(LogLevel.Debug, message); }
        public void Debug(MessageGenerator generator) { Write(LogLevel.Debug, generator); }
        public void Debug(Exception ex) { Write(LogLevel.Debug, ex); }
        public void Verbose(String message) { Write(LogLevel.Verbose, message); }
        public void Verbose(Exception ex) { Write(LogLevel.Verbose, ex); }

        private Boolean IsLogging(LogLevel level)
        {
            return level <= _level && _log.IsLogging;
        }

        private void Write(LogLevel level, String message)
        {
            if (IsLogging(level)) { Emit(level, () => MessageFormatter(message, Name, level)); }
        }

        private void Write(LogLevel level, MessageGenerator generator)
        {
            if (IsLogging(level)) { Emit(level, () => MessageFormatter(generator == null ? null : generator(), Name, level)); }
        }

        private void Write(LogLevel level, Exception ex)
        {
            if (IsLogging(level)) { Emit(level, () => ExceptionFormatter(ex, Name, level)); }
        }

        // A failing log or message must not break the caller; only the exceptions that end a thread pass.
        private static void Emit(LogLevel level, Func<String> line)
        {
            try
            {
                _log.WriteLine(line(), level);
            }
            catch (Exception ex)
            {
                if (ex.IsImportant()) { throw; }
            }
        }

        private static String FormatMessage(String userMessage, LoggerName name, LogLevel level)
        {
            return String.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2,-7} {3}: {4}",
                DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId, level, name, userMessage);
        }

        private static String FormatException(Exception ex, LoggerName name, LogLevel level)
        {
            return FormatMessage(ex == null ? null : ex.ToString(), name, level);
        }
    }
}
