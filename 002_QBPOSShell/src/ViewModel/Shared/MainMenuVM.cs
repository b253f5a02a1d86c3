/*
 * Backs the shell's main menu: it builds the command objects bound to menu entries, decides
 * through CanExecute handlers whether each entry is enabled, and runs them through the POS command
 * layer, the POS service's REST and REPL calls, or dialogs on the shell overlays. Most navigating
 * commands go through SwitchableExecute, which first lets a switchable view model on the overlay
 * emit its traces and saves each one before the command runs. LoadReports fills a per-area report
 * cache from the server's report configuration, and the bound report properties read that cache; a
 * service event refreshes only the memorized-reports area. The rest of the code sets the batch
 * close hour, checks for updates, prints PIN pad EMV reports and counts menu use for analytics.
 */
using Autofac;
using Intuit.LORVIVIO.BusinessLogic;
using Intuit.LORVIVIO.BusinessLogic.DocumentDesign;
using Intuit.LORVIVIO.BusinessLogic.EMVParameters;
using Intuit.LORVIVIO.BusinessLogic.Model;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.Common.AnalyticsLogging;
using Intuit.LORVIVIO.Esd;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.ACL;
using Intuit.LORVIVIO.QBPOSInterop.Addons;
using Intuit.LORVIVIO.WebStorage;
using ZenvoVel.Logging;
using KeyValueStorage = Intuit.LORVIVIO.QBPOSInterop.KeyValueStorage;
using Preferences = Intuit.LORVIVIO.QBPOSInterop.Preferences;
using Microsoft.Win32;
using Newtonsoft.Json;
using QBPOSShell.ViewModel.EMV;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Xml.Linq;

namespace QBPOSShell.ViewModel.Shared
{
    public class MainMenuVM : ViewModelBase
    {
        /// <summary>
        /// Resolved once in the constructor; checks and runs UI, REPL and ShowModal commands by
        /// name for most menu entries.
        /// </summary>
        private readonly POSCommands _posCommands;
        /// <summary>
        /// Report cache keyed by the area string exactly as sent in the query, %20 escapes
        /// included; a null value marks an area whose last load failed, and the getters treat it
        /// like a missing area.
        /// </summary>
        private readonly Dictionary<string, List<IwtReport>> _menuReports = new Dictionary<string, List<IwtReport>>();
        /// <summary>
        /// Receives each navigation trace emitted while a switchable command runs; the
        /// clear-history command reads it and empties it.
        /// </summary>
        private readonly INavigationTraceStorage _navTraceStorage;
        /// <summary>
        /// Assigned as the constructor's last step, so code that runs earlier in construction
        /// cannot log through it.
        /// </summary>
        private Logger _LoggerInstance;
        private bool _isTechSupportMenuVisible;

        /// <summary>
        /// Gets the POSService if it has been constructed; constructs it if it hasn't yet.
        /// </summary>
        public POSService POSService { get; private set; }

        /// <summary>
        /// Gets the Context
        /// </summary>
        public IComponentContext Context { get; private set; }


        /// <summary>
        /// Element text from the what's-new query, read once at construction; the what's-new
        /// command starts it as a process, and an empty value makes that command do nothing.
        /// </summary>
        public string IPDWhatsNewContent { get; private set; }

        #region Properties

        public DelegatingCommand MainMenu_ShowWhatsNew { get; private set; }
        public DelegatingCommand MainMenu_Addons { get; private set; }
        public DelegatingCommand MainMenu_REPLCommand { get; private set; }
        public DelegatingCommand MainMenu_ShowModalCommand { get; private set; }
        public DelegatingCommand MainMenu_UICommand { get; private set; }
        public DelegatingCommand MainMenu_ReturnItems { get; private set; }
        public DelegatingCommand MainMenu_Exit { get; private set; }
        public DelegatingCommand MainMenu_LogOut { get; private set; }
        public DelegatingCommand MainMenu_SuggestPO { get; private set; }
        public DelegatingCommand MainMenu_ResetUpgradeFlag { get; private set; }
        public DelegatingCommand MainMenu_BatchCloseTime { get; private set; }
        public DelegatingCommand MainMenu_NewCustomer { get; private set; }
        public DelegatingCommand MainMenu_NewDepartment { get; private set; }
        public DelegatingCommand MainMenu_NewVendor { get; private set; }
        public DelegatingCommand MainMenu_NewItem { get; private set; }
        public DelegatingCommand MainMenu_ShowSupportMenu { get; private set; }
        public DelegatingCommand MainMenu_EsdCommand { get; private set; }
        public DelegatingCommand MainMenu_NewReturnVoucher { get; private set; }
        /// <summary>
        /// Shared by every IwtReport built in FillReportsForArea, so selecting any report runs
        /// ExecuteMainMemiRunReport with that report's command parameter.
        /// </summary>
        protected ICommand RunReportCommand { get; set; }

        #region Reports

        /// <summary>
        /// Each area has a pair of getters: the list returns the cached reports, or null when the
        /// area was never loaded or failed, and the count is 0 in both of those cases. The getters
        /// do no querying, so they stay empty until LoadReports runs.
        /// </summary>
        public IEnumerable SalesReportItems
        {
            get { return GetReportsByArea("Sales"); }
        }

        public double SalesReportItemsCount
        {
            get { return GetReportsCountByArea("Sales"); }
        }

        public IEnumerable CashDrawerReportItems
        {
            // Area names with spaces carry %20 so they can be appended unchanged to the report
            // query string; the cache key uses the same escaped form.
            get { return GetReportsByArea("Cash%20Drawer"); }
        }

        public double CashDrawerReportItemsCount
        {
            get { return GetReportsCountByArea("Cash%20Drawer"); }
        }

        public IEnumerable PaymentsReportItems
        {
            get { return GetReportsByArea("Payments"); }
        }

        public double PaymentsReportItemsCount
        {
            get { return GetReportsCountByArea("Payments"); }
        }

        public IEnumerable CustomersReportItems
        {
            get { return GetReportsByArea("Customers"); }
        }

        public double CustomersReportItemsCount
        {
            get { return GetReportsCountByArea("Customers"); }
        }

        public IEnumerable ItemsReportItems
        {
            get { return GetReportsByArea("Items"); }
        }

        public double ItemsReportItemsCount
        {
            get { return GetReportsCountByArea("Items"); }
        }

        public IEnumerable PurchasingReportItems
        {
            get { return GetReportsByArea("Purchasing"); }
        }

        public double PurchasingReportItemsCount
        {
            get { return GetReportsCountByArea("Purchasing"); }
        }

        public IEnumerable EmployeesReportItems
        {
            get { return GetReportsByArea("Employees"); }
        }

        public double EmployeesReportItemsCount
        {
            get { return GetReportsCountByArea("Employees"); }
        }

        public IEnumerable FinancialExchangeReportItems
        {
            get { return GetReportsByArea("Financial%20Exchange"); }
        }

        public double FinancialExchangeReportItemsCount
        {
            get { return GetReportsCountByArea("Financial%20Exchange"); }
        }

        public IEnumerable MemorizedReportItems
        {
            // Only this area is refreshed by the reload event, through ReloadMemorizedReports.
            get { return GetReportsByArea("Memorized%20Reports"); }
        }

