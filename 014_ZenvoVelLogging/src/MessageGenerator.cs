using System;

namespace ZenvoVel.Logging
{
    /// <summary>
    ///     Specifies a delegate that encapsulates the logic to lazily-compose a message.
    ///     The generator is not invoked unless the message will be logged.
    /// </summary>
    /// <returns>Returns the log message that will be written.</returns>
    public delegate String MessageGenerator();
}
