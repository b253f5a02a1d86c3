/*
 * Drives the debit tender dialog on top of the shared EFT payment logic. The constructor picks the
 * mode: with existing card payments the dialog is read-only and shows that tender; otherwise it
 * prefills the balance due. Cash back is added to the payment to form TotalPayment, and
 * authorization is gated on it. A card swipe is entered or pushed from the core, which restarts a
 * timer. When the timer path sees valid track data, it authorizes through the same routine as the
 * button. The raw swipe is kept so GetFullCardSwipe can return it after the visible value is
 * rewritten.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Windows;
using System.Xml.Linq;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using System.Reactive.Linq;

namespace QBPOSShell.ViewModel.Sale {
    public class DebitPaymentVM : EFTPaymentVM {
        public DelegatingCommand DoAuthorize { get; private set; }
        public DelegatingCommand ShowDebitPopup { get; private set; }
        public DelegatingCommand RemovePayment { get; private set; }
        /// <summary>
        /// Backing value for CashBackAmount; the getter hides it whenever cash back is not visible.
        /// </summary>
        double _cashBackAmount;
        public bool IPDContentPresent { get { return !string.IsNullOrEmpty(IPDContent); } }
        public string IPDContent { get; private set; }
        /// <summary>
        /// Raw swipe captured just before authorization; GetFullCardSwipe returns this, not the
        /// rewritten CardSwipe.
        /// </summary>
        String _cardSwipeFromCard;
        public DebitPaymentVM(IComponentContext context, PaymentVM parent, String inputState, IEnumerable<TenderInfo> tenders, bool isEftService, bool showSwipe) : base(context, parent, inputState, tenders, TenderInfoType.Debit, isEftService) {
            DoAuthorize = new DelegatingCommand {
                ExecuteRequested = ExecuteDoAuthorize,
                CanExecuteRequested = CanExecuteDoAuthorize
            };

            ShowDebitPopup = new DelegatingCommand {
                ExecuteRequested = ExecuteShowDebitPopup
            };

            RemovePayment = new DelegatingCommand {
                ExecuteRequested = ExecuteRemovePayment
            };

            OKText = IsEFTService ? "Authorize Now" : "Save";
            CancelText = ReadOnlyModeForPayment ? "Close" : "Cancel";
            PinPadExists = Preferences.Hardware.IsPinPadModelForDebit;
            CardSwipeVisible = showSwipe && !ReadOnlyModeForPayment;
            _cardSwipeFromCard = "";

            // Cash back is offered only in editable mode, only when swiping or when not using the
            // EFT service, and only when the merchant allows it with a positive maximum.
            CashBackVisible = !ReadOnlyModeForPayment && (showSwipe || !isEftService) && Preferences.Merchant.AllowCashBack && Preferences.Merchant.MaxATMCashBack > 0;
            CashBackAmount = 0;
            MaxCashBack = Preferences.Merchant.MaxATMCashBack;

            if (ReadOnlyModeForPayment) {
                // Read-only mode replaces the passed EFT flag with the saved tender's own status,
                // so labels and CanRemovePayment reflect how that payment was made.
                IsEFTService = CardPayments[0].EftStatus > 0;
            }

            double tenderAmount = CardPayments.Count > 0 ? CardPayments[0].TenderAmount : 0.0;
            // An existing tender amount wins; otherwise a positive balance due is used. For
            // example, no tender and a balance due of 25.50 gives 25.50, while a balance due of -3
            // or null gives 0.
            PaymentAmount = (tenderAmount > 0) ? tenderAmount : ((Parent.BalanceDue.HasValue && Parent.BalanceDue > 0) ? Parent.BalanceDue.Value : 0.00);
            SaveCurrentPaymentAmount();
            // Flags a new payment on a sale with nothing owing; CanExecuteDoAuthorize then refuses
            // to authorize, and CannotChangeValue locks the amount.
            IsChargeAmount = CardPayments.Count == 0 ? (Parent.BalanceDue.HasValue && Parent.BalanceDue <= 0) : false;
            IsChargePayment = true;
            IsRefundPayment = !IsChargePayment;

            try
            {
                POSService posService = context.Resolve<POSService>();
                // Any failure in the query or the XML parse is swallowed, so IPDContent stays null
                // and IPDContentPresent is false.
                String result = posService.RESTQuery("IPD/90");
                XElement xmlResult = XElement.Parse(result);
                IPDContent = xmlResult.Value;
            }
            catch { }
            
        }

        void ExecuteShowDebitPopup(object obj) {
            Service.Execute("qbpos:helppopup.15047", "");
        }

        public override Boolean UsePINPadSetting() {
            return Preferences.Merchant.PPadDebitEnabled;
        }

        /// <summary>
        /// TotalPayment depends on PaymentAmount, so bindings to it must be told to refresh too.
        /// </summary>
        protected override void PaymentAmountChanged() {
            base.PaymentAmountChanged();
            RaisePropertyChanged("TotalPayment");
        }

        public bool IsChargeAmount { get; set; }

        /// <summary>
        /// While cash back is hidden this reads 0 even if a value was stored, so it cannot inflate
        /// TotalPayment or trigger the maximum error.
        /// </summary>
        public double CashBackAmount {
            get {
                if (!CashBackVisible)
                    return 0;
                return _cashBackAmount;
            }
            set {
                _cashBackAmount = value;
                RaisePropertyChanged("CashBackAmount");
                RaisePropertyChanged("CashBackMaxErrorVisible");
                RaisePropertyChanged("TotalPayment");
            }
        }

        /// <summary>
        /// Absolute values make a negative amount still count. For example, PaymentAmount -20 with
        /// cash back 10 gives 30.
        /// </summary>
        public double TotalPayment { get { return (Math.Abs(PaymentAmount) + Math.Abs(CashBackAmount)); } }

        public Boolean CashBackMaxErrorVisible { get { return CashBackVisible && CashBackAmount > MaxCashBack; } }

        string _cardSwipe;
        /// <summary>
        /// Each change stops the swipe timer, and a non-empty value starts it again, so the timer
        /// counts from the last change.
        /// </summary>
        public string CardSwipe {
            get { return _cardSwipe; }
            set {
                _cardSwipe = value;
                RaisePropertyChanged("CardSwipe");

                StopTimer();
                if (!String.IsNullOrEmpty(value)) {
                    StartTimer();
                }
            }
        }

        public override String GetFullCardSwipe() {
            return _cardSwipeFromCard;
        }

        bool CanExecuteDoAuthorize(object arg) {
            // Apart from the base state flags, it needs a positive total, cash back within the
            // maximum, and a sale that still owes money.
            bool retVal = !ReadOnlyModeForPayment && !IsCardAuthorizing && !NavigateDisabled && TotalPayment > 0 && !CashBackMaxErrorVisible && !IsChargeAmount;
            if (IsEFTService) {
                if (!CardSwipeVisible)
                    return retVal;
                // When the EFT service is used with the swipe field shown, the entered text must
                // also be recognised as track data.
                return retVal && !String.IsNullOrEmpty(CardSwipe) && PaymentVM.IsTrackData(CardSwipe);
            }
            return retVal;
        }

        /// <summary>
        /// Zeroing the amount and resending it to the PIN pad; the pad call's result becomes the
        /// authorizing flag.
        /// </summary>
        void ExecuteRemovePayment(object obj) {
            PaymentAmount = 0.0;
            IsCardAuthorizing = SendAmountToPinPad();
        }

        void ExecuteDoAuthorize(object obj) {
            // These guards repeat CanExecuteDoAuthorize because the timer path calls this method
            // directly, without the command check.
            if (ReadOnlyModeForPayment || IsCardAuthorizing || NavigateDisabled)
                return;

            Reactive.UpdateBinding().Subscribe();
            if (TotalPayment <= 0 || CashBackMaxErrorVisible)
                return;

            if (!String.IsNullOrEmpty(CardSwipe)) {
                // The raw swipe is saved before CardSwipe is overwritten with the result of
                // UpdateCardInfoFromSwipe.
                _cardSwipeFromCard = CardSwipe;
                CardSwipe = UpdateCardInfoFromSwipe(CardSwipe, true);
            }
            IsCardAuthorizing = SendAmountToPinPad();
        }

        protected override void ProcessCardSwipeOnTimer() {
            // Auto-authorizes only when the swipe field is shown and holds valid track data;
            // partial input waits for the next change.
            if (CardSwipeVisible && !String.IsNullOrEmpty(CardSwipe) && PaymentVM.IsTrackData(CardSwipe)) {
                ExecuteDoAuthorize(null);
            }
        }

        protected override void SetTrackDataFromCore(string tracks) {
            // Track data from the core is ignored while the swipe field is hidden.
            if (CardSwipeVisible)
                CardSwipe = tracks;
        }

        public Boolean ReadOnlyModeForPayment { get { return CardPayments.Count > 0; } }
        public Boolean IsStatusVisible { get { return IsEFTService && !ReadOnlyModeForPayment; } }
        public Boolean IsShowDebitPopup { get { return !ReadOnlyModeForPayment && IsEFTService; } }
        public Boolean CardSwipeVisible { get; set; }
        public Boolean CashBackVisible { get; set; }
        public double MaxCashBack { get; private set; }
        public Boolean CanRemovePayment { get { return ReadOnlyModeForPayment && !IsEFTService; } }
        public Boolean CannotChangeValue { get { return IsCardAuthorizing || IsChargeAmount; } }
    }
}
