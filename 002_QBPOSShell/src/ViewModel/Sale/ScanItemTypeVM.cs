/*
 * Reads a two-option choice from the POS input parameters, exposes the option captions stored
 * under "SI" and "SC", and writes the selected index back as "Choice".
 */
using System;
using System.Collections.Generic;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel.Sale
{
	public class ScanItemTypeVM : InputVM
	{
		private readonly Dictionary<string, string> _readInputParameters;
		private readonly POSService _posService;

		public ScanItemTypeVM(POSService posService)
		{
			_posService = posService;
			_readInputParameters = InputParameters(_posService);
			int choice;

			// A missing-number or non-numeric "Choice" value falls back to option 0.
			if (!int.TryParse(_readInputParameters["Choice"], out choice))
			{
				choice = 0;
			}

			SelectedChoice = choice;
			FirstChoice = _readInputParameters["SI"];
			SecondChoice = _readInputParameters["SC"];
		}

		public int SelectedChoice { get; set; }

		public string FirstChoice { get; private set; }

		public string SecondChoice { get; private set; }

		/// <summary>
		/// Gives each option index its own bool binding: this[1] is true when SelectedChoice is 1,
		/// and setting false is ignored so clearing one option never resets the choice.
		/// </summary>
		public bool this[int index]
		{
			get { return SelectedChoice == index; }
			set
			{
				if (value)
				{
					SelectedChoice = index;
				}
			}
		}

		public override IEnumerable<Tuple<string, string>> Parameters()
		{
			yield return Tuple.Create("Choice", SelectedChoice.ToString());
		}

		/// <summary>
		/// A single OK button acts as both default and cancel.
		/// </summary>
		public override IEnumerable<InputChoice> Choices()
		{
			var choices = new List<InputChoice>
			{
				new InputChoice
				{
					Caption = "OK",
					IsDefault = true,
					IsCancel = true
				}
			};
			return choices;
		}
	}
}
