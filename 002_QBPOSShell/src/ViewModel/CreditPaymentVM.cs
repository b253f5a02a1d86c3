/*
 * Credit card payment dialog model built on EFTPaymentVM. CreditDlgView selects the pin pad,
 * swipe, manual, voice or no-merchant mode, and that mode decides which fields show, whether the
 * expiration date is read-only and how CardNumber input is handled. Typed or swiped input restarts
 * the base timer, and when it fires Authorize calls SendDataToCore. SendDataToCore either turns
 * track data into card details and sends the amount through REPLCommand, or moves non-track input
 * in swipe mode over to manual. Pin pad mode sends only the amount. The bound commands' CanExecute
 * checks read IsCardAuthorizing, NavigateDisabled and PaymentAmount.
 */
using System;
using System.Xml.Linq;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using System.Collections.Generic;

namespace QBPOSShell.ViewModel
{
    public class CreditPaymentVM : EFTPaymentVM
    {
        /// <summary>
        /// Set after a failed swipe or pin pad authorization that left a masked number. The next
        /// switch to manual or voice then clears it so a real number can be typed.
        /// </summary>
        private bool _clearCardInfoOnSwitchToManual;
        /// <summary>
        /// Raw track data kept after a swipe was parsed. It is non-empty only between a successful
        /// swipe send and the next SendDataToCore call.
        /// </summary>
        private string _cardSwipe;
        private string _cardNumber;
        private string _cardZip;
        private string _cardAddress;
        private string _cardCVC;
        private string _cardAuthNumber;
        private CreditDlgType _creditDlgView;
        private bool _requestFocusForSwipe;
        private bool _requestFocusForAmount;

        public DelegatingCommand CreditTypeSelection { get; private set; }
        public DelegatingCommand RemoveCreditCardPayment { get; private set; }
        public DelegatingCommand CreditDlgTypeSelection { get; private set; }
        public DelegatingCommand DoAuthorize { get; private set; }
        public string IPDContent { get; private set; }


        public CreditPaymentVM(IComponentContext context, PaymentVM parent, string inputState, 
            System.Collections.Generic.IEnumerable<TenderInfo> tenders, bool isEftService)
            : base(context, parent, inputState, tenders, TenderInfoType.Credit, isEftService)
        {
            // EFT service with a pin pad starts in pin pad mode, EFT service without one starts in
            // swipe mode, and no EFT service gives the no-merchant view. Assigning through the
            // property runs its setter, so swipe mode also makes expiration read-only and requests
            // swipe focus.
            CreditDlgView = IsEFTService ? (PinPadExists ? CreditDlgType.EFTPinPad : CreditDlgType.EFTSwipe) : CreditDlgType.NoMerchantService;
            CreditTypeSelection = new DelegatingCommand { ExecuteRequested = ExecuteCreditTypeSelection, CanExecuteRequested = CanExecuteCreditTypeSelection };
            RemoveCreditCardPayment = new DelegatingCommand { ExecuteRequested = DoRemoveCreditCardPayment, CanExecuteRequested = CanRemoveCreditCardPayment };
            CreditDlgTypeSelection = new DelegatingCommand { ExecuteRequested = ExecuteCreditDlgTypeSelection };
            DoAuthorize = new DelegatingCommand { ExecuteRequested = ExecuteDoAuthorize, CanExecuteRequested = CanExecuteDoAuthorize };
            CardSwipe = "";

            // non-critical information to let the user know what is in the pipeline 
            // for EFT 
            try
            {
                // Any failure in resolving, querying or parsing is swallowed, which leaves
                // IPDContent null.
                POSService s = context.Resolve<POSService>();

                string response = s.RESTQuery("IPD/90");
                XElement el = XElement.Parse(response);
                IPDContent = el.Value;

            } catch {
                // ignore it, we simply don't display it. 
            }
        }

        protected override void DoOnAuthorizeFailed()
        {
            base.DoOnAuthorizeFailed();
            // Only a failure in a swipe-style mode whose number is masked (beginning with eight X
            // characters) arms the clear-on-manual flag. Clearing the failure does not disarm it.
            if (AuthorizeFailed &&
                (CreditDlgView == CreditDlgType.EFTPinPad || CreditDlgView == CreditDlgType.EFTSwipe) &&
                !string.IsNullOrEmpty(CardNumber) && CardNumber.StartsWith("XXXXXXXX"))
            {
                _clearCardInfoOnSwitchToManual = true;
            }
        }

