namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// Input notification arguments.
    /// </summary>
    public class InputEventArgs : StateNotifyEventArgs
    {
        /// <summary>
        /// Input state.
        /// </summary>
        public readonly string InputState;

        /// <summary>
        /// Variable name.
        /// </summary>
        public readonly string InputName;

        /// <summary>
        /// Question/Request.
        /// </summary>
        public readonly string InputRequest;

        /// <summary>
        /// Input key name (inside '()').
        /// </summary>
        public readonly string InputKey;

        /// <summary>
        /// Input choices (inside '[]').
        /// </summary>
        public readonly string InputChoices;

        /// <summary>
        /// Default input.
        /// </summary>
        public string DefaultValue;

        /// <summary>
        /// Input message.
        /// </summary>
        public string Message;

		/// <summary>
		/// Default button.
		/// </summary>
		public string DefaultButton;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="replState">REPL State.</param>
        public InputEventArgs(string replState) : base(replState)
        {
            // Every field but Message starts empty, so handlers can read them without null checks;
            // Message stays null.
            InputState = "";
            InputName = "";
            InputRequest = "";
            InputKey = "";
            InputChoices = "";
            DefaultValue = "";
            DefaultButton = string.Empty;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="replState">REPL State.</param>
        /// <param name="inputState">Input State.</param>
        /// <param name="inputName">Input Name.</param>
        /// <param name="inputRequest">Input Request.</param>
        /// <param name="inputKey">Input Key.</param>
        /// <param name="inputChoices">Input Choices.</param>
        /// <param name="defaultValue">Default Value.</param>
        public InputEventArgs(string replState, 
            string inputState,
            string inputName, 
            string inputRequest, 
            string inputKey, 
            string inputChoices, 
            string defaultValue,
            string message
            ) : base(replState)
        {
            // DefaultButton is not set here and stays null, unlike the other constructors which
            // leave it empty.
            InputState = inputState;
            InputName = inputName;
            InputRequest = inputRequest;
            InputKey = inputKey;
            InputChoices = inputChoices;
            DefaultValue = defaultValue;
            Message = message;
        }

		public InputEventArgs(string replState,
			string inputState,
			string inputName,
			string inputRequest,
			string inputKey,
			string inputChoices,
			string defaultValue,
			string message,
			string defaultButton
			) : base(replState)
		{
            // Same as the constructor above, plus the default button taken from the request.
            InputState = inputState;
            InputName = inputName;
            InputRequest = inputRequest;
            InputKey = inputKey;
            InputChoices = inputChoices;
            DefaultValue = defaultValue;
            Message = message;
		    DefaultButton = defaultButton;
		}

        /// <summary>
        /// Reconstruct the <see cref="StateNotifyEventArgs.ReplState"/> without the <see cref="InputKey"/> and any <see cref="InputChoices"/>.
        /// </summary>
        /// <returns>ReplState without Matched key.</returns>
        public string ReplStateNoKey()
        {
            // Rebuilds the "State\Name?" prefix that StateParser matches; for InputState "Main"
            // and InputName "Qty" it gives "Main\Qty?".
            return string.Format("{0}\\{1}?", InputState, InputName);
        }
    }
}
