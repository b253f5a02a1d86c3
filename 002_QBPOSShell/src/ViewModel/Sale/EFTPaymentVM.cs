/*
 * Runs the card payment dialog for electronic tenders, built on CardPaymentVM. The constructor
 * lists the sale's tenders of the same type whose authorization isn't skippable, and derives the
 * starting amount and charge or refund direction from the parent's balance due or cash change.
 * SendAmountToPinPad saves the amount before sending its signed text to POSService, and Init
 * restores that amount if authorization failed. Card details come from XML returned by RESTQuery
 * for a swipe or a typed number, which fills the expiry, card type and voice authorization fields.
 * Cancel locks navigation, sends a REPL cancel and closes the parent's overlay.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using System.Linq;

namespace QBPOSShell.ViewModel.Sale
{
    public class EFTPaymentVM : CardPaymentVM
    {
        /// <summary>
        /// Supplies the balance due and cash change at construction, and the overlay that is closed
        /// on cancel.
        /// </summary>
        protected PaymentVM Parent;
        
        private double _paymentAmountSentToProcess; // what it was when sale was initiated/sent to the the processor
        private double _paymentAmount;
        private string _cardExpMonth;
        private string _cardExpYear;
        private bool   _isExpReadOnly;
        private string _cardType;
        private string _voiceAuthPhoneNumber;
        private bool _isChargePayment;
        private bool _isRefundPayment;

        public ObservableCollection<TenderInfo> CardPayments { get; private set; }

        public EFTPaymentVM(IComponentContext context, PaymentVM parent, string inputState, IEnumerable<TenderInfo> tenders, TenderInfoType tenderType, bool isEftService)
            : base(context, inputState, tenderType, isEftService)
        {
            Parent = parent;

            IsPinned = IsEFTService;

            CardPayments = new ObservableCollection<TenderInfo>();
            // Only tenders of this dialog's type are listed, and those whose EftAuth
            // PaymentsFunctions.IsSkippableAuth accepts are left out.
            tenders.Where(x => 
                x.TenderInfoType == TenderType &&
                !PaymentsFunctions.IsSkippableAuth(x.EftAuth))
                .ForEach(x => { CardPayments.Add(new TenderInfo(x)); });

            // A positive balance due gives a charge; otherwise positive cash change gives a
            // refund. For example, due 0 with change 7.5 gives total -7.5, amount 7.5 and
            // IsChargePayment false. With neither, the total is 0 and counts as a charge.
            double balance = Parent.BalanceDue > 0.0 ? (double) Parent.BalanceDue : 0.0;
            double total = balance > 0.0 ? balance : Parent.CashChange > 0 ? -Parent.CashChange : 0.0;

            PaymentAmount = Math.Abs(total);
            // Keeps the starting amount as the value Init returns to after a failed authorization.
            SaveCurrentPaymentAmount();

            IsChargePayment = total >= 0;
            IsRefundPayment = !IsChargePayment;
        }

        protected void SaveCurrentPaymentAmount()
        {
            _paymentAmountSentToProcess = PaymentAmount;
        }

        public virtual void Init()
        {
            // Nothing is reset unless the last authorization failed.
            if (!AuthorizeFailed)
                return;

            // Restores the amount last saved by SaveCurrentPaymentAmount, dropping edits made
            // since it was sent.
            PaymentAmount = _paymentAmountSentToProcess;
            IsCardAuthorizing = false;
            NavigateDisabled = false;

            // force refresh PaymentAmount field
            RaisePropertyChanged(string.Empty);
            CommandManager.InvalidateRequerySuggested();
        }

        public double PaymentAmount
        {
            get { return _paymentAmount; }

            set 
            { 
                _paymentAmount = value;
                // Notification goes through a virtual hook; the base only raises PaymentAmount,
                // and overrides decide what else changes.
                PaymentAmountChanged();
            }
        }

        protected virtual void PaymentAmountChanged()
        {
            RaisePropertyChanged("PaymentAmount");
        }

        public virtual string PaymentAmountToProcess
        {
            // Produces the signed text sent to the pin pad: 40 as a refund becomes "-40".
            get { return (IsChargePayment ? "" : "-") + Math.Abs(PaymentAmount); }
        }

        public string CardExpMonth
        {
            get { return _cardExpMonth; }
            set
            {
                _cardExpMonth = value;

                // Expects a non-null string; a one-digit value is padded, so "3" becomes "03",
                // while "" stays empty.
                if (_cardExpMonth.Length == 1)
                    _cardExpMonth = "0" + _cardExpMonth;

                RaisePropertyChanged("CardExpMonth");
            }
        }

        public string CardExpYear
        {
            get { return _cardExpYear; }
            set
            {
                _cardExpYear = value;

                // Uses the same padding as the month: "7" becomes "07".
                if (_cardExpYear.Length == 1)
                    _cardExpYear = "0" + _cardExpYear;

                RaisePropertyChanged("CardExpYear");
            }
        }

        public string CardExpFullYear
        {
            get
            {
                if (string.IsNullOrEmpty(CardExpYear))
                    return "";

                int yearLen = CardExpYear.Length;
                // A value of four or more characters keeps only its first four.
                if (yearLen >= 4)
                    return CardExpYear.Substring(0, 4);

                // Missing leading digits come from the current year, so a two-digit "28" gets the
                // current year's first two digits in front and becomes a four-digit year in the
                // same century.
                return DateTime.Now.Year.ToString().Substring(0, 4 - yearLen) + CardExpYear;
            }
        }

        public bool IsExpReadOnly
        {
            get { return _isExpReadOnly; }
            set
            {
                _isExpReadOnly = value;
                RaisePropertyChanged("IsExpReadOnly");
            }
        }

        public string CardExpDateNameLabel
        {
            get
            {
                // Tender types other than credit cards show no caption until an expiry is known.
                string label = TenderType == TenderInfoType.CreditCard ? "Exp. Date" : "";
                if (!string.IsNullOrEmpty(CardExpMonth) && !string.IsNullOrEmpty(CardExpYear))
                {
                    // Month "04" and year "27" give "Exp. Date 04/27", and a known card type is
                    // appended after a tab.
                    label = string.Format("Exp. Date {0}/{1}", CardExpMonth, CardExpYear);

                    if (!string.IsNullOrEmpty(CardType))
                        label += "\t" + CardType;
                }
                return label;
            }
        }

        public string CardType
        {
            get { return _cardType; }
            set 
            { 
                _cardType = value;
                RaisePropertyChanged("CardType");
            }
        }

        public string VoiceAuthPhoneNumber
        {
            get { return _voiceAuthPhoneNumber; }
            set
            {
                _voiceAuthPhoneNumber = value;
                RaisePropertyChanged("VoiceAuthPhoneNumber");
            }
        }
        #region Charge_or_Refund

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
            get { return _isRefundPayment; }
            set
            {
                _isRefundPayment = value;
                RaisePropertyChanged("IsRefundPayment");
            }
        }
        #endregion Charge_or_Refund

        public bool IsAnyCardTenders
        {
            get { return (CardPayments.Count > 0); }
        }

        public int CardID { get; set; }
      
        #region override

        public override bool CancelExecuteEnabled(object arg)
        {
            return !NavigateDisabled;
        }

        public override void CancelExecute(object obj)
        {
            // The flag is set before cancelling, and CancelExecuteEnabled reads it, so a second
            // Cancel does nothing while this one is underway.
            if (NavigateDisabled)
            {
                return;
            }

            NavigateDisabled = true;
            Service.SendREPLCancel();
            Parent.CloseDlgOverlay();
        }
      
        public string UpdateCardInfoFromSwipe(string cardSwipe, bool maskCardNumber)
        {
            string cardNumber = "";
            string expMonth = "";
            string expYear = "";
            string cardTypeLabel = "";
            string voiceAuth = "";

            // A null reply or unparsable XML leaves every local empty, and the properties below
            // are still overwritten with those empty values.
            string result = Service.RESTQuery("get setup/creditcardswipe " + cardSwipe, true);
            if (result != null)
            {
                try
                {
                    XElement rootXElement = XElement.Parse(result);
                    XElement cardXElement = rootXElement.Element("card");
                    if (cardXElement != null)
                    {
                        // The mask flag only picks which attribute becomes the returned number;
                        // the other fields are read the same either way.
                        cardNumber  = cardXElement.AttributeString(maskCardNumber ? "CardNumberMasked" : "CardNumber");
                        cardTypeLabel = cardXElement.AttributeString("CardName");
                        expMonth    = cardXElement.AttributeString("ExpMonth");
                        expYear     = cardXElement.AttributeString("ExpYear");
                        // A four-character year such as "2027" keeps "27". A shorter value throws
                        // inside the try, so voiceAuth stays empty while the values read above are
                        // kept.
                        if (!string.IsNullOrEmpty(expYear))
                        {
                            // backend returns 4 char exp year --> use right most 2 digits for exp year
                            expYear  = expYear.Substring(2, 2);
                        }
                        voiceAuth = cardXElement.AttributeString("VoiceAuthPhoneNumber");
                    }
                }
                catch (Exception)
                {
                }
            }

            CardExpMonth = expMonth;
            CardExpYear = expYear;
            CardType = cardTypeLabel;
            // CardExpDateNameLabel is computed, so it is raised by hand once month, year and type
            // are set.
            RaisePropertyChanged("CardExpDateNameLabel");
            VoiceAuthPhoneNumber = voiceAuth;

            // The card number is returned rather than stored, so the caller decides what to keep.
            return cardNumber;
        }

        /// <summary>
        /// Empty input, a null reply, a reply without a card element, or bad XML all return "" and
        /// leave voiceAuthNum as "".
        /// </summary>
        public string UpdateCardTypeFromCardNumber(string cardNumber, out string voiceAuthNum)
        {
            voiceAuthNum = "";

            if (string.IsNullOrEmpty(cardNumber))
                return "";

            string result = Service.RESTQuery("get setup/creditcardnumber " + cardNumber, true);
            if (result == null)
                return "";

            try
            {
                XElement rootXElement = XElement.Parse(result);
                XElement cardXElement = rootXElement.Element("card");
                if (cardXElement == null)
                    return "";

                voiceAuthNum = cardXElement.AttributeString("VoiceAuthPhoneNumber");
                return cardXElement.AttributeString("CardName");
            }
            catch (Exception)
            {
            }

            return "";
        }

        /// <summary>
        /// Extracts both number forms without touching any view model state. It returns true only
        /// when the reply parsed and had a card element, and the outs stay null otherwise. A
        /// missing attribute gives null through the XAttribute string cast.
        /// </summary>
        public static bool ParseCardNumber(POSService service, string cardSwipe, out string cardNumber, out string cardNumberMasked)
        {
            cardNumber = null;
            cardNumberMasked = null;

            string result = service.RESTQuery("get setup/creditcardswipe " + cardSwipe, true);
            if (result == null)
            {
                return false;
            }

            try
            {
                XElement rootXElement = XElement.Parse(result);
                XElement cardXElement = rootXElement.Element("card");
                if (cardXElement == null)
                    return false;

                cardNumber = (string)cardXElement.Attribute("CardNumber");
                cardNumberMasked = (string)cardXElement.Attribute("CardNumberMasked");
                
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        public virtual bool UsePINPadSetting()
        {
            // The base returns false; subclasses that drive a pin pad override it.
            return false;
        }

        #endregion override

        protected bool SendAmountToPinPad()
        {
            // Saving first is what lets Init restore this exact amount if the authorization then
            // fails.
            SaveCurrentPaymentAmount();

            Service.REPLCommand(InputState, PaymentAmountToProcess);
            return true;
        }

        /// <summary>
        /// The base returns an empty swipe; subclasses that keep swipe data override it.
        /// </summary>
        public virtual string GetFullCardSwipe()
        {
            return "";
        }

        public double PaymentDlgMaxHeight
        {
            get
            {
                // Keeps the dialog 100 units shorter than the main window's current rendered
                // height.
                return Application.Current.MainWindow.ActualHeight - 100;
            }
        }
    }
}
