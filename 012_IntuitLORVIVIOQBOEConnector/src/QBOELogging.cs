/*
 * Provides a debug-only ILog that formats each entry as one line and prints it through
 * System.Diagnostics. Every level method funnels into Output, which stamps the level, the running
 * assembly's name and version, and a fixed connector tag. Only Debug and Trace consult Filter;
 * every other level always prints. The Is*Enabled flags are set but never checked by the methods
 * shown here.
 */
using Intuit.LORVIVIO.Logging;
using System;
using System.Diagnostics;

namespace Intuit.LORVIVIO.QBOEConnector
{
    /// <summary>
    /// Used to prefix debug outputs and stuff
    /// </summary>
    public static class QboeConstants
    {
        /// <summary>
        /// Appears as the third bracketed tag on every line Output writes.
        /// </summary>
        public const string EventerName = "QBOEConnector";
    }

    /// <summary>
    /// Debug-only logging.  This class outputs via the System.Diagnostics debug facilities.
    /// </summary>
    internal partial class DebugLog : ILog
    {
        /// <summary>
        /// The type argument is ignored, so every instance logs the same way.
        /// </summary>
        internal DebugLog(Type type)
        {
            // Enables every level; Output does not read these flags.
            IsDebugEnabled = true;
            IsInfoEnabled = true;
            IsErrorEnabled = true;
            IsFatalEnabled = true;
            IsWarnEnabled = true;
            IsTraceEnabled = true;
        }

        public void Debug(object content)
        {
            // A null title makes Output leave out the title and its separator.
            Debug(null, content);
        }

        public void Debug(string title, object content)
        {
            // Filter is skipped unless it implements IDebugLogFilter; when ShouldFilter is true,
            // the entry is dropped before formatting.
            if (Filter is IDebugLogFilter)
                if ((Filter as IDebugLogFilter).ShouldFilter(content))
                    return;
            
            Output("DEBUG", title, null, content);
        }

        public void Error(object content)
        {
            // With no title, the content is all that gets printed.
            Error(null, null, content);
        }

        public void Error(string title, object content)
        {
            Error(title, null, content);
        }

        public void Error(string title, Exception exception)
        {
            // Only the exception is printed, through its ToString, so the stack trace is included
            // and content is left empty.
            Output("ERROR", title, exception, null);
        }

        public void Fatal(object content)
        {
            Fatal(null, null, content);
        }

        public void Fatal(string title, object content)
        {
            Fatal(title, null, content);
        }

        public void Fatal(string title, Exception exception)
        {
            // Fatal differs from Error only in its level tag.
            Output("FATAL", title, exception, null);
        }

        public void Info(object content)
        {
            Info(null, content);
        }

        public void Info(string title, object content)
        {
            Output("INFO", title, null, content);
        }

        public void Trace(object content)
        {
            Trace(null, content);
        }

        public void Trace(string title, object content)
        {
            // Trace uses its own filter interface, so a Debug filter does not silence trace
            // output.
            if (Filter is ITraceLogFilter)
                if ((Filter as ITraceLogFilter).ShouldFilter(content))
                    return;

            Output("TRACE", title, null, content);
        }

        public void Warn(object content)
        {
            Warn(null, content);
        }

        public void Warn(string title, object content)
        {
            Output("WARN", title, null, content);
        }

        public void Warn(string title, Exception exception)
        {
            // Prints the exception with the WARN tag and no content.
            Output("WARN", title, exception, null);
        }

        /// <summary>
        /// Combines the output and sends it to the system diagnostics target.
        /// </summary>
        /// <param name="level">The log level</param>
        /// <param name="title">The title for the message</param>
        /// <param name="exception">The exception to log</param>
        /// <param name="content">The content to log</param>
        private static void Output(string level, string title, Exception exception, object content)
        {
            // Under a native COM host there is no managed entry assembly; name this one instead.
            var assembly = (System.Reflection.Assembly.GetEntryAssembly() ?? typeof(DebugLog).Assembly).GetName();
            var combinedOutput = String.Concat( 
                " ", 
                "[",                
                level, 
                "] ", 
                "[",
                assembly.Name + ":" + assembly.Version,
                "] ",
                "[",
                QboeConstants.EventerName,
                "] ",
                (!String.IsNullOrEmpty(title)) ? title + " ::" : String.Empty, 
                " ", 
                (exception != null) ? exception.ToString() + " ::" : String.Empty, 
                " ", 
                (content != null) ? content.ToString() : String.Empty);

            // Debug.Print is marked conditional on DEBUG, so callers built without that symbol
            // print nothing.
            System.Diagnostics.Debug.Print(combinedOutput);
        }

        /// <summary>
        /// Returns this same instance and ignores the type.
        /// </summary>
        public ILog Init(Type type)
        {
            return this;
        }
    }
}
