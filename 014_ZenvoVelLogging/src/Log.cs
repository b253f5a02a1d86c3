using System;

namespace ZenvoVel.Logging
{
    /// <summary>
    ///     The base of every destination that a <see cref="Logger"/> writes its lines to.
    /// </summary>
    public abstract class Log
    {
        private Boolean _isLogging = true;

        /// <summary>
        ///     Initializes a new <see cref="Log"/> that is logging.
        /// </summary>
        protected Log()
        {
        }

        /// <summary>
        ///     Gets or sets whether the log writes anything; loggers skip composing messages when it does not.
        /// </summary>
        public virtual Boolean IsLogging
        {
            get { return _isLogging; }
            set { _isLogging = value; }
        }

        /// <summary>
        ///     Writes one formatted line at the given <paramref name="level"/>.
        /// </summary>
        public abstract void WriteLine(String message, LogLevel level);
    }
}
