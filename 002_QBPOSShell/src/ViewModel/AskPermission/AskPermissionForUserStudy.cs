/*
 * Drives a dialog asking the user to join a usage study. Both OK and Cancel force the click into
 * analytics, write ShareInfo="-1" to the company preferences, save the setup, and publish the
 * result on WhenMessageResult. The needsCancel flag decides whether Cancel is shown alongside OK.
 */
#region using

using System.Linq;
using System.Windows;
using System.Windows.Input;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.Common.AnalyticsLogging;
using Intuit.LORVIVIO.QBPOSInterop;
using ZenvoVel.Logging;
using System;
using System.Net;
using System.Reactive.Subjects;

#endregion

namespace QBPOSShell.ViewModel.AskPermission
{
    public class AskPermissionForUserStudyVM : CombinedDlgVM
    {
        private ZenvoVel.Logging.Logger _logger;

        public OverlayManager DlgOverlay { get; set; }

        public IObservable<MessageBoxResult> WhenMessageResult { get { return _whenMessageResult; } }

        /// <summary>
        /// A plain Subject does not replay values, so subscribers must attach before the user
        /// clicks.
        /// </summary>
        private readonly Subject<MessageBoxResult> _whenMessageResult = new Subject<MessageBoxResult>();
        private readonly bool _needsCancel;


        public AskPermissionForUserStudyVM(POSService service, bool needsCancel)
            : base(service,
                    new AskPermissionForUserStudyContentVM(), false)
        {
            
            OKText = "Continue";
            _logger = new Logger(GetType());
            _needsCancel = needsCancel;
        }

        public ICommand Cancel
        {
            get { return _cancel;
            }
        }

        protected override System.Collections.Generic.IEnumerable<CommandElement> GetCommandElements()
        {
            // With _needsCancel false, only the OK element survives; e.g. OK and Cancel become
            // just OK.
            return base.GetCommandElements().Where(ce => _needsCancel || ce.Command == OK);
        }

        private void ForceSendClickInfoToAnalytics(string click)
        {
            // Analytics is switched to the AnalyticsLogging setting so the click is sent even if
            // logging was off, then restored afterwards.
            bool isOriginalLoggingEnabled = Service.analyticsLogger.EnableAnalyticsLogging;

            Service.analyticsLogger.EnableAnalyticsLogging = Properties.Settings.Default.AnalyticsLogging;
            Service.analyticsLogger.LogInfoAsync(
               delegate(UploadDataCompletedEventArgs args, string result)
               {
                   // Runs when the upload completes and records the server's reply.
                   _logger.Error(String.Format("Sent:{0}", result));
               },
               NameValuePair.NewPair("appcontext", "askpermissionforuserstudy"),
               NameValuePair.NewPair("clicked", click));

            // Restores right after LogInfoAsync returns, without waiting for the completion
            // callback.
            Service.analyticsLogger.EnableAnalyticsLogging = isOriginalLoggingEnabled;
        }

       

        public override void OKExecute(object obj)
        {
            base.OKExecute(obj);

            this.ForceSendClickInfoToAnalytics("OK");
            this.SetShareInfoPreference("-1");
            // Leaves analytics matching the setting rather than the value held before the dialog.
            Service.analyticsLogger.EnableAnalyticsLogging = Properties.Settings.Default.AnalyticsLogging;
            _whenMessageResult.OnNext(MessageBoxResult.OK);
        }

        private void SetShareInfoPreference(string participateInUsageStudy)
        {

            // Produces e.g. Put outputBox/company <Preferences ShareInfo="-1"></Preferences>.
            string xmlResponse = @"Put outputBox/company <Preferences" + String.Format(@" {0}=""{1}""", "ShareInfo", participateInUsageStudy);
            xmlResponse += ">";
            xmlResponse += "</Preferences>";
            //Send a request to One QBPOS to Turn on/Off the User Study
            Service.SimpleRESTQuery(xmlResponse, ignoreFailures: true);
            // Saves the company setup preferences after the preceding put.
            Service.REPLCommand(new REPLCommand("", "SaveSetupPrefs company"));
        }

        public override void CancelExecute(object obj)
        {
            
            this.ForceSendClickInfoToAnalytics("Cancel");
            this.SetShareInfoPreference("-1");
            Service.analyticsLogger.EnableAnalyticsLogging = Properties.Settings.Default.AnalyticsLogging;
            // Unlike OK, the base handler runs after analytics and the preference write.
            base.CancelExecute(obj);
            _whenMessageResult.OnNext(MessageBoxResult.Cancel);
        }
    }

    public class AskPermissionForUserStudyContentVM
    {
        public OverlayManager DlgOverlay { get; set; }

       
    }
}
