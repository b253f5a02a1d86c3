using System;
using System.Linq;
using System.Xml.Linq;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel.Sale
{
    /// <summary>
    /// The on-account tender dialog: the amount charged to the customer's account, with the credit
    /// the engine allows; a payment on the account asks the amount only.
    /// </summary>
    internal class AccountPaymentVM : ViewModelDlgBase
    {
        readonly POSService _posService;
        readonly string _inputState;
        readonly TenderInfo _tenderInfo;
        double _amount;

        public AccountPaymentVM(IComponentContext context, string inputState, ServiceData data, TenderInfo tenderInfo, double balanceDue, double cashChange)
        {
            _posService = context.Resolve<POSService>();
            _inputState = inputState;
            _tenderInfo = tenderInfo;
            // The tender's amount, else the balance due, else the change to give back.
            PaymentAmount = Math.Abs(tenderInfo != null ? tenderInfo.TenderAmount : balanceDue > 0 ? balanceDue : cashChange > 0 ? -cashChange : 0);
            DlgType = AccountDlgType.AmountAndLimit;
            RemovePayment = new DelegatingCommand { ExecuteRequested = _ => { PaymentAmount = 0; _posService.REPLCommand(_inputState, "0"); } };
            var maxAmount = XElement.Parse(_posService.RESTQuery("inputargs/")).Elements("Argument").FirstOrDefault(a => a.ElementString("Key") == "MaxAmount");
            AvailableCredit = maxAmount == null ? 0 : Convert.ToDouble(maxAmount.ElementString("DefVal"));
            Reactive = new ReactiveVM(GetType().ToString());
        }

        public ReactiveVM Reactive { get; private set; }
        public AccountDlgType DlgType { get; private set; }
        public double AvailableCredit { get; private set; }
        public bool CanRemovePayment { get { return _tenderInfo != null; } }
        public DelegatingCommand RemovePayment { get; private set; }

        public double PaymentAmount
        {
            get { return _amount; }
            set { _amount = value; RaisePropertyChanged("PaymentAmount"); }
        }

        /// <summary>A payment on the customer's account: the amount only.</summary>
        public void InitForPaymentOnAccount()
        {
            DlgType = AccountDlgType.Amount;
            RaisePropertyChanged("DlgType");
        }

        public override void OKExecute(object obj)
        {
            Reactive.UpdateBinding().Subscribe();
            // Zero cancels the input; the tender is removed through RemovePayment.
            if (PaymentAmount == 0)
                _posService.SendREPLCancel();
            else
                _posService.REPLCommand(_inputState, Math.Abs(PaymentAmount).ToString());
        }

        public override void CancelExecute(object obj)
        {
            _posService.SendREPLCancel();
        }
    }
}
