using System;
using System.IO;

namespace ZenvoVel.Logging.Logs
{
    /// <summary>
    ///     Governs whether or not collaborators take a position on the lifetime of IO resources.
    /// </summary>
    public enum TextWriterResponsibility
    {
        /// <summary>
        ///     Indicates the containing type will dispose of the given <see cref="TextWriter"/>.
        /// </summary>
        Owns = default(Int32),

        /// <summary>
        ///     Indicates the containing type will not dispose of the given <see cref="TextWriter"/>.
        /// </summary>
        DoesNotOwn = 1,
    }
}
