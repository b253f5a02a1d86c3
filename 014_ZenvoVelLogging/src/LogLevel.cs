namespace ZenvoVel.Logging
{
    /// <summary>
    ///     Specifies the severity of a log message, from most to least severe.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        ///     Indicates a fatal error.
        /// </summary>
        Fatal = 0,

        /// <summary>
        ///     Indicates an error.
        /// </summary>
        Error = 1,

        /// <summary>
        ///     Indicates a warning.
        /// </summary>
        Warn = 2,

        /// <summary>
        ///     Indicates an informational message.
        /// </summary>
        Inform = 3,

        /// <summary>
        ///     Indicates a debugging message.
        /// </summary>
        Debug = 4,

        /// <summary>
        ///     Indicates a verbose message.
        /// </summary>
        Verbose = 5,
    }
}
