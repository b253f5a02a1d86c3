using System;
using System.Net;

namespace Intuit.LORVIVIO.Common.AnalyticsLogging
{
    /// <summary>
    /// Sends usage records (name/value pairs) to the analytics service. done receives the upload
    /// result and the text sent.
    /// </summary>
    public interface IAnalyticsLogger
    {
        bool EnableAnalyticsLogging { get; set; }
        void LogInfo(params NameValuePair[] pairs);
        void LogInfoAsync(Action<UploadDataCompletedEventArgs, string> done, params NameValuePair[] pairs);
    }

    public class NameValuePair
    {
        public NameValuePair(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; private set; }

        /// <summary>
        /// The value as text; null stays null.
        /// </summary>
        public static NameValuePair NewPair(string name, object value)
        {
            return new NameValuePair(name, value == null ? null : value.ToString());
        }
    }
}
