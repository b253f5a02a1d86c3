/*
 * Runs the credit card part of a sale payment. It tracks which card entry mode the dialog is in
 * (pin pad, swipe, manual, voice or no merchant service) and turns entered card data into a
 * request that sends the payment amount to Service.REPLCommand under InputState. The CreditDlgView
 * and CardNumber setters hold most of the state logic: changing either resets the street address
 * requirement and stops the timer, then re-derives per-mode state. A swipe or keyed track starts
 * the timer, and the ProcessCardSwipeOnTimer override authorizes; the DoAuthorize command
 * authorizes on demand. A failed pin pad or swipe authorization sets a flag, and the next switch
 * to manual or voice entry clears the card number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using System.Xml.Linq;
using System.Reactive.Linq;

namespace QBPOSShell.ViewModel.Sale
{
    /// <summary>
    /// Builds on EFTPaymentVM with the credit card tender type and adds the card fields, mode
    /// switching and the checks done before sending.
    /// </summary>
    public class CreditPaymentVM : EFTPaymentVM
    {
        /// <summary>
        /// Set by DoOnAuthorizeFailed. The CreditDlgView setter reads it and resets it on the next
        /// switch to manual or voice entry.
        /// </summary>
        private bool _clearCardInfoOnSwitchToManual;

        public CreditPaymentVM(IComponentContext context,
                                PaymentVM parent,
                                string inputState,
                                IEnumerable<TenderInfo> tenders,
                                bool isEftService)
            : base(context, parent, inputState, tenders, TenderInfoType.CreditCard, isEftService)
        {      
            // Assigning through the property runs the full CreditDlgView setter, with its timer
            // stop, label and street address resets, before any command exists. Without an EFT
            // service the mode is NoMerchantService, which hides OK through IsOkVisible.
            this.CreditDlgView = isEftService ? (this.PinPadExists ? CreditDlgType.EFTPinPad : CreditDlgType.EFTManual) : CreditDlgType.NoMerchantService;
            this.CreditTypeSelection = new DelegatingCommand
            {
                ExecuteRequested = ExecuteCreditTypeSelection,
                CanExecuteRequested = CanExecuteCreditTypeSelection
            };

            this.RemoveCreditCardPayment = new DelegatingCommand
            {
                ExecuteRequested = DoRemoveCreditCardPayment,
                CanExecuteRequested = CanRemoveCreditCardPayment
            };
            this.CreditDlgTypeSelection = new DelegatingCommand
            {
                ExecuteRequested = ExecuteCreditDlgTypeSelection,
            };
            this.DoAuthorize = new DelegatingCommand
            {
                ExecuteRequested = ExecuteDoAuthorize,
                CanExecuteRequested = CanExecuteDoAuthorize
            };
            
            // Starts as an empty string, not null, so GetFullCardSwipe and CardNumberToSend see
            // "no swipe" before any card is read.
            this.CardSwipe = "";
            IsStreetAddressMandatory = false;
            AdditionalFraudProtectionLabel = "Additional Fraud Protection (Optional)";

            // Any failure here is swallowed: resolving the service, the REST query, or XML
            // parsing. In that case IPDContent stays null and IPDContentPresent is false. On
            // success IPDContent holds the concatenated text of the returned element.
            try
            {
                POSService service = context.Resolve<POSService>();
                string ipdStr = service.RESTQuery("IPD/90");
                XElement ipdXml = XElement.Parse(ipdStr);
                IPDContent = ipdXml.Value;
            }
            catch { }
        }

        public bool IPDContentPresent
        {
            get { return !string.IsNullOrEmpty(IPDContent); }
        }

        public string IPDContent { get; private set; }

        /// <summary>
        /// Runs the base handling first, then acts only if AuthorizeFailed ended up true. The flag
        /// is set only in pin pad or swipe mode and only when the current card number begins with
        /// eight X characters.
        /// </summary>
        protected override void DoOnAuthorizeFailed()
        {
            base.DoOnAuthorizeFailed();
            if (this.AuthorizeFailed)
            {
                if (this.CreditDlgView == CreditDlgType.EFTPinPad ||
                    this.CreditDlgView == CreditDlgType.EFTSwipe)
                {
                    if (!String.IsNullOrEmpty(this.CardNumber) &&
                        this.CardNumber.StartsWith("XXXXXXXX"))
                    {
                        _clearCardInfoOnSwitchToManual = true;
                    }
                }
            }
        }
        #region command routing
        public DelegatingCommand CreditTypeSelection { get; private set; }
        public DelegatingCommand RemoveCreditCardPayment { get; private set; }

        /// <summary>
        /// The command parameter must be a CreditCardTypeEnum value, or the cast throws. The parent
        /// decides whether that card type can be accepted.
        /// </summary>
        private bool CanExecuteCreditTypeSelection(object arg)
        {
            return this.Parent.CreditCardCanBeAccepted((CreditCardTypeEnum)arg);
        }

        /// <summary>
        /// A zero amount does nothing. Otherwise the selected type is stored and the amount is
        /// saved before it is sent, the same order SendDataToCore uses.
        /// </summary>
        private void ExecuteCreditTypeSelection(object obj)
        {
            if (this.PaymentAmount == 0.0)
            {
                return;
            }

            this.CreditCardType = (CreditCardTypeEnum)obj;

            SaveCurrentPaymentAmount();

            Service.REPLCommand(InputState, PaymentAmountToProcess);
        }

        /// <summary>
        /// Removal is blocked while an authorization is running or navigation is disabled.
        /// </summary>
        private bool CanRemoveCreditCardPayment(object arg)
        {
            return !this.IsCardAuthorizing && !this.NavigateDisabled;
        }

        /// <summary>
        /// Checks the guard again because Execute can be invoked without a fresh CanExecute.
        /// IsCardAuthorizing is set first to block a second request. The parameter must be a boxed
        /// int, or the cast throws. Sending "0" under InputState submits a zero amount for this
        /// input state.
        /// </summary>
        private void DoRemoveCreditCardPayment(object obj)
        {
            if (IsCardAuthorizing || NavigateDisabled)
                return;
            IsCardAuthorizing = true;
            this.PaymentAmount = 0.0;
            CardID = (int)obj;
            Service.REPLCommand(InputState, "0");
        }

        #endregion
        #region UI observable
        public bool IsOkVisible { get { return this.CreditDlgView != CreditDlgType.NoMerchantService; } }

        public string MerchantNumber { get { return this.Parent.MerchantNumber; } }

        /// <summary>
        /// Hidden only in pin pad mode. CanExecuteDoAuthorize then stops requiring a card number.
        /// </summary>
        public bool CardNumberVisible 
        { 
            get 
            { 
                return (this.CreditDlgView != CreditDlgType.EFTPinPad); 
            } 
        }

        public override bool UsePINPadSetting()
        {
            return this.CreditDlgView == CreditDlgType.EFTPinPad;
        }

        private string _cardSwipe;
        public string CardSwipe
        {
            get { return _cardSwipe; }
            set
            {
                _cardSwipe = value;
                RaisePropertyChanged("CardSwipe");
            }
        }

        /// <summary>
        /// Returns raw track data only after SendDataToCore has stored a swipe. Each SendDataToCore
        /// call clears CardSwipe before that.
        /// </summary>
        public override string GetFullCardSwipe()
        {
            return this.CardSwipe;
        }

        private string _additionalFraudProtectionLabel;

        public string AdditionalFraudProtectionLabel
        {
            get { return _additionalFraudProtectionLabel; }
            set
            {
                _additionalFraudProtectionLabel = value;
                RaisePropertyChanged("AdditionalFraudProtectionLabel");
            }
        }

        private string _cardNumber;
        /// <summary>
        /// Every assignment clears IsStreetAddressMandatory and stops the timer before anything
        /// else. In manual or voice mode the card type is derived from the value, and the first six
        /// digits become VoiceAuthPhoneNumber. Track data typed into the manual field starts the
        /// timer so it authorizes like a swipe. Any other value reruns the street address check. In
        /// swipe mode any non-empty value starts the timer. SendDataToCore and the CreditDlgView
        /// setter assign this property themselves, so these side effects run again from there.
        /// </summary>
        public string CardNumber
        {
            get { return _cardNumber; }
            set
            {
                IsStreetAddressMandatory = false;
                _cardNumber = value;
                RaisePropertyChanged("CardNumber");
                StopTimer();
                string firstSixDigits;
                switch (CreditDlgView)
                {
                    case CreditDlgType.EFTManual:
                    case CreditDlgType.EFTVoice:
                        CardType = UpdateCardTypeFromCardNumber(value, out firstSixDigits);
                        VoiceAuthPhoneNumber = firstSixDigits;
                        if (PaymentVM.IsTrackData(value))
                        {
                            StartTimer();
                        }
                        else
                        {
                            IsStreetAddressMandatoryCheck();
                        }
                        break;
                    case CreditDlgType.EFTSwipe:
                        if (!String.IsNullOrEmpty(value))
                        {
                            StartTimer();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// A number matching the parsed CardSwipe counts as swiped and never requires a street
        /// address. This method only ever sets IsStreetAddressMandatory to true. Clearing it is
        /// left to the CardNumber and CreditDlgView setters, so the returned value can also come
        /// from an earlier check.
        /// </summary>
        private bool IsStreetAddressMandatoryCheck()
        {
            bool isAVS = false;
            DebugLogger.Default.Info("IsStreetAddressMandatoryCheck:");
            if (!String.IsNullOrEmpty(CardSwipe))
            {
                string parsedCardNumber = string.Empty;
                string cardLastFourUnencrypted = string.Empty;
                bool success = ParseCardNumber(Service, CardSwipe, out parsedCardNumber, out cardLastFourUnencrypted);
                if (success && parsedCardNumber == CardNumber)
                {
                    isAVS = true;
                }
            }

            if (this.CreditDlgView == CreditDlgType.EFTManual && !String.IsNullOrEmpty(this.CardType) && !isAVS)
            {
                DebugLogger.Default.Info("CardType=" + this.CardType);
                var ks = Context.Resolve<KeyValueStorage>();

                // The flag is compared case-insensitively with "True", so "true" and "TRUE" both
                // enable the check.
                if (ks["QBPOS_KEY_AWS_AVSVALIDATION_ENABLED"].ToUpper() == bool.TrueString.ToUpper())
                {
                    string commaDelimCardsRequireAvs = ks["QBPOS_KEY_AWS_AVSVALIDATION_CARDTYPES"];
                    DebugLogger.Default.Info("commaDelimCardsRequireAvs=" + commaDelimCardsRequireAvs);
                    if (commaDelimCardsRequireAvs.Length > 0)
                    {
                        // Example: "visa, MasterCard" becomes "VISA" and "MASTERCARD" after
                        // uppercasing, splitting and trimming. A CardType of "Visa" then matches
                        // and the address becomes mandatory.
                        string[] cardsRequireAvs = commaDelimCardsRequireAvs.ToUpper().Split(',');

                        string[] strArr = cardsRequireAvs.Select(p => p.Trim()).ToArray();
                        if (strArr.Contains(this.CardType.ToUpper()))
                        {

                            DebugLogger.Default.Info(this.CardType + " card type needs AVS, not swipe or chip so IsStreetAddressMandatory");
                            IsStreetAddressMandatory = true;
                        }
                    }
                }
            }
            return IsStreetAddressMandatory;
        }

        /// <summary>
        /// In manual mode with a stored swipe, the number gets a "SWIPE" prefix: "4111" becomes
        /// "SWIPE4111". In every other mode a null number is returned as "".
        /// </summary>
        public string CardNumberToSend()
        {
            switch (this.CreditDlgView)
            {
                default:
                    {
                        if (string.IsNullOrEmpty(this.CardNumber))
                            return "";
                        return this.CardNumber;
                    }
                case CreditDlgType.EFTManual:
                    {
                        if (!string.IsNullOrEmpty(this.CardSwipe))
                            return "SWIPE" + this.CardNumber;
                        return this.CardNumber;
                    }
            }
        }

        private string _cardZip;
        public string CardZip
        {
            get { return _cardZip; }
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
                // True for voice as well, since voice entry uses the manual fields.
                return this.CreditDlgView == CreditDlgType.EFTManual || this.CreditDlgView == CreditDlgType.EFTVoice;
            }
        }

        public bool IsCardVoice
        {
            get
            {
                return this.CreditDlgView == CreditDlgType.EFTVoice;
            }
        }

        private string _cardStreetAddress;
        public string CardStreetAddress
        {
            get { return _cardStreetAddress; }
            set
            {
                _cardStreetAddress = value;
                RaisePropertyChanged("CardStreetAddress");
            }
        }

        public bool _isStreetAddressMandatory = false;
        public bool IsStreetAddressMandatory
        {
            get { return _isStreetAddressMandatory; }
            set
            {
                _isStreetAddressMandatory = value;
                RaisePropertyChanged("IsStreetAddressMandatory");
            }
        }

        private string _cardCity;
        public string CardCity
        {
            get { return _cardCity; }
            set
            {
                _cardCity = value;
                RaisePropertyChanged("CardCity");
            }
        }

        private string _cardState;
        public string CardState
        {
            get { return _cardState; }
            set
            {
                _cardState = value;
                RaisePropertyChanged("CardState");
            }
        }

        private string _cardCountry;
        public string CardCountry
        {
            get { return _cardCountry; }
            set
            {
                _cardCountry = value;
                RaisePropertyChanged("CardCountry");
            }
        }
        private string _cardCVC;
        public string CardCVC
        {
            get { return _cardCVC; }
            set
            {
                _cardCVC = value;
                RaisePropertyChanged("CardCVC");
            }
        }

        /// <summary>
        /// Outside voice mode the getter returns "", even when a value is stored. The stored value
        /// comes back if the mode returns to voice.
        /// </summary>
        private string _cardAuthNumber;
        public string CardAuthNumber
        {
            get
            {
                //Used for voice authorization
                if (this.CreditDlgView != CreditDlgType.EFTVoice)
                    return "";
                return _cardAuthNumber;
            }
            set
            {
                _cardAuthNumber = value;
                RaisePropertyChanged("CardAuthNumber");
            }
        }

        internal CreditCardTypeEnum CreditCardType { get; private set; }
        private CreditDlgType _creditDlgView;
        /// <summary>
        /// The timer is stopped before the mode changes, so a pending swipe is not authorized under
        /// the new mode. The street address requirement, the label and the expiration read-only
        /// state reset on each change. Swipe mode locks the expiration fields and asks for swipe
        /// focus. Manual and voice modes use the failure flag to clear the card number, which runs
        /// the CardNumber setter in the new mode, and then recheck the street address requirement.
        /// The property names raised at the end depend on the mode.
        /// </summary>
        public CreditDlgType CreditDlgView
        {
            get { return _creditDlgView; }
            set
            {
                StopTimer();
                _creditDlgView = value;
                IsStreetAddressMandatory = false;
                if (value == CreditDlgType.EFTManual)
                {
                    AdditionalFraudProtectionLabel = "Additional Fraud Protection";
                }
                else
                {
                    AdditionalFraudProtectionLabel = "Additional Fraud Protection (Optional)";
                }
                IsExpReadOnly = false;

                switch (value)
                {
                    case CreditDlgType.EFTSwipe:
                        
                        IsExpReadOnly = true;
                        // Toggling raises a change notification. The value itself means nothing,
                        // so each toggle is a new focus request.
                        RequestFocusForSwipe = !RequestFocusForSwipe;
                        break;
                    case CreditDlgType.EFTManual:
                    case CreditDlgType.EFTVoice:
                        if (this._clearCardInfoOnSwitchToManual)
                        {
                            if (!String.IsNullOrEmpty(CardNumber) &&
                                CardNumber.StartsWith("XXXXXXXX"))
                            {
                                _clearCardInfoOnSwitchToManual = false;
                                CardNumber = "";
                                RequestFocusForSwipe = !RequestFocusForSwipe;
                            }
                        }
                        IsStreetAddressMandatoryCheck();
                        break;
                }
                RaisePropertyChanged("CreditDlgView");
                RaisePropertyChanged("IsCardManual");
                RaisePropertyChanged("IsCardVoice");
                RaisePropertyChanged("CardNumberVisible");
            }
        }

        /// <summary>
        /// Like RequestFocusForAmount, this is used only as a toggle whose change notification
        /// matters, not its true or false value.
        /// </summary>
        private bool _requestFocusForSwipe = false;
        public bool RequestFocusForSwipe
        {
            get { return _requestFocusForSwipe; }
            set
            {
                _requestFocusForSwipe = value;
                RaisePropertyChanged("RequestFocusForSwipe");
            }
        }

        private bool _requestFocusForAmount = false;
        public bool RequestFocusForAmount
        {
            get { return _requestFocusForAmount; }
            set
            {
                _requestFocusForAmount = value;
                RaisePropertyChanged("RequestFocusForAmount");
            }
        }
        #endregion

        #region Card Info State machine
        public DelegatingCommand CreditDlgTypeSelection { get; private set; }
        /// <summary>
        /// Picking the current mode again is ignored, so the setter does not reset the timer, label
        /// or street address requirement.
        /// </summary>
        private void ExecuteCreditDlgTypeSelection(object obj)
        {
            CreditDlgType newDlgType = (CreditDlgType)obj;
            if (_creditDlgView != newDlgType)
                this.CreditDlgView = newDlgType;
        }

        public DelegatingCommand DoAuthorize { get; private set; }
        /// <summary>
        /// Requires no authorization in progress, navigation enabled and a non-zero amount. With an
        /// EFT service and a visible card number field, a card number is also required.
        /// </summary>
        private bool CanExecuteDoAuthorize(object arg)
        {
            bool isVisible = !IsCardAuthorizing && !NavigateDisabled && this.PaymentAmount != 0.0;
            if (IsEFTService)
            {
                if (!CardNumberVisible)
                    return isVisible;
                else
                    return (isVisible && !string.IsNullOrEmpty(this.CardNumber));
            }
            else
                return isVisible;
        }

        /// <summary>
        /// Pin pad and no merchant service modes are left out, so only typed or swiped card data
        /// authorizes automatically.
        /// </summary>
        protected override void ProcessCardSwipeOnTimer()
        {
            DebugLogger.Default.Info("ProcessCardSwipeOnTimer");
            switch (CreditDlgView)
            {
                case CreditDlgType.EFTSwipe:
                case CreditDlgType.EFTManual:
                case CreditDlgType.EFTVoice:
                    Authorize();
                    break;
            }
        }

        /// <summary>
        /// Tracks are taken only in swipe mode. Assigning CardNumber starts the timer through its
        /// setter.
        /// </summary>
        protected override void SetTrackDataFromCore(string tracks)
        {
            if (this.CreditDlgView == CreditDlgType.EFTSwipe)
                this.CardNumber = tracks;
        }

        private void ExecuteDoAuthorize(object obj)
        {
            Authorize();
        }

        /// <summary>
        /// The result of each send becomes IsCardAuthorizing, which blocks re-entry and disables
        /// the commands until it is cleared. In NoMerchantService mode nothing is sent.
        /// </summary>
        private void Authorize()
        {
            if (IsCardAuthorizing || NavigateDisabled)
            {
                return;
            }

            Reactive.UpdateBinding().Subscribe(_ => { });

            switch (CreditDlgView)
            {
                case CreditDlgType.EFTPinPad:
                    {
                        if (!CheckOnPaymentAmount())
                            return;
                        IsCardAuthorizing = SendAmountToPinPad();
                        break;
                    }
                case CreditDlgType.EFTManual:
                case CreditDlgType.EFTSwipe:
                case CreditDlgType.EFTVoice:
                    {
                        IsCardAuthorizing = SendDataToCore();
                        break;
                    }
            }
        }

        /// <summary>
        /// Returns true only after the amount has been sent. In pin pad or swipe mode, input that
        /// is not track data is treated as a read error: the mode switches to manual and the number
        /// is kept for keying. Otherwise a zero amount aborts, swiped data is converted to a card
        /// number, and the extra fields are validated before sending.
        /// </summary>
        private bool SendDataToCore()
        {
            if (string.IsNullOrEmpty(CardNumber))
                return false;
            bool isCardReadError = (this.CreditDlgView == CreditDlgType.EFTPinPad ||
                                    this.CreditDlgView == CreditDlgType.EFTSwipe);
            // Cleared first so an earlier swipe is not sent with a number keyed later, which
            // CardNumberToSend would otherwise prefix with "SWIPE".
            CardSwipe = "";
            bool isTrackFromSwipe = PaymentVM.IsTrackData(CardNumber);

            if (isCardReadError && !isTrackFromSwipe)
            {
                this.CreditDlgView = CreditDlgType.EFTManual;
                // Reassigning after the mode change reruns the CardNumber setter in manual mode,
                // which derives the card type and the first six digits.
                this.CardNumber = CardNumber;
                return false;
            }
            if (!CheckOnPaymentAmount())
            {
                if (isTrackFromSwipe)
                {
                    // Clears the track data so a later amount entry does not resubmit the swipe.
                    CardNumber = "";
                }
                return false;
            }
            if (isTrackFromSwipe)
            {
                //Track Data can come only from Swipe
                CardSwipe = CardNumber;
                // The raw tracks stay in CardSwipe, and CardNumber becomes the parsed result. This
                // assignment reruns the CardNumber setter.
                CardNumber = UpdateCardInfoFromSwipe(CardSwipe, isCardReadError);
                // A swipe is refused in voice mode, and its track data is dropped.
                if (this.CreditDlgView == CreditDlgType.EFTVoice)
                {
                    CardSwipe = "";
                    return false;
                }
            }

            // Extra fields are checked only when a street address is required or in voice mode.
            // Swiped cards skip the expiration, ZIP and address checks. CVC is always required
            // here.
            if (IsStreetAddressMandatory || this.CreditDlgView == CreditDlgType.EFTVoice)
            {
                if (!isTrackFromSwipe && (CardExpMonth == null || string.IsNullOrEmpty(CardExpMonth.Trim())))
                {
                    Autofac.ResolutionExtensions.Resolve<IMessageBox>(Context).ShowMessage("Expiration month required");
                    return false;
                }
                if (!isTrackFromSwipe && (CardExpYear == null || string.IsNullOrEmpty(CardExpYear.Trim())))
                {
                    Autofac.ResolutionExtensions.Resolve<IMessageBox>(Context).ShowMessage("Expiration year required");
                    return false;
                }
                if (CardCVC == null || string.IsNullOrEmpty(CardCVC.Trim()))
                {
                    Autofac.ResolutionExtensions.Resolve<IMessageBox>(Context).ShowMessage("CVC Required");
                    return false;
                }

                if (!isTrackFromSwipe)
                {
                    if ((CardZip == null || string.IsNullOrEmpty(CardZip.Trim())))
                    {
                        Autofac.ResolutionExtensions.Resolve<IMessageBox>(Context).ShowMessage("ZIP code required");
                        return false;
                    }
                }
                if (this.CreditDlgView == CreditDlgType.EFTVoice && string.
                    IsNullOrWhiteSpace(CardAuthNumber))
                {
                    Autofac.ResolutionExtensions.Resolve<IMessageBox>(Context).ShowMessage("Voice Auth Number required");
                    return false;
                }

                if (!isTrackFromSwipe && IsStreetAddressMandatory)
                {
                    if ((CardStreetAddress == null || string.IsNullOrEmpty(CardStreetAddress.Trim())))
                    {
                        Autofac.ResolutionExtensions.Resolve<IMessageBox>(Context).ShowMessage("The Street Address is required for specified card type");
                        return false;
                    }
                }
            }
            SaveCurrentPaymentAmount();
            Service.REPLCommand(this.InputState, PaymentAmountToProcess);
            return true;
        }

        /// <summary>
        /// A zero amount toggles RequestFocusForAmount, which moves focus to the amount field, and
        /// stops the caller.
        /// </summary>
        private bool CheckOnPaymentAmount()
        {
            if (this.PaymentAmount == 0.0)
            {
                RequestFocusForAmount = !RequestFocusForAmount;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the backing field directly, bypassing the CardNumber setter, so no timer, card
        /// type or street address logic runs. Example: "XXXXXXXX1234" becomes "XXXXXXXX????". Null
        /// values and values shorter than four characters are left unchanged.
        /// </summary>
        public void ObfuscateLastFour()
        {
            if (String.IsNullOrEmpty(_cardNumber) || _cardNumber.Length < 4)
                return;

            _cardNumber = _cardNumber.Remove(_cardNumber.Length - 4, 4) + "????";

            RaisePropertyChanged("CardNumber");
        }
        #endregion
    }

}
