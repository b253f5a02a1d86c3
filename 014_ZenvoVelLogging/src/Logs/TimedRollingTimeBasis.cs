using System;

namespace ZenvoVel.Logging.Logs
{
    /// <summary>
    ///     Options for how to calculate the timestamp for a <see cref="TimedRollingFileLog"/>.
    /// </summary>
    public enum TimedRollingTimeBasis
    {
        /// <summary>
        ///     Indicates the log time will be calculated locally; the default value.
        /// </summary>
        Local = default(Int32),

        /// <summary>
        ///     Indicates the log time will be calculated in Coordinated Universal Time (UTC).
        /// </summary>
        Utc,
    }
}
