/*
 * Drives a basket panel bound to one BasketData chosen at construction, with commands to add the
 * selected items, open an edit dialog and check out. The basket is the one named by a waiting
 * BasketTargetMessage, or else the most recently changed non-empty basket. If neither exists,
 * IsActive stays false and none of the commands can run. Basket change messages and preference or
 * security changes make the view re-read every bound property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using Intuit.LORVIVIO.Common;

using Intuit.LORVIVIO.QBPOSInterop;
using Autofac;
using Autofac.Core;
using QBPOSShell.Utils;

namespace QBPOSShell.ViewModel.Basket
{



    public class BasketVM : RegionViewModel
    {
        #region Public properties

        public DelegatingCommand AddToBasket
        {
            get;
            private set;
        }

        public DelegatingCommand EditBasket
        {
            get;
            private set;
        }

        public DelegatingCommand Checkout
        {
            get;
            private set;
        }

        #endregion

        #region Constructors and Destructors

        public BasketVM(IComponentContext context, Func<IEnumerable<long>> selectedItemSIDs, OverlayManager overlay)
        {
			_manager = context.Resolve<BasketManager>();
			_service = context.Resolve<POSService>();
			_context = context;
            _selectedItemSIDs = selectedItemSIDs;
            _overlay = overlay;
            AddToBasket = new DelegatingCommand
                               {
                                   ExecuteRequested = ExecuteAddToBasket,
                                   CanExecuteRequested = _ => IsActive
                               };
            EditBasket = new DelegatingCommand
            {
                ExecuteRequested = ExecuteEditBasket,
                CanExecuteRequested = _ => IsActive
            };
            Checkout = new DelegatingCommand
                           {
                               ExecuteRequested = ExecuteCheckout,
                               CanExecuteRequested = _ => IsActive
                           };

            // A held BasketTargetMessage selects a specific basket by target and RefSID; without
            // one, the newest non-empty basket is reused.
            var basketID = Messenger.RetrieveMessage<BasketTargetMessage>();
            _data = basketID != null ? _manager.GetBasketData(basketID) : _manager.GetLastNonEmptyBasket();
            // Every command's CanExecute reads IsActive, which keeps the Execute methods from
            // running against a null _data.
            IsActive = _data != null;
			Messenger.WhenMessage<BasketChangeMessage>().Subscribe(x => NotifyBasketChange()).AddToDisposer(this);
			context.Resolve<POSServiceAppHandler>().WhenPrefsOrSecChanged.Subscribe(_ => NotifyBasketChange()).AddToDisposer(this);
        }

        #endregion

        public override void Dispose()
        {
            // Clearing the selection delegate releases whatever it captures before the base
            // disposal runs.
            _selectedItemSIDs = null;
            base.Dispose();
        }

        private void NotifyBasketChange()
        {
            // An empty property name tells INotifyPropertyChanged listeners that every property
            // may have changed.
            RaisePropertyChanged(string.Empty);
        }

        public string CheckoutTitle
		{
			get
			{
				if (_data == null)
				{
					return "";
				}

				// An empty basket offers "Return to", a filled one "Put items to"; a Voucher
				// basket with items reads "Put items to Voucher". Targets other than Receipt and
				// Voucher give an empty title.
				var title = _data.Count() == 0 ? "Return to " : "Put items to ";
				switch (_data.Target)
				{
					case BasketTarget.Receipt: return title + "Receipt";
					case BasketTarget.Voucher: return title + "Voucher";
				}

				return string.Empty;
			}
		}

		private void ExecuteEditBasket(object obj)
		{
			var vm = new BasketEditDlgVM(_service, _context.Resolve<BasketEditVM.Factory>().Invoke(_data));
			_overlay.ShowViewModel("QBPOS", vm);
		}

		private void ExecuteAddToBasket(object obj)
		{
			// Each selected item SID is added to the basket in the order the delegate yields them.
			_selectedItemSIDs().ForEach(_data.AddItem);
			RaisePropertyChanged(string.Empty);
			RaisePropertyChanged("Qty");
		}

		private void ExecuteCheckout(object obj)
		{
			// The CheckoutMessage is held for a later receiver before the REPL command runs.
			Messenger.HoldMessage(new CheckoutMessage(_data));

			// A basket without a held document starts a new one with "sale" or "newVoucher". A
			// Receipt basket with RefSID 42 sends "unhold 42 Receipt", and BasketManager uses that
			// command's result to move the basket to the new ID.
			_service.REPLCommand(_data.RefSID == 0 ? new REPLCommand("QBPOS\\", TargetToCommand(_data.Target))
														: new REPLCommand("QBPOS\\", "unhold " + _data.RefSID + " " + TargetToArea(_data.Target)));
		}

		private static string TargetToArea(BasketTarget target)
		{
			switch (target)
			{
				case BasketTarget.Receipt: return "Receipt";
				case BasketTarget.Voucher: return "Voucher";
			}

			// Any other target, such as None, throws here, so checkout needs a Receipt or Voucher
			// basket.
			throw new NotSupportedException("unsupported basket target maping to area");
		}

		private static string TargetToCommand(BasketTarget target)
		{
			switch (target)
			{
				case BasketTarget.Receipt: return "sale";
				case BasketTarget.Voucher: return "newVoucher";
			}

			throw new NotSupportedException("unsupported basket target to command");
		}

        public bool IsActive
        {
            get;
            set;
        }

        public double? Total
        {
            get
            {
                return _data?.Total();
            }
        }

        public double Qty
        {
            get
            {
                return _data?.Qty() ?? 0;
            }
        }

        public int Count
        {
            get
            {
                return _data?.Count() ?? 0;
            }
        }

        public bool ContainsItem(ServiceData serviceData)
        {
            return _data != null && _data.ContainsItem(serviceData.Id);
        }

        #region Private fields

        private readonly IComponentContext _context;
        private Func<IEnumerable<long>> _selectedItemSIDs;
        private readonly OverlayManager _overlay;
        private readonly BasketManager _manager;
        private readonly BasketData _data;
        private readonly POSService _service;

        #endregion Private fields
    }
}
