namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// Command progress report for the next <see cref="REPLCommand"/> in the command queue.
    /// </summary>
    public class REPLCommandProgress
    {
        /// <summary>
        /// Command Object.
        /// </summary>
        public readonly REPLCommand Command;

        /// <summary>
        /// Command Status.
        /// </summary>
        public readonly CommandStatus Status;
        
        /// <summary>
        /// Command Result.
        /// </summary>
        public readonly string ResultInfo;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="command">Command Object.</param>
        /// <param name="status">Command status.</param>
        /// <param name="resultInfo">Command result.</param>
        public REPLCommandProgress(REPLCommand command, CommandStatus status, string resultInfo)
        {
            // All three fields are readonly, so a progress report cannot change after it is built.
            Command = command;
            ResultInfo = resultInfo;
            Status = status;
        }

        /// <summary>
        /// <c>true</c> iff the command is completed (success or fail).
        /// </summary>
        public bool IsComplete
        {
            // Progress and any other status count as not complete; only Fail and Success end the
            // command.
            get { return Status == CommandStatus.Fail || Status == CommandStatus.Success; }
        }

        /// <summary>
        /// Cast the command to the explicit type.
        /// </summary>
        /// <typeparam name="T">Command type.</typeparam>
        /// <returns>Command instance.</returns>
        public T CastCommand<T>() where T : REPLCommand
        {
            // A direct cast, so it throws InvalidCastException when Command is not a T.
            return (T) Command;
        }
    }
}
