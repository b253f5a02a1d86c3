using System;
using SR = ZenvoVel.Logging.Resources.Messages;

namespace ZenvoVel.Logging
{
    /// <summary>
    ///     Provides useful methods for working with <see cref="LogLevel"/>.
    /// </summary>
    internal static class LogLevelUtils
    {
        /// <summary>
        ///     Determines if the given <paramref name="this"/> <see cref="LogLevel"/> is valid.
        /// </summary>
        /// <param name="this">Specifies the <see cref="LogLevel"/> to check.</param>
        /// <returns>Returns <see langword="true"/> if the level is valid; otherwise <see langword="false"/>.</returns>
        internal static Boolean IsValid(this LogLevel @this)
        {
            // Enum values are not checked by the runtime, so a cast such as (LogLevel)6 or
            // (LogLevel)-1 reaches here; only 0 (Fatal) through 5 (Verbose) pass.
            return !(@this < LogLevel.Fatal) && !(LogLevel.Verbose < @this);
        }

        /// <summary>
        ///     Ensures the given <paramref name="this"/> <see cref="LogLevel"/> is valid.
        /// </summary>
        /// <param name="this">Specifies the <see cref="LogLevel"/> to check.</param>
        /// <param name="name">Specifies the conceptual name for the <i>parameter</i>.</param>
        /// <returns>Returns <paramref name="this"/> value.</returns>
        /// <exception cref="ArgumentOutOfRangeException">
        ///     Thrown if <paramref name="this"/> value is invalid.
        /// </exception>
        internal static LogLevel Valid(this LogLevel @this, String name)
        {
            // The invalid value is carried in the exception as the actual value, and name should
            // be the caller's parameter name.
            if (!@this.IsValid()) { throw new ArgumentOutOfRangeException(name, @this, SR.LogLevelOutOfRange); }
            return @this;
        }
    }
}
