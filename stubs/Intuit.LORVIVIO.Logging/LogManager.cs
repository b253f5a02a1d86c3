// Replacement for the Intuit.LORVIVIO.Logging library (not available): the factory the host
// sets (012's QBOEConnector sets it to its DebugLog) and the classes ask for their log.
using System;

namespace Intuit.LORVIVIO.Logging
{
    public static class LogManager
    {
        /// <summary>
        /// Gives the log for a type. Null until the host sets it.
        /// </summary>
        public static Func<Type, ILog> GetLog { get; set; }
    }
}
