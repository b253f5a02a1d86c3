/*
 * Runs a cash tender dialog. The constructor sets PaymentAmount to the amount already paid, or
 * else to the balance due. The TenderCash command then changes it with denomination buttons. OK
 * and RemovePayment send the final amount as text to POSService under the input state passed in,
 * while Cancel, or OK with a zero amount, sends a REPL cancel instead. PaymentAmount and
 * PaymentAmountStr share the _cash field, so the view can bind either the number or its formatted
 * text.
 */
using System;
using System.Reactive;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using QBPOSShell.ViewModel.Sale;
using System.Reactive.Linq;

namespace QBPOSShell.ViewModel
{
    public class CashPaymentVM : ViewModelDlgBase
    {
        private IComponentContext _context;
        private PaymentVM _parent;
        private readonly POSService _posService;
        private readonly string _inputState;
        private readonly double _balanceDue;
        private readonly double _paidAmount;

        private double _cash;

        public CashPaymentVM(IComponentContext context, PaymentVM parent, string inputState, double balanceDue, double paidAmount)
        {
            _context = context;
            _posService = context.Resolve<POSService>();
            
            _parent = parent;
            _inputState = inputState;
            _balanceDue = balanceDue;
            _paidAmount = paidAmount;

            // An existing payment takes priority over the balance. For example, paid 15 with 40
            // due starts at 15, and paid 0 with 40 due starts at 40. With nothing paid and a zero
            // or negative balance it starts at 0.
            PaymentAmount = _paidAmount > 0 ? _paidAmount : _balanceDue > 0 ? _balanceDue : 0;

            TenderCash = new DelegatingCommand
            {
                ExecuteRequested = ExecuteTenderCash
            };
            RemovePayment = new DelegatingCommand
            {
                ExecuteRequested = ExecuteRemovePayment
            };

            Reactive = new ReactiveVM(GetType().ToString());
        }

        public ReactiveVM Reactive
        {
            get; private set;
        }

        public bool CanRemovePayment
        {
            // Only a payment that was already recorded, with a paid amount above zero, can be
            // removed.
            get { return _paidAmount > 0; }
        }

        public DelegatingCommand RemovePayment { get; private set; }

        /// <summary>
        /// Removal is sent as an amount of 0 for the same input state, not as a cancel.
        /// </summary>
        private void ExecuteRemovePayment(object obj)
        {
            PaymentAmount = 0;
            _posService.REPLCommand(_inputState, PaymentAmount.ToString());
        }

        private void ExecuteTenderCash(object obj)
        {
            // The command parameter is unboxed to CashTenderEnum, so the view must pass one of its
            // values.
            CashTenderEnum paymentAmountSelected = (CashTenderEnum)obj;
            switch (paymentAmountSelected)
            {
                case CashTenderEnum.Twenty:
                    // With IsAllSelected the bill replaces the amount; otherwise it adds to it.
                    // From 12.50, Twenty gives 20.00 when selected and 32.50 when not.
                    PaymentAmount = IsAllSelected ? 20.00 : PaymentAmount + 20.00;
                    break;
                case CashTenderEnum.Ten:
                    PaymentAmount = IsAllSelected ? 10.00 : PaymentAmount + 10.00;
                    break;
                case CashTenderEnum.Five:
                    PaymentAmount = IsAllSelected ? 05.00 : PaymentAmount + 05.00;
                    break;
                case CashTenderEnum.One:
                    PaymentAmount = IsAllSelected ? 01.00 : PaymentAmount + 01.00;
                    break;
                case CashTenderEnum.Exact:
                    // Exact covers the balance plus what was already paid. Paid 15 with 25 still
                    // due gives 40, and nothing paid gives 25.
                    PaymentAmount = _paidAmount > 0 ? _paidAmount + _balanceDue : _balanceDue;
                    break;
                case CashTenderEnum.NextDollar:
                    // Rounds up to a whole dollar: 12.01 becomes 13, while 12.00 stays 12.
                    PaymentAmount = Math.Ceiling(PaymentAmount);
                    break;
                case CashTenderEnum.Clear:
                    PaymentAmount = 0;
                    break;
                default:
                    break;
            }
        }

        public override void OKExecute(object obj)
        {
            Reactive.UpdateBinding().Subscribe();
            if (PaymentAmount == 0.0)
            {
                _posService.SendREPLCancel();
                return;
            }

            // The amount is sent through double.ToString, so its text follows the current culture.
            _posService.REPLCommand(_inputState, PaymentAmount.ToString());
        }

        public override void CancelExecute(object obj)
        {
            _posService.SendREPLCancel();
        }

        public bool IsAllSelected { get; set; }

        public double PaymentAmount
        {
            get { return _cash;}

            set
            {
                // Both names are raised because PaymentAmountStr is derived from the same field.
                _cash = value;
                RaisePropertyChanged("PaymentAmount");
                RaisePropertyChanged("PaymentAmountStr");
            }
        }

        public string PaymentAmountStr
        {
            // The N format uses the current culture's separators with two decimals, so in en-US
            // 1234.5 shows as 1,234.50.
            get { return string.Format("{0:N}", PaymentAmount); ; }
            set
            {
                // Empty or null text sets the amount to 0 and returns before the notification
                // below.
                if (string.IsNullOrEmpty(value))
                {
                    _cash = 0;
                    return;
                }
                else
                {
                    try
                    {
                        _cash = Convert.ToDouble(value);
                    }
                    catch (Exception)
                    {
                    }
                }

                RaisePropertyChanged("PaymentAmount");
            }
        }

        public bool IsExactEnabled
        {
            // Exact is offered only while something is still owed.
            get { return (_balanceDue > 0); }
        }

        public DelegatingCommand TenderCash { get; private set; }
    }
}