        public double MemorizedReportItemsCount
        {
            get { return GetReportsCountByArea("Memorized%20Reports"); }
        }
        #endregion //Reports

        /// <summary>
        /// For loading view models into the non-blocking UI overlay.
        /// </summary>
        public OverlayManager ShellOverlay { get; private set; }

        /// <summary>
        /// For switching between the Sales and Reports menus
        /// </summary>
        public SwitchToVM SwitchMenu { get; set; }

        public DelegatingCommand MainMenu_EcommerceDiscoveryFlowCommand { get; private set; }
        #endregion // Properties

        /// <summary>
        /// Only TsConnectionWizard and PinpadUpdateWizard in this group are given a CanExecute
        /// handler.
        /// </summary>
        public DelegatingCommand TsCollectGarbage { get; private set; }
        public DelegatingCommand TsLogREST { get; private set; }
        public DelegatingCommand TsOverrideEdition { get; private set; }
        public DelegatingCommand TsClearNavigationHistory { get; private set; }
        public DelegatingCommand TsConnectionWizard { get; private set; }
        public DelegatingCommand BELRANIX350ConfigurationReport { get; private set; }
        public DelegatingCommand BELRANIX350PublicKeyLoadReport { get; private set; }
        public DelegatingCommand PinpadUpdateWizard { get; private set; }
        public DelegatingCommand MainMenu_ClearPPDeviceList { get; private set; }

        /// <summary>
        /// Resolves its collaborators from the container, wires each menu command to its handlers
        /// and fetches the what's-new content. The REST call and XML parse run here, so a reply
        /// that is not XML makes construction throw.
        /// </summary>
        public MainMenuVM(IComponentContext context, OverlayManager shellOverlay)
        {
            Context = context;
            ShellOverlay = shellOverlay;
            Acl = context.Resolve<AccessControlList>();
            _posCommands = context.Resolve<POSCommands>();

            POSService = context.Resolve<POSService>();
            // Reloads only the memorized-reports area whenever the service publishes this exact
            // event name; all other events are filtered out.
            POSService.EventSub.Where(evt => evt == "SYS:ReloadReports")
                .Subscribe(_ => ReloadMemorizedReports());

            MainMenu_Addons = new DelegatingCommand() { ExecuteRequested = ExecuteMainMenuAddons, CanExecuteRequested = CanExecuteMainMenuAddons };
            MainMenu_REPLCommand = new DelegatingCommand() { ExecuteRequested = ExecuteMainMenuREPLCommand, CanExecuteRequested = CanExecuteMainMenuREPLCommand };
            MainMenu_ShowModalCommand = new DelegatingCommand() { ExecuteRequested = ExecuteMainMenuShowModalCommand, CanExecuteRequested = CanExecuteMainMenuShowModalCommand };
            MainMenu_UICommand = new DelegatingCommand() { ExecuteRequested = ExecuteMainMenuUICommand, CanExecuteRequested = CanExecuteMainMenuUICommand };
            MainMenu_ReturnItems = new DelegatingCommand() { ExecuteRequested = ExecuteMainMenuReturnItems, CanExecuteRequested = CanExecuteMainMenuReturnsItemsCommand };
            MainMenu_ResetUpgradeFlag = new DelegatingCommand() { ExecuteRequested = ExecuteMainMenuResetUpgradeFlag };
            MainMenu_BatchCloseTime = new DelegatingCommand() { ExecuteRequested = ExecuteMainMenuBatchCloseTime };
            MainMenu_ClearPPDeviceList = new DelegatingCommand() { ExecuteRequested = ExecuteMainMenuClearPPDeviceList };
            MainMenu_Exit = new DelegatingCommand() { ExecuteRequested = ExecuteMainMenuExit };
            MainMenu_LogOut = new DelegatingCommand() { ExecuteRequested = ExecuteMainMenuLogOut, CanExecuteRequested = CanExecuteMainMenuLogOut };
            MainMenu_NewCustomer = new DelegatingCommand() { ExecuteRequested = ExecuteMainMenuNewCustomer, CanExecuteRequested = CanExecuteMainMenuNewCustomer };
            MainMenu_NewDepartment = new DelegatingCommand() { ExecuteRequested = ExecuteMainMenuNewDepartment, CanExecuteRequested = CanExecuteMainMenuNewDepartment };
            MainMenu_NewVendor = new DelegatingCommand() { ExecuteRequested = ExecuteMainMenuNewVendor, CanExecuteRequested = CanExecuteMainMenuNewVendor };
            MainMenu_NewItem = new DelegatingCommand() { ExecuteRequested = ExecuteMainMenuNewItem, CanExecuteRequested = CanExecuteMainMenuNewItem };
            MainMenu_SuggestPO = new DelegatingCommand() { ExecuteRequested = ExecuteMainMenuSuggestPo, CanExecuteRequested = CanExecuteMainMenuSuggestPo };
            MainMenu_ShowSupportMenu = new DelegatingCommand() { ExecuteRequested = ExecuteMainMenuShowSupportMenu };
            TsCollectGarbage = new DelegatingCommand() { ExecuteRequested = ExecuteTsCollectGarbage };
            TsLogREST = new DelegatingCommand() { ExecuteRequested = ExecuteTsLogREST };
            TsOverrideEdition = new DelegatingCommand() { ExecuteRequested = ExecuteTsOverrideEdition };
            TsClearNavigationHistory = new DelegatingCommand() { ExecuteRequested = ExecuteTsClearNavigationHistory };
            TsConnectionWizard = new DelegatingCommand() { ExecuteRequested = ExecuteTsConnectionWizard, CanExecuteRequested = CanExecuteTsConnectionWizard };
            MainMenu_EsdCommand = new DelegatingCommand() { ExecuteRequested = ExecuteMainMenuEsdCommand };
            MainMenu_NewReturnVoucher = new DelegatingCommand() { ExecuteRequested = ExecuteMainMenuNewReturnVoucher, CanExecuteRequested = CanExecuteMainMenuNewReturnVoucher };

            // Each report built by FillReportsForArea copies this reference into its Command when
            // the area is filled, not when the report is clicked.
            RunReportCommand = new DelegatingCommand() { ExecuteRequested = ExecuteMainMemiRunReport };
            MainMenu_ShowWhatsNew = new DelegatingCommand() { ExecuteRequested = ExecuteMainMenuShowWhatsNew };

            BELRANIX350ConfigurationReport = new DelegatingCommand() { ExecuteRequested = ExecuteBELRANIX350ConfiguratioReport };
            BELRANIX350PublicKeyLoadReport = new DelegatingCommand() { ExecuteRequested = ExecuteBELRANIXPublicKeyLoadReport };
            PinpadUpdateWizard = new DelegatingCommand()
            {
                CanExecuteRequested = CanExecutePinpadUpdateWizard,
                ExecuteRequested = ExecutePinpadUpdateWizard
            };

            MainMenu_EcommerceDiscoveryFlowCommand = new DelegatingCommand() { ExecuteRequested = ExecuteEcommerceDiscoveryFlowCommand };
            // The reply is XML; only the element's text is kept.
            var whatsnew = POSService.RESTQuery("IPD/93");
            XElement element = XElement.Parse(whatsnew);
            this.IPDWhatsNewContent = element.Value;
            _navTraceStorage = new NavigationTracePOSStorage(POSService);
            _LoggerInstance = new Logger(GetType());

        }

