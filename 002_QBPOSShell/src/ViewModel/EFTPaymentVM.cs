/*
 * Shared model for EFT card payment dialogs, adding the payment amount, card payment list,
 * expiration and card type fields to CardPaymentVM. The constructor derives the amount and its
 * charge or refund direction from the parent's balance due or cash change.
 * SaveCurrentPaymentAmount snapshots the amount before each send so Init can restore it after a
 * failed authorization. Card details come from service queries that parse a swipe or a card number
 * into a card element. CancelExecute blocks further navigation, cancels the pending REPL command
 * and closes the parent's overlay.
 */
using System;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;


namespace QBPOSShell.ViewModel
{
    public class EFTPaymentVM : CardPaymentVM
    { 
        protected PaymentVM Parent;
        /// <summary>
        /// Snapshot of PaymentAmount taken just before each send. Init restores it when
        /// authorization failed.
        /// </summary>
        private double _paymentAmountSentToProcess;
        private double _paymentAmount;
        private string _cardExpMonth;
        private string _cardExpYear;
        private bool _isExpReadOnly;
        private string _cardType;
        private string _voiceAuthPhoneNumber;
        private bool _isChargePayment;
        private bool _isRefundPayment;

        public ObservableCollection<TenderInfo> CardPayments { get; private set; }

        public EFTPaymentVM(IComponentContext context, PaymentVM parent, string inputState, 
            System.Collections.Generic.IEnumerable<TenderInfo> tenders, TenderInfoType tenderType, bool isEftService)
            : base(context, inputState, tenderType, isEftService)
        {
            Parent = parent;
            // EFT dialogs are pinned and others are not.
            IsPinned = IsEFTService;

            CardPayments = new ObservableCollection<TenderInfo>();
            foreach (TenderInfo taskTenderInfo in tenders)
            {
                // Only tenders of this dialog's type are listed, each wrapped in a new TenderInfo
                // built from the original.
                if (taskTenderInfo.TenderInfoType == TenderType)
                {
                    CardPayments.Add(new TenderInfo(taskTenderInfo));
                }
            }
            // A positive balance due is charged: a balance of 25.5 gives 25.5. With no balance
            // due, positive cash change becomes a refund: change of 10 gives -10. With neither,
            // the payment is 0. A null balance compares as not greater than zero.
            double payment = parent.BalanceDue > 0 ?
                parent.BalanceDue ?? 0 :
                parent.CashChange > 0 ?
                -parent.CashChange : 0;
            // The amount is stored unsigned and the sign lives in IsChargePayment. A zero payment
            // counts as a charge.
            PaymentAmount = Math.Abs(payment);
            SaveCurrentPaymentAmount();
            IsChargePayment = payment >= 0;
            IsRefundPayment = !IsChargePayment;
        }

        protected void SaveCurrentPaymentAmount()
        {
            _paymentAmountSentToProcess = PaymentAmount;
        }

        public virtual void Init()
        {
            // Only a failed authorization needs a reset. It restores the sent amount, re-enables
            // the dialog, and signals every property changed through the empty name.
            if (!AuthorizeFailed)
            {
                return;
            }
            PaymentAmount = _paymentAmountSentToProcess;
            IsCardAuthorizing = false;
            NavigateDisabled = false;
            RaisePropertyChanged(string.Empty);
            CommandManager.InvalidateRequerySuggested();
        }

        public double PaymentAmount
        {
            get
            {
                return _paymentAmount;
            }
            set
            {
                _paymentAmount = value;
                PaymentAmountChanged();
            }
        }

        protected virtual void PaymentAmountChanged()
        {
            RaisePropertyChanged("PaymentAmount");
        }

        public virtual string PaymentAmountToProcess
        {
            get
            {
                // The sign is added back from the direction: a refund of 10 is sent as "-10" and a
                // charge of 10 as "10".
                return (IsChargePayment ? "" : "-") +
                    Math.Abs(PaymentAmount).ToString();
            }
        }