        private bool CanExecuteCreditTypeSelection(object arg)
        {

            // The command parameter must be a CreditCardTypeEnum, and the parent decides whether
            // that card type is accepted.
            return Parent.CreditCardCanBeAccepted((CreditCardTypeEnum)arg);

        }

        private void ExecuteCreditTypeSelection(object obj)
        {
            // A zero amount sends nothing. Otherwise the chosen type is recorded and the amount is
            // snapshotted before being sent, so Init can restore it after a failure.
            if (PaymentAmount == 0)
            {
                return;
            }
            CreditCardType = (CreditCardTypeEnum)obj;
            SaveCurrentPaymentAmount();
            Service.REPLCommand(InputState, PaymentAmountToProcess);
        }

        private bool CanRemoveCreditCardPayment(object arg)
        {
            return !IsCardAuthorizing && !NavigateDisabled;
        }

        private void DoRemoveCreditCardPayment(object obj)
        {
            // Repeats the CanExecute check because the command can still be invoked directly.
            if (IsCardAuthorizing || NavigateDisabled)
            {
                return;
            }
            // Marking authorization in progress disables the other commands until the service
            // answers. The parameter must be a boxed int card id, and the service receives an
            // amount of "0".
            IsCardAuthorizing = true;
            PaymentAmount = 0;
            CardID = (int)obj;

            Service.REPLCommand(InputState, "0");
        }

        // Display OK button if we have a merchant service.
        public bool IsOkVisible
        {
            get
            {
                // Every mode except no-merchant counts as having a merchant service.
                return (CreditDlgView != CreditDlgType.NoMerchantService);
            }
        }

        // Display MerchantNumber if we have one
        public string MerchantNumber 
        {
            get
            {
                return Parent.MerchantNumber;
            }
        }

        // Do not show the Card Number if we are in PinPad mode
        public bool CardNumberVisible
        {
            get
            {
                // Pin pad mode takes the card on the pad, so CanExecuteDoAuthorize stops requiring
                // a number once this is false.
                return (CreditDlgView != CreditDlgType.EFTPinPad);
            }
        }
            
        public override bool UsePINPadSetting()
        {
            // Overrides the base default of false, so only pin pad mode reports true.
            return (CreditDlgView == CreditDlgType.EFTPinPad);
        }

        public string CardSwipe
        {
            get
            {
                return _cardSwipe;
            }
            set
            {
                _cardSwipe = value;
                RaisePropertyChanged("CardSwipe");
            }
        }

        public override string GetFullCardSwipe()
        {
            return CardSwipe;
        }

        public string CardNumber
        {
            get
            {
                return _cardNumber;
            }
            set
            {
                // Compared before assignment so the card type lookup below runs only when the text
                // really changed.
                bool cardNumberChanged = _cardNumber != value;
                _cardNumber = value;
                RaisePropertyChanged("CardNumber");
                if (Timer != null)
                {
                    // Every edit cancels a pending timer run, so authorization fires 300 ms after
                    // the last change rather than after the first keystroke.
                    Timer.Stop();
                }
                
                switch (CreditDlgView)
                {
                    // Pin pad mode never starts the timer, so authorization there comes only from
                    // the command.
                    case CreditDlgType.EFTPinPad:
                        return;

                    case CreditDlgType.EFTSwipe:
                        // In swipe mode any non-empty input restarts the timer, so a full swipe
                        // read into the field authorizes on its own once input pauses.
                        if (Timer != null && !string.IsNullOrEmpty(value))
                        {
                            Timer.Start();
                        }
                        break;
                    case CreditDlgType.EFTManual:
                    case CreditDlgType.EFTVoice:
                        // Each changed value in manual or voice mode sends a card number query to
                        // look up the card name and voice authorization phone. An empty value
                        // gives "" for both without a query.
                        if (cardNumberChanged)
                        {
                            string voiceAuthPhoneNum;
                            CardType = UpdateCardTypeFromCardNumber(value, out voiceAuthPhoneNum);
                            VoiceAuthPhoneNumber = voiceAuthPhoneNum;
                        }
                        // In manual or voice mode, only text that looks like track data, such as a
                        // swipe into the manual field, triggers automatic authorization.
                        if (Timer != null && PaymentVM.IsTrackData(value))
                        {
                            Timer.Start();
                        }
                        break;
                }
                return;
            }
        }