        /// <summary>
        /// Enabled only when a realm id is stored under Realm, the same key that setBatchCloseHr
        /// needs.
        /// </summary>
        private bool CanExecutePinpadUpdateWizard(object arg)
        {
            var storage = Context.Resolve<KeyValueStorage>();
            string realmId = storage["Realm"];
            if (string.IsNullOrEmpty(realmId))
                return false;
            else
                return true;
        }
        /// <summary>
        /// Shows the PIN pad utility dialog on the shell's dialog overlay through
        /// SwitchableExecute, so any switch traces are saved before it opens.
        /// </summary>
        private void ExecutePinpadUpdateWizard(object obj)
        {
            SwitchableExecute(() =>
            {
                var vm = new PINPadUtilityMessageBoxVM(Context, ComponentContextProvider.Context.Resolve<ShellVM>().DlgOverlay);
                Context.Resolve<ShellVM>().Overlay.DlgOverlay.ShowViewModel("", vm);
            });
        }

        /// <summary>
        /// Add-ons are enabled only while the POS service reports data available.
        /// </summary>
        private bool CanExecuteMainMenuAddons(object arg)
        {
            return POSService.DataAvailable;
        }

        /// <summary>
        /// Only the exact string "true" sets the upgrade flag; null, a non-string and every other
        /// value, "True" included, store an empty string.
        /// </summary>
        private void ExecuteMainMenuResetUpgradeFlag(object obj)
        {
            var input = obj as string;
            if (input != null && input.Equals("true"))
            {
                Context.Resolve<KeyValueStorage>()["IsUpgraded"] = "true";
            }
            else
            {
                Context.Resolve<KeyValueStorage>()["IsUpgraded"] = "";
            }

        }
        /// <summary>
        /// Converts a UTC hour to a local short time for display, with null or -1 meaning unset.
        /// Example: hour 5 on a machine at UTC-5 gives local midnight, shown per culture, such as
        /// 12:00 AM. Today's date is used, so the current day's offset applies, and an hour outside
        /// 0 to 23 makes the DateTime constructor throw.
        /// </summary>
        private static string BatchCloseHourToString(int? batchCloseHour)
        {
            if ((batchCloseHour == null || batchCloseHour == -1))
            {
                return "Not specified";
            }
            else
            {
                var date = DateTime.Today;
                var dt = new DateTime(date.Year, date.Month, date.Day,
                    (int)batchCloseHour, 0, 0, DateTimeKind.Utc);
                return dt.ToLocalTime().ToShortTimeString();
            }
        }
        /// <summary>
        /// Reads the company's batch close hour from the MAS processor. When fromShell is true it
        /// may set a default without asking; otherwise it opens the debug window for editing. It
        /// needs a realm id and an OAuth2 bearer token; a missing piece, a non-numeric hour or any
        /// exception only produces a debug log entry.
        /// </summary>
        public void setBatchCloseHr(bool fromShell)
        {
            var storage = Context.Resolve<KeyValueStorage>();
            string realmId = storage["Realm"];
            if (!string.IsNullOrEmpty(realmId))
            {
                try
                {
                    var posRest = Context.Resolve<POSRest>();
                    // The async token call is blocked on through Task.Run and Result, so the
                    // calling thread waits for it.
                    var bearerToken = Task.Run(async () => await posRest.GetOAuth2BearerToken()).Result;
                    if (!string.IsNullOrEmpty(bearerToken))
                    {
                        var masProcessor = Context.Resolve<MASProcessor>();
                        if (masProcessor is object)
                        {
                            var response = string.Empty;
                            // The processor returns the hour as text and fills response with error
                            // details, which are logged only when the hour does not parse.
                            var hour = masProcessor.GetBatchCloseHour(realmId, bearerToken, out response);
                            int hourInt = 0;
                            if (Int32.TryParse(hour, out hourInt))
                            {
                                if (fromShell)
                                {
                                    // From the shell, a stored hour above zero is kept; zero or
                                    // below is replaced with the UTC hour at which local midnight
                                    // falls.
                                    if (hourInt <= 0)
                                    {
                                        // The UTC offset's hours with the sign flipped. Example:
                                        // at UTC-5, UtcNow minus Now is +5 hours, giving 5; at
                                        // UTC+2 it is -2, and adding 24 gives 22, which is local
                                        // midnight in UTC. Offset minutes are lost, because only
                                        // the Hours component is taken.
                                        Int32 dateTimeDiff = (DateTime.UtcNow - DateTime.Now).Hours;
                                        if (dateTimeDiff < 0)
                                            dateTimeDiff = dateTimeDiff + 24;
                                        // Skips the write when the stored value already equals the
                                        // target; inside this branch that happens only when both
                                        // are 0.
                                        if (hourInt != dateTimeDiff)
                                        {
                                            var result = masProcessor.SetBatchCloseHour(realmId, bearerToken, dateTimeDiff.ToString());
                                            _LoggerInstance.Debug(result);
                                            LogSplunkData(realmId, result, dateTimeDiff.ToString(), "Success");
                                        }
                                        else
                                        {
                                            _LoggerInstance.Debug("Set Batch close hour not set due to hour:" + hour + " and required hour:" + dateTimeDiff + " are same");
                                        }
                                    }
                                    else
                                    {
                                        _LoggerInstance.Debug("Set Batch close hour already available " + hour.ToString());
                                    }
                                }
                                else
                                {
                                    // Without fromShell the current hour is shown for editing;
                                    // setTime runs whenever the window supplies a new time and
                                    // reuses the realm and token captured here.
                                    var bctWin = new View.DebugViews.BatchCloseTime();
                                    bctWin.tbCloseTime.Text = BatchCloseHourToString(hourInt);
                                    Action<int> setTime = (time) =>
                                        {
                                            // -1 requests clearing; the text box is emptied only
                                            // when the clear succeeds, but the clear is logged
                                            // either way.
                                            if (time == -1)
                                            {
                                                // Clear 
                                                if (masProcessor.ClearBatchCloseHour(realmId, bearerToken, out response))
                                                {
                                                    bctWin.tbCloseTime.Text = string.Empty;
                                                }
                                                _LoggerInstance.Debug("Clear Batch close hour");
                                            }
                                            else
                                            {
                                                // Other negative values wrap once by adding 24; for
                                                // example, -3 becomes 21.
                                                if (time<0)
                                                {
                                                    time = time + 24;
                                                }
                                                var result = masProcessor.SetBatchCloseHour(realmId, bearerToken, time.ToString());
                                                bctWin.tbCloseTime.Text = BatchCloseHourToString(time);
                                                // The analytics status is fixed text, and the
                                                // processor's reply goes in as the message.
                                                LogSplunkData(realmId, result, time.ToString(), "Success: MidNight");
                                                _LoggerInstance.Debug(result);
                                                _LoggerInstance.Debug("Batch close hour is set to Midnight");
                                            }
                                        };
                                    bctWin.SetTime = setTime;
                                    bctWin.Show();
                                }



                            }
                            else
                            {
                                _LoggerInstance.Debug("Batch close hour failed: Hour-" + hour + " Err Response" + response);
                            }
                        }
                        else
                        {
                            _LoggerInstance.Debug("Batch close hour failed: MASProcessor unable to create");
                        }
                    }
                    else
                    {
                        _LoggerInstance.Debug("Batch close hour: Bearer token is empty");
                    }
                }
                catch (Exception ex)
                {
                    _LoggerInstance.Debug("Batch close hour failed with exception:" + ex.Message);
                }
            }
            else
            {
                _LoggerInstance.Debug("Batch close hour-realmId is empty");
            }
        }
        /// <summary>
        /// Sends one analytics record about a batch close change; relamId receives the realm id
        /// from both callers.
        /// </summary>
        private void LogSplunkData(string relamId, string message, string hours, string status)
        {
            var analyticsLogger = Context.Resolve<IAnalyticsLogger>();
            analyticsLogger.LogInfo(
            NameValuePair.NewPair("appcontext", "BatchCloser"),
            NameValuePair.NewPair("batchCloseHourStatus", status),
            NameValuePair.NewPair("Hours", hours),
            NameValuePair.NewPair("Company-ID", relamId),
            NameValuePair.NewPair("Message",message)
            );
        }
        /// <summary>
        /// Takes the editing-window path of setBatchCloseHr rather than the automatic default.
        /// </summary>
        private void ExecuteMainMenuBatchCloseTime(object obj)
        {
            setBatchCloseHr(false);
        }

