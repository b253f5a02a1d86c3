/*
 * Drives the deposit payment dialog of a sale. It picks an initial amount from an existing tender
 * or from the sale's balance, and loads the available deposit limit from the service's input
 * arguments. It then answers the pending REPL input with the chosen amount or a cancel. Every
 * reply goes through the same InputState, so the dialog must be built for the input it is
 * answering.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Linq;
using System.Xml.Linq;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel.Sale
{
    internal class DepositPaymentVM : ViewModelDlgBase
    {
        readonly POSService _posService;
        private readonly TenderInfo _tenderInfo;
        private double _amount;
        private double _availableDeposit;

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public DepositPaymentVM(IComponentContext context, string inputState, ServiceData data, TenderInfo tenderInfo, double balanceDue, double cashChange)
        {
             _posService = context.Resolve<POSService>();
            InputState = inputState;
            _tenderInfo = tenderInfo;

            double paymentValue;
            if (null != _tenderInfo) {
                paymentValue = _tenderInfo.TenderAmount;
            }
            else {
                // Without a tender, a positive balance due is used, else a positive cash change
                // negated, else 0; e.g. balance 0 and change 12.5 give -12.5, which the next line
                // turns into 12.5.
                paymentValue = (balanceDue > 0) ? balanceDue : (cashChange > 0) ? -cashChange : 0;
            }
            PaymentAmount = Math.Abs(paymentValue);
            RemovePayment = new DelegatingCommand { ExecuteRequested = ExecuteRemovePayment };
            LoadDefaultValuesForAvailableCredit();
            Reactive = new ReactiveVM(GetType().ToString());
        }
        public ReactiveVM Reactive
        {
            get;
            private set;
        }

        public void SendREPLCommand(string command)
        {
            _posService.REPLCommand(InputState, command);
        }

        private string InputState { get; set; }

        /// <summary>
        /// Removes the payment information from the document.
        /// </summary>
        private void ExecuteRemovePayment(object obj)
        {
            // Removing sends an amount of 0 rather than a cancel, unlike OKExecute with a zero
            // amount.
            PaymentAmount = 0;
            SendPaymentAmount();
        }

        internal void SendPaymentAmount()
        {
            SendREPLCommand(PaymentAmountToProcess);
        }

        public override void OKExecute(object obj)
        {
            // Starts the binding update by subscribing before PaymentAmount is tested.
            Reactive.UpdateBinding().Subscribe();

            // A zero amount cancels the input instead of sending 0.
            if (0 == PaymentAmount) {
                _posService.SendREPLCancel();
                return;
            }

            SendPaymentAmount();
        }

        public override void CancelExecute(object obj)
        {
            _posService.SendREPLCancel();
        }

        public bool CanRemovePayment { get { return null != _tenderInfo; } }

        public double PaymentAmount
        {
            get { return _amount; }
            set
            {
                _amount = value;
                RaisePropertyChanged("PaymentAmount");
            }
        }

        /// <summary>
        /// Always sent as a non-negative number formatted with the current culture.
        /// </summary>
        public string PaymentAmountToProcess { get { return (Math.Abs(PaymentAmount)).ToString(); } }

        public DelegatingCommand RemovePayment { get; private set; }

        private static Dictionary<string,string> LoadInputParameters(POSService service)
        {
            var returnValues = new Dictionary<string, string>();

            string data = service.RESTQuery("inputargs/");
            if (false == string.IsNullOrEmpty(data)) {
                try {
                    XElement doc = XElement.Parse(data);
                    // Each Argument element adds its Key mapped to its DefVal; a parse error or a
                    // duplicate Key stops the loop but keeps the entries added so far, and an
                    // empty reply gives an empty dictionary.
                    doc.Elements("Argument")
                       .ForEach(el => returnValues.Add(el.ElementString("Key"), el.ElementString("DefVal")));
                }
                catch (Exception) {}
            }
            return returnValues;
        }

        internal void LoadDefaultValuesForAvailableCredit()
        {
            var inputValues = LoadInputParameters(_posService);
            // Requires a MaxAmount argument, since the dictionary indexer throws when the key is
            // absent.
            AvailableDeposit = Convert.ToDouble(inputValues["MaxAmount"]);
        }
        
        public double AvailableDeposit
        {
            get { return _availableDeposit; }
            set
            {
                _availableDeposit = value;
                RaisePropertyChanged("AvailableDeposit");
            }
        }
    }
}