        public string CardExpMonth
        {
            get
            {
                return _cardExpMonth;
            }
            set
            {
                _cardExpMonth = value;
                // Single digits are padded, so "5" is stored as "05". Longer values are kept as
                // given.
                if (_cardExpMonth.Length == 1)
                {
                    _cardExpMonth = "0" + _cardExpMonth;
                }
                RaisePropertyChanged("CardExpMonth");
            }
        }

        public string CardExpYear
        {
            get
            {
                return _cardExpYear;
            }
            set
            {
                _cardExpYear = value;
                if (_cardExpYear.Length == 1)
                {
                    _cardExpYear = "0" + _cardExpYear;
                }
                RaisePropertyChanged("CardExpYear");
            }
        }

        public string CardExpFullYear
        {
            get
            {
                if (string.IsNullOrEmpty(CardExpYear))
                {
                    return "";
                }
                // The missing leading digits come from the current year, so a two-character year
                // gets the first two digits of the current year. Four or more characters are cut
                // to the first four.
                int numzeros = CardExpYear.Length;
                if (numzeros >= 4)
                {
                    return CardExpYear.Substring(0, 4);
                }
                return DateTime.Now.Year.ToString().Substring(0, 4 - numzeros) + CardExpYear;
            }
        }

        public bool IsExpReadOnly
        {
            get
            {
                return _isExpReadOnly;
            }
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
                // Non-credit tenders show no label until both parts are known. When both are set
                // it reads like "Exp. Date 05/27", with a tab and CardType appended when present.
                // Only UpdateCardInfoFromSwipe raises its change notification.
                string str = TenderType == TenderInfoType.Credit ? "Exp. Date" : "";
                if (!string.IsNullOrEmpty(CardExpMonth) && !string.IsNullOrEmpty(CardExpYear))
                {
                    str = string.Format("Exp. Date {0}/{1}", CardExpMonth, CardExpYear);
                    if (!string.IsNullOrEmpty(CardType))
                    {
                        str = str + "\t" + CardType;
                    }
                }
                return str;
            }
        }

        public string CardType
        {
            get
            {
                return _cardType;
            }
            set
            {
                _cardType = value;
                RaisePropertyChanged("CardType");
            }
        }

        public string VoiceAuthPhoneNumber
        {
            get
            {
                return _voiceAuthPhoneNumber;
            }
            set
            {
                _voiceAuthPhoneNumber = value;
                RaisePropertyChanged("VoiceAuthPhoneNumber");
            }
        }

        public bool IsChargePayment
        {
            get
            {
                return _isChargePayment;
            }
            set
            {
                _isChargePayment = value;
                RaisePropertyChanged("IsChargePayment");
            }
        }

        public bool IsRefundPayment
        {
            get
            {
                return _isRefundPayment;
            }
            set
            {
                _isRefundPayment = value;
                RaisePropertyChanged("IsRefundPayment");
            }
        }

        public bool IsAnyCardTenders
        {
            get
            {
                return CardPayments.Count > 0;
            }
        }

        public int CardID { get; set; }

        public override bool CancelExecuteEnabled(object arg)
        {
            return !NavigateDisabled;
        }

