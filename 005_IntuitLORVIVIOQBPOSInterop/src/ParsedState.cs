namespace Intuit.LORVIVIO.QBPOSInterop
{
	/// <summary>
	/// Fully parsed state.
	/// </summary>
	public class ParsedState
	{
		/// <summary>
		/// Is it an input state.
		/// </summary>
		public bool IsInput
		{
			// When false, the Input properties carry nothing useful.
			get;
			set;
		}

		/// <summary>
		/// State name.
		/// </summary>
		public string State
		{
			get;
			set;
		}

		/// <summary>
		/// Input state. 
		/// </summary>
		public string InputState
		{
			get;
			set;
		}

		/// <summary>
		/// Input variable.
		/// </summary>
		public string InputName
		{
			get;
			set;
		}

		/// <summary>
		/// Input question.
		/// </summary>
		public string InputRequest
		{
			get;
			set;
		}

		/// <summary>
		/// Input key name.
		/// </summary>
		public string InputKey
		{
			get;
			set;
		}

		/// <summary>
		/// Input choices.
		/// </summary>
		public string InputChoices
		{
			// The text inside the parentheses of the request.
			get;
			set;
		}

		/// <summary>
		/// Default value shown in input box.
		/// </summary>
		public string DefaultValue
		{
			get;
			set;
		}

		/// <summary>
		/// Default button clicked.
		/// </summary>
		public string DefaultButton
		{
			// Filled only from a request ending in "&DefaultButton=name".
			get;
			set;
		}
	}
}
