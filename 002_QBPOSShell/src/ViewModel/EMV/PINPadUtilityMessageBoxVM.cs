/*
 * Checks, when the dialog is built, whether the connected PIN pad needs an update, and if the user
 * confirms, it starts an external upgrade utility and shuts the application down. The constructor
 * resolves services from the Autofac context. ValidateRBAVersion then runs a chain of REST queries
 * through CommonUtils.GetRestQueryResult and sets the header, message, colour and button
 * visibility that the view binds to through RaisePropertyChanged. Query results and error text
 * collect in nameValuePairs and go to the analytics logger as one record. OK runs ExecuteOK, which
 * disconnects the pad, launches the utility and exits; Cancel only clears the shell's dialog
 * overlay.
 */
using Autofac;
using System;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.Common.AnalyticsLogging;
using Intuit.LORVIVIO.QBPOSInterop;
using ZenvoVel.Logging;
using QBPOSShell.Utils;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Collections.Generic;
namespace QBPOSShell.ViewModel.EMV
{
    public class PINPadUtilityMessageBoxVM : ViewModelBase
    {
        private IComponentContext _context;

        public DelegatingCommand OK { get; private set; }
        public DelegatingCommand Cancel { get; private set; }
        private readonly POSService _posService;
        private readonly Logger _logger;
        private readonly IAnalyticsLogger analyticsLogger;
        /// <summary>
        /// Holds the analytics entries for this dialog. The constructor, ValidateRBAVersion and the
        /// ExecuteOK error path append to it and it is never cleared, so a record logged after a
        /// failed launch also carries the earlier query results.
        /// </summary>
        private List<NameValuePair> nameValuePairs;

        private KeyValueStorage _kvs;

        public bool canCancel { get; set; }
        public bool canUpdate { get; set; }

        string _PinpadHeaderText;
        public String PinpadHeaderText
        {
            get
            {
                return this._PinpadHeaderText;
            }
            set
            {
                this._PinpadHeaderText = value;
                this.RaisePropertyChanged("PinpadHeaderText");
            }
        }

        string _message;
        public String Message
        {
            get
            {
                return this._message;
            }
            set
            {
                this._message = value;
                this.RaisePropertyChanged("Message");
            }
        }
        string _progressMessageText;
        public String ProgressMessageText
        {
            get
            {
                return this._progressMessageText;
            }
            set
            {
                // When the same text is assigned twice in a row, a trailing space is added so the
                // stored value still differs. Example: set "A" stores "A"; set "A" again stores "A
                // "; a third "A" no longer equals "A " and stores "A" again.
                var letter = this._progressMessageText == value ? " " : "";
                this._progressMessageText = value + letter;
                this.RaisePropertyChanged("ProgressMessageText");
            }
        }
        string _exitButtonContent;
        public String ExitButtonContent
        {
            get
            {
                return this._exitButtonContent;
            }
            set
            {
                this._exitButtonContent = value;
                this.RaisePropertyChanged("ExitButtonContent");
            }
        }
        Visibility _pinPadUpdradeConfrVisible;
        public Visibility PinPadUpdradeConfrVisible
        {
            get
            {
                return this._pinPadUpdradeConfrVisible;
            }
            set
            {
                this._pinPadUpdradeConfrVisible = value;
                this.RaisePropertyChanged("PinPadUpdradeConfrVisible");
            }
        }
        Visibility _isOKBtnVisible;
        public Visibility IsOKBtnVisible
        {
            get
            {
                return this._isOKBtnVisible;
            }
            set
            {
                this._isOKBtnVisible = value;
                this.RaisePropertyChanged("IsOKBtnVisible");
            }
        }

        string _fcolor;
        public String fcolor
        {
            get
            {
                return this._fcolor;
            }
            set
            {
                this._fcolor = value;
                this.RaisePropertyChanged("fcolor");
            }
        }

