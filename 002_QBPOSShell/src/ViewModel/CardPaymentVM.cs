/*
 * Base view model for card payment dialogs. It resolves the POS service and preferences from the
 * container and subscribes to the service's event stream, routing SYS:TRACKDATA events to
 * SetTrackDataFromCore. For EFT service it creates a one-shot 300 ms timer that derived classes
 * restart after card input and handle in ProcessCardSwipeOnTimer. The IsCardAuthorizing,
 * AuthorizeFailed and NavigateDisabled flags are state shared with derived classes. Changing them
 * refreshes command enablement, and starting authorization marks CardProcessStatus pending and
 * clears the failure flag.
 */
using System;
using Autofac;
using Autofac.Core;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace QBPOSShell.ViewModel
{
    public class CardPaymentVM : ViewModelDlgBase
    {
        /// <summary>
        /// Derived classes pass this as the first argument of every REPLCommand they send.
        /// </summary>
        protected string InputState;
        /// <summary>
        /// Stays null when the dialog is not for EFT service, so every use in derived classes
        /// checks for null first.
        /// </summary>
        protected DispatcherTimer Timer;

        private bool _cardAuthorizing;
        private bool _authorizeFailed;
        private bool _navigateDisabled;

        public IComponentContext Context { get; private set; }
        public POSService Service { get; private set; }
        public Preferences Preferences { get; private set; }
        public TenderInfoType TenderType { get; private set; }

        public CardPaymentVM(IComponentContext context, string inputState, TenderInfoType tenderType, bool isEftService)
        {
            Context = context;
            Service = context.Resolve<POSService>();
            TenderType = tenderType;
            InputState = inputState;
            IsEFTService = isEftService;
            Preferences = Context.Resolve<Preferences>();

            // Derived dialogs read this to choose the pin pad mode over plain swipe.
            PinPadExists = Preferences.Hardware.IsPinPadModelWithSwipe;

            if (isEftService)
            {
                CreateCardNumberTimer();
            }

            // initialize flags
            IsCardAuthorizing = false;
            // These setters also make WPF re-query command state. The IsCardAuthorizing assignment
            // just above only works before CardProcessStatus exists because its setter touches
            // CardProcessStatus only for true.
            NavigateDisabled = false;
            AuthorizeFailed = false;

            // Initialize card process status
            CardProcessStatus = new EFTCardProcessStatus(context.Resolve<POSCommands>(), Service);

            Reactive = new ReactiveVM(this.GetType().ToString());


            // The subscription is registered with this view model's disposer, and every event
            // string goes to HandleEvent.
            Service.EventSub.Subscribe(HandleEvent).AddToDisposer(this);
        }

        public bool ShowPracticeModeIndicator
        {
            // True only when the license is in practice mode and the dialog uses EFT service.
            get { return Preferences.License.Practice && IsEFTService; }
        }


        protected void CreateCardNumberTimer()
        {
            // Any earlier timer is stopped and dropped so a repeated call never leaves an old one
            // running.
            if (Timer != null)
            {
                Timer.Stop();
                Timer = null;
            }
            // This DispatcherTimer constructor starts the timer at once, hence the Stop
            // afterwards. The callback stops the timer before processing, so each Start yields one
            // call 300 ms later, and restarting it during typing pushes that call back.
            Timer = new DispatcherTimer(TimeSpan.FromMilliseconds(300),
                                                     DispatcherPriority.Normal,
                                                     delegate
                                                     {
                                                         Timer.Stop();
                                                         ProcessCardSwipeOnTimer();
                                                     }, Dispatcher.CurrentDispatcher);
            Timer.Stop();
        }

        public ReactiveVM Reactive
        {
            get;
            private set;
        }

        private void HandleEvent(string info)
        {
            if (!info.StartsWith("SYS:TRACKDATA"))
            {
                return;
            }
            // Only the text after the prefix is passed on, so an event that is exactly the prefix
            // passes an empty string.
            string track = info.Substring("SYS:TRACKDATA".Length);
            SetTrackDataFromCore(track);
        }

        /// <summary>
        /// Hook for track data pushed by the service; it does nothing unless overridden.
        /// </summary>
        protected virtual void SetTrackDataFromCore(string tracks)
        {
        }

        /// <summary>
        /// Hook run once when the card number timer fires; it does nothing unless overridden.
        /// </summary>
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
                // Starting authorization marks the tender command pending and resets
                // AuthorizeFailed, which in turn runs DoOnAuthorizeFailed.
                if (value)
                {
                    CardProcessStatus.TenderCommandStatus = CommandStatus.Pending;
                    AuthorizeFailed = false;
                }
                // Lets buttons bound to commands re-evaluate CanExecute, since their checks read
                // this flag.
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
                // No change notification is raised here, and the hook runs on every assignment,
                // including assignments of false and of an unchanged value.
                _authorizeFailed = value;
                DoOnAuthorizeFailed();
            }
        }

        protected virtual void DoOnAuthorizeFailed()
        {
        }

        public bool NavigateDisabled
        {
            get
            {
                return _navigateDisabled;
            }
            set
            {
                // While true, cancel, remove and authorize are refused. The requery below updates
                // their buttons.
                _navigateDisabled = value;
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                RaisePropertyChanged("NavigateDisabled");
            }
        }

        public EFTCardProcessStatus CardProcessStatus { get; set; }
    }
}