        /// <summary>
        /// Empties the stored list of PIN pad serial numbers, but only when the web environment is
        /// known; otherwise the command does nothing.
        /// </summary>
        private void ExecuteMainMenuClearPPDeviceList(object obj)
        {
            var posRest = Context.Resolve<POSRest>();
            bool isRelatedCloudCompany = posRest.WebEnvironment != WebEnvironment.Unknown;
            if (isRelatedCloudCompany)
            {
                var keyValueStorage = Context.Resolve<KeyValueStorage>();
                keyValueStorage["PinPadSerialNosToBeUpdateContactLessLimit"] = String.Empty;
            }
        }
        /// <summary>
        /// Gated on one entry of the access control list's Scl table.
        /// </summary>
        private bool CanExecuteMainMenuNewReturnVoucher(object arg)
        {
            return Acl.Scl[68];
        }

        /// <summary>
        /// Starts the stored what's-new content as a process and then logs the choice; an empty
        /// value does nothing.
        /// </summary>
        private void ExecuteMainMenuShowWhatsNew(object obj)
        {
            if (string.IsNullOrEmpty(IPDWhatsNewContent)) return;
            Process.Start(IPDWhatsNewContent);
            UpdateSplunkLog("WhatsNew");
        }

        /// <summary>
        /// Delegates entirely to the shell view model and passes the command parameter through.
        /// </summary>
        private void ExecuteEcommerceDiscoveryFlowCommand(object obj)
        {
            var shellVm = Context.Resolve<ShellVM>();
            shellVm.ExecuteEcommerceDiscoveryFlow(obj);
        }

        private void ExecuteMainMenuAddons(object obj)
        {
            AddToAnalyticsDictionary("Addons");
            var vm = new AssemblyManagerVM(Context, false);
            // This dialog doesn't need to be switchable because it uses one rest command, which results in one navtrace, which is either canceled or immediately executed.
            Context.Resolve<ShellVM>().TopOverlay.ShowViewModel("",
                                                    new AssembliesVM(Context.Resolve<AddonLoader>(), POSService, vm, Context.Resolve<Preferences>()));
        }



        /// <summary>
        /// Counts the run under a key such as ShowModalReport-X for parameter X, then asks the POS
        /// commands to show the reports modal with the parameter appended after a space.
        /// </summary>
        private void ExecuteMainMemiRunReport(object obj)
        {
            AddToAnalyticsDictionary(string.Format("{0}-{1}", "ShowModalReport", obj));
            _posCommands.ExecuteCommand("ShowModal", "reports " + obj);
        }

        /// <summary>
        /// Refreshes one area and raises change notices for both of its properties, so the bound
        /// list and count update without reloading the other areas.
        /// </summary>
        private void ReloadMemorizedReports()
        {
            FillReportsForArea("Memorized%20Reports");
            RaisePropertyChanged("MemorizedReportItems");
            RaisePropertyChanged("MemorizedReportItemsCount");
        }

        /// <summary>
        /// Queries the report configuration for one area and keeps only Report elements that carry
        /// both sid and type. The query is deferred, so parsing sid as a long happens inside ToList
        /// within the try. A non-numeric sid, a failed query or bad XML sends the area to the
        /// catch.
        /// </summary>
        private void FillReportsForArea(string area)
        {
            try
            {
                var response = POSService.RESTQuery("report/config?menutype=" + area);
                var xml = XElement.Parse(response);
                // Example: a Report element with sid 12, type Summary and text Daily Sales becomes
                // a report with group Summary, SID 12 and name Daily Sales; an element without
                // type is dropped.
                var iwtReports = from r in xml.Elements("Report")
                                 let sid = r.Attributes("sid").FirstOrDefault()
                                 let type = r.Attributes("type").FirstOrDefault()
                                 where sid != null && type != null
                                 select (new IwtReport
                                 {
                                     ReportGroup = type.Value,
                                     SID = long.Parse(sid.Value),
                                     ReportName = r.Value,
                                     Command = RunReportCommand
                                 });
                var reportsValues = iwtReports.ToList();
                _menuReports[area] = reportsValues;
            }
            catch (Exception)
            {
                // Storing null rather than keeping the previous list means a failed reload empties
                // the area's menu and sets its count to 0.
                if (_menuReports != null)
                {
                    _menuReports[area] = null; // FB546516: Sales & Reports Menus out of sync with each other
                }
            }
        }


        /// <summary>
        /// Returns null, not an empty list, for an unloaded area, so the bound views receive null.
        /// </summary>
        private IEnumerable GetReportsByArea(string area)
        {
            if (!_menuReports.ContainsKey(area))
            {
                return null;
            }

            return _menuReports[area];
        }

        /// <summary>
        /// Missing areas and failed areas both count as 0.
        /// </summary>
        private double GetReportsCountByArea(string area)
        {
            var reports = _menuReports.ContainsKey(area) ? _menuReports[area] : null;
            return (reports != null) ? reports.Count : 0;
        }

        /// <summary>
        /// Opens a new voucher through the REPL and, only after that succeeds, sets its VouType
        /// field to Return; if the first command fails, the type is never set.
        /// </summary>
        private void ExecuteMainMenuNewReturnVoucher(object obj)
        {
            AddToAnalyticsDictionary("NewReturnVoucher");
            SwitchableExecute(() =>
            {
                POSService.REPLCommand(new REPLCommand("QBPOS", "newVoucher")).OnSuccess()
                    .Subscribe(_ =>
                        POSService.REPLCommand(new FldSetCommand("QBPOS\\Voucher", "VouType", "Return")));
            });
        }

