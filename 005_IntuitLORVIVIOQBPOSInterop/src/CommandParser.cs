using System;
using System.Text.RegularExpressions;

namespace Intuit.LORVIVIO.QBPOSInterop
{
	/// <summary>
	/// Parse the state containing a command.
	/// </summary>
	public class CommandParser
	{
		/// <summary>
		/// The space before "[%" is required; group 3 is the command, group 4 the marker and group
		/// 5 the text after it.
		/// </summary>
		private readonly Regex _cmdExpr = new Regex(@"(.*?)>((.*)\s(\[%.*%\])(.*))", RegexOptions.Singleline);

		/// <summary>
		/// State.
		/// </summary>
		public string State
		{
			get; 
			set;
		}

		/// <summary>
		/// Command result.
		/// </summary>
		public string CommandResult
		{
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
			get; 
			set;
		}

		/// <summary>
		/// Information about the command result.
		/// </summary>
		public string ResultInfo
		{
			get; 
			set;
		}

		/// <summary>
		/// Parse a command state.
		/// </summary>
		/// <returns><c>true</c> if it is a command, <c>false</c> otherwise.</returns>
		public bool Parse(string command)
		{
			// As in StateParser, a failed parse leaves the previous values in place.
			var match = _cmdExpr.Match(command);
			if (!match.Success)
			{
				return false;
			}

			State = match.Groups[1].Value;
			CommandResult = match.Groups[2].Value;
			Command = match.Groups[3].Value;

			switch (match.Groups[4].Value.Trim())
			{
				case "[%Completed%]":
					Status = CommandStatus.Success;
					break;
				case "[%Failed%]":
					Status = CommandStatus.Fail;
					break;
				case "[%Progress%]":
					Status = CommandStatus.Progress;
					break;
				default:
					// An unknown marker returns false, but State, CommandResult and Command have
					// already been overwritten.
					return false;
			}

			// Group 5 is never null, so ResultInfo is at least an empty string.
			ResultInfo = match.Groups[5] != null ? match.Groups[5].Value.Trim() : null;
			// Only results that start with "#:" are treated as markup; any other text is only
			// trimmed.
			if (!string.IsNullOrEmpty(ResultInfo) && ResultInfo.StartsWith("#:"))
			{
				var temp = ResultInfo.Substring(2);
				if (!string.IsNullOrEmpty(temp))
				{
					if (temp.Contains("<br/>"))
					{
						// Turns line breaks into newlines before the tags are stripped, so the
						// breaks are not lost with the other tags.
						temp = temp.Replace("<br/>", "\n");
					}
					ResultInfo = RemoveRichEditTags(temp);
				}
				else
				{
					ResultInfo = temp;
				}
			}
			
			return true;
		}

		/// <summary>
		/// Remove any rich edit tags from a string: eg <tag att="value">Stuff</tag>
		/// Result is "Stuff"
		/// </summary>
		/// <returns>Result string without rich edit tags.</returns>
		private static string RemoveRichEditTags(string text)
		{
			var whereStarts = 0;
			// Each pass drops the first tag, so "<b>Hi</b>" gives "Hi"; a '<' with no later '>'
			// cuts off the rest of the text.
			while((whereStarts = text.IndexOf('<')) >= 0)
			{
				var whereEnds = text.IndexOf('>', whereStarts);
				if (whereEnds < 0)
				{
					whereEnds = text.Length - 1;
				}
				text = text.Remove(whereStarts, whereEnds - whereStarts + 1);
			}

			// A trailing newline is trimmed; the other newlines, including the ones made from
			// line breaks, are kept.
			if (text.EndsWith("\n"))
			{
				text = text.Substring(0, text.Length - 1);
			}

			return text;
		}
	}
}
