/*
 * Runs the gift-card balance check dialog for a sale. The constructor picks the opening status
 * text from the PIN pad firmware version and stored switches. It also listens for the service's
 * card-number prompt, which it answers with GiftNumber. Check Balance, or a swipe that the timer
 * sees as track data, sends a "GiftCardBalance" command. Its progress feeds CardProcessStatus
 * until a final status clears the authorizing flag. Cancel aborts a running command, or closes the
 * overlay and disposes the view model, which removes the prompt subscription.
 */
using System;
using System.Reactive.Linq;
using System.Windows.Input;
using Autofac;
using Intuit.LORVIVIO.QBPOSInterop;
using InputEventArgs = Intuit.LORVIVIO.QBPOSInterop.InputEventArgs;
using Intuit.LORVIVIO.Common;
using QBPOSShell.Utils;

namespace QBPOSShell.ViewModel.Sale {
    internal class GiftCardBalanceVM : CardPaymentVM {
        /// <summary>
        /// Owner whose DlgOverlay is cleared when the dialog closes.
        /// </summary>
        readonly SaleVM _parent;
        public GiftCardBalanceVM(IComponentContext context, SaleVM parent)
            : base(context, "QBPOS\\Sale", TenderInfoType.GiftCard, true) {
            _parent = parent;

            // decide which message to show, depends on rba version
            String rbaVersion = CommonUtils.GetRestQueryResult(context, "RBAVersion");
            var kvs = context.Resolve<KeyValueStorage>();
            int version = 0;

            if (!String.IsNullOrEmpty(rbaVersion))
            {
                // Dots are stripped before parsing, so a value such as "1.3.0" becomes 130. A
                // value with other non-digit characters makes Convert.ToInt32 throw.
                rbaVersion = rbaVersion.Replace(".", "");
                version = Convert.ToInt32(rbaVersion);
            }

            // The status is blanked only when a PIN pad exists, the version matches, and the
            // stored switch equals bool.FalseString exactly, since == is case-sensitive. Any other
            // combination shows the swipe prompt.
            if(PinPadExists && version == 130 && kvs["Allow1.3PINPad"] == bool.FalseString)
            {
                CardProcessStatus.CardProcessStatus = "";
            }
            else if(PinPadExists && version == 1514 && kvs["Allow15.X_PINPAD"] == bool.FalseString)
            {
                CardProcessStatus.CardProcessStatus = "";
            }
            else if (PinPadExists && version == 2301 && kvs["Allow23.X_PINPAD"] == bool.FalseString)
            {
                CardProcessStatus.CardProcessStatus = "";
            }
            else
            {
                CardProcessStatus.CardProcessStatus = "Select 'Check Balance' to swipe card on PIN pad";
            }

            // Added to the disposer, so the subscription ends when Dispose runs in CancelExecute.
            ObservableHelper.AddToDisposer(
                Service.InputSub.
                Where(args => args.InputName == "Enter_EFT_Gift_Card_number_for_balance").
                Subscribe<InputEventArgs>(PassGiftNumber),
                this);

        }
            
        protected override void ProcessCardSwipeOnTimer() {
            // Text that is not track data, such as a partly typed number, does not start the
            // check.
            if (!PaymentVM.IsTrackData(GiftNumber)) {
                return;
            }

            ProcessGiftNumber();
        }
        protected override void SetTrackDataFromCore(string tracks) {
            GiftNumber = tracks;
        }
        void ProcessGiftNumber() {
            if (IsCardAuthorizing || NavigateDisabled)
                return;

            // Without a PIN pad, a number must be typed; with one, the pad can supply the card.
            if (!PinPadExists && String.IsNullOrEmpty(GiftNumber))
                return;

            IsCardAuthorizing = true;

            // ProgressHandled is set and results are observed on the dispatcher, so
            // CmdCommandNotify can update bound status properties.
            Service.REPLCommand(new REPLCommand(InputState, "GiftCardBalance") {ProgressHandled = true}).ObserveOnDispatcher().Subscribe(CmdCommandNotify);
        }

        public void PassGiftNumber(InputEventArgs inputArgs) 
        {
            // The input is acknowledged first, then the current GiftNumber is sent back on the
            // prompt's own REPL state.
            Context.Resolve<POSServiceAppHandler>().InputProcessed();

            Service.REPLCommand(inputArgs.ReplState, GiftNumber);

            String unaliasedCardNumber, unaliasedTracks;
            if (PaymentVM.IsTrackData(GiftNumber))
            {
                // After answering, swiped track data in the field is replaced by the unaliased
                // card number when parsing succeeds.
                if (EFTPaymentVM.ParseCardNumber(Service, GiftNumber, out unaliasedCardNumber, out unaliasedTracks))
                {
                    GiftNumber = unaliasedCardNumber;
                }
            }
        }

        public override void CancelExecute(object obj) {
            if (NavigateDisabled)
                return;

            if (IsCardAuthorizing) {
                // While a command runs, cancel only asks the service to stop; the dialog stays
                // open until the command ends.
                Service.SendREPLCancel();
                return;
            }
            // Blocks further navigation before the overlay is cleared; the closed dialog answers no
            // more card number prompts.
            NavigateDisabled = true;
            _parent.DlgOverlay.ClearViewModel();
            Dispose();
        }
        public override bool OkExecuteEnabled(object arg) {
            // Mirrors ProcessGiftNumber: a number is needed only when there is no PIN pad.
            return !IsCardAuthorizing && (!String.IsNullOrEmpty(GiftNumber) || PinPadExists);
        }

        public override void OKExecute(object obj) {
            Reactive.UpdateBinding().Subscribe();
            ProcessGiftNumber();
        }

        void CmdCommandNotify(REPLCommandProgress cmd) {
            CardProcessStatus.TenderCommandStatus = cmd.Status;
            
            if (!String.IsNullOrEmpty(cmd.ResultInfo)) {
                CardProcessStatus.CardProcessStatus = cmd.ResultInfo;
            }

            // Progress updates only change status text; any other status ends the authorizing
            // state.
            if (cmd.Status == CommandStatus.Progress)
                return;
            
            IsCardAuthorizing = false;
            
            // A failure after cancel was requested closes the overlay, which finishes the close
            // that CancelExecute deferred.
            if (cmd.Status == CommandStatus.Fail && CancelExecuted) {
                _parent.DlgOverlay.ClearViewModel();
            }
        }

        public String GiftNumber {
            get { return _giftNumber; }
            set {
                _giftNumber = value;
                RaisePropertyChanged("GiftNumber");
                // Forces WPF to re-query command enable states, so OK follows the new number at
                // once.
                CommandManager.InvalidateRequerySuggested();

                StopTimer();
                if (!string.IsNullOrEmpty(value)) {
                    StartTimer();
                }
            }
        }
        String _giftNumber;
    }
}