        public PINPadUtilityMessageBoxVM(IComponentContext context, OverlayManager parentDlgOverlay)
        {
            // The list is created before the try block because both the try path and the catch
            // path append to it.
            nameValuePairs = new List<NameValuePair>();
            ExitButtonContent = "Exit";
            _context = context;
            _posService = _context.Resolve<POSService>();
            analyticsLogger = _context.Resolve<IAnalyticsLogger>();
            _logger = new Logger(this.GetType());
            Preferences _preferences = _context.Resolve<Preferences>();
            _kvs = context.Resolve<KeyValueStorage>();
            // Both controls start collapsed; only the update-required branch of ValidateRBAVersion
            // makes them visible.
            IsOKBtnVisible = Visibility.Collapsed;
            PinPadUpdradeConfrVisible = Visibility.Collapsed;
            this.OK = new DelegatingCommand
            {
                CanExecuteRequested = CanExecuteOK,
                ExecuteRequested = ExecuteOK
            };

            this.Cancel = new DelegatingCommand
            {
                CanExecuteRequested = CanExecuteCancel,
                ExecuteRequested = ExecuteCancel
            };

            // Any exception from the key lookup or from any query in ValidateRBAVersion lands in
            // the catch below, which shows the update-file-not-found message whatever the real
            // cause.
            try
            {
                nameValuePairs.Add(NameValuePair.NewPair("appcontext", "POS_PinPad_Updater"));
                nameValuePairs.Add(NameValuePair.NewPair("MerchantAccountNumber", _kvs["MerchantAccountNumber"]));
                // A model without swipe is reported as not connected. The return skips the LogInfo
                // call below, so no analytics record is sent for this case.
                if (!_preferences.Hardware.IsPinPadModelWithSwipe)
                {
                    PinpadHeaderText = "PIN Pad not connected";
                    ProgressMessageText = "Your PIN Pad is not connected. Please make sure your PIN Pad is connected using a USB port and click 'Update PIN Pad' in the Help menu.";
                    fcolor = "#007EDC";
                    return;
                }
                ValidateRBAVersion();
                analyticsLogger.LogInfo(nameValuePairs.ToArray());
            }
            catch (Exception e)
            {
                nameValuePairs.Add(NameValuePair.NewPair("Message", "Error:" + e.Message));
                _logger.Warn("Error:PINPadUtilityMessageBoxVM" + e.Message);
                PinPadUpdradeConfrVisible = Visibility.Collapsed;
                PinpadHeaderText = "PIN Pad update file not found";
                ProgressMessageText = "Quickbooks Point of sale is unable to find the PIN Pad update file. Please contact Intuit Customer Service at 1-800-555-0100.";
                fcolor = "#007EDC";
                analyticsLogger.LogInfo(nameValuePairs.ToArray());
            }
        }
        /// <summary>
        /// Checks run in a fixed order, and the first match sets the dialog text and returns: no
        /// version reply means not connected, version 130 means unsupported, a TRUE reply from the
        /// third query means unsupported, 2304 or an L5000 above 6000 means up to date, and
        /// anything else means an update is required.
        /// </summary>
        void ValidateRBAVersion()
        {
            string RBAVersion = "";
            RBAVersion = CommonUtils.GetRestQueryResult(_context, "RBAVersion");
            nameValuePairs.Add(NameValuePair.NewPair("RBAVersion", RBAVersion));
            // An empty or null reply to the RBAVersion query is treated as no pad attached.
            if (RBAVersion == "" || RBAVersion == null)
            {
                PinpadHeaderText = "PIN Pad not connected";
                ProgressMessageText = "Your PIN Pad is not connected. Please make sure your PIN Pad is connected using a USB port and click 'Update PIN Pad' in the Help menu.";
                fcolor = "#007EDC";
                return;
            }
            string deviceSlNo = "";
            // The serial number is only recorded for analytics and plays no part in any decision.
            deviceSlNo = CommonUtils.GetRestQueryResult(_context, "GetPinpadDeviceSerialNumber");
            nameValuePairs.Add(NameValuePair.NewPair("DeviceSerialNumber", deviceSlNo));
            int Version = 0;
            if (!string.IsNullOrEmpty(RBAVersion))
            {
                // Dots are stripped and at most four characters are kept. Example: "23.04.10"
                // becomes "230410", then "2304", which parses to 2304. If the text does not parse,
                // TryParse leaves Version at 0, which reaches the update-required branch unless a
                // later check returns first.
                RBAVersion = RBAVersion.Replace(".", "");
                RBAVersion = RBAVersion.Substring(0, Math.Min(4, RBAVersion.Length)); // to Retrieve first 4 digits from Ver
                Int32.TryParse(RBAVersion, out Version);
            }

            // Version 130 comes from an input such as "1.30" that has three digits after removing dots.
            // A four-digit result can only be 130 if it has a leading zero.
            if (Version.Equals(130))
                //130 pinpads are not supported!!!
            {

                PinpadHeaderText = "PIN Pad not supported";
                ProgressMessageText = "You are using a PIN Pad that will no longer be supported.  Please contact Intuit Customer Service at 1-800-555-0100.";
                fcolor = "#007EDC";
                return;
            }
            string nonIngenicoPinpad = "";
            nonIngenicoPinpad = CommonUtils.GetRestQueryResult(_context, "IsNonIntuitPinpad");
            nameValuePairs.Add(NameValuePair.NewPair("NonIntuitPinpad", nonIngenicoPinpad));
            // The comparison ignores case, so "true" and "True" also match; null, empty or any
            // other reply lets validation continue.
            if (!string.IsNullOrEmpty(nonIngenicoPinpad) && nonIngenicoPinpad.ToUpper() == "TRUE")
            {
                PinpadHeaderText = "PIN Pad not supported";
                ProgressMessageText = "The PIN Pad you have connected to your Point of Sale is not supported by Quickbooks Point of Sale Payments. Please contact Intuit Customer care at 1-800-555-0100.";
                fcolor = "#007EDC";
                return;
            }


            // The device name is compared with Equals, so a null reply throws here, and the
            // constructor's catch then shows the update-file message.
            string deviceName = CommonUtils.GetRestQueryResult(_context, "GetPinpadDeviceName");

            if (Version.Equals(2304) || (deviceName.Equals("L5000") && Version > 6000))
            {
                PinpadHeaderText = "Your PIN Pad is up to date";
                fcolor = "#007EDC";
                ProgressMessageText = "The PIN Pad you have connected to your Point of Sale is up to date.";
                return;
            }
            else
            {
                // This branch sets no ProgressMessageText, so the earlier value stays. It shows
                // the confirmation area and the OK button, and the exit button now reads "No", so
                // Cancel acts as declining the update.
                PinpadHeaderText = "Your PIN pad require update";
                PinPadUpdradeConfrVisible = Visibility.Visible;
                IsOKBtnVisible = Visibility.Visible;
                ExitButtonContent = "No";
                fcolor = "#007EDC";
            }
            return;
        }
        private void ExecuteCancel(object obj)
        {
            // Closes the dialog by clearing the view model held in the shell's dialog overlay; no
            // state in this class is reset.
            _context.Resolve<ShellVM>().DlgOverlay.ClearViewModel();
        }

