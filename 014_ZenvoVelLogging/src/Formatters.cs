using System;

namespace ZenvoVel.Logging
{
    /// <summary>
    ///     A delegate that produces a <see cref="String"/> representation
    ///     of a user-provided message, suitable for logging.
    /// </summary>
    public delegate String MessageFormatter(String userMessage, LoggerName name, LogLevel level);

    /// <summary>
    ///     A delegate that produces a <see cref="String"/> representation
    ///     of a user-provided <see cref="Exception"/>, suitable for logging.
    /// </summary>
    public delegate String ExceptionFormatter(Exception ex, LoggerName name, LogLevel level);
}
