namespace Intuit.LORVIVIO.QBPOSInterop
{
	/// <summary>
	/// Parsed QBPOS command.
	/// </summary>
	public class ParsedCommand
	{
		/// <summary>
		/// QBPOS State.
		/// </summary>
		public string State
		{
			// Holds the text before the first '>' of a command line.
			get; 
			set;
		}

		/// <summary>
		/// Command.
		/// </summary>
		public string Command
		{
			get;
			set;
		}

		/// <summary>
		/// Command status.
		/// </summary>
		public CommandStatus Status
		{
			// Holds Success, Fail or Progress, taken from the [%...%] marker of the line.
			get;
			set;
		}

		/// <summary>
		/// Command result.
		/// </summary>
		public string ResultInfo
		{
			get; 
			set;
		}
	}
}