        public override void CancelExecute(object obj)
        {
            // Setting NavigateDisabled first makes later cancels no-ops and disables the other
            // commands before the service is told to cancel.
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
            string cardExpMonth = "";
            string cardExpYear = "";
            string cardType = "";
            string voiceAuthNum = "";
            // Fields start empty and are always written back, so a null reply or a reply without a
            // card element clears earlier expiration, type and phone values. A parse failure keeps
            // whatever was read before it.
            string rspVal = Service.RESTQuery("get setup/creditcardswipe " + cardSwipe, true);
            if (rspVal != null)
            {
                try
                {
                    XElement creditCardResponse = XElement.Parse(rspVal);
                    XElement cardElement = creditCardResponse.Element("card");
                    if (cardElement != null)
                    {
                        cardNumber = cardElement.AttributeString(maskCardNumber ? "CardNumberMasked" : "CardNumber");
                        cardType = cardElement.AttributeString("CardName");
                        cardExpMonth = cardElement.AttributeString("ExpMonth");
                        cardExpYear = cardElement.AttributeString("ExpYear");
                        if (!string.IsNullOrEmpty(cardExpYear))
                        {
                            // The service's year is cut to its third and fourth characters, so a
                            // four-digit year keeps its last two digits.
                            cardExpYear = cardExpYear.Substring(2, 2);
                        }
                        voiceAuthNum = cardElement.AttributeString("VoiceAuthPhoneNumber");
                    }
                }
                catch (Exception)
                {
                }
            }
            CardExpMonth = cardExpMonth;
            CardExpYear = cardExpYear;
            CardType = cardType;
            RaisePropertyChanged("CardExpDateNameLabel");
            VoiceAuthPhoneNumber = voiceAuthNum;
            // Returns the masked or full number as requested, or "" when nothing was read.
            return cardNumber;
        }

        public string UpdateCardTypeFromCardNumber(string cardNumber, out string voiceAuthNum)
        {
            voiceAuthNum = "";
            // Every failure path (empty input, null reply, no card element or a parse error)
            // returns an empty name and an empty phone.
            if (string.IsNullOrEmpty(cardNumber))
            {
                return "";
            }
            string rspVal = Service.RESTQuery("get setup/creditcardnumber " + cardNumber, true);
            if (rspVal == null)
            {
                return "";
            }
            try
            {
                XElement creditCardResponse = XElement.Parse(rspVal);
                XElement cardElement = creditCardResponse.Element("card");
                if (cardElement == null)
                {
                    return "";
                }
                voiceAuthNum = cardElement.AttributeString("VoiceAuthPhoneNumber");
                return cardElement.AttributeString("CardName");
            }
            catch (Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// Retrieves the card number from the given swipe.
        /// </summary>
        /// <param name="service">ployservice.</param>
        /// <param name="cardSwipe">Card swipe string</param>
        /// <param name="cardNumber">Card number (null on error)</param>
        /// <param name="cardNumberMasked">Masked card number (null on error)</param>
        /// <returns>True for a verified swipe string, false on error.</returns>
        public static bool ParseCardNumber(POSService service, string cardSwipe, out string cardNumber, out string cardNumberMasked)
        {
            cardNumber = null;
            cardNumberMasked = null;

            // Unlike the instance methods, this touches no view model state.
            string rspVal = service.RESTQuery("get setup/creditcardswipe " + cardSwipe, true);
            if (rspVal == null)
            {
                return false;
            }
            try
            {
                XElement creditCardResponse = XElement.Parse(rspVal);
                XElement cardElement = creditCardResponse.Element("card");
                if (cardElement == null)
                {
                    return false;
                }
                // A missing attribute casts to null, so true can still come with a null number
                // when the card element lacks it.
                cardNumber = (string)cardElement.Attribute("CardNumber");
                cardNumberMasked = (string)cardElement.Attribute("CardNumberMasked");
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        public virtual bool UsePINPadSetting()
        {
            return false;
        }

        protected bool SendAmountToPinPad()
        {
            // Snapshots and sends the amount only, and always reports success so the caller marks
            // authorization in progress.
            SaveCurrentPaymentAmount();
            Service.REPLCommand(InputState, PaymentAmountToProcess);
            return true;
        }

        public virtual string GetFullCardSwipe()
        {
            return "";
        }

        public double PaymentDlgMaxHeight
        {
            // Leaves 100 units of the main window's current height for the dialog's surroundings.
            get { return Application.Current.MainWindow.ActualHeight - 100; }
        }
    }
}
