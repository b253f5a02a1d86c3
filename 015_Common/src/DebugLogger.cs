using ZenvoVel.Logging;

namespace Intuit.LORVIVIO.Common
{
    /// <summary>The debug lines of the card dialogs, written to the log at Debug level.</summary>
    public class DebugLogger
    {
        public static readonly DebugLogger Default = new DebugLogger();
        static readonly Logger Log = new Logger("Debug");

        public void Info(string message)
        {
            Log.Debug(message);
        }
    }
}
