/*
 * Runs a multi-page setup wizard for the point-of-sale shell: it loads store, tax, merchant,
 * gift-card and hardware settings from the resolved Preferences and a key-value store into
 * bindable properties, lets the user edit them, and on OK writes only the changed values back.
 * Cloud sign-in and sign-out and gift-card activation run through overlay view models, the
 * Messenger bus and the RealmFlow and SessionFlow objects. Derived properties such as the
 * visibility flags are refreshed by explicit RaisePropertyChanged calls wherever their inputs
 * change. Saving builds one preferences command for the POS service, then sends a save and a close
 * to the setup session named by replState; Cancel only closes it. Several setters have side
 * effects such as sign-out, login prompts and confirmation popups, so whether code assigns a
 * backing field or its property matters throughout.
 */
#pragma warning disable 0168, 1591, 1571

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using ZenvoVel.Logging;
using QBPOSShell.CloudSync;
using QBPOSShell.CloudSync.Authentication;
using QBPOSShell.Utils;
using Autofac;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Intuit.LORVIVIO.WebStorage;
using System.ComponentModel;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Diagnostics;
using System.Security;
using ObservableHelper = Intuit.LORVIVIO.Common.ObservableHelper;
using ApplicationActionFlag = Intuit.LORVIVIO.QBPOSInterop.ApplicationActions;

namespace QBPOSShell.ViewModel
{
    class SetupInterviewVM : ViewModelDlgBase
    {
        /// <summary>
        /// Highest zero-based wizard page index, so the wizard has seven pages, 0 through 6;
        /// CanExecuteGoNext compares against it.
        /// </summary>
        private const int CiMaxPage = 6;
        /// <summary>
        /// Persistent key-value store holding state that is not in Preferences, such as
        /// "ConnectedToGift" ("true" or empty), "GiftAccountNumber", "IsUpgraded",
        /// "CloudCompanyName" and "MerchantAccountNumber".
        /// </summary>
        readonly KeyValueStorage _kvs;
        /// <summary>
        /// Set when turning on gift cards sends the user to a login screen;
        /// DlgOverlayViewModelChanged reads it to re-check the cloud connection once the overlay
        /// empties, then clears it.
        /// </summary>
        private bool _tryingConnectGiftCard;
        readonly Intuit.LORVIVIO.QBPOSInterop.POSService _posService;
        /// <summary>
        /// Identifier of the engine-side setup session; every REPLCommand sent by OKExecute and
        /// CloseSetup is addressed to it.
        /// </summary>
        readonly string _replState;
        readonly POSRest _posRest;
        private readonly IComponentContext _context;

        #region Logger
        static Logger _logger = new Logger("GiftCardSetupInterview");
        #endregion

        #region vars
        private bool _isPaymentPrefsOpen;

        private string _giftButtonContent;
        /// <summary>
        /// Lets the gift number entry be hidden during and after activation independently of
        /// IsConnectedToGift; GiftNumberVisibility shows the entry only if this is true and no gift
        /// account is connected.
        /// </summary>
        private bool _isgiftNumberVisible = true;
        private bool _isActivatingGiftNumber;
        private bool _isUpgraded;
        private int _currentSelectedPage;
        private string _storeName;
        private string _storeAddr1;
        private string _storeAddr2;
        private string _storeMisc1;
        private string _storeMisc2;
        private string _storeMisc3;
        private string _receiptComments;
        private bool _collectTax;
        private bool _collectNoTax;
        private double _taxPercent;
        private string _taxAgency;
        private bool _practiceMode;
        private bool _useMasInPractice;
        private bool _merchantAccountInUse;
        private bool _merchantAccountNotInUse;
        private string _merchantNumber;
        private bool _isConnectedToGift;
        private string _giftAccountNumber;
        private bool _attachedToCloud;
        private bool _useGiftCards;

        private bool _printOnApproval;
        private bool _collectTips;
        private bool _acceptDebit;
        private bool _cashBackEnabled;
        private int _maxCashBack;
        private bool _requireCardVerification;
        private bool _requireAddressVerification;
        #endregion

        #region Command Handlers
        /// <summary>
        /// Preferences are resolved once in the constructor and used both as the starting values
        /// and as the baseline that OKExecute compares against to find changes.
        /// </summary>
        public Intuit.LORVIVIO.QBPOSInterop.Preferences Preferences { get; private set; }
        /// <summary>
        /// Text of the XML element returned by the POS service for "IPD/91", used as a target for
        /// Process.Start; stays null if the query or parsing fails.
        /// </summary>
        public string MASIPD { get; set; }

        public string GiftIPD { get; set; }

        public string SignUpIPD { get; set; }

        public bool EcommerceEOL { get; set; }
        public DelegatingCommand LoginCommand { get; private set; }
        public DelegatingCommand LogOutCommand { get; private set; }
        public DelegatingCommand ActivateGiftAccountCommand { get; private set; }
        public DelegatingCommand CreateUserIDCommand { get; private set; }
        public DelegatingCommand OpenPaymentPrefsCommand { get; private set; }
        public DelegatingCommand ManageAccountCommand { get; private set; }
        public DelegatingCommand ManageGiftCardCommand { get; private set; }
        #endregion

        #region Public Properties

        public bool IsPaymentPrefsOpen
        {
            get { return _isPaymentPrefsOpen; }
            set
            {
                _isPaymentPrefsOpen = value;
                RaisePropertyChanged("IsPaymentPrefsOpen");
            }
        }

        public string GiftButtonContent
        {
            get { return _giftButtonContent; }
            set
            {
                _giftButtonContent = value;
                RaisePropertyChanged("GiftButtonContent");

            }
        }