        /// <summary>
        /// Passed to the update check as the hook that runs before an update begins. It allows the
        /// update by default and cancels it only on a server installation that reports other
        /// workstations connected, after showing the user why; both comparisons ignore case.
        /// </summary>
        private void UpdateUpdateInitiating(object sender, CancelEventArgs e)
        {
            e.Cancel = false;
            if (string.Compare("server", POSService.SimpleRESTQuery("installation/type"), true) == 0)
            {
                var otherWSAreConnected = POSService.SimpleRESTQuery("security/otherworkstationsconnected");
                if (string.Compare(otherWSAreConnected, "True", true) == 0)
                {
                    Context.Resolve<ShellVM>().DlgOverlay.ShowMessage("One or more other workstations are currently using <LineBreak/><Bold>QuickBooks Desktop Point of Sale</Bold> and must exit before the update can be downloaded and/or installed.");
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Runs one update-helper action against the main window's handle and returns silently when
        /// there is no helper or main window. A parameter that is not an EsdAction falls back to
        /// checking for updates.
        /// </summary>
        private void ExecuteMainMenuEsdCommand(object obj)
        {
            var esdHelp = Context.Resolve<EsdHelper>();

            if (esdHelp == null)
            {
                return;
            }
            if (!(Application.Current.MainWindow is Window mainWindow))
            {
                return;
            }
            var helper = new WindowInteropHelper(Application.Current.MainWindow);
            var action = EsdAction.CheckForUpdates;
            if (obj != null && obj is EsdAction)
            {
                action = (EsdAction)obj;
            }

            switch (action)
            {
                case EsdAction.CheckForUpdates:
                    // Before checking, the shell is marked for forced close and the server is told
                    // to shut down unconditionally; the code below undoes both unless the result
                    // leads to exit.
                    var shell = Application.Current.MainWindow as Shell;
                    if (shell != null)
                    {
                        shell.ForceClose = true;
                        POSService.RESTQuery("put setup/shutdownunconditionally yes");

                    }
                    var checkForUpdatesResult = esdHelp.CheckForUpdates(helper.Handle, true, UpdateUpdateInitiating, false);
                    // Result 2 calls the exit command; result 1 calls it only when the Windows
                    // major version is below 6; any other result restores normal closing on both
                    // the server and the shell.
                    switch (checkForUpdatesResult)
                    {
                        case 1: if (Environment.OSVersion.Version.Major < 6) ExecuteMainMenuExit(true); break;
                        case 2: ExecuteMainMenuExit(true); break;
                        default:
                            if (shell != null)
                            {
                                POSService.RESTQuery("put setup/shutdownunconditionally no");
                                shell.ForceClose = false;
                            }
                            break;
                    }
                    break;
                case EsdAction.History: esdHelp.ShowHistory(helper.Handle); break;
                case EsdAction.Preferences: esdHelp.ShowPreferences(helper.Handle); break;
            }
        }

        /// <summary>
        /// Gated on one entry of the access control list's Scl table.
        /// </summary>
        private bool CanExecuteMainMenuReturnsItemsCommand(object arg)
        {
            return Acl.Scl[32];
        }

        /// <summary>
        /// Opens the connection wizard in company-creation mode, or in backup mode when the
        /// parameter is exactly "backup" (a case-sensitive match). The raw parameter is counted for
        /// analytics before the switch runs.
        /// </summary>
        private void ExecuteTsConnectionWizard(object obj)
        {
            if (obj != null) AddToAnalyticsDictionary(obj.ToString());
            SwitchableExecute(() =>
              {
                  var connectionWizardType = ConnectionWizardType.CompanyCreation;
                  if (obj != null)
                  {
                      var input = obj as string;
                      if (input != null && string.Compare(input, "backup") == 0)
                      {
                          connectionWizardType = ConnectionWizardType.IwtBackup;
                      }
                  }
                  
                  var wiz = new ConnectionWizardVm(Context, POSService.MainDispatcher)
                  {
                      ConnectionWizardType = connectionWizardType
                  };
                  wiz.Reset(null);
                  Context.Resolve<ShellVM>().Overlay.ShowViewModel("QBPOS", wiz);
              });
        }

        /// <summary>
        /// Enabled by the same check as the CompanyOperations modal.
        /// </summary>
        private bool CanExecuteTsConnectionWizard(object arg)
        {
            return _posCommands.CanExecuteShowModalCommand("CompanyOperations");
        }

        #region Caching

        public AccessControlList Acl { get; private set; }


        #endregion // Caching


        #region UI Commands

        /// <summary>
        /// The parameter must be a string naming the UI command; the cast throws for any other
        /// type.
        /// </summary>
        private void ExecuteMainMenuUICommand(object obj)
        {
            SwitchableExecute(() => _posCommands.ExecuteUICommand((string)obj));
        }

        private bool CanExecuteMainMenuUICommand(object arg)
        {
            return _posCommands.CanExecuteUICommand((string)arg);
        }

        #endregion // UI Commands

        #region REPL Commands

        private bool CanExecuteMainMenuREPLCommand(object arg)
        {
            return _posCommands.CanExecuteReplCommand((string)arg);
        }

        private void ExecuteMainMenuREPLCommand(object obj)
        {
            if (obj != null) AddToAnalyticsDictionary(obj.ToString());
            SwitchableExecute(() => _posCommands.ExecuteReplCommand((string)obj));
        }

        #endregion // REPL Commands

        #region ShowModal Commands
        /// <summary>
        /// The permission check uses the name without leading underscores; for example, "_reports"
        /// is checked as "reports".
        /// </summary>
        private bool CanExecuteMainMenuShowModalCommand(object arg)
        {
            return _posCommands.CanExecuteShowModalCommand(((string)arg).TrimStart('_'));
        }

        /// <summary>
        /// Shows the specified modal command.
        /// </summary>
        /// <param name="obj">Name of the command to show as modal without the _</param>
        private void ExecuteMainMenuShowModalCommand(object obj)
        {
            // Example: "_helpIndex" becomes "helpIndex" and takes the underscore branch, while
            // "newSO" is unchanged and takes the switchable branch. Every leading underscore is
            // removed, not just one.
            var realCommand = ((string)obj).TrimStart('_');
            AddToAnalyticsDictionary(realCommand);
            if (realCommand != (string)obj)
            {
                if (realCommand.Equals("reports"))
                {
                    // The reports modal waits on the fake switch trace instead of the real one.
                    FakeSwitchableExecute(() => _posCommands.ExecuteShowModalCommand(realCommand));
                }
                else if (realCommand.Equals("helpSupport"))
                {
                    // Online help is opened directly, bypassing the POS commands.
                    ExecuteShowOnlineHelpSupport();
                }
                else
                {
                    _posCommands.ExecuteShowModalCommand(realCommand);
                    var isHelp = realCommand.Equals("helpIndex");
                    if (isHelp)
                    {
                        // After half a second, a continuation brings the window with this title to
                        // the front; the command does not wait for it.
                        Task.Delay(500).ContinueWith(t => WindowsHelper.ForegroundWindow("QuickBooks Desktop Point of Sale Help"));
                    }
                }
            }
            else
            {
                // These document commands first apply compliance rules through the document design
                // logic.
                if (realCommand == "newSO" ||
                    realCommand == "newWO" ||
                    realCommand == "newLayaway" ||
                    realCommand == "printDesigner")
                {
                    var documentDesignLogic = ComponentContextProvider.Context.Resolve<BusinessLogicProvider>().DocumentDesignLogic;
                    documentDesignLogic.ApplyCompliance();
                }
                // Opening hardware setup or workstation preferences turns on hardware analytics
                // logging in preferences; nothing in this class turns it off.
                if (realCommand.Equals("hwSetupWizard") ||
                    realCommand.Equals("wsprefs"))
                {
                    var pref = Context.Resolve<Preferences>();
                    if (pref != null)
                        pref.EnableHardwareSplunkLogs = true;
                }
                SwitchableExecute(() => _posCommands.ExecuteShowModalCommand(realCommand));
            }
            // Help-related analytics run off the calling thread, so the menu does not wait for the
            // database instance query. The match is by substring, so any command containing one of
            // these names is logged.
            Task.Run(() =>
            {
                string[] toLog = { "helpIndex", "helpSupport", "userGuide", "HWTroubleshooter", "sendFeedback", "FindLocal" };
                if (toLog.Any(realCommand.Contains))
                {
                    UpdateSplunkLog(realCommand);
                }
            });
      }
        /// <summary>
        /// With a network available, opens the online help page whose path comes from the service's
        /// XML reply; without one, opens the help page in the Help folder beside the executable.
        /// Example: an executable in C:\App gives C:\App\Help\pos_helpsupport.html. Any failure is
        /// only logged.
        /// </summary>
        private void ExecuteShowOnlineHelpSupport()
        {
            try
            {
                if (NetworkInterface.GetIsNetworkAvailable() == true)
                {
                    var posSvc = Context.Resolve<POSService>();
                    var helpdoc = posSvc.RESTQuery("IPD/111");
                    var xelement = XElement.Parse(helpdoc);
                    var path = xelement.Value;
                    if (!string.IsNullOrEmpty(path))
                    {
                        Process.Start(path);
                    }
                }
                else
                {
                    Process.Start(System.Windows.Forms.Application.ExecutablePath.ToString().Substring(0, System.Windows.Forms.Application.ExecutablePath.ToString().LastIndexOf('\\')) + @"\Help\pos_helpsupport.html");
                }
            }
            catch (Exception ex)
            {
                _LoggerInstance.Debug(ex.Message.ToString());
            }
        }

        /// <summary>
        /// Logs the selected help option to the analytics logger.
        /// </summary>
        /// <param name="OptionName">A String for the option name.</param>
        private void UpdateSplunkLog(string OptionName)
        {
            var analyticsLogger = Context.Resolve<IAnalyticsLogger>();
            var keyValues = Context.Resolve<KeyValueStorage>();

            var databaseInstance = POSService.SimpleRESTQueryStrict("get setup/DBInstance");
            // Sends the help context, the stored merchant account number, the database instance
            // and the option name; the completion callback writes the send result to the error
            // log.
            if (analyticsLogger is object)
                analyticsLogger.LogInfoAsync((args2, result) => _LoggerInstance.Error($"Sent:{result}"),
                NameValuePair.NewPair("appcontext", "Help"),
                NameValuePair.NewPair("MerchantAccountNumber", keyValues["MerchantAccountNumber"]),
                NameValuePair.NewPair("DatabaseId", databaseInstance),
                NameValuePair.NewPair("OptionName", OptionName)
                );
        }

        /// <summary>
        /// Runs the command at once when the overlay holds no switchable view model. Otherwise it
        /// subscribes to that model's switch trace, saving each trace to navigation storage and
        /// passing the command as the completion handler, so the command runs only after the
        /// sequence completes.
        /// </summary>
        public void SwitchableExecute(Action command)
        {
            var switchable = ShellOverlay.ViewModel as ISwitchable;
            if (switchable is null)
            {
                command();
            }
            else
            {
                // If the downstream REPLCommand fails, or canceling the NavTrace is canceled, we never record the switch.
                switchable.SwitchTrace.Subscribe(x => _navTraceStorage.SaveTrace(x), command);
            }
        }

        /// <summary>
        /// Same as SwitchableExecute but subscribes to FakeSwitchTrace; in this class it is used
        /// only for the reports modal.
        /// </summary>
        public void FakeSwitchableExecute(Action command)
        {
            var switchable = ShellOverlay.ViewModel as ISwitchable;
            if (switchable is null)
            {
                command();
            }
            else
            {
                // If the downstream REPLCommand fails, or canceling the NavTrace is canceled, we never record the switch.
                switchable.FakeSwitchTrace.Subscribe(x => _navTraceStorage.SaveTrace(x), command);
            }
        }

        #endregion // ShowModal Commands

        /// <summary>
        /// Starts a return through the shell with its dialog overlay and no other arguments.
        /// </summary>
        private void ExecuteMainMenuReturnItems(object obj)
        {
            SwitchableExecute(() => Context.Resolve<ShellVM>().ExecuteIwtTakeReturnItem(Context.Resolve<ShellVM>().DlgOverlay, null, null));
        }

        private void ExecuteMainMenuLogOut(object obj)
        {
            Context.Resolve<ShellVM>().ExecuteLogOutCommand();
        }

        /// <summary>
        /// Enabled by the same check as the LogInOut UI command.
        /// </summary>
        private bool CanExecuteMainMenuLogOut(object arg)
        {
            return _posCommands.CanExecuteUICommand("LogInOut");
        }

        /// <summary>
        /// Also called directly with true by the update check; the parameter is not read.
        /// </summary>
        private void ExecuteMainMenuExit(object obj)
        {
            Context.Resolve<ShellVM>().ExecuteExitCommand();
        }

        private void ExecuteMainMenuNewCustomer(object obj)
        {
            SwitchableExecute(() => Context.Resolve<ShellVM>().ExecuteNewCustomerCommand());
        }

        private void ExecuteMainMenuNewDepartment(object obj)
        {
            SwitchableExecute(() => Context.Resolve<ShellVM>().ExecuteNewDepartmentCommand());
        }

        /// <summary>
        /// Each New command is gated on the REPL command of the matching name and runs through
        /// SwitchableExecute.
        /// </summary>
        private bool CanExecuteMainMenuNewCustomer(object arg)
        {
            return _posCommands.CanExecuteReplCommand("NewCustomer");
        }

        private bool CanExecuteMainMenuNewDepartment(object arg)
        {
            return _posCommands.CanExecuteReplCommand("NewDepartment");
        }

        private void ExecuteMainMenuNewVendor(object obj)
        {
            SwitchableExecute(() => Context.Resolve<ShellVM>().ExecuteNewVendorCommand());
        }

        private bool CanExecuteMainMenuNewVendor(object arg)
        {
            return _posCommands.CanExecuteReplCommand("NewVendor");
        }

        private void ExecuteMainMenuNewItem(object obj)
        {
            SwitchableExecute(() => Context.Resolve<ShellVM>().ExecuteNewInventoryItemCommand());
        }

        private bool CanExecuteMainMenuNewItem(object arg)
        {
            return _posCommands.CanExecuteReplCommand("NewItem");
        }

        /// <summary>
        /// Runs the suggest-PO modal, then up to two chained commands. Each step waits one second
        /// after success and, only if its ResultInfo is not empty, runs that text as a root
        /// command. Example: if the modal returns text A, A is run; if A's result holds text B, B
        /// is run. An empty result or a failed step ends the chain quietly.
        /// </summary>
        private void ExecuteMainMenuSuggestPo(object obj)
        {
            var suggestPoCommand = POSService.REPLCommand(new ShowModalCommand("suggestPO"))
                                .OnSuccess()
                                .Delay(TimeSpan.FromSeconds(1))
                                .Where(cmd => !string.IsNullOrEmpty(cmd.ResultInfo))
                                .SelectMany(a =>
                                                POSService.REPLCommand(new RootCommand(a.ResultInfo))
                                                    .OnSuccess()
                                                    .Delay(TimeSpan.FromSeconds(1))
                                                    .Where(cmd => !string.IsNullOrEmpty(cmd.ResultInfo)),
                                            (a, b) => new { a, b })
                                .SelectMany(a => POSService.REPLCommand(new RootCommand(a.b.ResultInfo)),
                                            (a, c) => c);
            // Subscribing with no handlers starts the chain and discards its final result.
            suggestPoCommand.Subscribe();
        }

        private bool CanExecuteMainMenuSuggestPo(object arg)
        {
            return _posCommands.CanExecuteShowModalCommand("suggestPO");
        }

        /// <summary>
        /// Queries the server on every read; "True" in any case means network mode, and null or any
        /// other reply gives the multi-user title.
        /// </summary>
        public string SwitchDatabaseModeTitle
        {
            get
            {
                var response = POSService.SimpleRESTQuery("mode/network");
                if (response != null && response.Equals("True", StringComparison.OrdinalIgnoreCase))
                {
                    return "Switch Company File to Single User Mode";
                }
                return "Switch Company File to Multi User Mode";
            }
        }

        /// <summary>
        /// The empty property name tells WPF bindings that every property changed, so all report
        /// and title getters are read again.
        /// </summary>
        public void Connected()
        {
            RaisePropertyChanged("SwitchDatabaseModeTitle");
            RaisePropertyChanged("");
        }

        /// <summary>
        /// Loads all nine areas in sequence, each with its own REST query, then raises one refresh
        /// for every property. A failure in one area leaves the others loaded.
        /// </summary>
        public void LoadReports()
        {
            FillReportsForArea("Sales");
            FillReportsForArea("Cash%20Drawer");
            FillReportsForArea("Payments");
            FillReportsForArea("Customers");
            FillReportsForArea("Items");
            FillReportsForArea("Purchasing");
            FillReportsForArea("Employees");
            FillReportsForArea("Financial%20Exchange");
            FillReportsForArea("Memorized%20Reports");
            RaisePropertyChanged("");
        }

        private void ExecuteMainMenuShowSupportMenu(object obj)
        {
        }

        /// <summary>
        /// Forces a full collection, then waits for the finalizers that collection queued.
        /// </summary>
        private static void ExecuteTsCollectGarbage(object obj)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Turns REST logging on in the service; nothing in this class turns it off.
        /// </summary>
        private void ExecuteTsLogREST(object obj)
        {
            Context.Resolve<POSService>().IsLoggingREST = true;
        }

        /// <summary>
        /// Sends OverrideEdition with the parameter appended after a space as a root command; the
        /// result is not observed.
        /// </summary>
        private void ExecuteTsOverrideEdition(object obj)
        {
            Context.Resolve<POSService>().REPLCommand(new RootCommand("OverrideEdition " + obj));
        }

        /// <summary>
        /// Loads every saved trace and deletes each one by its ID.
        /// </summary>
        private void ExecuteTsClearNavigationHistory(object obj)
        {
            _navTraceStorage.LoadTraces().ForEach(tr => _navTraceStorage.DeleteTrace(tr.ID));
        }

        public bool IsTechSupportMenuVisible
        {
            get { return _isTechSupportMenuVisible; }
            set
            {
                _isTechSupportMenuVisible = value;
                RaisePropertyChanged("IsTechSupportMenuVisible");
            }
        }

        /// <summary>
        /// Usage counts per menu action, created on first count; the public setter lets outside
        /// code read or replace the whole dictionary.
        /// </summary>
        public ConcurrentDictionary<string, int> SttMainMenuVMDictionary { get; set; }

        /// <summary>
        /// Both gates must pass: preferences must show a pin pad model with swipe and EMV data
        /// enabled, and the server's verify reply must not be "false" in any case. Every read runs
        /// the verify query again.
        /// </summary>
        public Boolean IsEMVReportMenuVisible
        {
            get
            {
                var prefs = Context.Resolve<Preferences>();
                //If the QuickBooksManagedPayments is not set as EMV Pin pad or IsShowEmvData  is false then BELRANIX350Configuration report is disabled
                if (prefs.Hardware.IsPinPadModelWithSwipe == false || prefs.General.ShowEmvData == false)
                {
                    return false;
                }

                //If verify call is returns false the QuickBooksManagedPayments is disabled in the server
                var xelement = XElement.Parse(POSService.RESTQuery("security/" + 23 + "?verify"));
                // Any Response text other than false keeps the menu visible.
                var valueReturned = xelement.AttributeString("Response");
                if (valueReturned.Equals("false", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                return true;
            }
        }

        public Boolean SetDeviceDetails()
        {
            return true;
        }

        /// <summary>
        /// Chooses a path by the configured pin pad device. On the BELRANIX path the service checks
        /// the pin pad connection and, on success, the config report prints. The Lane5000 path
        /// first requires stored EMV parameters for the device's serial number. Any other device
        /// gets a not-connected message.
        /// </summary>
        public void ExecuteBELRANIX350ConfiguratioReport(object obj)
        {
            if (Context.Resolve<Preferences>().Hardware.PinPadDevice == PinPadDeviceEnum.BELRANIXPinPad)
            {
                POSService.REPLCommand(new REPLCommand("", "IsEMVPinpadConnected ShowErrorIfPinpadNotConnected")).OnSuccess()
                    .Subscribe(x => CheckPinPadConnection("BELRANIX350EMVConfig"));
            }
            else if(Context.Resolve<Preferences>().Hardware.PinPadDevice == PinPadDeviceEnum.Lane5000PinPad)
            {
                IEMVParameterBusinessLogic emvParameterBusinessLogic = ComponentContextProvider.Context.Resolve<BusinessLogicProvider>().EMVParameter;
                List<EMVParameter> emvparameters = null;
                XElement xelement = XElement.Parse(Context.Resolve<POSService>().RESTQuery("setup/GetPinpadDeviceSerialNumber"));
                if (xelement != null && xelement.Attribute("Response") != null)
                {
                    XAttribute xelementResponse = xelement.Attribute("Response");
                    if (xelementResponse.Value != null)
                    {
                        emvparameters = emvParameterBusinessLogic.GetEMVParameterContentForLane5000(xelementResponse.Value);
                        // Proceeds with at most two stored parameter sets, zero included; more
                        // than two sets, or no list, shows the parameters-unavailable message. The
                        // print step later needs exactly two.
                        if (emvparameters != null && emvparameters.Count <= 2)
                        {
                            POSService.REPLCommand(new REPLCommand("", "IsEMVPinpadConnected ShowErrorIfPinpadNotConnected"))
                            .OnSuccess()
                            .Subscribe(x => CheckPinPadConnection("Lane5000EMVConfig"));
                        }
                        else
                        {
                            Context.Resolve<ShellVM>().DlgOverlay.ShowMessage("EMV Paramters are not available to generate report.\nMake sure your PIN Pad is connected and updated with latest parameters.");
                        }
                    }
                }
                else
                {
                    Context.Resolve<ShellVM>().DlgOverlay.ShowMessage("Unable to get PIN Pad SerialNumber to generate report.Make sure your PIN Pad is connected.");
                }
            }
            else
            {
                string message = "Your PIN Pad is not connected." + Environment.NewLine + " Make sure your PIN Pad is connected.";
                Context.Resolve<ShellVM>().DlgOverlay.ShowMessage(message);
            }
        }

        /// <summary>
        /// Checks the pin pad connection through the service before printing the public key report,
        /// whatever device is configured.
        /// </summary>
        public void ExecuteBELRANIXPublicKeyLoadReport(object obj)
        {
            POSService.REPLCommand(new REPLCommand("", "IsEMVPinpadConnected ShowErrorIfPinpadNotConnected")).OnSuccess()
                .Subscribe(x => CheckPinPadConnection("BELRANIX350PublicKeyLoad"));
        }

        /// <summary>
        /// Runs after the service confirms a pin pad connection: logs the view to analytics, reads
        /// the device serial number, loads its EMV parameters and prints the requested report.
        /// Which report prints depends on both the report name and the configured device, and
        /// unmatched combinations print nothing. Every exception is caught and logged.
        /// </summary>
        public void CheckPinPadConnection(string reportName)
        {
            try
            {
                IComponentContext context = ComponentContextProvider.Context;
                POSService posService = context.Resolve<POSService>();
                IAnalyticsLogger analyticsLogger = context.Resolve<IAnalyticsLogger>();
                KeyValueStorage keyValues = context.Resolve<KeyValueStorage>();

                // Analytics is sent before any device work, so the view is recorded even when no
                // report prints later.
                if (analyticsLogger is object)
                    analyticsLogger.LogInfoAsync((args2, result) => _LoggerInstance.Error($"Sent:{result}"),
                   NameValuePair.NewPair("appcontext", "EMVReports"),
                   NameValuePair.NewPair("MerchantAccountNumber", keyValues["MerchantAccountNumber"]),
                   NameValuePair.NewPair("message", $"{reportName} report viewed.")
                   );

                IEMVParameterBusinessLogic emvParameterBusinessLogic = ComponentContextProvider.Context.Resolve<BusinessLogicProvider>().EMVParameter;
                EMVParameter emvparameters = null;
                List<EMVParameter> emvparameterList = null;
                _LoggerInstance.Debug("EMV Pinpad is connected");
                _LoggerInstance.Debug("Getting the Serial number for the connected PinPad");
                // The reply must carry a Response attribute; without one, the next line throws and
                // the catch logs it.
                XElement xelement = XElement.Parse(posService.RESTQuery("setup/GetPinpadDeviceSerialNumber"));
                XAttribute xelementResponse = xelement.Attribute("Response");

                if (xelementResponse.Value != null)
                {
                    _LoggerInstance.Debug("Serial number : " + xelementResponse.Value);
                    if (emvParameterBusinessLogic is object)
                    {
                        // The BELRANIX path reads one parameter set, while the Lane 5000 path reads a
                        // list of contact and contactless sets.
                        if (Context.Resolve<Preferences>().Hardware.PinPadDevice != PinPadDeviceEnum.Lane5000PinPad)
                        {
                            emvparameters = emvParameterBusinessLogic.GetEMVParameterContent(xelementResponse.Value);
                        }
                        else
                        {
                            emvparameterList = emvParameterBusinessLogic.GetEMVParameterContentForLane5000(xelementResponse.Value);
                        }
                    }
                }

                if (Context.Resolve<Preferences>().Hardware.PinPadDevice == PinPadDeviceEnum.BELRANIXPinPad && emvparameters != null)
                {
                    string xmlData = emvparameters.Content;
                    if (xmlData != null)
                    {
                        if (reportName.Equals("BELRANIX350EMVConfig"))
                        {
                            // Report objects are built and printed through the application
                            // dispatcher, because this method is reached from a subscription
                            // callback that may run on another thread.
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                BELRANIX350EMVConfig belranix350EMVConfig = new BELRANIX350EMVConfig(xmlData);
                                belranix350EMVConfig.Print();
                            });
                        }
                        if (reportName.Equals("BELRANIX350PublicKeyLoad"))
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                BELRANIX350PublicKeyLoad belranix350PublicKeyLoad = new BELRANIX350PublicKeyLoad(xmlData);
                                belranix350PublicKeyLoad.Print();
                            });
                        }
                    }
                    else
                    {
                        _LoggerInstance.Debug("EMV Contact XML might be null BELRANIX350");
                    }
                }
                else if (Context.Resolve<Preferences>().Hardware.PinPadDevice == PinPadDeviceEnum.Lane5000PinPad && emvparameterList != null)
                {
                    string deviceName = "L5000";
                    string xmlData5000emv = "";
                    string xmlData5000emvCless = "";
                    // Exactly two sets are split by IsContactLess: the one with 0 is contact and
                    // the other is contactless, in either order. Example: with contactless first
                    // and contact second, contact comes from index 1. Any other count leaves both
                    // strings empty.
                    if (emvparameterList.Count == 2)
                    {
                        if (emvparameterList[0].IsContactLess == 0)
                        {
                            xmlData5000emv = emvparameterList[0].Content;
                            xmlData5000emvCless = emvparameterList[1].Content;
                        }
                        else
                        {
                            xmlData5000emv = emvparameterList[1].Content;
                            xmlData5000emvCless = emvparameterList[0].Content;
                        }
                    }

                    // An empty contact string means the split above did not happen, so nothing
                    // prints.
                    if (reportName.Equals("Lane5000EMVConfig"))
                    {
                        if (xmlData5000emv != "")
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                Lane5000EMVConfig belranix350EMVConfig = new Lane5000EMVConfig(xmlData5000emv, xmlData5000emvCless, deviceName);
                                belranix350EMVConfig.Print();
                            });
                        }
                        else
                        {
                            _LoggerInstance.Debug("EMV Contact XML might be null Lane5000");
                        }
                    }
                    else if (reportName.Equals("BELRANIX350PublicKeyLoad"))
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            BELRANIX350PublicKeyLoad belranix350PublicKeyLoad = new BELRANIX350PublicKeyLoad(xmlData5000emv);
                            belranix350PublicKeyLoad.Print();
                        });
                    }
                }
                else
                {
                    if (Context.Resolve<Preferences>().Hardware.PinPadDevice == PinPadDeviceEnum.Lane5000PinPad)
                    {
                        _LoggerInstance.Debug("EMV Contact and contactless XML might be null Lane5000");
                    }
                }
            }
            catch (Exception ex)
            {
                _LoggerInstance.Debug("Exception during CheckPinPadConnection : " + ex.ToString());
            }
        }

        /// <summary>
        /// Counts one use of a menu action. Example: the first call for Addons stores 1, and the
        /// next call stores 2. Exceptions are swallowed, so counting never interrupts the command
        /// that called it.
        /// </summary>
        private void AddToAnalyticsDictionary(string name)
        {
            try
            {
                int count = 1;
                if (SttMainMenuVMDictionary == null)
                {
                    SttMainMenuVMDictionary = new ConcurrentDictionary<string, int>();
                }
                if (!SttMainMenuVMDictionary.ContainsKey(name))
                {
                    SttMainMenuVMDictionary.TryAdd(name, count);
                }
                else
                {
                    SttMainMenuVMDictionary.TryGetValue(name, out count);
                    count = count + 1;
                    SttMainMenuVMDictionary[name] = count;
                }
            }
            catch(Exception)
            {

            }
        }
    }
}
