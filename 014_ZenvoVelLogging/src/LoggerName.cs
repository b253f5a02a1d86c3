using System;

namespace ZenvoVel.Logging
{
    /// <summary>
    ///     The name a <see cref="Logger"/> writes its lines under: a type's full name or a given text.
    /// </summary>
    public sealed class LoggerName
    {
        /// <summary>
        ///     Initializes a new <see cref="LoggerName"/> from the given <paramref name="name"/>.
        /// </summary>
        public LoggerName(String name)
        {
            Name = name ?? String.Empty;
        }

        /// <summary>
        ///     Gets the name.
        /// </summary>
        public String Name { get; private set; }

        /// <inheritdoc/>
        public override String ToString()
        {
            return Name;
        }
    }
}