        public SetupInterviewEcommerceVM EcommerceVM { get; private set; }
        #endregion
        /// <summary>
        /// Resolves its services from the Autofac context, wires every command to its handlers,
        /// loads the current settings, fetches three link strings from the POS service and
        /// subscribes to cloud and gift-card messages.
        /// </summary>
        public SetupInterviewVM(IComponentContext context,string replState)
        {
            _context = context;
            _kvs = _context.Resolve<KeyValueStorage>();
            _posService = context.Resolve<Intuit.LORVIVIO.QBPOSInterop.POSService>();
            _replState = replState;
            Preferences = _context.Resolve<Intuit.LORVIVIO.QBPOSInterop.Preferences>();
            _posRest = _context.Resolve<POSRest>();

            // The gift button starts as "Activate"; it switches to "Activated" only after
            // GiftAccountActivate finds a subscribed account, and failure paths set it back.
            GiftButtonContent = "Activate";
            EcommerceVM = new SetupInterviewEcommerceVM(_context);
            GoPrevious = new DelegatingCommand
            {
                ExecuteRequested = ExecuteGoPrevious,
                CanExecuteRequested = CanExecuteGoPrevious,
            };
            GoNext = new DelegatingCommand
            {
                ExecuteRequested = ExecuteGoNext,
                CanExecuteRequested = CanExecuteGoNext,
            };

            GoMASIPD = new DelegatingCommand
            {
                ExecuteRequested = ExecuteGoMASIPD

            };
            GoSignUpIPD = new DelegatingCommand()
            {
                ExecuteRequested = ExecuteGoSignUpIPD
            };
            
            LoginCommand = new DelegatingCommand
            {
                ExecuteRequested = DoLogin,
                CanExecuteRequested = CanLogin,
            };
            LogOutCommand = new DelegatingCommand
            {
                ExecuteRequested = DoLogout
            };
            ActivateGiftAccountCommand = new DelegatingCommand
            {
                ExecuteRequested = DoActivateGiftAccount,
                CanExecuteRequested = CanActivateGiftAccount
            };
            CreateUserIDCommand = new DelegatingCommand
            {
                ExecuteRequested = DoCreateUserID,
                CanExecuteRequested = CanCreateUserID
            };
            OpenPaymentPrefsCommand = new DelegatingCommand
            {
                ExecuteRequested = DoOpenPaymentPrefs
            };
            ManageAccountCommand = new DelegatingCommand()
            {
                ExecuteRequested = DoManageAccount
            };
            ManageGiftCardCommand = new DelegatingCommand()
            {
                ExecuteRequested = DoManageGiftCard
            };
             
            //Hardware
            CardProcessStatus = new EFTCardProcessStatus{CanShowHideLabel = true, IgnoreStatusColor = true};
            CardProcessStatus.PropertyChanged += CardProcessStatusPropertyChanged;
            CallHardwareSetupWizard = new DelegatingCommand
            {
                ExecuteRequested = ExecuteCallHardwareSetupWizard
            };
            // HardwareList is created here because ReadHardwareFromPrefs clears and refills it and
            // would fail on a null collection.
            HardwareList = new ObservableCollection<HardwareItem>();

            // Company data is read before the IPD queries, so the merchant and gift state used by
            // the visibility properties is already set when bindings first evaluate.
            ReadCompanyDataFromPrefs();
            ReadHardwareFromPrefs();
            // Each link is queried and parsed on its own, so a bad response for one leaves only
            // that property null; the outer catch also swallows a failure of RESTQuery itself,
            // which skips the links after it.
            try
            {
                var _MASIPD = _posService.RESTQuery("IPD/91");

                try
                {
                    // The response is parsed as one XML element whose text content
                    // (XElement.Value) is the link string itself.
                    var doc = XElement.Parse(_MASIPD);
                    MASIPD = doc.Value;
                }
                catch(Exception)
                {

                }

                var _GiftIPD = _posService.RESTQuery("IPD/28");

                try
                {
                    var doc = XElement.Parse(_GiftIPD);
                    GiftIPD = doc.Value;
                }
                catch (Exception)
                {

                }

                var _SignUpIPD = _posService.RESTQuery("IPD/101");

                try
                {
                    var doc = XElement.Parse(_SignUpIPD);
                    SignUpIPD = doc.Value;
                }
                catch (Exception)
                {

                }
            }
            catch { }

            // AddToDisposer ties both subscriptions to this view model's lifetime, so messages
            // stop reaching it once it is disposed.
            ObservableHelper.AddToDisposer(Messenger.WhenMessage<CloudRealmInvalidatedMessage>().Subscribe(ConnectedtoCloud), this);
            // GiftAccountActivate sends GiftCardStatusInvalidatedMessage after a successful
            // activation, so this subscription is also how this view model marks itself as
            // connected to gift cards.
            ObservableHelper.AddToDisposer(Messenger.WhenMessage<GiftCardStatusInvalidatedMessage>().Subscribe(
                msg => ConnectedtoGiftCards()
            ), this);
            // Needed to finish the gift-card login round trip: the handler checks the cloud
            // connection again once the dialog overlay's view model goes back to null.
            _context.Resolve<ShellVM>().DlgOverlay.ViewModelChanged += DlgOverlayViewModelChanged;
        }

        /// <summary>
        /// Opens the sign-up link with the shell's default handler; any failure, including a null
        /// or empty SignUpIPD, is swallowed so the wizard stays open.
        /// </summary>
        private void ExecuteGoSignUpIPD(object obj)
        {
            try
            {
                Process.Start(SignUpIPD);
            }
            catch (Exception)
            {

            }
        }

