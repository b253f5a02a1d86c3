using System;

namespace ZenvoVel.Logging.Logs
{
    /// <summary>
    ///     A <i>singleton</i> <see cref="Log"/> implementation that affects no output of any kind.
    /// </summary>
    /// <threadsafety>
    ///     All manifest members of this singleton are thread-safe.
    /// </threadsafety>
    public class NullLog : Log
    {
        // Prevents the type from being instantiated outside of the singleton.
        private NullLog()
        {
        }

        /// <summary>
        ///     The <i>singleton</i> <see cref="NullLog"/> instance.
        /// </summary>
        public static readonly NullLog Instance = new NullLog();

        /// <inheritdoc/>
        public override Boolean IsLogging
        {
            // Reporting false lets callers skip composing messages, since nothing is ever written.
            get { return false; }
            // Setter ignores the value so the shared singleton can never be switched on; IsLogging
            // stays false.
            set { /* NOP */ }
        }

        /// <inheritdoc/>
        public override void WriteLine(String message, LogLevel level)
        {
            // Intentionally blank; it's the NullLog.
        }
    }
}
