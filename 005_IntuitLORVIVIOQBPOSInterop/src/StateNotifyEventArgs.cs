using System;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// State Notification arguments.
    /// </summary>
    public class StateNotifyEventArgs : EventArgs
    {
        /// <summary>
        /// REPL State.
        /// </summary>
        public readonly string ReplState;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="replState">REPL State</param>
        public StateNotifyEventArgs(string replState)
        {
            // Stored as received; the full line for an input state also holds the key and choices
            // that InputEventArgs splits out.
            ReplState = replState;
        }
    }
}