        private void DoManageGiftCard(object obj)
        {
            try
            {
                Process.Start(GiftIPD);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Unlike the other link handlers, this one checks for an empty link first and has no
        /// try/catch, so any other failure from Process.Start reaches the caller.
        /// </summary>
        private void DoManageAccount( object obj)
        {
            if (string.IsNullOrEmpty(MASIPD)) return;
            Process.Start(MASIPD);
        }
        /// <summary>
        /// Acts only when a gift-card login is pending and the overlay has just been cleared; in
        /// any other case the handler returns at once.
        /// </summary>
        private void DlgOverlayViewModelChanged(object sender, EventArgs e)
        {
            if (!_tryingConnectGiftCard || _context.Resolve<ShellVM>().DlgOverlay.ViewModel != null) return;
            Action action = new Action(CheckGiftConnection);
            // The check is queued at SystemIdle priority so it runs after the dispatcher has
            // finished its pending work for the closed overlay, not inside this event.
            Dispatcher.CurrentDispatcher.BeginInvoke(action, DispatcherPriority.SystemIdle);
            _tryingConnectGiftCard = false;
        }

        /// <summary>
        /// Marks the wizard as attached to the cloud and using gift cards only if the RealmFlow
        /// reports a valid session after the login overlay has closed; otherwise nothing changes.
        /// </summary>
        private void CheckGiftConnection()
        {
            var flow = _context.Resolve<RealmFlow>();
            if (!flow.IsValid()) return;
            AttachedToCloud = true;
            // Assigns the field and not the UseGiftCards property, whose setter could open the
            // login prompt again or show the cancel popup.
            _useGiftCards = true;
            RaisePropertyChanged("IsConnectedToCloud");
            RaisePropertyChanged("UseGiftCards");
            RaisePropertyChanged("GiftNumberVisibility");
        }

        public bool IsActivatingGiftNumber
        {
            get { return _isActivatingGiftNumber; }
            set
            {
                _isActivatingGiftNumber = value;
                RaisePropertyChanged("IsActivatingGiftNumber");
            }
        }

        private void DoOpenPaymentPrefs(object obj)
        {
            IsPaymentPrefsOpen = true;
        }

        /// <summary>
        /// Both link visibilities depend on IsUpgrader and IsConnectedToCloud, neither of which
        /// raises its own change notification, so every change to their inputs calls this.
        /// </summary>
        private void InvalidateIPD()
        {
            RaisePropertyChanged("IsConnectIPDVisible");
            RaisePropertyChanged("IsUpgradeIPDVisible");
        }
        /// <summary>
        /// Handles CloudRealmInvalidatedMessage by recording the upgrade flag from the message,
        /// marking the wizard as attached and refreshing every property that depends on the cloud
        /// session.
        /// </summary>
        private void ConnectedtoCloud(CloudRealmInvalidatedMessage msg)
        {
            IsUpgraded = msg.IsUpgraded;
            AttachedToCloud = true;
            RaisePropertyChanged("CloudCompanyName");
            RaisePropertyChanged("IsConnectedToCloud");
            RaisePropertyChanged("GiftNumberVisibility");
            RaisePropertyChanged("MerchantAccountNumber");
            RaisePropertyChanged("AttachedToCloud");
            InvalidateIPD();
            // Clears the dialog overlay once the cloud state has changed, closing whatever sign-in
            // or warning view was showing.
            _context.Resolve<ShellVM>().DlgOverlay.ClearViewModel();
        }

        /// <summary>
        /// Starts the activation and hides the number entry and shows the busy state right away;
        /// GiftAccountActivate or GiftActivationError later restores or finalizes that state.
        /// </summary>
        private void DoActivateGiftAccount(object obj)
        {
            GiftCardActivation.ActivateGift(_context).Subscribe(x => GiftAccountActivate(x), GiftActivationError);
            _isgiftNumberVisible = false;
            RaisePropertyChanged("GiftNumberVisibility");
            IsActivatingGiftNumber = true;
        }

        /// <summary>
        /// Asks for confirmation before gift cards are turned off while an account is connected;
        /// the answer goes to CancelGiftCardtoken.
        /// </summary>
        private void ShowPopup()
        {
            var dialogMessage = "Are you sure? By selecting " + '"' + "No" + '"' + ", gift card transactions will no longer work. If you want to make changes to your gift card service, please call (800) 555-0101 x2";
            _context.Resolve<IMessageBox>().ShowMessageAsync(dialogMessage, true, "Yes", "No").Subscribe(y => CancelGiftCardtoken(y));
        }
        /// <summary>
        /// On OK, disconnects the gift account and clears it both on screen and in the key-value
        /// store; on any other answer it sets UseGiftCards back to true, which undoes the unchecked
        /// box.
        /// </summary>
        private void CancelGiftCardtoken(MessageBoxResult result)
        {
            if (result == MessageBoxResult.OK)
            {
                IsConnectedToGift = false;
                _isgiftNumberVisible = true;
                GiftButtonContent = "Activate";
                GiftAccountNumber = "";
                _kvs["ConnectedToGift"] = "";
                _kvs["GiftAccountNumber"] = GiftAccountNumber;
            }
            else
            {
                UseGiftCards = true;
            }
        }
        /// <summary>
        /// Chooses the message by text: an exception message containing "timed out" gets the
        /// "taking longer" text and anything else gets the generic one, and both are logged with
        /// the stack trace.
        /// </summary>
        private void GiftActivationError(Exception exception)
        {
            if (exception.Message.Contains("timed out"))
            {
                HandleGiftCardActivationFailure("Activation is taking longer than expected. Please try again later.");

            }
            else
            {
                HandleGiftCardActivationFailure("Something happened and we can’t activate your gift card service right now. Please try again later.");
            }
            _logger.Error(@"Gift Card Activation error - " + exception.Message + "  Stack trace -  " + exception.StackTrace);
        }

        /// <summary>
        /// Shared failure path: shows the message, restores the number entry, clears the persisted
        /// connected flag and turns gift cards off so the user can try again.
        /// </summary>
        private void HandleGiftCardActivationFailure(string errorMessage)
        {
            _context.Resolve<ShellVM>().DlgOverlay.ShowMessage(errorMessage);
            _isgiftNumberVisible = true;
            RaisePropertyChanged("GiftNumberVisibility");
            _kvs["ConnectedToGift"] = "";
            IsActivatingGiftNumber = false;
            // Set through the property; IsConnectedToGift is still whatever it was before this
            // call, so if it is true the setter shows the cancel confirmation popup.
            UseGiftCards = false;
            IsConnectedToGift = false;
            GiftButtonContent = "Activate";
        }

        /// <summary>
        /// Interprets the activation result: a non-OK HTTP status is a generic failure, and for an
        /// OK status the activation code decides between success and one of two account-specific
        /// failures.
        /// </summary>
        private void GiftAccountActivate(GiftCardActivationStatus giftCardStatus)
        {
            try
            {
                if (giftCardStatus.httpStatusCode == System.Net.HttpStatusCode.OK)
                {
                    switch (giftCardStatus.giftCardActivationStatusCode)
                    {
                        case GiftCardActivationStatusCode.SubscribedGiftCardAccountFound:
                            // This message comes back through the constructor's subscription and
                            // sets IsConnectedToGift and AttachedToCloud to true.
                            Messenger.SendMessage(new GiftCardStatusInvalidatedMessage());
                            _isgiftNumberVisible = false;
                            RaisePropertyChanged("GiftNumberVisibility");
                            IsActivatingGiftNumber = false;
                            // The store id is written to the key-value store first and then read
                            // back into GiftAccountNumber, so the displayed number and the
                            // persisted one match.
                            _kvs["GiftAccountNumber"] = giftCardStatus.giftStoreId;
                            _kvs["ConnectedToGift"] = "true";
                            GiftAccountNumber = _kvs["GiftAccountNumber"];
                            GiftButtonContent = "Activated";
                            break;
                        case GiftCardActivationStatusCode.AllGiftCardAccountsCancelled:
                            HandleGiftCardActivationFailure("Please check your merchant account number and try again. Questions? Please call (800) 555-0102");
                            break;
                        case GiftCardActivationStatusCode.NoGiftCardAccounts:
                            HandleGiftCardActivationFailure("Please check your account number and try again. If this is a new account, please allow up to 48 hours for the account to be ready. Questions? Give us a call (800) 555-0103");
                            break;
                    }
                }
                else
                {
                    HandleGiftCardActivationFailure("Something happened and we can’t activate your gift card service right now. Please try again later.");
                }
            }
            catch (Exception e)
            {

                _logger.Error(@"Gift Card Activation error - " + e.Message + "  Stack trace -  " + e.StackTrace);
                _context.Resolve<ShellVM>().DlgOverlay.ShowMessage("Something happened and we can’t activate your gift card service right now. Please try again later.");
            }
        }

        /// <summary>
        /// Activation is enabled only while the gift-card option is on.
        /// </summary>
        private bool CanActivateGiftAccount(object arg)
        {
            return UseGiftCards;
        }

        private void ConnectedtoGiftCards()
        {
            IsConnectedToGift = true;
            AttachedToCloud = true;
        }

        private bool CanCreateUserID(object arg)
        {
            return AttachedToCloud;
        }

        /// <summary>
        /// A "gift" parameter, matched case-sensitively here, also requires the gift-card option to
        /// be on; any other parameter only needs the wizard to be attached to the cloud.
        /// </summary>
        private bool CanLogin(object arg)
        {
            if (arg as string == "gift")
                return AttachedToCloud && UseGiftCards;
            return AttachedToCloud;
        }
        /// <summary>
        /// True only when the application state shows sync services in progress and its action
        /// flags include VoiceAuth; sign-out paths then show UnauthorizedExistVM instead of signing
        /// out directly.
        /// </summary>
        private bool IsVoiceAuthExist()
        {
            var appState = Intuit.LORVIVIO.QBPOSInterop.ApplicationState.ReadApplicationState(_posService);
            return appState.StateType == ApplicationStateType.SyncServicesInProgress
                && (appState.Actions & ApplicationActionFlag.VoiceAuth) != 0;

        }
                
        /// <summary>
        /// Full sign-out: ends the REST session, records the action, invalidates both the realm and
        /// the session flows and tells other listeners that the cloud and payments state changed.
        /// </summary>
        private async void MakeLoggedOut()
        {
            await _posRest.SignOut();
            _context.Resolve<ShellVM>().RecordPaymentsSignOutAction();
            //We invalidate the flowId here, events outside of signout need not invalidate this flow
            (_context.Resolve<RealmFlow>()).Invalidate();
            (_context.Resolve<SessionFlow>()).Invalidate();
            IsConnectedToGift = false;
            RaisePropertyChanged("IsConnectedToCloud");
            RaisePropertyChanged("GiftNumberVisibility");
            UseGiftCards = false;
            InvalidateIPD();
            Messenger.SendMessage(new CloudRealmInvalidatedMessage(false, false));
            Messenger.SendMessage(new PaymentsMessage());
            // Called with false after sign-out; the scheduler's behaviour for this argument is
            // defined in CloudSyncWidget.
            _context.Resolve<ShellVM>().CloudSyncWidget.StartMTLScheduler(false);
        }

        /// <summary>
        /// Sign-out variant used when the user chose to disconnect: unlike MakeLoggedOut it clears
        /// the attached flag and does not invalidate the realm or session flows.
        /// </summary>
        private async void MakeDisconnected()
        {
            await _posRest.SignOut();
            _context.Resolve<ShellVM>().RecordPaymentsSignOutAction();
            IsConnectedToGift = false;
            RaisePropertyChanged("IsConnectedToCloud");
            // Assigns the field directly, because the AttachedToCloud setter would run its own
            // sign-out and voice-auth check a second time.
            _attachedToCloud = false;
            RaisePropertyChanged("AttachedToCloud");
            UseGiftCards = false;
            InvalidateIPD();
            Messenger.SendMessage(new CloudRealmInvalidatedMessage(false, false));
            Messenger.SendMessage(new PaymentsMessage());
        }

        /// <summary>
        /// A "gift" parameter only drops the gift connection. Any other parameter signs out of the
        /// cloud, first showing the voice-auth warning if an authorization is pending, or else
        /// asking for confirmation.
        /// </summary>
        private void DoLogout(object obj)
        {
            var str = obj as string;
            if (str != null && str == "gift")
            {
                IsConnectedToGift = false;
            }
            else
            {
                if (IsVoiceAuthExist())
                {
                    LaunchUnauthorizedWarning(false);
                }
                else
                {
                    var dialogMessage = "If you sign out, you won't be able to process credit or debit card payments on any workstation.<LineBreak/><LineBreak/> Do you want to sign out anyway?";
                    _context.Resolve<IMessageBox>().ShowMessageAsync(dialogMessage, true, "Yes", "No")
                                                     .Where(y => y == MessageBoxResult.OK)
                                                     .Subscribe(_ => Task.Run(() => MakeLoggedOut()));
                }
            }
        }

        /// <summary>
        /// Shows UnauthorizedExistVM in the dialog overlay; its approval result comes back through
        /// WhenApproved to DisconnectApproved.
        /// </summary>
        private void LaunchUnauthorizedWarning(bool disableServise)
        {
            var unauthorizedExistVM = new UnauthorizedExistVM(_posService, disableServise);
            unauthorizedExistVM.WhenApproved.Subscribe(DisconnectApproved);

            _context.Resolve<ShellVM>().DlgOverlay.ShowViewModel(@"", unauthorizedExistVM);

        }

        /// <summary>
        /// Item1 says whether the user approved. If so, Item2 picks a full disconnect
        /// (MakeDisconnected) or a plain sign-out (MakeLoggedOut); without approval nothing
        /// happens.
        /// </summary>
        private void DisconnectApproved(Tuple<bool, bool> tuple)
        {
            if (!tuple.Item1) return;

            if (tuple.Item2)
                MakeDisconnected();
            else MakeLoggedOut();
        }
        #region ConnectIPD
        /// <summary>
        /// Changing the upgrade flag also changes IsUpgrader and both link visibilities, so all of
        /// them are notified here.
        /// </summary>
        public bool IsUpgraded
        {
            get
            {
                return _isUpgraded;
            }
            set
            {
                _isUpgraded = value;
                RaisePropertyChanged("IsUpgraded");
                RaisePropertyChanged("IsUpgrader");
                InvalidateIPD();
            }
        }

        /// <summary>
        /// Visible only when the user is not an upgrade candidate and not connected to the cloud;
        /// together with IsUpgradeIPDVisible, at most one of the two links is shown.
        /// </summary>
        public Visibility IsConnectIPDVisible
        {
            get
            {

                if (IsUpgrader || IsConnectedToCloud)
                    return Visibility.Collapsed;

                return Visibility.Visible;

            }
        }

        /// <summary>
        /// Visible only for an upgrade candidate who is not connected to the cloud. For example,
        /// non-practice, merchant number "123", not upgraded and not connected shows this link and
        /// hides the connect link.
        /// </summary>
        public Visibility IsUpgradeIPDVisible
        {
            get
            {

                if (!IsUpgrader || IsConnectedToCloud)
                    return Visibility.Collapsed;

                return Visibility.Visible;

            }
        }

        /// <summary>
        /// An upgrade candidate is a licensed (non-practice) store that has a merchant number and
        /// is not yet upgraded; it is recomputed on each read.
        /// </summary>
        public bool IsUpgrader
        {
            get
            {
                return Preferences.License.Practice == false
                        && string.IsNullOrEmpty(Preferences.Merchant.MerchantNumber) == false
                        && this.IsUpgraded == false;
            }
        }

        /// <summary>
        /// Read from the key-value store on each access, so the value is current whenever the cloud
        /// handlers raise its change notification.
        /// </summary>
        public string CloudCompanyName
        {
            get
            {
                return _kvs["CloudCompanyName"];

            }
        }
        public string MerchantAccountNumber
        {
            get
            {
                return _kvs["MerchantAccountNumber"];

            }
        }
        #endregion

        /// <summary>
        /// Shows the login flow in the top overlay; a "gift" parameter, compared
        /// case-insensitively, marks the login view as a gift-service login when the first content
        /// is a login screen.
        /// </summary>
        void DoLogin(object obj)
        {
            var authVM = new AuthVM(_context, true, false, "Login_From_Setup_Interview");

            var str = obj as string;
            if (str != null && str.Equals(@"gift", StringComparison.OrdinalIgnoreCase))
            {
                var loginVM = authVM.CurrentContent as AuthLoginVM;
                if (loginVM != null)
                {
                    loginVM.IsGiftService = true;
                }
            }
            _context.Resolve<ShellVM>().TopOverlay.ShowViewModel(@"", authVM);
        }

        /// <summary>
        /// Shows the auth overlay first, then switches it straight to account creation.
        /// </summary>
        void DoCreateUserID(object obj)
        {
            var authVM = new AuthVM(_context, true, false, "Login_From_Setup_Interview");
            _context.Resolve<ShellVM>().TopOverlay.ShowViewModel(@"", authVM);
            authVM.CreateAccount();
        }
        /// <summary>
        /// The number entry is collapsed once an account is connected or while activation has
        /// hidden it; for example IsConnectedToGift false with _isgiftNumberVisible true shows it.
        /// </summary>
        public Visibility GiftNumberVisibility
        {
            get
            {

                if (IsConnectedToGift || (_isgiftNumberVisible == false))
                    return Visibility.Collapsed;

                return Visibility.Visible;

            }


        }

        #region wizard page
        /// <summary>
        /// The link is offered only when no merchant account is in use and the link text was
        /// fetched.
        /// </summary>
        public bool IsMASIPDVisible
        {
            get
            {
                return MerchantAccountNotInUse && !string.IsNullOrEmpty(MASIPD);
            }
        }

        private void ExecuteGoMASIPD(object obj)
        {
            try
            {
                Process.Start(MASIPD);
            }
            catch { }
        }
        public DelegatingCommand GoPrevious { get; private set; }
        public DelegatingCommand GoNext { get; private set; }
        public DelegatingCommand GoMASIPD { get;private set; }

        public DelegatingCommand GoSignUpIPD { get; private set; }

        /// <summary>
        /// Zero-based index of the wizard page; the GoNext and GoPrevious checks keep it between 0
        /// and CiMaxPage.
        /// </summary>
        public int CurrentSelectedPage
        {
            get { return _currentSelectedPage; }
            set
            {
                _currentSelectedPage = value;
                RaisePropertyChanged("CurrentSelectedPage");
            }
        }
        /// <summary>
        /// For example, at page 5 Next is enabled and moves to page 6, where this returns false.
        /// </summary>
        private bool CanExecuteGoNext(object arg)
        {
            return CurrentSelectedPage < CiMaxPage;
        }
        private void ExecuteGoNext(object obj)
        {
            ++CurrentSelectedPage;
        }
        private bool CanExecuteGoPrevious(object arg)
        {
            return CurrentSelectedPage > 0;
        }
        private void ExecuteGoPrevious(object obj)
        {
            --CurrentSelectedPage;
        }
        #region read init data from preferences
        /// <summary>
        /// Copies the saved settings into the bindable properties that OKExecute later compares
        /// against Preferences to find changes.
        /// </summary>
        private void ReadCompanyDataFromPrefs()
        {
            StoreInfo storeInfo = this.Preferences.Stores.CurrentStore;
            if (storeInfo != null)
            {
                StoreName = storeInfo.Name;
                StoreAddr1 = storeInfo.Street;
                StoreAddr2 = storeInfo.CityStateZip;
                StoreMisc1 = storeInfo.Misc1;
                StoreMisc2 = storeInfo.Misc2;
                StoreMisc3 = storeInfo.Misc3;
            }
            ReceiptComments = this.Preferences.Sales.ReceiptCustMessage;
            CollectTax = this.Preferences.Taxes.CollectTax;
            // Both radio properties are set explicitly, because each setter only writes its own
            // field.
            CollectNoTax = !CollectTax;
            TaxPercent = this.Preferences.Taxes.DefaultTaxPercent;
            TaxAgency = this.Preferences.Taxes.DefaultTaxAgency;
            PracticeMode = this.Preferences.License.Practice;
            MerchantAccountInUse = this.Preferences.Merchant.MASEnabled;
            MerchantAccountNotInUse = !MerchantAccountInUse;
            _useMasInPractice = PracticeMode &&
                                !string.IsNullOrEmpty(this.Preferences.Merchant.MerchantNumber);
            MerchantNumber = Preferences.Merchant.MerchantNumber;

            // The backing field starts false, so this assignment never runs the setter's sign-out
            // branch; setting false here calls UseGiftCards = false, and IsConnectedToGift is
            // still false at that point, so no popup appears.
            AttachedToCloud = this.Preferences.Merchant.AttachedToCloud;
            if (AttachedToCloud)
            {
                // Assigns the field instead of UseGiftCards, because the setter would open a login
                // prompt if the cloud session is not yet valid.
                _useGiftCards = this.Preferences.Merchant.UseGiftCards;
            }
            IsUpgraded = _kvs["IsUpgraded"] == "true";
            IsConnectedToGift = _kvs["ConnectedToGift"] == "true";
            String giftAccountNumber = _kvs["GiftAccountNumber"];
            // When the key-value store has no gift number, the merchant preference is used and
            // stored; if that is empty too, the GiftAccountNumber setter turns gift cards off and
            // clears the connection.
            if (string.IsNullOrEmpty(giftAccountNumber) == true)
            {
                giftAccountNumber = this.Preferences.Merchant.GCMerchantNumber;
                _kvs["GiftAccountNumber"] = giftAccountNumber;
            }
            GiftAccountNumber = giftAccountNumber;
            PrintOnApproval = this.Preferences.Merchant.PrintOnApproval;
            CollectTips = this.Preferences.Sales.CollectTips;
            AcceptDebit = Preferences.Merchant.AcceptDebit;
            CashBackEnabled = Preferences.Merchant.AllowCashBack;
            MaxCashBack = Preferences.Merchant.MaxATMCashBack;
            RequireCardVerification = Preferences.Merchant.RequireCardVerification;
            RequireAddressVerification = Preferences.Merchant.RequireAddressVerification;
        }
        
        #endregion
        #region Properties
        public string StoreName
        {
            get { return _storeName; }
            set
            {
                _storeName = value;
                RaisePropertyChanged("StoreName");
            }
        }
        public string StoreAddr1
        {
            get { return _storeAddr1; }
            set
            {
                _storeAddr1 = value;
                RaisePropertyChanged("StoreAddr1");
            }
        }
        public string StoreAddr2
        {
            get { return _storeAddr2; }
            set
            {
                _storeAddr2 = value;
                RaisePropertyChanged("StoreAddr2");
            }
        }
        public string StoreMisc1
        {
            get { return _storeMisc1; }
            set
            {
                _storeMisc1 = value;
                RaisePropertyChanged("StoreMisc1");
            }
        }
        public string StoreMisc2
        {
            get
            {
                return _storeMisc2;
            }
            set
            {
                _storeMisc2 = value;
                RaisePropertyChanged("StoreMisc2");
            }
        }
        public string StoreMisc3
        {
            get
            {
                return _storeMisc3;
            }
            set
            {
                _storeMisc3 = value;
                RaisePropertyChanged("StoreMisc3");
            }
        }
        public string ReceiptComments
        {
            get { return _receiptComments; }
            set
            {
                _receiptComments = value;
                RaisePropertyChanged("ReceiptComments");
            }
        }
        public bool CollectTax
        {
            get { return _collectTax; }
            set
            {
                _collectTax = value;
                RaisePropertyChanged("CollectTax");
                RaisePropertyChanged("CollectNoTax");
            }
        }
        public bool CollectNoTax
        {
            get { return _collectNoTax; }
            set
            {
                _collectNoTax = value;
                RaisePropertyChanged("CollectNoTax");
                RaisePropertyChanged("CollectTax");
            }
        }
        /// <summary>
        /// The value is rounded to five decimals through "N5" formatting and made positive; for
        /// example -7.1234567 becomes "-7.12346" and then 7.12346.
        /// </summary>
        public double TaxPercent
        {
            get { return _taxPercent; }
            set
            {
                _taxPercent = Math.Abs(Convert.ToDouble(String.Format("{0:N5}", value)));
                RaisePropertyChanged("TaxPercent");
            }
        }
        public string TaxAgency
        {
            get { return _taxAgency; }
            set
            {
                _taxAgency = value;
                RaisePropertyChanged("TaxAgency");
            }
        }
        public bool PracticeMode
        {
            get { return _practiceMode; }
            set
            {
                _practiceMode = value;
                RaisePropertyChanged("PracticeMode");
            }
        }
        /// <summary>
        /// In practice mode, turning this on fills MerchantNumber with a fixed sample number and
        /// turning it off empties it, which also resets CardProcessStatus; outside practice mode
        /// only the flag changes.
        /// </summary>
        public bool UseMasInPractice
        {
            get { return _useMasInPractice; }
            set
            {
                _useMasInPractice = value;
                RaisePropertyChanged("UseMasInPractice");
                if (_practiceMode)
                {
                    MerchantNumber = value ? "022009001234566" : "";
                    RaisePropertyChanged("MerchantNumber");
                }
            }
        }
        /// <summary>
        /// Notifies the paired NotInUse name and IsMASIPDVisible too, since both are shown from
        /// these flags.
        /// </summary>
        public bool MerchantAccountInUse
        {
            get { return _merchantAccountInUse; }
            set
            {
                _merchantAccountInUse = value;
                RaisePropertyChanged("MerchantAccountInUse");
                RaisePropertyChanged("MerchantAccountNotInUse");
                this.RaisePropertyChanged("IsMASIPDVisible");
            }
        }
        public bool MerchantAccountNotInUse
        {
            get { return _merchantAccountNotInUse; }
            set
            {
                _merchantAccountNotInUse = value;
                RaisePropertyChanged("MerchantAccountNotInUse");
                RaisePropertyChanged("MerchantAccountInUse");
                this.RaisePropertyChanged("IsMASIPDVisible");
            }
        }

        /// <summary>
        /// An empty number resets the card status display; InvalidateRequerySuggested makes WPF
        /// re-evaluate the CanExecute checks that may depend on the number.
        /// </summary>
        public string MerchantNumber
        {
            get { return _merchantNumber; }
            set
            {
                _merchantNumber = value;
                if (string.IsNullOrEmpty(value)) CardProcessStatus.Reset();
                RaisePropertyChanged("MerchantNumber");
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public EFTCardProcessStatus CardProcessStatus { get; set; }
        /// <summary>
        /// Passes the card status change on as VerifyStatusVisible, which is derived from it.
        /// </summary>
        private void CardProcessStatusPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CardProcessStatus")
                RaisePropertyChanged("VerifyStatusVisible");
        }

        public bool IsTrialMAS
        {
            get { return Preferences.Merchant.MASStatus == MASStatus.TRIAL; }
        }
        /// <summary>
        /// Keeps only the digits after trimming; for example " 12-34 5" gives "12345".
        /// </summary>
        private string GetCleanMerchantNumber()
        {
            return MerchantNumber.Trim().Where(Char.IsDigit).Aggregate("", (current, ch) => current + ch);
        }

        public bool VerifyStatusVisible
        {
            get { return !string.IsNullOrEmpty(CardProcessStatus.CardProcessStatus); }
        }
        #endregion
        #endregion
        #region OK Implementation
        /// <summary>
        /// Builds one preferences command with attributes only for changed settings, child elements
        /// for changed store, receipt and tax data, and sends it only if anything changed; the
        /// setup session is closed in either case.
        /// </summary>
        public override void OKExecute(object obj)
        {
            bool hasPrefChange = false;
            String storecmd, xCmd;

            storecmd = "Put outputBox/company <Preferences";
            // Gift state is made consistent first: gift cards off means not connected, and not
            // connected turns gift cards off. The second step goes through the setter, but because
            // the connection is already false no popup appears.
            if (this.UseGiftCards == false)
            {
                this._isConnectedToGift = false;
            }
            if (this._isConnectedToGift == false)
            {
                this.UseGiftCards = false;
            }

            if (this.CollectTax != this.Preferences.Taxes.CollectTax)
            {
                // Bools are formatted with their .NET names, so a change gives for example
                // CollectTax="True" added to the opening Preferences tag.
                storecmd = storecmd + String.Format(" {0}=\"{1}\"", "CollectTax", CollectTax);
                hasPrefChange = true;
            }
            if (this.AttachedToCloud != this.Preferences.Merchant.AttachedToCloud)
            {
                storecmd = storecmd + String.Format(" {0}=\"{1}\"", "AttachedToCloud", AttachedToCloud);
                hasPrefChange = true;
            }
            if (this.UseGiftCards != this.Preferences.Merchant.UseGiftCards)
            {
                storecmd = storecmd + String.Format(" {0}=\"{1}\"", "UseGiftCards", UseGiftCards);
                hasPrefChange = true;
            }

            // The gift connection and number live in the key-value store, not in Preferences, so
            // they are always written here whether or not anything else changed.
            _kvs["ConnectedToGift"] = IsConnectedToGift ? "true" : "";
            _kvs["GiftAccountNumber"] = GiftAccountNumber;
            if (this.PrintOnApproval != this.Preferences.Merchant.PrintOnApproval)
            {
                storecmd = storecmd + String.Format(" {0}=\"{1}\"", "PrintOnApproval", PrintOnApproval);
                hasPrefChange = true;
            }
            if (this.CollectTips != this.Preferences.Sales.CollectTips)
            {
                storecmd = storecmd + String.Format(" {0}=\"{1}\"", "CollectTips", CollectTips);
                hasPrefChange = true;
            }
            if (AcceptDebit != Preferences.Merchant.AcceptDebit)
            {
                storecmd = storecmd + string.Format(" {0}=\"{1}\"", "AcceptDebit", AcceptDebit);
                hasPrefChange = true;
            }

            if (CashBackEnabled != Preferences.Merchant.AllowCashBack)
            {
                storecmd = storecmd + String.Format(" {0}=\"{1}\"", "AllowCashBack", CashBackEnabled);
                hasPrefChange = true;
            }
            if (MaxCashBack != Preferences.Merchant.MaxATMCashBack)
            {
                storecmd = storecmd + String.Format(" {0}=\"{1}\"", "MaxATMCashBack", MaxCashBack);
                hasPrefChange = true;
            }
            if (RequireCardVerification != Preferences.Merchant.RequireCardVerification)
            {
                storecmd = storecmd + String.Format(" {0}=\"{1}\"", "ReqCardVerification", RequireCardVerification);
                hasPrefChange = true;
            }
            if (RequireAddressVerification != Preferences.Merchant.RequireAddressVerification)
            {
                // The boolean is stored as an AVS response mode: required verification maps to
                // "avsNeverAccept" and not required maps to "avsPrompt".
                var value = RequireAddressVerification ? "avsNeverAccept" : "avsPrompt";
                storecmd = storecmd + String.Format(" {0}=\"{1}\"", "AVSResponse", value);
                hasPrefChange = true;
            }
            // Closes the opening Preferences tag; everything appended after this is a child
            // element.
            storecmd += ">";

            StoreInfo storeInfo = this.Preferences.Stores.CurrentStore;
            if (storeInfo != null)
            {
                // The store block is added only if at least one store field changed; it always
                // carries the store number and then only the changed, XML-escaped fields.
                if (!String.Equals(StoreName, storeInfo.Name) ||
                    !String.Equals(StoreAddr1, storeInfo.Street) ||
                    !String.Equals(StoreAddr2, storeInfo.CityStateZip) ||
                    !String.Equals(StoreMisc1, storeInfo.Misc1) ||
                    !String.Equals(StoreMisc2, storeInfo.Misc2) ||
                    !String.Equals(StoreMisc3, storeInfo.Misc3))
                {
                    storecmd = storecmd + "<QBStores><QBStore";
                    storecmd = storecmd + String.Format(" {0}=\"{1}\"", "Number", storeInfo.StoreNo);
                    if (!String.Equals(StoreName, storeInfo.Name))
                    {
                        storecmd = storecmd + String.Format(" {0}=\"{1}\"", "Name", SecurityElement.Escape(StoreName));
                    }
                    if (!String.Equals(StoreAddr1, storeInfo.Street))
                    {
                        storecmd = storecmd + String.Format(" {0}=\"{1}\"", "Street", SecurityElement.Escape(StoreAddr1));
                    }
                    if (!String.Equals(StoreAddr2, storeInfo.CityStateZip))
                    {
                        // The second address line is written to the "City" attribute, mirroring
                        // CityStateZip, the field it was read from.
                        storecmd = storecmd + String.Format(" {0}=\"{1}\"", "City", SecurityElement.Escape(StoreAddr2));
                    }
                    if (!String.Equals(StoreMisc1, storeInfo.Misc1))
                    {
                        storecmd = storecmd + String.Format(" {0}=\"{1}\"", "Misc1", SecurityElement.Escape(StoreMisc1));
                    }
                    if (!String.Equals(StoreMisc2, storeInfo.Misc2))
                    {
                        storecmd = storecmd + String.Format(" {0}=\"{1}\"", "Misc2", SecurityElement.Escape(StoreMisc2));
                    }
                    if (!String.Equals(StoreMisc3, storeInfo.Misc3))
                    {
                        storecmd = storecmd + String.Format(" {0}=\"{1}\"", "Misc3", SecurityElement.Escape(StoreMisc3));
                    }
                    storecmd = storecmd + "></QBStore></QBStores>";

                    hasPrefChange = true;
                }
            }
            if (!string.Equals(ReceiptComments, this.Preferences.Sales.ReceiptCustMessage))
            {
                storecmd = storecmd + "<ReceiptCustMsg>";
                if (!String.IsNullOrEmpty(ReceiptComments))
                {
                    // Windows line breaks are reduced to "\n" before splitting, so each line of
                    // the comment box becomes one item passed to DelimitedText with a comma
                    // separator and double-quote quoting.
                    String[] szMsgs = ReceiptComments.Replace("\r\n", "\n").Split('\n');
                    storecmd = storecmd + SecurityElement.Escape(ParseUtils.DelimitedText(szMsgs, ',', '"'));
                }
                // An empty or null message still writes an empty ReceiptCustMsg element.
                storecmd = storecmd + "</ReceiptCustMsg>";
                hasPrefChange = true;
            }

            // The tax element is added if either the percent or the agency differs, and carries
            // only the attributes that changed.
            if (!this.Preferences.Taxes.DefaultTaxPercent.Equals(TaxPercent) ||
                !String.Equals(TaxAgency, this.Preferences.Taxes.DefaultTaxAgency))
            {
                storecmd = storecmd + "<TaxRecords><DefaultTax";
                if (this.Preferences.Taxes.DefaultTaxPercent != TaxPercent)
                {
                    storecmd = storecmd + String.Format(" {0}=\"{1}\"", "Percent", TaxPercent);
                }
                if (!String.Equals(TaxAgency, this.Preferences.Taxes.DefaultTaxAgency))
                {
                    storecmd = storecmd + String.Format(" {0}=\"{1}\"", "Agency", SecurityElement.Escape(TaxAgency));
                }
                storecmd = storecmd + "></DefaultTax></TaxRecords>";
                hasPrefChange = true;
            }
            // For example, if only CollectTips changed, the result is: Put outputBox/company
            // <Preferences CollectTips="True"></Preferences>.
            storecmd = storecmd + "</Preferences>";
            if (hasPrefChange)
            {
                this._posService.SimpleRESTQuery(storecmd, false);
                // The save runs in the setup session, and the session is closed only after the
                // save command completes; CloseSetup is not called if the save never completes.
                this._posService.REPLCommand(new REPLCommand(_replState, "SaveSetupPrefs company")).OnComplete().Subscribe(
                    x => CloseSetup()
                );
            }
            else
            {
                //Make sure we close repl
                CloseSetup();
            }
            // These messages are sent whether or not anything was saved, so payment and cloud
            // views refresh after every OK.
            Messenger.SendMessage(new PaymentsMessage());
            Messenger.SendMessage(new CloudRealmInvalidatedMessage(false, false));
        }

        public void CloseSetup()
        {
            this._posService.REPLCommand(new REPLCommand(_replState, "close"));
        }

        /// <summary>
        /// Cancel saves nothing and closes the engine's setup state, as OK does once it has saved.
        /// </summary>
        public override void CancelExecute(object obj)
        {
            // The engine setup session is closed before the base class does its own cancel
            // handling.
            CloseSetup();
            base.CancelExecute(obj);
        }

        /// <summary>
        /// Needs both the local attached flag and a valid realm session. It is computed on each
        /// read, so code that changes either input raises "IsConnectedToCloud" itself.
        /// </summary>
        public bool IsConnectedToCloud
        {
            get
            {
                return AttachedToCloud && _context.Resolve<RealmFlow>().IsValid();
            }
        }
        public bool IsConnectedToGift
        {
            get { return _isConnectedToGift; }
            set
            {
                _isConnectedToGift = value;
                RaisePropertyChanged("IsConnectedToGift");
                RaisePropertyChanged("GiftNumberVisibility");
            }
        }
        /// <summary>
        /// Clearing the gift number also turns gift cards off and drops the connection; the
        /// UseGiftCards flag is changed through its field, so no popup or login prompt follows and
        /// no UseGiftCards change is announced.
        /// </summary>
        public string GiftAccountNumber
        {
            get { return _giftAccountNumber; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this._useGiftCards = false;
                    IsConnectedToGift = false;
                }
                _giftAccountNumber = value;
                RaisePropertyChanged("GiftAccountNumber");
            }
        }
        /// <summary>
        /// Only a change from true to false runs the sign-out branch; assigning the same value or
        /// turning the flag on skips it.
        /// </summary>
        public bool AttachedToCloud
        {
            get { return _attachedToCloud; }
            set
            {
                if (_attachedToCloud != value && !value)
                {
                    // Outside practice mode, a pending voice authorization shows the warning
                    // instead and returns at once, leaving the flag unchanged until the user
                    // chooses in that dialog.
                    if (!Preferences.License.Practice && IsVoiceAuthExist())
                    {
                        LaunchUnauthorizedWarning(true);
                        return;
                    }
                    // Sign-out runs without being awaited, while the local state is cleared right
                    // away.
                    Task.Run(() => _posRest.SignOut());
                    _context.Resolve<ShellVM>().RecordPaymentsSignOutAction();
                    (_context.Resolve<RealmFlow>()).Invalidate();
                    IsConnectedToGift = false;
                    RaisePropertyChanged("IsConnectedToCloud");
                    Messenger.SendMessage(new CloudRealmInvalidatedMessage(false, false));
                    Messenger.SendMessage(new PaymentsMessage());
                }


                _attachedToCloud = value;
                RaisePropertyChanged("AttachedToCloud");

                if (value)
                    RaisePropertyChanged("CloudCompanyName");
                else
                    UseGiftCards = false;

                InvalidateIPD();
            }
        }
        /// <summary>
        /// Turning gift cards on outside practice mode without a valid cloud session stores the
        /// flag, remembers the pending attempt and opens a gift login instead of completing;
        /// DlgOverlayViewModelChanged finishes that attempt later.
        /// </summary>
        public bool UseGiftCards
        {
            get { return _useGiftCards; }
            set
            {
                if (value && !Preferences.License.Practice)
                {
                    if (!AttachedToCloud || !IsConnectedToCloud)
                    {
                        _tryingConnectGiftCard = true;
                        _useGiftCards = value;
                        DoLogin("gift");
                        RaisePropertyChanged("UseGiftCards");
                        RaisePropertyChanged("GiftNumberVisibility");
                        return;
                    }
                }
                _useGiftCards = value;
                // Turning gift cards off while an account is connected asks for confirmation;
                // CancelGiftCardtoken then either disconnects the account or sets the option back
                // on.
                if (_useGiftCards == false && IsConnectedToGift == true)
                {
                    ShowPopup();
                }
                RaisePropertyChanged("UseGiftCards");
                RaisePropertyChanged("GiftNumberVisibility");
            }
        }

        public bool PrintOnApproval
        {
            get { return _printOnApproval; }
            set
            {
                _printOnApproval = value;
                RaisePropertyChanged("PrintOnApproval");
            }
        }

        public bool CollectTips
        {
            get { return _collectTips; }
            set
            {
                _collectTips = value;
                RaisePropertyChanged("CollectTips");
            }
        }

        /// <summary>
        /// Turning debit off also turns cash back off, because cash back depends on debit; turning
        /// it on leaves cash back unchanged.
        /// </summary>
        public bool AcceptDebit
        {
            get { return _acceptDebit; }
            set
            {
                _acceptDebit = value;
                if (!value)
                {
                    CashBackEnabled = false;
                }
                RaisePropertyChanged("AcceptDebit");
            }
        }

        public bool CashBackEnabled
        {
            get { return _cashBackEnabled; }
            set
            {
                _cashBackEnabled = value;
                RaisePropertyChanged("CashBackEnabled");
            }
        }

        /// <summary>
        /// Clamps to the range 0 to 200; for example -5 becomes 0 and 250 becomes 200.
        /// </summary>
        public int MaxCashBack
        {
            get { return _maxCashBack; }
            set
            {
                if (value < 0) value = 0;
                if (value > 200) value = 200;
                _maxCashBack = value;
                RaisePropertyChanged("MaxCashBack");
            }
        }

        public bool RequireCardVerification
        {
            get { return _requireCardVerification; }
            set
            {
                _requireCardVerification = value;
                RaisePropertyChanged("RequireCardVerification");
            }
        }

        public bool RequireAddressVerification
        {
            get { return _requireAddressVerification; }
            set
            {
                _requireAddressVerification = value;
                RaisePropertyChanged("RequireAddressVerification");
            }
        }
        #endregion
        #region Hardware
        public ObservableCollection<HardwareItem> HardwareList { get; private set; }

        public DelegatingCommand CallHardwareSetupWizard { get; private set; }
        /// <summary>
        /// The command parameter is cast to a string and appended to the modal command; a
        /// non-string parameter throws InvalidCastException.
        /// </summary>
        private void ExecuteCallHardwareSetupWizard(object obj)
        {
            var hardwareType = (String)obj;

            // ObserveOnDispatcher makes the completion handler run on the UI thread, where it
            // changes HardwareList and raises notifications.
            _posService.REPLCommand(new RootCommand("ShowModal hwSetupWizard " + hardwareType))
                .ObserveOnDispatcher().OnComplete().Subscribe(CmdShowModalHardwareSetup);

        }
        /// <summary>
        /// After the hardware wizard closes, workstation preferences are reloaded and the list is
        /// rebuilt; an empty property name tells WPF bindings that every property may have changed.
        /// </summary>
        private void CmdShowModalHardwareSetup(REPLCommandProgress args)
        {
            Preferences.LoadWorkStationPreferences();
            ReadHardwareFromPrefs();
            RaisePropertyChanged(String.Empty);
            CommandManager.InvalidateRequerySuggested();
        }
        /// <summary>
        /// Reads in the Hardware configured on this workstation
        /// </summary>
        private void ReadHardwareFromPrefs()
        {
            // The list is cleared and rebuilt in a fixed order: two printer rows, then cash
            // drawer, pole display and PIN pad.
            HardwareList.Clear();
            // Both printer rows share one hardware tag and count as configured only when both the
            // reports printer and the receipt printer are set.
            HardwareList.Add(new HardwareItem
            {
                DeviceTitle = "Printers",
                LineLabel = "Reports",
                Value = Preferences.Hardware.ReportsPrinter,
                HardwareTag = "8",
                PrefExists = (!string.IsNullOrEmpty(Preferences.Hardware.ReportsPrinter) && !string.IsNullOrEmpty(Preferences.Hardware.ReceiptPrinter)),
            });

            HardwareList.Add(new HardwareItem
            {
                DeviceTitle = "",
                LineLabel = "Receipts",
                Value = Preferences.Hardware.ReceiptPrinter,
                HardwareTag = "8",
                PrefExists = (!string.IsNullOrEmpty(Preferences.Hardware.ReportsPrinter) && !string.IsNullOrEmpty(Preferences.Hardware.ReceiptPrinter)),
                LineNote = "Note: In Setup Wizard select printer type and click Next to complete setup.",
            });

            HardwareList.Add(new HardwareItem
            {
                DeviceTitle = "Cash Drawer",
                Value = Preferences.Hardware.CashDrawerDescLabel,
                HardwareTag = "1",
                PrefExists = !string.IsNullOrEmpty(Preferences.Hardware.CashDrawerDescLabel),
            });

            HardwareList.Add(new HardwareItem
            {
                DeviceTitle = "Pole Display",
                Value = Preferences.Hardware.PoleDisplayModelDescLabel,
                HardwareTag = "4",
                PrefExists = !string.IsNullOrEmpty(Preferences.Hardware.PoleDisplayModelDescLabel),
            });

            HardwareList.Add(new HardwareItem
            {
                DeviceTitle = "PIN Pad",
                Value = Preferences.Hardware.PinPadModelDescLabel,
                HardwareTag = "7",
                PrefExists = !string.IsNullOrEmpty(Preferences.Hardware.PinPadModelDescLabel),
            });
        }

        #endregion

    }
}
