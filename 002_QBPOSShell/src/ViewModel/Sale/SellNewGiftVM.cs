/*
 * Edits a gift certificate number and amount read from the "Number" and "Amount" input parameters.
 * The amount is held positive and written back negated. OK is enabled only when the amount is
 * nonzero and a number is entered.
 */
using System;
using System.Collections.Generic;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel.Sale
{
	internal class SellNewGiftVM : InputVM
	{
		public POSService Service { get; set; }

		public SellNewGiftVM(POSService posService)
		{
			Service = posService;
			var readInputParameters = InputParameters(posService);
			GiftNumber = readInputParameters["Number"];
			// Stored as a magnitude, so an incoming "-25" becomes 25.
			GiftAmount = Math.Abs(Convert.ToDouble(readInputParameters["Amount"]));
			GiftNumberLabel = "Gift Certificate Number";
			SwipeLabel = "";
			ReadOnlyGiftCard = false;
		}

		public override IEnumerable<Tuple<string, string>> Parameters()
		{
			yield return Tuple.Create("Number", GiftNumber);
			// Sent back negative whatever sign the user typed, for example 25 or -25 both become
			// "-25".
			yield return Tuple.Create("Amount", (-Math.Abs(GiftAmount)).ToString());
		}

		public bool ReadOnlyGiftCard { get; set; }

		private double _giftAmount;
		public double GiftAmount
		{
			get { return _giftAmount; }
			set
			{
				_giftAmount = value; 
				RaisePropertyChanged("GiftAmount");
			}
		}

		public double GifCardBalance { get; set; }

		public string GiftNumberLabel { get; set; }

		private string _giftNumber;
		public string GiftNumber
		{
			get { return _giftNumber; }
			set
			{
				_giftNumber = value;
				// The hook runs before the change notification, so subclasses can react or replace
				// the value first.
				GiftNumberChanged();
				RaisePropertyChanged("GiftNumber");
			}
		}

		/// <summary>
		/// Also runs during this constructor's GiftNumber assignment, before any derived-class
		/// fields are set.
		/// </summary>
		protected virtual void GiftNumberChanged()
		{
		}

        public string SwipeLabel { get; set; }

		public override bool CanExecuteOK()
		{
			return base.CanExecuteOK() && Convert.ToDouble(GiftAmount) != 0 && !String.IsNullOrEmpty(GiftNumber);
		}
	}
}
