/*
 * Backs the tip entry dialog. It reads the clerk list and input parameters from POSService, keeps
 * tip and total in step, and returns the receiver and tip amount as the dialog result. TipAmount
 * and TotalAmount each recompute the other from the fixed payment total, so total = payment + tip
 * holds after either setter runs. Tip is floored at 0 and total at the payment.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using Intuit.LORVIVIO.QBPOSInterop;
namespace QBPOSShell.ViewModel.Sale
{
    class TipsAmountVM : InputVM
    {
        private double _tipAmount;
        private readonly double _paymentTotal;
        private double _totalAmount;
        private string _receiver;
        public ObservableCollection<string> Clerks { get; set; }
        public bool CanChangeClerk { get; private set; }
        public TipsAmountVM(POSService posService)
        {
            // The inputBox REST reply is parsed for User elements, and the text of each one
            // becomes a clerk name.
            XElement root = XElement.Parse(posService.RESTQuery("inputBox/"));
            IEnumerable<XElement> userElements = root.Elements("User");
            Clerks = new ObservableCollection<string>();
            if(userElements != null)
            {
                foreach(XElement xElem in userElements)
                { 
                    Clerks.Add(xElem.Value);
                }           
            }
            // Receiver, Amount, Total and ReceiverEnabled are read by indexer, so a reply lacking
            // any of these keys throws KeyNotFoundException.
            Dictionary<string, string> dict = base.InputParameters(posService);
            Receiver = dict["Receiver"];
            _tipAmount = 0;
            string str = dict["Amount"];
            if (!string.IsNullOrEmpty(str))
                _tipAmount = Convert.ToDouble(str);
            _paymentTotal = 0;
            str = dict["Total"];
            if (!string.IsNullOrEmpty(str))
                _paymentTotal = Convert.ToDouble(str);
            // The total is the payment plus the tip the input brought.
            _totalAmount = _paymentTotal + _tipAmount;
            // Convert.ToBoolean on a string accepts only "True" or "False" in any case; other text
            // throws FormatException.
            CanChangeClerk = Convert.ToBoolean(dict["ReceiverEnabled"]);
        }

        public override IEnumerable<Tuple<string, string>> Parameters()
        {
            yield return Tuple.Create("Receiver", this.Receiver);
            // The tip is returned as text from double.ToString, not the total.
            yield return Tuple.Create("Amount", this.AmountAsText);
        }

        public override IEnumerable<InputChoice> Choices()
        {
           
            // Continue is the default choice; Cancel is both the cancel choice and flagged to
            // cancel the input command.
            return new List<InputChoice>
            {
                new InputChoice() { Caption = "Continue", Result = "OK", IsDefault = true },
                new InputChoice() { Caption = "Cancel", Result = "Cancel", IsCancel = true, IsCancelInputCommand = true }               
            };
        }
        protected string AmountAsText
        {
            get
            {
                return _tipAmount.ToString();
            }
        }
        public double TipAmount
        {
            get
            {
                return _tipAmount;
            }

            set
            {
                // Negative tips are clamped to 0; e.g. with a payment of 50, setting -5 gives tip
                // 0 and total 50.
                if (value < 0)
                    value = 0;
                _tipAmount = value;
                base.RaisePropertyChanged("TipAmount");

                _totalAmount = _paymentTotal + _tipAmount;
                base.RaisePropertyChanged("TotalAmount");
                return;
            }

        }
        public double TotalAmount
        {
            get
            {
                return _totalAmount;
            }
            set
            {
                // A total below the payment is raised to it, so the derived tip is never negative;
                // e.g. with payment 50, total 62.5 gives tip 12.5, while total 40 becomes 50 with
                // tip 0.
                if (value < _paymentTotal)
                    value = _paymentTotal;
                _totalAmount = value;
                base.RaisePropertyChanged("TotalAmount");

                _tipAmount = _totalAmount - _paymentTotal;
                base.RaisePropertyChanged("TipAmount");
                return;
            }    
        }
        public string Receiver
        {
            get
            {
                return _receiver;
            }
            set
            {
                _receiver = value;
                RaisePropertyChanged("Receiver");
            }
        }
    }

}
