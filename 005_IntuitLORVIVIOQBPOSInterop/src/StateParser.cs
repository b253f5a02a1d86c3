using System.Text.RegularExpressions;

namespace Intuit.LORVIVIO.QBPOSInterop
{
	/// <summary>
	/// Parses the QBPOSAdmin REPL's state notifications.
	/// </summary>
	public class StateParser
	{
		/// <summary>
		/// The lazy group stops at the first '&gt;', so "A&gt;B&gt;C" gives state "A" and default
		/// "B&gt;C".
		/// </summary>
		private readonly Regex _stateExpr = new Regex(@"(.*?)>(.*)", RegexOptions.Singleline);
		/// <summary>
		/// The greedy first group runs to the last backslash that is followed by a word and '?',
		/// and the match must be closed by a '&gt;'.
		/// </summary>
		private readonly Regex _inputExpr = new Regex(@"(.*)\\(\w+)\?(.*)>", RegexOptions.Singleline);
		/// <summary>
		/// Both groups are optional, so "(x)" still matches, with an empty key name and choices
		/// "x".
		/// </summary>
		private readonly Regex _inputKeyExpr = new Regex(@"([^(]*)?\((.*)?\)", RegexOptions.Singleline);

		/// <summary>
		/// State.
		/// </summary>
		public string State { get; private set; }

		/// <summary>
		/// Default value.
		/// </summary>
		public string DefaultValue { get; private set; }

		/// <summary>
		/// Is input.
		/// </summary>
		public bool IsInput { get; private set; }

		/// <summary>
		/// Input State.
		/// </summary>
		public string InputState { get; private set; }

		/// <summary>
		/// Input variable.
		/// </summary>
		public string InputName { get; private set; }

		/// <summary>
		/// Request text of input.
		/// </summary>
		public string InputRequest { get; private set; }

		/// <summary>
		/// Hot-key name of input.
		/// </summary>
		public string InputKeyName { get; private set; }

		/// <summary>
		/// Opts of input.
		/// </summary>
		public string InputChoices { get; private set; }

	    /// <summary>
	    /// Left unchanged when the request has no parentheses or is empty, so it can carry over
	    /// from an earlier parse.
	    /// </summary>
	    public string DefaultButton { get; private set; }

		/// <summary>
		/// Parse a state.
		/// <returns><c>true</c> if it is a state, <c>false</c> otherwise.</returns>
		/// </summary>
		public bool Parse(string state)
		{
			// On a failed match nothing changes, and every property keeps the values of the last
			// line that parsed.
			var stateMatch = _stateExpr.Match(state);
			if (!stateMatch.Success)
			{
				return false;
			}

			State = stateMatch.Groups[1].Value;
			DefaultValue = stateMatch.Groups[2].Value;

			var inputMatch = _inputExpr.Match(state);
			IsInput = inputMatch.Success;
			if(IsInput)
			{
				InputState = inputMatch.Groups[1].Value;
				InputName = inputMatch.Groups[2].Value;
				// Groups never return null, so the null check never fires and an unmatched group
				// reads as "".
				InputRequest = inputMatch.Groups[3] == null ? "" : inputMatch.Groups[3].Value;

				if (!string.IsNullOrEmpty(InputRequest))
				{
					var inputMatchKey = _inputKeyExpr.Match(InputRequest);
					if (inputMatchKey.Success)
					{
					    DefaultButton = string.Empty;
						InputKeyName = inputMatchKey.Groups[1] == null ? "" : inputMatchKey.Groups[1].Value;
						InputChoices = inputMatchKey.Groups[2] == null ? "" : inputMatchKey.Groups[2].Value;
					    // Only a request with exactly one '&' is checked; "x&DefaultButton=OK"
					    // gives "OK".
					    var cuttedKeyName = InputRequest.Split('&');
					    if (cuttedKeyName.Length == 2)
					    {
					        var cuttedKeyNameForDefaultButton = cuttedKeyName[1].Split('=');
					        if (cuttedKeyNameForDefaultButton.Length == 2 && cuttedKeyNameForDefaultButton[0] == "DefaultButton")
					        {
					            DefaultButton = cuttedKeyNameForDefaultButton[1];
					        }
					    }
					}
					else
					{
						// Without parentheses the whole request is used as the key name.
						InputKeyName = InputRequest;
						InputChoices = "";
					}
				}
				else
				{
					InputKeyName = "";
					InputChoices = "";
				}
			}
			else
			{
			    // DefaultButton is not reset here and keeps its earlier value.
			    InputState = "";
			    InputName = "";
			    InputRequest = "";
			    InputKeyName = "";
			    InputChoices = "";
			}

			return true;
		}
	}
}
