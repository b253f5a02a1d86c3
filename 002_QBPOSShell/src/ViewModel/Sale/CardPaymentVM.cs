/*
 * Serves as the base for card tender dialogs. The constructor resolves POSService, Preferences and
 * the shell view model, and subscribes to the service's event stream. Events starting with
 * SYS:TRACKDATA have their remaining text passed to SetTrackDataFromCore, which subclasses
 * override. For EFT services it also builds a 300 ms one-shot DispatcherTimer whose tick calls
 * ProcessCardSwipeOnTimer, and subclasses arm it through StartTimer. IsCardAuthorizing,
 * AuthorizeFailed and NavigateDisabled track authorization state, and two of them force a command
 * requery so bound buttons refresh.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using System.Reactive.Linq;
using QBPOSShell;

namespace QBPOSShell.ViewModel.Sale
{
    public class CardPaymentVM : ViewModelDlgBase
    {
        DispatcherTimer _timer;
        protected string InputState;
        private bool _cardAuthorizing;
        private bool _authorizeFailed;
        private bool _navigateDisabled;
        private readonly ShellVM _shellVM;

        public IComponentContext Context { get; private set; }
        public POSService Service { get; private set; }

        public Preferences Preferences
        {
            get;
            private set;
        }

        public TenderInfoType TenderType { get; private set; }
        public DelegatingCommand ShowSetupInterview
        {
            get;
            private set;
        }

        public CardPaymentVM(IComponentContext context, string inputState, TenderInfoType tenderType, bool isEftService)
        {
            Context = context;
            Service = Context.Resolve<POSService>();
            TenderType = tenderType;
            InputState = inputState;
            IsEFTService = isEftService;
            Preferences = Context.Resolve<Preferences>();

            // Records whether the configured pin pad model reads swipes, as the hardware
            // preferences report.
            PinPadExists = Preferences.Hardware.IsPinPadModelWithSwipe;

            ShowSetupInterview = new DelegatingCommand()
            {
                ExecuteRequested = ExecuteShowSetupInterview
            };

            if (isEftService)
            {
                CreateCardNumberTimer();
            }

            // This runs before CardProcessStatus is created, which works only because a false
            // value never touches that status.
            IsCardAuthorizing = false;
            NavigateDisabled = false;
            AuthorizeFailed = false;
            CardProcessStatus = new EFTCardProcessStatus();

            Reactive = new ReactiveVM(GetType().ToString());

            Service.EventSub.Subscribe(HandleEvent).AddToDisposer(this);
            
            _shellVM = Context.Resolve<ShellVM>();
        }

        public bool CanSignInForMAS
        {
            // Both conditions must hold: the license is not a practice one and this is the main
            // instance.
            get { return (Preferences.License.Practice == false) && (Preferences.IsMain == true); }
        }

        private void ExecuteShowSetupInterview(object obj)
        {
            // If the shell can't run setup now, nothing is cancelled and the dialog stays open.
            if (!_shellVM.IwtREPLCommand.CanExecute("setup"))
            {
                return;
            }

            // Setup is deferred. The handler is attached before the cancel so the resulting state
            // notification isn't missed, and setup opens only once the service reports the sale
            // state again.
            Service.StateNotify += ServiceStateNotify;
            Service.SendREPLCancel();
        }

        private void ServiceStateNotify(object sender, StateNotifyEventArgs e)
        {
            if (e.ReplState == "QBPOS\\Sale")
            {
                // The handler unhooks itself first, so setup launches once even if the sale state
                // is reported again later.
                Service.StateNotify -= ServiceStateNotify;

                // Page 2 is set before setup runs so the interview opens on that page.
                _shellVM.SetupInterviewPageNumber = 2;

                _shellVM.IwtREPLCommand.Execute("setup");
            }
        }

        public override void Dispose()
        {
            // The timer is stopped so a pending tick can't call ProcessCardSwipeOnTimer after
            // disposal.
            StopTimer();
            _timer = null;

            base.Dispose();
        }

        public bool ShowPracticeModeIndicator
        {
            get { return Preferences.License.Practice && IsEFTService; }
        }
        
        public bool ShowTrialIndicator
        {
            // Shown only for a non-practice license on an EFT service whose merchant account is in
            // trial status.
            get { return !Preferences.License.Practice && IsEFTService && Preferences.Merchant.MASStatus == MASStatus.Trial; }
        }
        
        public string TrialIndicatorText
        {
            // The merchant number is read from KeyValueStorage each time this text is requested.
            get { return string.Format("This is a trial account. Call 1-800-555-0100 to sign up. Merchant Number {0}", 
                    Context.Resolve<KeyValueStorage>()["MerchantAccountNumber"]); }
        }

        protected void CreateCardNumberTimer()
        {
            // Any previous timer is stopped first, so one view model never has two timers ticking.
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }

            // The timer is created disabled on the current thread's dispatcher. StartTimer arms
            // it, and the tick stops it before processing, so each start yields one
            // ProcessCardSwipeOnTimer call 300 ms later.
            _timer = new DispatcherTimer(TimeSpan.FromMilliseconds(300), DispatcherPriority.Normal, (param0, param1) =>
            {
                _timer.Stop();
                ProcessCardSwipeOnTimer();
            }, Dispatcher.CurrentDispatcher)
            {
                IsEnabled = false
            };
        }

        protected void StartTimer()
        {
            if (_timer != null)
            {
                _timer.Start();
            }
        }

        public void StopTimer()
        {
            if (_timer != null)
            {
                _timer.Stop();
            }
        }

        public ReactiveVM Reactive
        {
            get; private set;
        }

        private void HandleEvent(string info)
        {
            // SYS:TRACKDATA:%1
            // The track data captured from the card swipe.
            const string cmd = "SYS:TRACKDATA";
            // All other events on the stream are ignored.
            if (!info.StartsWith(cmd))
            {
                return;
            }

            // The prefix is cut without its colon, so "SYS:TRACKDATA:abc" passes ":abc" on.
            string tracks = info.Substring(cmd.Length);
            SetTrackDataFromCore(tracks);
        }

        /// <summary>
        /// Empty here; subclasses that handle swipes override it.
        /// </summary>
        protected virtual void SetTrackDataFromCore(string tracks)
        {
        }

        protected virtual void ProcessCardSwipeOnTimer()
        {
        }

            public bool IsEFTService { get; set; }
            public bool PinPadExists { get; set; }

            public bool IsCardAuthorizing
            {
                get
                {
                    return _cardAuthorizing;
                }
                set
                {
                    _cardAuthorizing = value;
                    RaisePropertyChanged("IsCardAuthorizing");

                    // Starting an authorization marks the status as in progress (the processor has
                    // not answered yet) and clears any earlier failure.
                    if (value == true)
                    {
                        CardProcessStatus.TenderCommandStatus = CommandStatus.Progress;
                        AuthorizeFailed = false;
                    }

                    // forcibly refresh button
                    CommandManager.InvalidateRequerySuggested();
                }
            }

            public bool AuthorizeFailed
            {
                get
                {
                    return _authorizeFailed;
                }
                set
                {
                    _authorizeFailed = value;
                    // Every set calls DoOnAuthorizeFailed, even if the value is unchanged, and no
                    // property change is raised here.
                    DoOnAuthorizeFailed();
                }
            }

            protected virtual void DoOnAuthorizeFailed()
            {
            }

            public bool NavigateDisabled
            {
                get { return _navigateDisabled; }
                set
                {
                    _navigateDisabled = value;
                    // forcibly refresh button 
                    CommandManager.InvalidateRequerySuggested();
                    RaisePropertyChanged("NavigateDisabled");
                }
            }

            /// <summary>
            /// Created in the constructor; the IsCardAuthorizing setter writes its
            /// TenderCommandStatus when authorization starts.
            /// </summary>
            public EFTCardProcessStatus CardProcessStatus
            {
                get; set;
            }
    }
}
