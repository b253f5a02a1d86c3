/*
 * Gift card payment view model for a sale, built on the EFT payment base. The constructor wires
 * the remove command, picks the button text, decides the PIN pad swipe prompt from the reported
 * RBA version and settings, and creates the card number timer. A tender number that is set
 * restarts that timer, and on a tick swiped track data either goes straight through OK or is
 * masked. OK and removal both send a REPL command on the input state and set IsCardAuthorizing,
 * which blocks further OK and removal until it is cleared.
 */
using Autofac;
using ZenvoVel.Logging;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using System;
using System.Collections.Generic;
using System.Windows;
using QBPOSShell.Utils;

namespace QBPOSShell.ViewModel
{
    public class GiftCardPaymentVM : Sale.EFTPaymentVM
    {
        private string _tenderNumber;

        public DelegatingCommand RemoveCreditCardPayment { get; private set; }

        public GiftCardPaymentVM(IComponentContext context, PaymentVM parent, string inputState, IEnumerable<TenderInfo> tenders, bool isEftService)
            : base(context, parent, inputState, tenders, TenderInfoType.Giftcard, isEftService)
        {
            RemoveCreditCardPayment = new DelegatingCommand()
                {
                    ExecuteRequested = DoRemoveCardPayment,
                    CanExecuteRequested = CanDoRemoveCardPayment
                };

            SaveText = (isEftService ? "Authorize" : "Save");

            //Capture the version of RBA to check whether the connected PIN pad is allowed.
            string version = CommonUtils.GetRestQueryResult(context,"RBAVersion");
            var kvs = context.Resolve<KeyValueStorage>();
            int versionNumber = 0;
            if (!string.IsNullOrEmpty(version))
            {
                // Dots are dropped before parsing, so "1.3.0" becomes 130; a version holding other
                // non-digit characters makes Convert.ToInt32 throw here.
                version = version.Replace(".", "");
                versionNumber = Convert.ToInt32(version);
            }
            // The swipe prompt is shown only when the EFT service and PIN pad are present, unless
            // the connected firmware is turned off in settings. Without them the status stays
            // unchanged.
            if (isEftService && PinPadExists)
            {
                // The prompt is cleared only when the version matches a listed one and its setting
                // holds exactly bool.FalseString; any other stored value keeps the prompt.
                if ((versionNumber == 130 && kvs["Allow1.3PINPad"] == bool.FalseString) ||
                    (versionNumber == 1514 && kvs["Allow15.X_PINPAD"] == bool.FalseString) ||
                    (versionNumber == 2301 && kvs["Allow23.X_PINPAD"] == bool.FalseString))
                {
                    CardProcessStatus.CardProcessStatus = "";
                    
                }
                else
                {
                    CardProcessStatus.CardProcessStatus = "Select 'Authorize' to swipe card on PIN pad";
                }
            }

            
            CreateCardNumberTimer();
        }

        public string SaveText { get; private set; }

        public override void OKExecute(object obj)
        {
            // The amount being typed (Enter presses OK) reaches the model before it is checked and sent.
            Reactive.UpdateBinding().Subscribe();
            if (!CanOkExecute())
            {
                return;
            }

            // Setting this before the command is sent makes CanOkExecute reject repeated OK
            // presses while the request is in flight.
            IsCardAuthorizing = true;

            SaveCurrentPaymentAmount();

            Service.REPLCommand(InputState, PaymentAmountToProcess);
        }

        public override bool OkExecuteEnabled(object arg)
        {
            return CanOkExecute();
        }

        private bool CanOkExecute()
        {
            // An amount of zero is never sent through OK; removal sends "0" through its own path.
            bool ok = (!IsCardAuthorizing && !NavigateDisabled && (PaymentAmount != 0));

            if (IsEFTService)
            {
                if (PinPadExists)
                {
                    return ok;
                }
                // Without a PIN pad, an EFT payment also needs a typed or swiped tender number.
                return (ok && !string.IsNullOrEmpty(TenderNumber));
            }

            return ok;
        }

        public override bool UsePINPadSetting()
        {
            // The PIN pad is used only while no tender number has been entered.
            return PinPadExists && string.IsNullOrEmpty(TenderNumber);
        }

        private bool CanDoRemoveCardPayment(object arg)
        {
            return (!IsCardAuthorizing && !NavigateDisabled);
        }

        private void DoRemoveCardPayment(object obj)
        {
            if (IsCardAuthorizing || NavigateDisabled)
            {
                return;
            }

            PaymentAmount = 0;
            // The command parameter must be a boxed int card ID, or this cast throws.
            CardID = (int)obj;
            IsCardAuthorizing = true;
            Service.REPLCommand(InputState, "0");
        }

        public string TenderNumber
        {
            get { return _tenderNumber; }

            set
            {
                _tenderNumber = value;
                RaisePropertyChanged("TenderNumber");

                // Every assignment restarts the countdown, and clearing the number leaves the
                // timer stopped.
                StopTimer();
                if (!string.IsNullOrEmpty(value))
                {
                    StartTimer();
                }
            }
        }

        protected override void ProcessCardSwipeOnTimer()
        {
            if (!string.IsNullOrEmpty(TenderNumber) && PaymentVM.IsTrackData(TenderNumber))
            {
                // When OK is not allowed yet, the track data is not sent; instead it is shown in
                // masked form.
                if (!CanOkExecute())
                {
                    UpdateTenderNumberToHumanMode();
                    return;
                }

                OKExecute(OK);
            }
        }

        protected override void SetTrackDataFromCore(string tracks)
        {
            // Going through the property setter starts the timer, so core-supplied tracks are
            // processed like a swipe.
            TenderNumber = tracks;
        }

        public void UpdateTenderNumberToHumanMode()
        {
            string maskednumber, fullCardNumber;
            if (PaymentVM.IsTrackData(TenderNumber))
            {
                // The number is replaced only when parsing succeeds; otherwise the track data
                // stays as it is.
                if (Sale.EFTPaymentVM.ParseCardNumber(Service, TenderNumber, out fullCardNumber, out maskednumber))
                    TenderNumber = maskednumber;
            }
        }
    }
}
