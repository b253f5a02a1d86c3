/*
 * Supplies the logging library's fixed message texts, each a constant string returned by a static
 * property.
 */
using System;

namespace ZenvoVel.Logging.Resources
{
    /// <summary>
    ///     The library's message texts.
    /// </summary>
    internal static class Messages
    {
        internal static String LogLevelOutOfRange
        {
            get { return "The log level must be between Fatal (0) and Verbose (5)."; }
        }
    }
}
