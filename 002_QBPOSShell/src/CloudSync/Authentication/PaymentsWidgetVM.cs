/*
 * View model behind the payments widget: it shows the cloud company name, the payments login name
 * and whether the payments account is connected, and pushes that state into ShellVM.
 * UpdateConnectedStatus runs on every PaymentsMessage and on each preferences load. It copies the
 * merchant flag into ShellVM, reads names from key-value storage and ends in
 * ReadPaymentsConnected. ReadPaymentsConnected decides the connection from the sign-in check and
 * the realm, and once per enabled flag may start the orphan receipt pass. Sign-out asks for
 * confirmation and then runs DoLogout off the UI thread. Set credentials either refuses with a
 * message or opens AuthVM in the top overlay.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Autofac;
using Intuit.LORVIVIO.BusinessLogic;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.ACL;
using Intuit.LORVIVIO.WebStorage;
using ZenvoVel.Logging;
using QBPOSShell.Utils;
using QBPOSShell.ViewModel;

namespace QBPOSShell.CloudSync.Authentication
{
    /// <summary>
    /// Services are resolved from the container on each use, so ShellVM is looked up again every
    /// time rather than kept in a field.
    /// </summary>
    public class PaymentsWidgetVM : ViewModelBase
    {
        #region Member variables
        private readonly IComponentContext _context;

        private string _cloudCompanyName;

        public DelegatingCommand SignOutCommand { get; private set; }
        public DelegatingCommand SetCredentials { get; private set; }

        private readonly POSService _service;
        private readonly POSRest _posRest;
        /// <summary>
        /// Read by the keys "CloudCompanyName", "PaymentsUserName" and "Realm".
        /// </summary>
        private KeyValueStorage _kvs;
        /// <summary>
        /// Resolved only in ExecuteSetCredential, just before its permission check.
        /// </summary>
        private AccessControlList _accessControlList;
        private Logger _logger;

        public Preferences Preferences { get; private set; }

        #endregion
        private string _paymentsLoginName;
        /// <summary>
        /// ReadPaymentsConnected writes this field directly, so the setter's ShellVM updates don't
        /// fire; it makes those calls itself.
        /// </summary>
        private bool _IsPaymentsConnected;
        private bool _isConnected { get; set; }

        private string _toolText { get; set; }
        public PaymentsWidgetVM(IComponentContext context, OverlayManager shellOverlay)
        {
            _logger = new Logger(GetType());
            _context = context;
            _posRest = context.Resolve<POSRest>();
            _service = context.Resolve<POSService>();
            Preferences = context.Resolve<Preferences>();
            _kvs = _context.Resolve<KeyValueStorage>();
            SignOutCommand = new DelegatingCommand { ExecuteRequested = ExecuteSignOut };
            SetCredentials = new DelegatingCommand { ExecuteRequested = ExecuteSetCredential };
            // Each PaymentsMessage, and each load of the preferences (at logon), pushes the merchant
            // attachment flag into ShellVM and reads the payments connection again, whether the
            // widget is on screen or not (the shell makes this view model at its start).
            Messenger.WhenMessage<PaymentsMessage>().Subscribe(_ =>
            {
                UpdateConnectedStatus();
            });
            // Task.Run keeps the blocking sign-in check in ReadPaymentsConnected off the thread
            // that raises WhenLoaded.
            Preferences.WhenLoaded.Subscribe(_ => Task.Run(() =>
            {
                // As the sign-in page does: with no payments login yet, Sysadmin's is loaded.
                if (string.IsNullOrEmpty(_posRest.PaymentsWebLogin))
                    _context.Resolve<ShellVM>().LoadPaymentsAuthInfo("Sysadmin");
                UpdateConnectedStatus();
            }));
        }

        public string ToolText
        {
            get { return _toolText; }
            set { _toolText = value; RaisePropertyChanged("ToolText"); }
        }

        /// <summary>
        /// The merchant flag must reach ShellVM first, because ReadPaymentsConnected reads
        /// ConnectedToMerchantAccount back to decide whether to check the sign-in at all.
        /// </summary>
        private void UpdateConnectedStatus()
        {
			_context.Resolve<ShellVM>().ConnectedToMerchantAccount = Preferences.Merchant.AttachedToCloud;
            CloudCompanyName = _kvs["CloudCompanyName"];
            // Example: if "PaymentsUserName" is empty or missing in storage, the login from
            // POSRest.PaymentsWebLogin is shown instead.
            PaymentsLoginName = string.IsNullOrEmpty(_kvs["PaymentsUserName"]) ? _posRest.PaymentsWebLogin : _kvs["PaymentsUserName"];
            ReadPaymentsConnected();
        }


        public string CloudCompanyName
        {
            get
            {
                return _cloudCompanyName;
            }
            set
            {
                _cloudCompanyName = value;
                RaisePropertyChanged("CloudCompanyName");
            }
        }


        public string PaymentsLoginName
        {
            get
            {
                return _paymentsLoginName;
            }
            set
            {
                _paymentsLoginName = value;
                RaisePropertyChanged("PaymentsLoginName");
            }
        }



        /// <summary>
        /// Any outside assignment also sets ShellVM.IsPaymentConnected and starts or stops the MTL
        /// scheduler with the same value.
        /// </summary>
        public bool IsPaymentsConnected
        {
            get
            {
                return _IsPaymentsConnected;
            }
            set
            {
                _IsPaymentsConnected = value;
                _context.Resolve<ShellVM>().IsPaymentConnected = value;
                _context.Resolve<ShellVM>().CloudSyncWidget.StartMTLScheduler(value);
                RaisePropertyChanged("IsPaymentsConnected");
            }
        }

        /// <summary>
        /// Reads the payments connection again: sets the tooltip, updates ShellVM, starts or stops
        /// the MTL scheduler and may run the orphan receipt pass; the widget then shows it.
        /// </summary>
        private void ReadPaymentsConnected()
        {
            try
            {
                // Starts as disconnected with the signed-out tooltip, so every path that doesn't
                // confirm a connection (no merchant, failed check, exception) leaves it that way.
                _IsPaymentsConnected = false;
                ToolText = "You aren't signed in to your payments account";
                if (_context.Resolve<ShellVM>().ConnectedToMerchantAccount)
                {
                    _logger.Debug("IsPaymentsSignedIn from IsPaymentsConnected");
                    // .Result blocks the calling thread until the sign-in check finishes.
                    var token = Task.Run(async () => await _posRest.IsPaymentsSignedIn()).Result;
                    var isRealm = _context.Resolve<RealmFlow>().IsValid();
                    // Both are required: signed in but with an invalid realm still gives false.
                    _IsPaymentsConnected = token && isRealm;

                    _context.Resolve<ShellVM>().IsPaymentConnected = _IsPaymentsConnected;
                    _context.Resolve<ShellVM>().CloudSyncWidget.StartMTLScheduler(_IsPaymentsConnected);
                    if (_IsPaymentsConnected && _context.Resolve<ShellVM>().CanRunOrphanTransaction)
                    {
                        // The flag is cleared before the pass begins, so the pass runs at most
                        // once until something else sets CanRunOrphanTransaction again.
                        _context.Resolve<ShellVM>().CanRunOrphanTransaction = false;

                        var receiptbusinessLogic = ComponentContextProvider.Context.Resolve<BusinessLogicProvider>().Receipt;
                        if (receiptbusinessLogic.GetOrphanReceiptsCount() > 0)
                        {
                            _logger.Debug("*********** Run OrphanTransaction ********");
                            // Up to five tries for a bearer token, 200 ms apart. The loop leaves
                            // at the first try that has a token and a service. If _service is
                            // null, each try sleeps and the loop ends after five.
                            for (int cnt = 0; cnt < 5; cnt++)
                            {
                                var tokenop = Task.Run(async () => await _posRest.GetOAuth2BearerToken()).Result;
                                if (!string.IsNullOrWhiteSpace(tokenop))
                                {
                                    if (_service != null)
                                    {
                                        _logger.Debug("*********** ProcessOrphanReceipts started ********");
                                        // Once the ProcessOrphanReceipts command completes,
                                        // ShellVM shows the orphan transactions.
                                        _service.REPLCommand(new REPLCommand("QBPOS", "ProcessOrphanReceipts")).OnComplete().Subscribe(_ => _context.Resolve<ShellVM>().ShowOrphanTransactions());
                                        break;
                                    }
                                }
                                else
                                {
                                    _logger.Debug("Run OrphanTransaction token not available ");
                                }
                                System.Threading.Thread.Sleep(200);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Debug("IsPaymentConnected exception:" + ex.ToString());
                // An exception anywhere in the check, including a faulted sign-in task, leaves the
                // state disconnected; execution then reaches the property change below.
                _IsPaymentsConnected = false;
            }
            // Raised on every path, so the widget refreshes whether the check passed, failed or
            // threw.
            RaisePropertyChanged("IsPaymentsConnected");
        }

        /// <summary>
        /// Signs out of the payments account asynchronously and resets the payments state.
        /// </summary>
        private async void DoLogout()
        {
            // The sign-out is awaited first, so the ReadPaymentsConnected call below sees the
            // signed-out state and sets ShellVM and the scheduler to disconnected.
            await (_posRest.SignOut());
            _context.Resolve<ShellVM>().RecordPaymentsSignOutAction();
            RaisePropertyChanged("PaymentsLoginName");
            ReadPaymentsConnected();
            // A static flag, so it applies to every POSService user, not only this widget.
            POSService.IsSyncEnabledforDownLoadandSave = true;
            _logger.Debug($"Mobile Sync stopped due to user SignOut.");
            _context.Resolve<ShellVM>().IsPaymentsWidgetOpen = false;
            Messenger.SendMessage(new CloudRealmInvalidatedMessage(false, false));
            // The MTL scheduler is stopped again explicitly, whatever ReadPaymentsConnected
            // decided above.
            _context.Resolve<ShellVM>().CloudSyncWidget.StartMTLScheduler(false);
        }

        /// <summary>
        /// Executes the sign out command.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// 
        private void ExecuteSignOut(object obj)
        {
            var message = ("If you sign out, you won't be able to process credit or debit card payments on this workstation.<LineBreak/><LineBreak/>Do you want to sign out anyway?");

            // Only an OK result goes on; Cancel or closing the box does nothing.
            _context.Resolve<IMessageBox>().ShowMessageAsync(message, showCancel: true, cancelText: "Cancel", okText: "OK")
                .Where(y => y == MessageBoxResult.OK)
                .Subscribe(_ =>
                {
                    // DoLogout is async void, so this task ends at its first await, and any
                    // exception after that isn't seen here.
                    Task.Run(() =>
                    {
                        DoLogout();
                    });
                });
        }

        /// <summary>
        /// Executes the set credential command.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void ExecuteSetCredential(object obj)
        {
            var shellVM = _context.Resolve<ShellVM>();
            // The widget closes before either branch, so it is closed even when sign-in is
            // refused.
            shellVM.IsPaymentsWidgetOpen = false;

            _accessControlList = _context.Resolve<AccessControlList>();

            // Sign-in is refused only when the realm is invalid and the user also lacks the
            // IP_CloudPilot permission; a valid realm or that permission opens AuthVM.
            if (!_context.Resolve<RealmFlow>().IsValid() && (!_accessControlList.Scl[(int)ControlSecurity.IP_CloudPilot]))
            {
                var message = ("You're signed out of your payments account and can't accept payments.<LineBreak/><LineBreak/>Ask your admin to go to File > Setup Interview and select the Payments tab to sign back in on the server workstation.");

                _context.Resolve<IMessageBox>().ShowMessage(message);
                return;
            }
            else
            {
                // The third argument is true when a "Realm" value is already stored.
                AuthVM authVm = new AuthVM(_context, true, !string.IsNullOrEmpty(_kvs["Realm"]), "SignIn_From_PaymentsWidget");
                _context.Resolve<ShellVM>().TopOverlay.ShowViewModel("", authVm);
            }

            // After AuthVM is shown, the connection state is shown again (a completed sign-in reads
            // it anew through PaymentsMessage); the early return above skips this.
            RaisePropertyChanged("IsPaymentsConnected");
        }
    }
}
