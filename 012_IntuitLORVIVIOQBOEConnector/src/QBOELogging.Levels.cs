/*
 * Level switches and the Error and Fatal entry points of DebugLog. Both entry points pass their
 * arguments to Output with a fixed level tag and read none of the switches themselves.
 */
using Intuit.LORVIVIO.Logging;
using System;

namespace Intuit.LORVIVIO.QBOEConnector
{
    internal partial class DebugLog
    {
        public bool IsDebugEnabled { get; set; }
        public bool IsInfoEnabled { get; set; }
        public bool IsWarnEnabled { get; set; }
        public bool IsErrorEnabled { get; set; }
        public bool IsFatalEnabled { get; set; }
        public bool IsTraceEnabled { get; set; }

        /// <summary>
        /// Debug honours an IDebugLogFilter, Trace an ITraceLogFilter; other levels are never filtered.
        /// </summary>
        public object Filter { get; set; }

        public void Error(string title, Exception exception, object content)
        {
            // Output gets the exception and content unchanged; neither is checked for null here.
            Output("ERROR", title, exception, content);
        }

        public void Fatal(string title, Exception exception, object content)
        {
            Output("FATAL", title, exception, content);
        }
    }
}
