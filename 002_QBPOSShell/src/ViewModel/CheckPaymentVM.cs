/*
 * Runs the check tender dialog and, through GiftPaymentVM, the gift certificate one. The
 * constructor derives a signed starting amount from the balance due, the cash change or an
 * existing tender. It splits that amount into a positive PaymentAmount plus charge and refund
 * flags, and looks up whether the bill-to customer accepts checks. OK and RemovePayment rebuild
 * the signed text in PaymentAmountToProcess and send it to POSService under the input state.
 * Cancel, or OK with a zero amount, sends a REPL cancel instead.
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
    internal class CheckPaymentVM : ViewModelDlgBase
    {
        private readonly POSService _posService;
        private readonly string _inputState;
        private readonly TenderInfo _tenderInfo;
        private string _tenderNumber;
        private double _amount;
        private bool _isChargePayment;
        private bool _isRefundPayment;    

        public CheckPaymentVM(IComponentContext context, string inputState, ServiceData data, TenderInfo tenderInfo, double balanceDue, double cashChange)
        {
            _posService = context.Resolve<POSService>();
            _inputState = inputState;

            // Get balance due or cash change to set initial amount, and if this is a charge(vs. refund) type
            double balance = balanceDue > 0.0 ? balanceDue : cashChange > 0 ? -cashChange : 0.0;
            _tenderInfo = tenderInfo;

            // If this payment has already been set, initialize fields from that
            if (_tenderInfo != null)
            {
                // An existing tender overrides both the number and the amount, and its amount
                // keeps its sign, so a negative tender stays a refund.
                TenderNumber = _tenderInfo.TenderNumber;
                balance = _tenderInfo.TenderAmount;
            }

            // The sign is split off here. Balance due 30 gives amount 30 as a charge. No balance
            // with cash change 5 gives -5, which becomes amount 5 as a refund. Neither gives 0,
            // which counts as a charge.
            PaymentAmount = Math.Abs(balance);
            IsChargePayment = balance >= 0;
            IsRefundPayment = !IsChargePayment;

            RemovePayment = new DelegatingCommand
            {
                ExecuteRequested = ExecuteRemovePayment
            };

            // Set text that differs between Check and gift cert
            CheckNumberLabel = "Check Number";
            ChargeLabel = "Accept check";
            RefundLabel = "Write check";
            RemoveButtonText = "Remove This Payment";
            TenderNumberWatermark = "Enter check number";

            // Disable front check payment if selected customer disallows checks.
            string custSid = Convert.ToString(data.GetFieldValue("BillToCustSID"));
            // With no bill-to customer on the sale, ChecksNotAllow keeps its default of false.
            if (!string.IsNullOrEmpty(custSid))
            {
                // That customer's record is read through a schema cloned with only CustSID and
                // AccChk.
                ServiceSchema custSchema = SchemaHelper.GetCustomerSchema(_posService).Clone(new[] { "CustSID", "AccChk" });

                ServiceData custData = new ServiceData(ServiceData.ToSid(custSid), custSchema, _posService);
                custData.ReRead();

                object check = custData.GetFieldValue("AccChk");
                // A missing AccChk value counts as accepting checks, so only an explicit false
                // sets ChecksNotAllow.
                ChecksNotAllow = !(check != null ? (bool) check : true);
            }

            Reactive = new ReactiveVM(GetType().ToString());
        }

        public ReactiveVM Reactive
        {
            get; private set;
        }

        public void SendREPLCommand(string command)
        {
            _posService.REPLCommand(_inputState, command);
        }

        private void ExecuteRemovePayment(object obj)
        {
            // Removal sends an amount of 0 rather than a cancel; with the refund flag set, the
            // text sent is "-0".
            PaymentAmount = 0;
            SendREPLCommand(PaymentAmountToProcess);
        }

        public override void OKExecute(object obj)
        {
            Reactive.UpdateBinding().Subscribe();
            if (PaymentAmount == 0.0)
            {
                _posService.SendREPLCancel();
                return;
            }

            SendREPLCommand(PaymentAmountToProcess);
        }

        public override void CancelExecute(object obj)
        {
            _posService.SendREPLCancel();
        }

        public bool CanRemovePayment
        {
            // Only a tender passed in at construction can be removed, whatever its amount.
            get { return _tenderInfo != null; }
        }

        public string TenderNumber
        {
            get { return _tenderNumber; }

            set
            {
                _tenderNumber = value;
                RaisePropertyChanged("TenderNumber");
            }
        }

        public double PaymentAmount
        {
            get { return _amount;}

            set
            {
                _amount = value;
                RaisePropertyChanged("PaymentAmount");
            }
        }

        public bool IsChargePayment
        {
            get { return _isChargePayment; }
            set
            {
                _isChargePayment = value;
                RaisePropertyChanged("IsChargePayment");
            }
        }

        public bool IsRefundPayment
        {
            get { return _isRefundPayment;}
            set
            {
                _isRefundPayment = value;
                RaisePropertyChanged("IsRefundPayment");
            }
        }

        public string PaymentAmountToProcess
        {
            // Restores the sign the constructor stripped: amount 12.5 gives "-12.5" as a refund
            // and "12.5" as a charge, formatted by double's default current-culture text.
            get { return (IsChargePayment ? "" : "-") + Math.Abs(PaymentAmount); }
        }

        public DelegatingCommand RemovePayment { get; private set; }

        public string CheckNumberLabel
        {
            get; set;
        }

        public string ChargeLabel
        {
            get; set;
        }

        public string TenderNumberWatermark
        {
            get; set;
        }

        public string RefundLabel
        {
            get; set;
        }

        public string RemoveButtonText
        {
            get; set;
        }

        public bool ChecksNotAllow
        {
            // Set only by the customer lookup in the constructor, and true only when that
            // customer's AccChk is false.
            get; set;
        }
    }
}