        // used for sending to core 
        public string CardNumberToSend()
        {
            switch (CreditDlgView)
            {
                case CreditDlgType.EFTManual:
                    // CardSwipe is non-empty only after SendDataToCore stored track data, so
                    // manual mode adds the SWIPE prefix just when the number came from a swipe.
                    if (!string.IsNullOrEmpty(CardSwipe)) // we select credit manual while swipe is available
                    {
                        return ("SWIPE" + CardNumber); // send track data to core
                    }
                    return CardNumber; // send manually entered data to core

                default:
                    // Every other mode sends the number as it is, with null turned into "".
                    if (string.IsNullOrEmpty(CardNumber))
                    {
                        return "";
                    }
                    return CardNumber;
            }
        }

        public string CardZip
        {
            get
            {
                return _cardZip;
            }
            set
            {
                _cardZip = value;
                RaisePropertyChanged("CardZip");
            }
        }

        public bool IsCardManual
        {
            get
            {
                return CreditDlgView == CreditDlgType.EFTManual ||
                     CreditDlgView == CreditDlgType.EFTVoice;
            }
        }

        public bool IsCardVoice
        {
            get
            {
                return (CreditDlgView == CreditDlgType.EFTVoice);
            }
        }

        public string CardAddress
        {
            get
            {
                return _cardAddress;
            }
            set
            {
                _cardAddress = value;
                RaisePropertyChanged("CardAddress");
            }
        }

        public string CardCVC
        {
            get
            {
                return _cardCVC;
            }
            set
            {
                _cardCVC = value;
                RaisePropertyChanged("CardCVC");
            }
        }

        public string CardAuthNumber
        {
            get
            {
                // Outside voice mode the stored value is hidden and "" is returned, though the
                // field keeps its value for a later switch back.
                if (CreditDlgView != CreditDlgType.EFTVoice)
                {
                    return "";
                }
                return _cardAuthNumber;
            }
            set
            {
                _cardAuthNumber = value;
                RaisePropertyChanged("CardAuthNumber");
            }
        }

        internal CreditCardTypeEnum CreditCardType { get; private set; }
        
        public CreditDlgType CreditDlgView
        {
            get
            {
                return _creditDlgView;
            }
            set
            {
                // The timer is stopped before the mode changes so a run scheduled under the old
                // mode cannot authorize under the new one.
                if (Timer != null)
                {
                    Timer.Stop();
                }
                _creditDlgView = value;
                // Expiration is editable in every mode except swipe, where it comes from the card
                // data.
                IsExpReadOnly = false;
                switch (value)
                {
                    case CreditDlgType.EFTManual:
                    case CreditDlgType.EFTVoice:
                        // The field is assigned after the new mode is stored, so clearing
                        // CardNumber runs the manual branch of its setter. An empty value yields
                        // an empty card type without a query.
                        if (_clearCardInfoOnSwitchToManual &&
                            (!string.IsNullOrEmpty(CardNumber) && CardNumber.StartsWith("XXXXXXXX")))
                        {
                            _clearCardInfoOnSwitchToManual = false;
                            CardNumber = "";
                            // The RequestFocus properties are toggles: only the change
                            // notification matters, so flipping the value guarantees the view sees
                            // a change every time.
                            RequestFocusForSwipe = !RequestFocusForSwipe;
                        }
                        break;
                    case CreditDlgType.EFTSwipe:
                        IsExpReadOnly = true;
                        RequestFocusForSwipe = !RequestFocusForSwipe;
                        break;
                }
                // These dependent properties all derive from the mode, so the bound view refreshes
                // them here.
                RaisePropertyChanged("CreditDlgView");
                RaisePropertyChanged("IsCardManual");
                RaisePropertyChanged("IsCardVoice");
                RaisePropertyChanged("CardNumberVisible");
            }
        }

        public bool RequestFocusForSwipe
        {
            get
            {
                return _requestFocusForSwipe;
            }
            set
            {
                _requestFocusForSwipe = value;
                RaisePropertyChanged("RequestFocusForSwipe");
            }
        }

        public bool RequestFocusForAmount
        {
            get
            {
                return _requestFocusForAmount;
            }
            set
            {
                _requestFocusForAmount = value;
                RaisePropertyChanged("RequestFocusForAmount");
            }
        }

        private void ExecuteCreditDlgTypeSelection(object obj)
        {
            var newDlgView = (CreditDlgType)obj;
            // Choosing the mode already shown does nothing, which avoids re-running the setter's
            // focus request and clearing step.
            if (_creditDlgView != newDlgView)
            {
                CreditDlgView = newDlgView;
            }
        }

