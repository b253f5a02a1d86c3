using System;
using System.Collections.Generic;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.Common.AnalyticsLogging;
using ZenvoVel.Logging;

namespace QBPOSShell.CloudSync.Authentication
{
    /// <summary>
    /// The payments sign-in dialog: its content is the WebView2 sign-in page, or the runtime
    /// installation prompt when no WebView2 runtime recent enough is installed. A completed sign-in
    /// tells the payments widget and the realm's listeners, and closes the dialog.
    /// </summary>
    public class AuthVM : ViewModelDlgBase
    {
        private readonly Logger _logger = new Logger(typeof(AuthVM));
        private readonly IComponentContext _context;
        private readonly bool _canCancel;
        private readonly string _source;

        /// <param name="canCancel">whether the dialog offers Cancel</param>
        /// <param name="isUserIdReadonly">whether a realm is already stored, so the sign-in is for its user</param>
        /// <param name="source">where the sign-in was asked for, for the analytics record</param>
        public AuthVM(IComponentContext context, bool canCancel, bool isUserIdReadonly, string source)
        {
            _context = context;
            _canCancel = canCancel;
            _source = source;
            var login = new OAuthLoginWebView2VM(context) { IsUserIdReadonly = isUserIdReadonly };
            if (login.CheckWebview2RuntimeInstalledVersion())
            {
                login.WhenWebLoginDone.Subscribe(_ => LoginDone());
                CurrentContent = login;
            }
            else
                CurrentContent = new WebView2RuntimeInstallationVM();
        }

        /// <summary>
        /// The sign-in page's or the runtime prompt's view model.
        /// </summary>
        public object CurrentContent { get; private set; }

        /// <summary>
        /// A new user ID is made on the hosted sign-in page, so the sign-in leaves the user ID editable.
        /// </summary>
        public void CreateAccount()
        {
            var login = CurrentContent as OAuthLoginWebView2VM;
            if (login != null)
                login.IsUserIdReadonly = false;
        }

        private void LoginDone()
        {
            _logger.Debug("Payments sign-in done from " + _source);
            _context.Resolve<IAnalyticsLogger>().LogInfoAsync((args, result) => _logger.Debug("Sent:" + result),
                NameValuePair.NewPair("appcontext", "PaymentsSignIn"), NameValuePair.NewPair("source", _source));
            Messenger.SendMessage(new PaymentsMessage());
            Messenger.SendMessage(new CloudRealmInvalidatedMessage(false, false));
            OKExecute(null);
        }

        protected override IEnumerable<CommandElement> GetCommandElements()
        {
            return _canCancel ? new[] { new CommandElement { Caption = CancelText, Command = Cancel, IsCancel = true } } : new CommandElement[0];
        }
    }
}
