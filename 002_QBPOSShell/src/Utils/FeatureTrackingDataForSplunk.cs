/*
 * Keeps usage counts in memory, keyed by feature and counter name, and shares them through the one
 * static Instance. Each increment runs under a lock on the dictionary and is logged at debug
 * level.
 */
using System.Collections.Generic;
using ZenvoVel.Logging;

namespace QBPOSShell.Utils
{
    /// <summary>Counts how often each feature's actions are used, by feature and counter name.</summary>
    public class FeatureTrackingDataForSplunk
    {
        public static readonly FeatureTrackingDataForSplunk Instance = new FeatureTrackingDataForSplunk();
        static readonly Logger Log = new Logger(typeof(FeatureTrackingDataForSplunk));
        readonly Dictionary<string, int> _counters = new Dictionary<string, int>();

        public void IncrementCounterToAnalyticsDictionary(string counter, FeatureName feature)
        {
            lock (_counters)
            {
                var key = feature + "." + counter;
                int count;
                // When the key is missing, count stays 0, so the first call stores 1. For example,
                // feature Sales with counter "Open" gives the key "Sales.Open".
                _counters.TryGetValue(key, out count);
                _counters[key] = ++count;
                Log.Debug(key + " = " + count);
            }
        }
    }
}
