/*
 * Extends gift entry for gift cards, where the number can come from two sources. One is a
 * "SYS:TRACKDATA" message on the service's event stream. The other is typed or swiped text in
 * GiftNumber, which a 300 ms timer debounces before parsing it as track data. When the input
 * parameters carry "Balance", the card is read-only, shows the absolute balance and offers only
 * Close.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Windows.Threading;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel.Sale
{
	internal class SellNewGiftCardVM : SellNewGiftVM
	{
		protected DispatcherTimer Timer;

		public SellNewGiftCardVM(POSService posService) : base(posService)
		{
			GiftNumberLabel = "Gift Card Number";
			SwipeLabel = "Swipe or enter gift card number";

			posService.EventSub.Subscribe(HandleEvent).AddToDisposer(this);
			var read = InputParameters(posService);

			if (read.ContainsKey("Balance"))
			{
				ReadOnlyGiftCard = true;
				GifCardBalance = Math.Abs(Convert.ToDouble(read["Balance"]));
			}

			// The tick handler stops the timer, so each burst of input is parsed once, 300 ms
			// after it ends.
			Timer = new DispatcherTimer(TimeSpan.FromMilliseconds(300),
				DispatcherPriority.Normal, (sender, e) =>
				{
					Timer.Stop();
					ProcessCardSwipeOnTimer();
				}, Dispatcher.CurrentDispatcher);

			// Stopped right away so parsing starts only when GiftNumber changes.
			Timer.Stop();
		}
		
		protected override void GiftNumberChanged()
		{
			// The base constructor sets GiftNumber before Timer is assigned here, so this hook
			// must tolerate a null timer.
			if (Timer == null)
				return;

			// Restarting on every change pushes the parse back until input pauses.
			Timer.Stop();

			if (!String.IsNullOrEmpty(GiftNumber))
			{
				Timer.Start();
			}
		}

		private void ProcessCardSwipeOnTimer()
		{
			// Plain typed numbers that are not track data are left as entered.
			if (!PaymentVM.IsTrackData(GiftNumber))
			{
				return;
			}

			string cardNumber;
			string buyerName;

			if (EFTPaymentVM.ParseCardNumber(Service, GiftNumber, out cardNumber, out buyerName))
			{
				GiftNumber = cardNumber;
			}
		}

		private void HandleEvent(string info)
		{
			if (!info.StartsWith("SYS:TRACKDATA"))
			{
				return;
			}

			// For example "SYS:TRACKDATAxyz" leaves "xyz" to parse.
			var trackData = info.Substring("SYS:TRACKDATA".Length);

			string cardNumber;
			string buyerName;

			EFTPaymentVM.ParseCardNumber(Service, trackData, out cardNumber, out buyerName);

			GiftNumber = cardNumber;
		}

		public override IEnumerable<InputChoice> Choices()
		{
			if (!ReadOnlyGiftCard)
				return base.Choices();
			var choices = new List<InputChoice>
			{
				new InputChoice
				{
					Caption = "Close",
					Result = "Cancel",
					IsDefault = false,
					IsCancelInputCommand = true
				}
			};
			return choices;
		}
	}
}
