using System;

namespace ZenvoVel.Logging.Logs
{
    /// <summary>
    ///     Types of time-boundary supported for a <see cref="TimedRollingFileLog"/>.
    /// </summary>
    public enum TimedRollingSchedule
    {
        /// <summary>
        ///     Indicates the time boundary is crossed when the hour changes.
        /// </summary>
        Hourly = default(Int32),

        /// <summary>
        ///     Indicates the time boundary is crossed when the day changes.
        /// </summary>
        Daily = 1,
    }
}
