/*
 * A sale line row that tracks how much of it is being returned. WillReturn and ReturnQty drive
 * each other. Marking the row sets the full OriginalReturnQty and unmarking sets zero, while
 * entering a quantity above zero marks the row and zero or less unmarks it. _ignoreSet stops that
 * feedback from overwriting an entered quantity. A row is returnable only when the receipt allowed
 * it and its signed quantity is positive.
 */
using System;
using System.Windows.Input;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel
{
    public class ReturnItemVM : SaleItemVM
    {
        private readonly bool _canReturn;
        private readonly bool _reverseQty;
        private double _prevreturnQty;
        private bool _ignoreSet;

        public ReturnItemVM(IComponentContext context, string replState, ServiceDataScope data, bool canReturn,
                            bool reverseQty, OverlayManager overlay)
            : base(context, replState, data, overlay)
        {
            _canReturn = canReturn;
            _reverseQty = reverseQty;
            ChangeReturnStatus = new DelegatingCommand { ExecuteRequested = ExecuteChangeReturnStatus };
            ReturnQty = 0;
            // QtyReturned must hold a boxed double for this unboxing cast to succeed.
            PrevreturnQty = (double)data.GetFieldValue("QtyReturned");
        }

        public double PrevreturnQty 
        { 
            get
            {
                return _prevreturnQty;
            }
            set
            {
                _prevreturnQty = value;
            }
        }

        public double OriginalReturnQty
        {
            get
            {
                // On Return receipts the line quantity is negated, for example Qty -2 gives 2,
                // which is what makes CanReturn true for such lines.
                if (_reverseQty)
                    return -Qty;
                return Qty;
            }
        }

        private double _returnQty;

        public double ReturnQty
        {
            get
            {
                return _returnQty;
            }
            set
            {
                _returnQty = value;
                RaisePropertyChanged("ReturnQty");
                // _ignoreSet keeps the WillReturn setter from writing ReturnQty back, so an
                // entered 1.5 stays 1.5 instead of jumping to the full quantity.
                if (_returnQty > 0 && CanReturn && !_willReturn)
                {
                    _ignoreSet = true;
                    try
                    {
                        WillReturn = true;
                    }
                    finally
                    {
                        _ignoreSet = false;
                    }
                }
                if (_returnQty <= 0 && CanReturn && _willReturn)
                {
                    _ignoreSet = true;
                    try
                    {
                        WillReturn = false;
                    }
                    finally
                    {
                        _ignoreSet = false;
                    }
                }
            }
        }

        public bool CanReturn
        {
            // Requires a positive OriginalReturnQty; a zero or negative line is never returnable,
            // even on a receipt that allows returns.
            get { return _canReturn && Math.Sign(OriginalReturnQty) > 0; }
        }
      
        private bool _willReturn;
        public bool WillReturn
        {
            get
            {
                if (!CanReturn)
                    return false;
                return _willReturn;
            }
            set
            {
                // A non-returnable row is forced to false. A change that does not come from
                // ReturnQty resets the quantity to the full OriginalReturnQty, for example 3, or
                // to 0.
                _willReturn = CanReturn ? value : false;
                if (!_ignoreSet)
                    ReturnQty = _willReturn ? OriginalReturnQty : 0;
                RaisePropertyChanged("WillReturn");
                // Asks WPF to re-query CanExecute on bound commands, since whether a return is
                // possible may have changed.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public DelegatingCommand ChangeReturnStatus { get; private set; }

        private void ExecuteChangeReturnStatus(object obj)
        {
            if(CanReturn)
                WillReturn = !WillReturn;
        }
    }
}