        private bool CanExecuteDoAuthorize(object arg)
        {
            // For example, with a non-zero amount in swipe mode, the button stays disabled until
            // CardNumber has text. In pin pad mode or without EFT service, the amount and the two
            // flags decide alone.
            bool enabled = !IsCardAuthorizing && !NavigateDisabled && PaymentAmount != 0;
            if (IsEFTService)
            {
                if (!CardNumberVisible)
                {
                    return enabled;
                }
                return enabled && !string.IsNullOrEmpty(CardNumber);
            }
            return enabled;
        }

        protected override void ProcessCardSwipeOnTimer()
        {
            // Pin pad and no-merchant modes ignore the timer.
            switch (CreditDlgView)
            {
                case CreditDlgType.EFTManual:
                case CreditDlgType.EFTSwipe:
                case CreditDlgType.EFTVoice:
                    Authorize();
                    break;
            }
        }

        protected override void SetTrackDataFromCore(string tracks)
        {
            // Track data from the service is used only in swipe mode. Setting CardNumber here
            // starts the timer, so authorization follows 300 ms later.
            if (CreditDlgView == CreditDlgType.EFTSwipe)
            {
                CardNumber = tracks;
            }
        }

        private void ExecuteDoAuthorize(object obj)
        {
            Authorize();
        }

        private void Authorize()
        {
            // This guard also absorbs a timer run triggered when SendDataToCore writes the parsed
            // number back in swipe mode. That run fires later on the dispatcher, after
            // IsCardAuthorizing has been set true.
            if (IsCardAuthorizing || NavigateDisabled)
            {
                return;
            }

            Reactive.UpdateBinding().Subscribe();

            // No-merchant mode matches no case, so nothing is sent. The result of the send becomes
            // the authorizing flag, which stays false when nothing was sent.
            switch (CreditDlgView)
            {
                case CreditDlgType.EFTPinPad:
                    if (!CheckOnPaymentAmount())
                    {
                        return;
                    }
                    // SendAmountToPinPad always returns true, so authorization is marked in
                    // progress once the amount check passes.
                    IsCardAuthorizing = SendAmountToPinPad();
                    break;

                case CreditDlgType.EFTManual:
                case CreditDlgType.EFTSwipe:
                case CreditDlgType.EFTVoice:
                    IsCardAuthorizing = SendDataToCore();
                    break;
            }
        }

        private bool SendDataToCore()
        {
            if (string.IsNullOrEmpty(CardNumber))
            {
                return false;
            }
            bool tryingSwipe = CreditDlgView == CreditDlgType.EFTPinPad ||
                CreditDlgView == CreditDlgType.EFTSwipe;
            CardSwipe = ""; // clear swipe
            bool hasTrackData = PaymentVM.IsTrackData(CardNumber);
            // Typed digits in swipe mode are not a swipe. The dialog switches to manual mode and
            // re-assigns the same text so the manual-mode setter raises a change notification,
            // then waits for the user to authorize again.
            if (tryingSwipe && !hasTrackData)
            {
                CreditDlgView = CreditDlgType.EFTManual;
                CardNumber = CardNumber; // textBox cursor moves first character each time a character is entered
                return false;
            }
            if (!CheckOnPaymentAmount())
            {
                return false;
            }
            if (hasTrackData)
            {
                // The raw swipe is kept for CardNumberToSend and GetFullCardSwipe, and the field
                // shows the parsed number. The number is masked when it was swiped in swipe mode
                // and shown in full in manual or voice mode.
                CardSwipe = CardNumber;
                CardNumber = UpdateCardInfoFromSwipe(CardSwipe, tryingSwipe);
                if (CreditDlgView == CreditDlgType.EFTVoice)
                {
                    // In voice mode the swipe only fills in the card details. Nothing is sent, and
                    // on the next attempt the parsed number is not track data, so it goes as
                    // manual entry.
                    CardSwipe = ""; // magstrip data must be sent as manual entry for voice authorization
                    return false;
                }
            }

            // The amount is snapshotted before sending so Init can restore it if authorization
            // fails.
            SaveCurrentPaymentAmount();
            Service.REPLCommand(InputState, PaymentAmountToProcess);
            return true;
        }

        private bool CheckOnPaymentAmount()
        {
            if (PaymentAmount == 0)
            {
                // Flipping the toggle asks the view to focus the amount field, and the send is
                // refused.
                RequestFocusForAmount = !RequestFocusForAmount;
                return false;
            }
            return true;
        }
    }
}