        private bool CanExecuteCancel(object arg)
        {
            return true;
        }
        private void ExecuteOK(object obj)
        {
            try
            {
                // DisconnectPinpad
                CommonUtils.GetRestQueryResult(_context, "DisconnectPinpad");
                // The utility is expected in the same folder as the running assembly.
                string _utilitypath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "PINPadUpgradeUtility.exe");
                ProcessStartInfo processStartInfo = new ProcessStartInfo(_utilitypath);
                // The fixed first token is followed by the merchant account number, quoted by
                // QuoteArgument so spaces or backslashes reach the utility as one argument.
                processStartInfo.Arguments = "PINPAD_UTILITY_KEY_PLACEHOLDER " + QuoteArgument(_kvs["MerchantAccountNumber"]);
                // The "runas" verb asks Windows to start the process elevated. If the user
                // declines the prompt, or the file is missing, Process.Start throws and the catch
                // below runs.
                processStartInfo.Verb = "runas";
                // The application shuts down right after the start call. The using block only
                // releases the process handle and does not wait for the utility to finish.
                using (Process pProcess = Process.Start(processStartInfo))
                {
                    System.Windows.Application.Current.Shutdown();
                }
            }
            catch (Exception e)
            {
                _logger.Warn("Error:PINPadUtilityMessageBoxVM" + e.Message);
                nameValuePairs.Add(NameValuePair.NewPair("Message", "Error: Could not find Utility" + e.Message));
                _logger.Warn(e.StackTrace);
                PinPadUpdradeConfrVisible = Visibility.Collapsed;
                PinpadHeaderText = "PIN Pad update file not found";
                ProgressMessageText = "Quickbooks Point of sale is unable to find the PIN Pad update file. Please contact Intuit Customer Service at 1-800-555-0100";
                fcolor = "#007EDC";
                analyticsLogger.LogInfo(nameValuePairs.ToArray());
            }
        }

        /// <summary>
        /// Builds one command-line argument that Windows parsing reads back unchanged. Embedded
        /// double quotes are removed, and trailing backslashes are doubled so they do not escape
        /// the closing quote. Example: ab\ has one trailing backslash and becomes "ab\\", which
        /// parses back to ab\. Null or empty input is returned as is, so the argument string then
        /// ends with just the space.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            string cleaned = value.Replace("\"", "");
            int trailingBackslashes = cleaned.Length - cleaned.TrimEnd('\\').Length;
            return "\"" + cleaned + new string('\\', trailingBackslashes) + "\"";
        }

        private bool CanExecuteOK(object arg)
        {
            return true;
        }
    }
}
