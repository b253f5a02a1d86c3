// Stand-in for the analytics service's client (the service can't be had): each record's
// name-value pairs go to the program's log instead of being uploaded.
using System;
using System.Linq;
using ZenvoVel.Logging;

namespace Intuit.LORVIVIO.Common.AnalyticsLogging
{
    public class AnalyticsLogger : IAnalyticsLogger
    {
        private readonly Logger _logger = new Logger("Analytics");

        public bool EnableAnalyticsLogging { get; set; }

        public void LogInfo(params NameValuePair[] pairs)
        {
            Write(pairs);
        }

        /// <summary>
        /// Writes the record and hands done the text written; nothing is uploaded, so there are
        /// no upload arguments.
        /// </summary>
        public void LogInfoAsync(Action<System.Net.UploadDataCompletedEventArgs, string> done, params NameValuePair[] pairs)
        {
            var text = Write(pairs);
            if (text != null && done != null)
                done(null, text);
        }

        private string Write(NameValuePair[] pairs)
        {
            if (!EnableAnalyticsLogging)
                return null;
            var text = string.Join("&", pairs.Select(p => p.Name + "=" + p.Value));
            _logger.Inform(text);
            return text;
        }
    }
}
