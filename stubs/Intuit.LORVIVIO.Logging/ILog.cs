// Replacement for the Intuit.LORVIVIO.Logging library (not available): the log interface,
// written from the members that 012's DebugLog implements.
using System;

namespace Intuit.LORVIVIO.Logging
{
    public interface ILog
    {
        bool IsDebugEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarnEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsFatalEnabled { get; }
        bool IsTraceEnabled { get; }

        /// <summary>
        /// An IDebugLogFilter or ITraceLogFilter, or null for no filtering.
        /// </summary>
        object Filter { get; set; }

        ILog Init(Type type);

        void Debug(object content);
        void Debug(string title, object content);
        void Info(object content);
        void Info(string title, object content);
        void Warn(object content);
        void Warn(string title, object content);
        void Warn(string title, Exception exception);
        void Error(object content);
        void Error(string title, object content);
        void Error(string title, Exception exception);
        void Error(string title, Exception exception, object content);
        void Fatal(object content);
        void Fatal(string title, object content);
        void Fatal(string title, Exception exception);
        void Fatal(string title, Exception exception, object content);
        void Trace(object content);
        void Trace(string title, object content);
    }

    /// <summary>
    /// Drops Debug entries whose content it matches.
    /// </summary>
    public interface IDebugLogFilter
    {
        bool ShouldFilter(object content);
    }

    /// <summary>
    /// Drops Trace entries whose content it matches.
    /// </summary>
    public interface ITraceLogFilter
    {
        bool ShouldFilter(object content);
    }
}
