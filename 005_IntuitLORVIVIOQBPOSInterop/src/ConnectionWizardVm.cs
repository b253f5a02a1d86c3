/*
 * Runs a multi-page connection wizard: it picks the first page from the installation type (server
 * or client) and the stored application state, then on each Next maps the current page id to
 * either a new page or a REPL command. Commands go through ExecuteCommand, which publishes one
 * command at a time. Their progress items go through GenericProgressAction, which updates the
 * current progress page and runs a success callback. A successful login can rewrite the stored EMV
 * parameter records and then starts a PIN pad update chain: device check, date sync, OGZ or
 * EMVDEBIT push, OAuth token, parameter file request, upload, and reboot or a final
 * SetApplicationReady. The pieces share state: the active command handles, the _doneAdminTasks and
 * _doneUnsettledBatch flags, the emvParameters snapshot, the pending serial list, NeedPINPadReboot
 * and the last RBA version text.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.Common.AnalyticsLogging;
using Intuit.LORVIVIO.QBPOSInterop.Admin;
using Intuit.LORVIVIO.QBPOSInterop.Properties;
using Intuit.LORVIVIO.QBPOSInterop.View;
using Intuit.LORVIVIO.WebStorage;
using Intuit.LORVIVIO.BusinessLogic.WorkstationInformation;
using Intuit.LORVIVIO.BusinessLogic.Model;
using Intuit.LORVIVIO.BusinessLogic.PaymentsAuthInfo;
using Intuit.LORVIVIO.BusinessLogic.Employees;
using System.IO;
using Intuit.LORVIVIO.BusinessLogic.EMVParameters;
using System.Reflection;
using Intuit.LORVIVIO.BusinessLogic;
using Logger = ZenvoVel.Logging.Logger;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// View model behind the connection wizard. CurrentPage, _history, SetCurrentPage, Reset,
    /// GoNext and CanGoNext are inherited from WizardBaseVm and are not declared here. Page
    /// navigation is keyed on the integer page ids below, so every page built here carries one of
    /// them.
    /// </summary>
    public class ConnectionWizardVm : WizardBaseVm
    {
        /// <summary>
        /// Width the computer name is padded to when a service name is built on the details page;
        /// for example "SHOP" becomes "SHOP" plus 11 spaces before the company file name. PadRight
        /// does not shorten names longer than 15 characters.
        /// </summary>
        const int ServerNameMaxLength = 15;
        /// <summary>
        /// Windows service name that is both checked and started by the admin-task logic, so the
        /// check and the start always refer to the same service.
        /// </summary>
        const string IntuitEntitlementServiceV8 = "Intuit Entitlement Service v8";

        /// <summary>
        /// Filled once in the constructor from the Location elements of "installation/previous".
        /// Its count sets HasPreviousVersions and the default radio choice, and its entries fill
        /// the convert page's version list.
        /// </summary>
        readonly List<String> _previousVersions;
        #region ILogger

        /// <summary>
        /// Per-type logger used for the Debug, Inform and Error traces of the PIN pad update flow.
        /// </summary>
        private readonly Logger Logger;

        #endregion

        #region Properties

        /// <summary>
        /// Set by SetStyle on each page change: the gray action style on the update page, the small
        /// action style elsewhere.
        /// </summary>
        public Style ExitButtonStyle { get; set; }
        /// <summary>
        /// Chooses the path GetFirstPage takes. The constructor defaults it to RegularStartup, so
        /// it must be set before the first page is requested for the replace-store or backup modes
        /// to take effect.
        /// </summary>
        public ConnectionWizardType ConnectionWizardType { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Resolves the service and preferences, then makes two synchronous REST calls.
        /// XElement.Parse throws if the "installation/previous" reply is not XML, so construction
        /// fails in that case.
        /// </summary>
        public ConnectionWizardVm(IComponentContext context, System.Windows.Threading.Dispatcher dispatcher) : base(dispatcher)
        {
            _context = context;
            Service = _context.Resolve<POSService>();
            Preferences = _context.Resolve<Preferences>();
            Logger = new Logger(GetType());
            var installationType = Service.SimpleRESTQuery("installation/type");
            // Case-insensitive match on "server". Any other reply, including null, makes this a
            // client installation, and the value never changes afterwards.
            _isServer = string.Compare("server", installationType, true) == 0;
            var previous = Service.RESTQuery("installation/previous");
            // Each Location element's text becomes one entry, in document order; that order
            // decides which version the convert page preselects.
            var prevList = XElement.Parse(previous).Elements("Location").Select(e=>e.Value);
            _previousVersions = new List<String>(prevList);

            // Default to Regular Startup
            ConnectionWizardType = ConnectionWizardType.RegularStartup;
        }
        #endregion Constructor

        #region Settings
     
        /// <summary>
        /// Used to hide the practice company from the real-company list and as the target name for
        /// every practice-mode command.
        /// </summary>
        internal const string PracticeCompanyName = "Sample Practice";

        /// <summary>
        /// Fallback caption returned by NextCaption when no page-specific label applies.
        /// </summary>
        internal const string DefaultNextCaption = "Next";
        internal const string DefaultPreviousCaption = "Previous";
        internal const string DefaultCancelCaption = "Cancel";

        /// <summary>
        /// Page ids are compared in ProcessCurrentPage, RefreshPrevPage, NextCaption and
        /// GenericProgressAction, so each id must stay unique per page kind. The practice-mode
        /// progress page reuses ReplaceStorePageId.
        /// </summary>
        internal const int ConnectToServerPageId = 1;
        internal const int ServerStartupPageId = 2;
        internal const int ClientStartupPageId = 3;
        internal const int LoginPageId = 4;
        internal const int RestoreTypeSelectionPageId = 5;
        internal const int ConvertFromPreviousVersionPageId = 6;
        internal const int BackupCompanyPageId = 7;
        internal const int RenameCompanyPageId = 8;
        internal const int ConnectToServerDetailsPageId = 9;

        internal const int CreateNewCompanyPageId = 100;
        internal const int CreateNewCompanyProgressPageId = 101;
        internal const int RestoreProgressPageId = 102;
        internal const int BackupProgressPageId = 103;
        internal const int RenameCompanyProgressPageId = 104;
        internal const int OpenCompanyProgressPageId = 105;
        internal const int ClientCompanyLookupPageId = 106;
        internal const int ReplaceStorePageId = 107;
        internal const int OpenPracticeModePageId = 108;

        internal const int OpenExistingCompanyPageId = 200;
        internal const int AdministrativeTasksPageId = 201;
        internal const int UpdateApplicationPageId = 202;
        internal const int MarkedForShutdownPageId = 203;
        internal const int LoginAsAdministratorPageId = 204;
        internal const int HelpWithConnectionPageId = 205;
        internal const int UnsettledBatchPageId = 206;

        internal const int BackupSuccessPageId = 500;

        /// <summary>
        /// Verbs that start REPL command text. GenericProgressAction checks failed commands with
        /// StartsWith(ConnectToServerCommand) to decide where to navigate, so renaming that verb
        /// changes failure handling.
        /// </summary>
        internal const string ConnectToServerCommand = "ConnectToServer";
        internal const string LoginToDatabaseCommand = "LoginToDatabase";
        internal const string SetApplicationReadyCommand = "SetApplicationReady";
        internal const string CreateNewCompanyCommand = "CreateNewCompany";
        internal const string OpenExistingCompanyCommand = "OpenExistingCompany";
        internal const string RestoreBackupCommand = "RestoreBackup";
        internal const string ConvertFromPreviousCommand = "ConvertFromPreviousVersion";
        internal const string RenameTheCompanyCommand = "RenameTheCompany";
        internal const string BackupCompanyCommand = "BackupCompany";
        internal const string CopyCompanyCommand = "CopyCompany";

        /// <summary>
        /// Used for every REST query and REPL command in the wizard flow; the separate POSService
        /// property further down is used only for the PIN pad reboot and file-send commands.
        /// </summary>
        internal readonly POSService Service;
        internal readonly Preferences Preferences;

        /// <summary>
        /// Fixed at construction; it selects the server pages, the admin checks and which database
        /// query ("current" or "last") is read.
        /// </summary>
        readonly bool _isServer;

        /// <summary>
        /// Set by ProcessCreateNewCompany. After a successful login it makes LoginToDatabase call
        /// WriteEMVParameterRecords, whose finally block clears it again.
        /// </summary>
        internal bool isCopyPreviousEMVRecords = false;
        /// <summary>
        /// True when the current PIN pad serial is in the pending list; GetRequestBody then sends
        /// "1" as lastUpdated. StartParamterDownloadProcess and UpdateParameter reset it.
        /// </summary>
        bool isCustomEMVParameterDownload = false;
        /// <summary>
        /// Working copy of the comma-separated pending serial list read from key-value storage.
        /// RemoveUpdatedSerialNumber edits it and callers write it back to storage.
        /// </summary>
        StringBuilder DownloadEMVParameterForPinPadSerialNumber;
        /// <summary>
        /// Snapshot of the EMV parameter table, taken before company-changing commands and written
        /// back by WriteEMVParameterRecords.
        /// </summary>
        IList<EMVParameter> emvParameters;
        /// <summary>
        /// Raw RBA version text from the last GetRBAversion or download check; used only in log
        /// lines and analytics.
        /// </summary>
        private string RBAResult = string.Empty;
        /// <summary>
        /// Set at the start of a parameter download. GenerateAndValidateFile, UpdateParameter and
        /// WriteOGZFile read it after that.
        /// </summary>
        private string deviceSerialNumber = string.Empty;
        /// <summary>
        /// Parsed RBA number from GetRBAversion; it selects the parameter file name and whether
        /// serials are removed from the pending list.
        /// </summary>
        int majorRBAVersion = 0;
        /// <summary>
        /// Set true by EMVParameterDownload when either reboot-preference query answers TRUE, and
        /// cleared after a successful upload. It decides between rebooting the pad and marking the
        /// application ready at the end of each path.
        /// </summary>
        public bool NeedPINPadReboot = false;
        #endregion

        /// <summary>
        /// Once set, a pending firewall registration alone no longer sends the server to the
        /// admin-tasks page.
        /// </summary>
        bool _doneAdminTasks;
        /// <summary>
        /// Once set, the unsettled-batch warning is skipped when the server page is rebuilt.
        /// </summary>
        bool _doneUnsettledBatch;

        /// <summary>
        /// Subscription that routes the active command's error and completion to ProcessException
        /// and ProcessComplete.
        /// </summary>
        IDisposable _exitSubscriber;
        /// <summary>
        /// Subscription that ignores every item and error; it exists only as a second subscriber on
        /// the published command.
        /// </summary>
        IDisposable _commandSubscriber;
        /// <summary>
        /// Handle returned by Connect on the published command; disposing it in ProcessComplete
        /// disconnects that command.
        /// </summary>
        IDisposable _commandConnector;
        /// <summary>
        /// Published form of the active command. Non-null means a command is running, which
        /// CancelWizard checks before deciding to cancel or close.
        /// </summary>
        IConnectableObservable<REPLCommandProgress> _replCommand;

        /// <summary>
        /// Reads the first Database element of the reply: its text is the service name and its name
        /// and server attributes give the company and server. For example, a Database element with
        /// name="Shop", server="PC1" and text "svc" yields CompanyName Shop, Server PC1,
        /// ServiceName svc. Returns null when no Database element exists, and throws if the reply
        /// is not XML.
        /// </summary>
        private ServerInfo ParseDatabaseInfoQuery(string query)
        {
            string response = Service.RESTQuery(query);
            XElement databaseNode = XElement.Parse(response).Elements("Database").FirstOrDefault();

            if (databaseNode != null)
            {
                string companyName = null;
                string server = null;
                string serviceName = databaseNode.Value;

                // Attributes are matched by exact, case-sensitive local name; others are ignored,
                // and a missing one leaves its field null.
                foreach (XAttribute attr in databaseNode.Attributes())
                {
                    if (attr.Name.LocalName == "name")
                    {
                        companyName = attr.Value;
                    }
                    else if (attr.Name.LocalName == "server")
                    {
                        server = attr.Value;
                    }
                }
                return new ServerInfo { CompanyName = companyName, 
                    Server = server, ServiceName = serviceName
                };
            }
            return null;
        }

        #region Style handling

        /// <summary>
        /// Runs on each page change. The resource is looked up with "as", so a missing or wrongly
        /// typed resource leaves ExitButtonStyle null.
        /// </summary>
        protected override void SetStyle(WizardPage page)
        {
            if(page.GetType() == typeof(UpdateApplicationActionPage))
                ExitButtonStyle = Application.Current.Resources["NewButtonStyle_ActionGray"] as Style;
            else
                ExitButtonStyle = Application.Current.Resources["NewButtonStyle_ActionSmall"] as Style;
            // The Next button's caption follows the page.
            RaisePropertyChanged("NextCaption");
        }
        #endregion

        #region GetFirstPage
        /// <summary>
        /// The order of checks matters. Server-only special modes come first, then the service and
        /// firewall checks, then the state-based startup page, then the generic page. A null return
        /// means a command was started and will set the page itself.
        /// </summary>
        protected override WizardPage GetFirstPage(object arg)
        {
            if (_isServer && this.ConnectionWizardType == ConnectionWizardType.ReplaceStore)
            {
                return GetReplaceStorePage();
            }

            // Backup mode falls through to the normal pages when GetBackupPage returns null, which
            // happens when the application is not Ready.
            if (_isServer && this.ConnectionWizardType == ConnectionWizardType.BackupCompany)
            {
                var p = GetBackupPage();
                if (p != null)
                    return p;
            }

            if (_isServer && this.ConnectionWizardType == ConnectionWizardType.AutomaticBackup)
            {
                // Automatic backup skips the options page and backs up to the default location
                // (null) without images.
                return ProcessBackupCompany(null, false);
            }

            if (_isServer)
            {
                var helper = new QBPOSAdminHelper();

                // Each service is checked by name; a stopped service sets the matching flag.
                var needsStartService = !helper.IsServiceRunning("QBPOSDBServiceV19");

                var needsStartEntitlementService = !helper.IsServiceRunning(IntuitEntitlementServiceV8);

                bool needsRegisterFirewall = false;

                // Firewall exceptions are checked only in network mode; in single-user mode the
                // firewall flag stays false.
                var result = Service.SimpleRESTQuery("mode/network");
                var isNetworkMode = (String.Compare("true", result, true) == 0);

                if (isNetworkMode)
                {
                    needsRegisterFirewall = !helper.IsAllQBPOSApplicationsInFirewallExceptions();
                }

                // Admin work is due when either service is stopped, or when the firewall needs
                // registering and the user has not yet handled it on the admin page.
                if (needsStartService || needsStartEntitlementService || (needsRegisterFirewall && !_doneAdminTasks))
                {
                    // On OS major version 6 or later the user is shown the admin-tasks page; older
                    // systems check group membership and run the tasks in place.
                    if (Environment.OSVersion.Version.Major >= 6)
                    {
                        return new AdministrativeTasksWizardPage(AdministrativeTasksPageId)
                               	{
                               		DoStartService = needsStartService,
                               		DoConfigureFirewall = needsRegisterFirewall,
                               		DoStartEntitlementService = needsStartEntitlementService
                               	};
                    }

                    // The builtin Administrators SID is compared as a string against each group
                    // SID in the current token.
                    var administratorSidString = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);

                    bool isAdmin = false;
                    WindowsIdentity identity = WindowsIdentity.GetCurrent();
                    if (identity != null && identity.Groups != null)
                        foreach (IdentityReference refr in identity.Groups)
                        {
                            if (refr.Value == administratorSidString.Value)
                            {
                                isAdmin = true;
                            }
                        }

                    if (isAdmin)
                    {
                        // Runs the tasks, then checks both services again, because the tasks can
                        // return without starting them when administrator access is not obtained.
                        DoAdminTasks(needsStartService, needsRegisterFirewall, needsStartEntitlementService);

                        needsStartService = !helper.IsServiceRunning("QBPOSDBServiceV19");
                        needsStartEntitlementService = !helper.IsServiceRunning(IntuitEntitlementServiceV8);

                        if (needsStartService || needsStartEntitlementService)
                        {
                            return new GenericErrorPage
                            {
                                PageDescription = "Administrator Permissions Required",
                                ErrorMessage = "Application requires Administrator privileges."
                            };
                        }

                        // Called the same way as after the admin-tasks page, then execution falls
                        // through to build the normal start page.
                        Reset(arg);
                    }
                    else if (needsStartService || needsStartEntitlementService)
                    {
                        return new GenericErrorPage
                        {
                            PageDescription = "Administrator Permissions Required",
                            ErrorMessage = "Application requires Administrator privileges."
                        };
                    }
                }
            }

            // Regular startup tries the state-based page first and falls back to
            // GetConnectionWizardPage when that returns null.
            if (this.ConnectionWizardType == ConnectionWizardType.RegularStartup)
            {
                var page = GetDefaultConnectionPage();
                if (page != null)
                    return page;
            }
            
            return GetConnectionWizardPage();
        }
        
        /// <summary>
        /// Shown only when the application is Ready; otherwise it returns null and GetFirstPage
        /// continues.
        /// </summary>
        WizardPage GetBackupPage()
        {
            ApplicationState state = ApplicationState.ReadApplicationState(Service);

            if (state.StateType == ApplicationStateType.Ready)
            {
                Preferences.LoadLocalPreferences();

                var backupCompanyPage = new BackupCompanyWizardPage(BackupCompanyPageId)
				{
					PageDescription = "Back Up Company",
				};

                if (Preferences.LocalPrefs != null)
                {
                    // The picture option comes from the inventory preferences while the rest comes
                    // from local preferences; UseDefaultLocation is always set to the opposite of
                    // UseAlternateLocation.
                    backupCompanyPage.IsPicturesOn = Preferences.Inventory.AssignImagesToItems;
                    backupCompanyPage.IncludeImages = Preferences.LocalPrefs.IncludeImagesIntoBackup;
                    backupCompanyPage.AlternateLocation = Preferences.LocalPrefs.AltBackupLocation;
                    backupCompanyPage.UseAlternateLocation = Preferences.LocalPrefs.UseAltBackupLocation;
                    backupCompanyPage.UseDefaultLocation = !Preferences.LocalPrefs.UseAltBackupLocation;
                }
                return backupCompanyPage;
            }
            return null;
        }

        /// <summary>
        /// Sets a progress page first so GenericProgressAction finds a GenericProgressPage, then
        /// starts "ReplaceStore". On success RestartWizard rebuilds the page from state. It returns
        /// null because the page is already set.
        /// </summary>
        WizardPage GetReplaceStorePage()
        {
            var replaceStorepage = new GenericProgressPage(ReplaceStorePageId)
				{
					PageDescription = "Change to Remote Store ...",
				};
            SetCurrentPage(replaceStorepage);

            RootCommand cmd = new RootCommand("ReplaceStore") {ProgressHandled = true};

            var src_replCommand = Service.REPLCommand(cmd);

            // The synthetic New item clears the page's error and progress text before the real
            // progress arrives.
            var replCommand = (src_replCommand)
                .StartWith(new REPLCommandProgress(cmd, CommandStatus.New, ""))
                .Do(x => GenericProgressAction(x, RestartWizard));

            ExecuteCommand(replCommand);
            return null;
        }

        /// <summary>
        /// Maps the stored application state to a start page. A null return means either nothing
        /// fits or a command was started.
        /// </summary>
        WizardPage GetDefaultConnectionPage()
        {
            ApplicationState state = ApplicationState.ReadApplicationState(Service);

            switch (state.StateType)
            {
                case ApplicationStateType.Disconnected:
                    // A server reads the current database, a client the last one used.
                    ServerInfo serverInfo = ParseDatabaseInfoQuery(_isServer ? "databases/current" : "databases/last");
                    if (serverInfo != null)
                    {
                        // The server info is recorded even when its service name is empty, before
                        // the check below.
                        CompanyFileInformation.SetServerInfo(serverInfo);

                        // Disconnected with no service name gives null, so the caller falls back
                        // to the generic connection page.
                        if (!String.IsNullOrEmpty(serverInfo.ServiceName))
                        {
                            return new ConnectToServerStartupPage(ConnectToServerPageId)
                            {
                                ServerInfo = serverInfo
                            };                                        
                        }                        
                    }
                    break;

                case ApplicationStateType.Connected:
                    return ConnectionWizardHelper.GetLoginPage(this);

                case ApplicationStateType.Verified:
                    // Verified state is promoted to ready with SetApplicationReady; success shows
                    // the connected page and this method returns null.
                    RootCommand cmdSetReady = new RootCommand(SetApplicationReadyCommand) {ProgressHandled = true};

                    var replCommand = (Service.REPLCommand(cmdSetReady))
                        .StartWith(new REPLCommandProgress(cmdSetReady, CommandStatus.New, ""))
                        .Do(x =>
                        {
                            GenericProgressAction(x, 
                                () => SetCurrentPage(new SuccessfullyConnectedPage()));
                        });

                    ExecuteCommand(replCommand);
                    return null;

                case ApplicationStateType.Ready:
                    // CancelWizard runs before the success page is returned; with no command
                    // active it clears the overlay and calls the base cancel.
                    CancelWizard(null);
                    var page = new SuccessfullyConnectedPage();
                    return page;
            }
            return null;
        }

        /// <summary>
        /// On a server, builds the startup page from license, network mode, the current database
        /// and the company list. On a client, returns a locating progress page whose Next starts
        /// the asynchronous server lookup.
        /// </summary>
        WizardPage GetConnectionWizardPage()
        {
            if (_isServer)    // server
            {
                int edition = 0;

                string license = Service.RESTQuery("setup/license");

                XElement root = XElement.Parse(license);

                if (root != null)
                {
                    foreach (XAttribute attrib in root.Attributes())
                    {
                        // The edition attribute name is matched case-insensitively. TryParse
                        // leaves 0 on failure, and 0 is treated as the free edition.
                        if (String.Compare(attrib.Name.LocalName, "edition", true) == 0)
                        {
                            #region Check the result
                            Int32.TryParse(attrib.Value, out edition);
                            #endregion
                        }
                    }
                }

                bool isInMultiUserMode = false;

                if (edition > 0)     // multi user
                {
                    // Network mode is read only for non-free editions; "true" or "yes" in any case
                    // turns it on.
                    license = Service.SimpleRESTQuery("mode/network");

                    if (String.Compare(license, "true", true) == 0 ||
                        String.Compare(license, "yes", true) == 0)
                        isInMultiUserMode = true;
                }

                var currentDBServerInfo = ParseDatabaseInfoQuery("databases/current");

                var state = ApplicationState.ReadApplicationState(Service);
                // The unsettled-batch warning appears only while Ready, before _doneUnsettledBatch
                // is set, and when the UnsettledBatch bit is present in the state's actions.
                if (state.StateType == ApplicationStateType.Ready &&
                    !_doneUnsettledBatch &&
                    (state.Actions & ApplicationActions.UnsettledBatch) != 0)
                {
                    return new UnsettledBatchWarningPage(Service, UnsettledBatchPageId)
                           	{
                                CompanyName = (currentDBServerInfo != null) ? currentDBServerInfo.CompanyName : ""
                           	};
                }

                var serverPage = new ServerStartupWizardPage(ServerStartupPageId)
                                 	{
                                 	    FreeEdition = edition == 0,
                                 	    NetworkMode = isInMultiUserMode
                                 	};

                if (currentDBServerInfo != null)
                {
                    // The practice company is never shown as the currently open company.
                    if (String.Compare(currentDBServerInfo.CompanyName, PracticeCompanyName, true) != 0)
                    {
                        serverPage.CurrentlyOpenCompany = currentDBServerInfo.CompanyName;
                    }
                }

                // retrieve list of companies
                license = Service.RESTQuery("files/real");
                
                // Company names are sorted case-insensitively in the current culture, and an empty
                // list is stored as null.
                var files = XElement.Parse(license).Elements("File");
                if (files != null)
                {
                    var cmpList = files.Select(e => e.Value).OrderBy(e => e, StringComparer.CurrentCultureIgnoreCase);
                    serverPage.ExistingCompanies = new List<string>(cmpList);
                    if (serverPage.ExistingCompanies.Count == 0)
                        serverPage.ExistingCompanies = null;
                }

                if (serverPage.ExistingCompanies != null)
                {
                    if (currentDBServerInfo != null)
                    {
                        // Walks the list once. For example, [A, Sample Practice, Shop] with Shop
                        // current sets CurrentCompany to Shop, finds the practice entry at index 1
                        // and leaves [A, Shop] with PracticeExists true. Both matches here are
                        // case-sensitive, and practice detection only happens when a current
                        // database exists.
                        int practiceIndex = -1;
                        int index = 0;
                        while (index < serverPage.ExistingCompanies.Count)
                        {
                            var company = serverPage.ExistingCompanies[index];
                            if (string.Compare(company, currentDBServerInfo.CompanyName) == 0)
                            {
                                serverPage.CurrentCompany = company;
                            }

                            if (String.Compare(company, PracticeCompanyName) == 0)
                            {
                                practiceIndex = index;
                            }
                            index++;
                        }

                        if (practiceIndex >= 0)
                        {
                            serverPage.PracticeExists = true;
                            serverPage.ExistingCompanies.RemoveAt(practiceIndex);
                        }
                    }

                    // cleanup the list
                    if (serverPage.ExistingCompanies.Count == 0)
                        serverPage.ExistingCompanies = null;
                }

                serverPage.HasPreviousVersions = _previousVersions.Count > 0;

                // Default choice: open existing when real companies remain, else convert when
                // older versions exist, else create new.
                if (serverPage.ExistingCompanies != null)
                    serverPage.DoOpenExistingChecked = true;
                else if (_previousVersions.Count > 0)
                    serverPage.DoConvertFromPreviousChecked = true;
                else
                    serverPage.DoCreateNewChecked = true;

                return serverPage;
            }

            // Client path: this page only shows status; the lookup starts when Next is processed
            // for ClientCompanyLookupPageId.
            return new GenericProgressPage(ClientCompanyLookupPageId)
            {
                PageDescription = "Locating servers",
            };
        }


        /// <summary>
        /// Going back from the help page to the client startup page rebuilds the client page so a
        /// new lookup runs; it returns null in every other case.
        /// </summary>
        protected override WizardPage RefreshPrevPage(WizardPage prevPage)
        {
            if (CurrentPage.PageId == HelpWithConnectionPageId)
            {
                if (prevPage.PageId == ClientStartupPageId)
                {
                    return GetConnectionWizardPage();
                }
            }

            return null;
        }
        #endregion

        #region ProcessCurrentPage

        /// <summary>
        /// Next handler. A returned page is shown, while null is returned either when a command was
        /// started and will change the page itself, or when the input is incomplete.
        /// </summary>
        protected override WizardPage ProcessCurrentPage(object arg)
        {
            if (CurrentPage == null)
                return null;

            switch (CurrentPage.PageId)
            {
                case ConnectToServerPageId:
                    return ConnectToServer();

                case LoginPageId:
                    return LoginToDatabase();


                // The lookup runs asynchronously and its result is observed on the dispatcher, so
                // both handlers can create and set pages.
                case ClientCompanyLookupPageId:
                    {
                        var page = CurrentPage as GenericProgressPage;
                        if (page != null)
                        {
                            page.ProgressMessage = "Locating available servers...";
                            page.IsProgressActive = true;
                        }

                        var observable = Service.RESTQueryAsync("databases/real");

                        observable.ObserveOnDispatcher()
                            .Subscribe(ServerLookupFinished,
                                        ServerLookupException);
                        return null;
                    }

                case ServerStartupPageId:
                    return GetServerStartupPage();

                case CreateNewCompanyPageId:
                    return ProcessCreateNewCompany();

                // Uses the default backup file or the alternate one depending on the page choice;
                // an empty company name or file leaves the page in place.
                case RestoreTypeSelectionPageId:
                    {
                        var page = CurrentPage as RestoreFromBackupSelectionWizardPage;
                        var companyName = page.CompanyName;

                        var backupFile = page.FromDefaultBackup ?
                            page.CurrentBackupFileName : page.AlternateBackupFile;

                        if (!String.IsNullOrEmpty(companyName) &&
                            !String.IsNullOrEmpty(backupFile))
                        {
                            return ProcessRestoreCompany(companyName, backupFile, page.SingleUserMode);
                        }
                        break;
                    }

                case ConvertFromPreviousVersionPageId:
                    {
                        var page = CurrentPage as ConvertFromPreviousVersionWizardPage;

                        if (!String.IsNullOrEmpty(page.SelectedVersion) &&
                            !String.IsNullOrEmpty(page.CompanyName))
                        {
                            return ProcessConvertFromPreviousVersion(page.CompanyName,
                                page.SelectedVersion, page.SingleUserMode);
                        }
                        break;
                    }

                // Any non-null argument is treated as a help request and opens the help page
                // before the page's choices are read.
                case ClientStartupPageId:
                    var clientPage = CurrentPage as ClientStartupWizardPage;
                    if (arg != null)
                        return new HelpWithConnectionWizardPage(HelpWithConnectionPageId);

                    if (clientPage.DoConnectToLocated && clientPage.SelectedCompany != null)
                    {
                        return new ConnectToServerStartupPage(ConnectToServerPageId)
                               {
                                   ServerInfo = clientPage.SelectedCompany
                               };
                    }
                    if (clientPage.DoSpecifyDetails)
                    {
                        // The details page gets GoNext as its help action, so help from there
                        // re-enters this method.
                        return new ConnectToServerDetailsPage(ConnectToServerDetailsPageId, Service) { showHelp = GoNext };
                    }
                    break;

                case ConnectToServerDetailsPageId:
                    var connectToServerDetailsPage = CurrentPage as ConnectToServerDetailsPage;

                    // The failure flag is cleared before moving to help so that returning to the
                    // details page does not jump straight to help again.
                    if (connectToServerDetailsPage.connectionFailed)
                    {
                        connectToServerDetailsPage.connectionFailed = false;
                        return new HelpWithConnectionWizardPage(HelpWithConnectionPageId);
                    }
                    if (connectToServerDetailsPage.ReadyToConnect)
                    {
                        // Builds the server info from the typed values; the service name is
                        // "qbpr10", then the computer name padded to ServerNameMaxLength, then the
                        // company file name.
                        return new ConnectToServerStartupPage(ConnectToServerPageId)
                        {
                            ServerInfo = new ServerInfo()
                            {                                
                                CompanyName = connectToServerDetailsPage.CompanyFile,
                                Server = connectToServerDetailsPage.ComputerName,
                                ServiceName = String.Format("qbpr10{0}{1}", connectToServerDetailsPage.ComputerName.PadRight(ServerNameMaxLength),
                                                                            connectToServerDetailsPage.CompanyFile)
                            }
                        };
                    }
                    break;

                case RenameCompanyPageId:                
                    {
                        var page = CurrentPage as RenameTheCompanyWizardPage;
                        if (!String.IsNullOrEmpty(page.NewCompanyName))
                        {
                            return ProcessRenameCompany(page.NewCompanyName);
                        }
                        break;
                    }

                case BackupCompanyPageId:
                    {
                        var page = CurrentPage as BackupCompanyWizardPage;
                        // The alternate location is passed only when chosen; null makes
                        // ProcessBackupCompany use the default location.
                        return ProcessBackupCompany(page.UseAlternateLocation ? page.AlternateLocation : null, page.IncludeImages);
                    }
                case AdministrativeTasksPageId:
                    {
                        // SkipTask marks the admin work as done so a firewall-only need does not
                        // bring the page back; otherwise the selected tasks run.
                        var page = CurrentPage as AdministrativeTasksWizardPage;
                        if(page != null)
                        {
                        if (page.SkipTask)
                            _doneAdminTasks = true;
                        else
                            DoAdminTasks(page.DoStartService,
                                page.DoConfigureFirewall, page.DoStartEntitlementService);
                        }

                        // In both cases, re-checks to reconfigure the start page
                        Reset(arg);

                        break;
                    }
                case OpenPracticeModePageId:
                    return GetOpenPracticeModePage();            

                case OpenExistingCompanyPageId:
                    return ProcessOpenExistingCompany();

                // Marks the warning as seen before rebuilding, so the rebuilt server page skips
                // it.
                case UnsettledBatchPageId:
                    _doneUnsettledBatch = true;
                    return GetConnectionWizardPage();
            }

            return null;
        }

        /// <summary>
        /// Lookup failure still shows the client startup page, with an empty list and help wired to
        /// GoNext and CanGoNext.
        /// </summary>
        void ServerLookupException(Exception obj)
        {
            var page = new ClientStartupWizardPage(ClientStartupPageId);
            page.ShowHelp = new DelegatingCommand
                            {
                                ExecuteRequested = GoNext,
                                CanExecuteRequested = CanGoNext
                            };

            SetCurrentPage(page);
        }

        /// <summary>
        /// Parses the lookup reply, turns each Database element into a ServerInfo, sorts by server
        /// then company name (case-insensitive), and preselects the first entry. A parse failure is
        /// handled as a lookup failure.
        /// </summary>
        void ServerLookupFinished(string response)
        {
            XElement root;
            try
            {
                root = XElement.Parse(response);
            }
            catch (Exception ex)
            {
                ServerLookupException(ex);
                return;
            }
            var elements = root.Elements("Database");
            var temp = elements.Select(e =>
                            {
                                XAttribute databaseNameAttribute = e.Attribute("name");
                                XAttribute computerNameAttribute = e.Attribute("computer");

                                // A missing attribute becomes null; the culture comparer sorts
                                // null names before all others.
                                return new ServerInfo
                                       	{
                                       		CompanyName = databaseNameAttribute != null ? databaseNameAttribute.Value : null,
                                       		Server = computerNameAttribute != null ? computerNameAttribute.Value : null,
                                       		ServiceName = e.Value
                                       	};
                            }
                    ).OrderBy(s => s.Server, StringComparer.CurrentCultureIgnoreCase)
                    .ThenBy(s => s.CompanyName, StringComparer.CurrentCultureIgnoreCase);

            var page = new ClientStartupWizardPage(ClientStartupPageId);
            page.ShowHelp = new DelegatingCommand
                            {
                                ExecuteRequested = GoNext,
                                CanExecuteRequested = CanGoNext
                            };
            page.ExistingCompanies.AddRange(temp);
            // With no servers found the page switches to typing the details and reports itself as
            // not connected.
            if (page.ExistingCompanies.Count > 0)
            {
                page.SelectedCompany = page.ExistingCompanies[0];
                page.IsConnected = true;
            }
            else
            {
                page.DoSpecifyDetails = true;
                RaisePropertyChanged("DoSpecifyDetails");
                page.IsConnected = false;
            }
            RaisePropertyChanged("IsConnected");
            SetCurrentPage(page);
        }

        /// <summary>
        /// Sends "setup/&lt;query&gt;" and returns the Response attribute only when the root's
        /// Result attribute equals "success" in any case. A null reply, another result, a missing
        /// attribute or any exception returns null, which callers treat as "not available". For
        /// example, a root with Result="Success" and Response="X" returns "X".
        /// </summary>
        private string GetRestQueryResult(string query)
        {
            try
            {
                var service = _context.Resolve<POSService>();                
                string result = service.RESTQuery(String.Format("setup/{0}", query));

                if (result == null)
                {
                    return null;
                }

                XElement root = XElement.Parse(result);
                XAttribute resultAttribute = root.Attribute("Result");
                XAttribute responseAttribute = root.Attribute("Response");

                if (resultAttribute != null && resultAttribute.Value.Equals("success", StringComparison.OrdinalIgnoreCase) &&
                    responseAttribute != null)
                {
                    return responseAttribute.Value;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Milliseconds since 1970-01-01 as text, rounded by Convert.ToInt64. DateTime subtraction
        /// ignores Kind, so callers pass UtcNow to get Unix time; for example, 00:00:01 on that day
        /// gives "1000".
        /// </summary>
        private String GetEpochTime(DateTime time)
        {
            var timeSpan = (time - new DateTime(1970, 1, 1, 0, 0, 0, 0));
            return Convert.ToInt64(timeSpan.TotalMilliseconds).ToString();
        }

        /// <summary>
        /// Inverse of GetEpochTime: a stored millisecond count back to a date counted from
        /// 1970-01-01.
        /// </summary>
        private DateTime GetDateFromMilliseconds(double milliSecond)
        {
            var utcTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            return utcTime.AddMilliseconds(milliSecond);
        }

        /// <summary>
        /// Records now as the last poll time; the download flow calls it before sending the
        /// request, so a failed request still counts toward the polling interval.
        /// </summary>
        private void UpdatePollingTimestamp()
        {
            var service = _context.Resolve<POSService>();                
            service.RESTQuery(String.Format("setup/SetLastPollDateForParameterDownload {0}", GetEpochTime(DateTime.UtcNow)));
        }

        /// <summary>
        /// Closes the PIN pad connection through the setup query; the reply is ignored.
        /// </summary>
        private void ClosePINPadPort()
        {
            GetRestQueryResult("ClosePINPadConnection");
        }

        /// <summary>
        /// Stores now as the last time a parameter file was applied; the reply is not checked.
        /// </summary>
        private void SetLastUpdatedTimestampForParameterDownloadFile()
        {
            var service = _context.Resolve<POSService>();
            service.RESTQuery(String.Format("setup/SetLastUpdatedTimestampForParameterDownload {0}", GetEpochTime(DateTime.UtcNow)));
        }

        /// <summary>
        /// Marks the OGZ file as applied so EMVParameterDownload does not push it again.
        /// </summary>
        private void SetIsOGZApplied()
        {
            var service = _context.Resolve<POSService>();
            service.RESTQuery(String.Format("setup/SetIsOGZApplied True"));
        }

        /// <summary>
        /// Marks the new EMV file as applied, which stops the RBA 23 EMVDEBIT step from running
        /// again.
        /// </summary>
        private void SetIsEMVNewFilePushed()
        {
            var service = _context.Resolve<POSService>();                
            service.RESTQuery(String.Format("setup/SetIsNewEMVApplied TRUE"));
        }

        /// <summary>
        /// Sends a date string in the caller's format ("MMddyyHHmmss" in UpdatePinPadDateIfNeeded)
        /// to the device.
        /// </summary>
        private void SetDeviceDate(string currentDate)
        {
            var service = _context.Resolve<POSService>();
            service.RESTQuery(String.Format("setup/SetDeviceDate {0}", currentDate));
        }

        private void SetDeviceTime(string currentDate)
        {
            var service = _context.Resolve<POSService>();
            service.RESTQuery(String.Format("setup/SetDeviceTime {0}", currentDate));
        }

        /// <summary>
        /// Builds the JSON request body by string formatting. With no stored timestamp, serial
        /// "123" and device name "l5000", the result is {
        /// "lastUpdated":"1","deviceSerial":"123","deviceType":"L5000"}. Serial and device type are
        /// added only when present, and the local deviceSerialNumber here hides the field of the
        /// same name.
        /// </summary>
        private string GetRequestBody()
        {
            string lastEMVParamUpdatedTimestamp = GetRestQueryResult("LastUpdatedTimestampForEMVParameterFile");
            string deviceSerialNumber = GetRestQueryResult("GetPinpadDeviceSerialNumber");
            string deviceName = GetRestQueryResult("GetPinpadDeviceName");

            // A custom download for a pending serial ignores the stored timestamp and sends "1",
            // the same value used when no timestamp is stored.
            if (isCustomEMVParameterDownload)
            {
                lastEMVParamUpdatedTimestamp = string.Empty;
            }

            StringBuilder requestBody = new StringBuilder();
            requestBody.Append(string.Format("{0} \"lastUpdated\":\"{1}\"", "{", (string.IsNullOrEmpty(lastEMVParamUpdatedTimestamp) || string.IsNullOrEmpty(lastEMVParamUpdatedTimestamp.Trim())) ? "1" : lastEMVParamUpdatedTimestamp));

            if (!string.IsNullOrEmpty(deviceSerialNumber))
            {
                requestBody.Append(string.Format(",\"deviceSerial\":\"{0}\"", deviceSerialNumber));
            }
            if (!string.IsNullOrEmpty(deviceName))
            {
                requestBody.Append(string.Format(",\"deviceType\":\"{0}\"", deviceName.ToUpperInvariant()));
            }
            requestBody.Append("}");
            return requestBody.ToString();
        }

        /// <summary>
        /// Applies only to the L5000 name with RBA 6810 or later, and only while the serial is not
        /// yet in the contactless-limit list. It adds the serial to the pending EMV list, moves the
        /// last poll date back 90 days so the interval check passes, and resets the stored
        /// timestamp for that serial. The serial joins the contactless-limit list only after both
        /// files upload, so this repeats on each download until then.
        /// </summary>
        private void UpdatePinpadForContactlessLimitIncrease(string deviceSerialNumber)
        {
            if (majorRBAVersion >= 6810 && GetRestQueryResult("GetPinpadDeviceName") == "L5000")
            {
                var kvs = _context.Resolve<KeyValueStorage>();
                var existingSerialNumbers = kvs["PinPadSerialNosToBeUpdateContactLessLimit"].Split(',');
                // Blank entries and duplicates are dropped before the lookup, so a stored value
                // like "A,,A" is read as [A].
                List<string> deviceSerialNumbers = existingSerialNumbers.Where(s => !string.IsNullOrWhiteSpace(s)).Distinct().ToList();
                if (deviceSerialNumbers.IndexOf(deviceSerialNumber) < 0)
                {
                    Logger.Debug("Updating Pinpad For Contactless Limit Increase");
                    existingSerialNumbers = kvs["PinPadSerialNosToBeUpdateEMVParameter"].Split(',');
                    deviceSerialNumbers = existingSerialNumbers.Where(s => !string.IsNullOrWhiteSpace(s)).Distinct().ToList();
                    if (deviceSerialNumbers.IndexOf(deviceSerialNumber) < 0)
                    {
                        deviceSerialNumbers.Add(deviceSerialNumber);
                    }
                    kvs["PinPadSerialNosToBeUpdateEMVParameter"] = string.Join(",", deviceSerialNumbers.ToArray());
                    Logger.Debug("PinPadSerialNosToBeUpdateEMVParameter:" + kvs["PinPadSerialNosToBeUpdateEMVParameter"]);
                    var service = _context.Resolve<POSService>();
                    service.RESTQuery(String.Format("setup/SetLastPollDateForParameterDownload {0}", GetEpochTime(DateTime.UtcNow.AddDays(-90))));
                    var _logic = ComponentContextProvider.Context.Resolve<BusinessLogicProvider>().EMVParameter;
                    var sRowsUpdated = _logic.ResetTimestampLane5000ContactLimit(deviceSerialNumber);
                    Logger.Debug("Records updated in EMVParameter table for contactless limit incrase : " + sRowsUpdated.ToString());
                }
            }
        }

        /// <summary>
        /// Requests the parameter file when the polling interval allows, saves the reply, generates
        /// the device file(s) and uploads them over REPL. A contactless second file is chained
        /// inside the first upload's completion. ReplInProgrss keeps the finally block from
        /// finishing the wizard while upload callbacks are still pending; when it stays false, the
        /// finally block logs analytics and either reboots the pad or closes the port and sets the
        /// application ready.
        /// </summary>
        private void StartParamterDownloadProcess(REPLCommandProgress replCommandProgress, string oAuthHeader)
        {
            var errorMessage = string.Empty;
            var message = string.Empty;
            var page = CurrentPage as GenericProgressPage;
            var kvs = _context.Resolve<KeyValueStorage>();
            var polling = string.Empty;
            string emvParameterFile = string.Empty;
            string emvParameterClessFile = string.Empty;
            string emvParameterFileName = string.Empty;
            string emvParameterClessFileName = string.Empty;
            isCustomEMVParameterDownload = false;
            int IntCntrFileUpload = 0;
            DownloadEMVParameterForPinPadSerialNumber = new StringBuilder();
            bool isContactlessParamRequired = false;

            if (page == null)
            {
                return;
            }

            var valuePairs = new List<NameValuePair>();
            var eMVParametersToUpdate = new List<EMVParameter>();
            bool ReplInProgrss = false;
            // Also refreshes RBAResult as a side effect of GetRBAversion.
            majorRBAVersion = GetRBAversion();

            try
            {

                var posRest = _context.Resolve<POSRest>();
                var service = _context.Resolve<POSService>();
                
                if (replCommandProgress.Status == CommandStatus.Success)
                {
                    Logger.Debug("Starting EMV parameter download.");
                    deviceSerialNumber = GetRestQueryResult("GetPinpadDeviceSerialNumber");
                    UpdatePinpadForContactlessLimitIncrease(deviceSerialNumber);
                    // The pending list is copied before any removal so later updates can write the
                    // edited copy back to storage.
                    DownloadEMVParameterForPinPadSerialNumber.Append(kvs["PinPadSerialNosToBeUpdateEMVParameter"]);
                    string lastPollDateForParameterDownload = GetRestQueryResult("LastPollDateForParameterDownload");

                    // Settings are read from the config file of QBPOSShell.exe in this assembly's
                    // directory, not from this assembly's own config.
                    var config = ConfigurationManager.OpenExeConfiguration(
                                       Path.Combine(Path.GetDirectoryName(
                                       Assembly.GetExecutingAssembly().Location), "QBPOSShell.exe"));

                    // The serial is looked up as a substring of the comma-joined list; a hit
                    // selects the reset frequency (default 1 day) instead of the regular one
                    // (default 30 days).
                    if (DownloadEMVParameterForPinPadSerialNumber.ToString().Contains(deviceSerialNumber))
                    {
                        polling = config.AppSettings.Settings["EMVParameterDownloadResetFrequencyInDays"] != null ? config.AppSettings.Settings["EMVParameterDownloadResetFrequencyInDays"].Value : "1";
                        Logger.Inform("PIN pad:" + deviceSerialNumber + " is upgraded " + RBAResult + " and trying to fetch the cap keys and pollingFrequency is " + polling);
                        isCustomEMVParameterDownload = true;
                    }
                    else
                    {
                        polling = config.AppSettings.Settings["EMVParameterDownloadFrequencyInDays"] != null ? config.AppSettings.Settings["EMVParameterDownloadFrequencyInDays"].Value : "30";
                        Logger.Inform("PIN pad:" + deviceSerialNumber + " is trying to fetch the common polling cap keys and pollingFrequency is " + polling);
                    }

                    // Proceeds when no poll date is stored or when more days than the interval
                    // have passed. For example, a last poll 10 days ago with polling "30" returns
                    // here, and the finally block still logs and sets the application ready.
                    if (string.IsNullOrEmpty(lastPollDateForParameterDownload.Trim()) || (DateTime.UtcNow - this.GetDateFromMilliseconds(Convert.ToDouble(lastPollDateForParameterDownload))).TotalDays > Convert.ToDouble(polling))
                    {
                        UpdatePollingTimestamp();
                    }
                    else
                    {
                        message = "File will be downloaded after configured polling frequency interval.";

                        Logger.Debug(message);
                        return;
                    }

                    // Exit is disabled while the pad is updated; the finally block and the
                    // completion handlers enable it again.
                    Messenger.SendMessage(new EnableExitInConnectionWizard() { IsEnable = false });

                    message = "Updating PIN pad. Please do not disconnect the device.";
                    Logger.Debug(message);
                    page.ProgressMessage = message;
                    page.IsProgressActive = true;
                    
                    // Sets TLS 1.2 on ServicePointManager, which affects every later request in
                    // the process.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    string requestUrl = GetV2Url(posRest.WebEnvironment);
                    var request = (HttpWebRequest)WebRequest.Create(requestUrl);
                    request.Method = "POST";
                    request.Headers.Add(HttpRequestHeader.Authorization, oAuthHeader);
                    request.ContentType = "application/json";
                    // Each request gets a new GUID as its Request-Id; the company id comes from
                    // the stored Realm value.
                    request.Headers.Add("Request-Id", Guid.NewGuid().ToString());
                    request.Headers.Add("Company-Id", kvs["Realm"]);
                    
                    var requestBodyData = Encoding.UTF8.GetBytes(GetRequestBody());
                    
                    request.ContentLength = requestBodyData.Length;
                    using (var requestStream = request.GetRequestStream())
                    {
                        requestStream.Write(requestBodyData, 0, requestBodyData.Length);
                    }
                    // GetResponse throws WebException for status codes such as 304 and 401; those
                    // are handled in the catch below, not in this branch.
                    var response = (HttpWebResponse)request.GetResponse();
                    valuePairs.Add(new NameValuePair("EmvParameterDownloadUrl", requestUrl));
                    valuePairs.Add(new NameValuePair("statuscode", response.StatusCode.ToString()));
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (var stream = response.GetResponseStream())
                        using (var sr = new StreamReader(stream))
                        {
                            var result = sr.ReadToEnd();
                            // The raw reply is written to a fixed file in roaming application
                            // data; the parser reads it from there to produce the device file.
                            var chaseParameterFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EMV_POS_TERM_DATA.v001");                            
                            valuePairs.Add(new NameValuePair("majorRBAVersion", majorRBAVersion.ToString()));
                            valuePairs.Add(new NameValuePair("deviceSerialNumber", deviceSerialNumber));

                            // File choice by RBA version: 23 uses EMVDEBIT.XML, 15 uses
                            // EMVCONTACT.XML, and the L5000 name above 6000 uses EMVDEBIT.XML plus
                            // EMVCLESS.XML. Any other version leaves the target path empty.
                            if (majorRBAVersion == 23)
                            {
                                emvParameterFileName = "EMVDEBIT.XML";
                                emvParameterFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), emvParameterFileName);
                            }
                            else if (majorRBAVersion == 15)
                            {
                                emvParameterFileName = "EMVCONTACT.XML";
                                emvParameterFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), emvParameterFileName);
                            }
                            else if (GetRestQueryResult("GetPinpadDeviceName") == "L5000" && majorRBAVersion > 6000)
                            {
                                isContactlessParamRequired = true;
                                emvParameterFileName = "EMVDEBIT.XML";
                                emvParameterClessFileName = "EMVCLESS.XML";
                                emvParameterFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), emvParameterFileName);
                                emvParameterClessFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), emvParameterClessFileName);
                                valuePairs.Add(new NameValuePair("isContactlessParamRequired", isContactlessParamRequired.ToString()));
                            }

                            File.WriteAllText(chaseParameterFile, result);
                            
                            IEMVParameterBusinessLogic emvParameterBusinessLogic = ComponentContextProvider.Context.Resolve<BusinessLogicProvider>().EMVParameter;
                            EMVParameterParser emvParameterParser = new EMVParameterParser();
                            // Versions above 6000 are treated as L5000, everything else as BELRANIX350.
                            // The device name is stored on each EMV record.
                            emvParameterParser.DeviceName = majorRBAVersion > 6000 ? "L5000" : "BELRANIX350";
                            // A false result (generation failure, missing file, or a file already
                            // recorded for this serial) skips the upload, and the finally block
                            // completes the wizard.
                            if (GenerateAndValidateFile(emvParameterParser, chaseParameterFile, emvParameterFile, emvParameterFileName, ref valuePairs))
                            {
                                // The single-file case asks the pad to reboot after the write. In
                                // the contactless case the first write skips the reboot and the
                                // second write requests it.
                                IObservable<REPLCommandProgress> sendFileCommand = SendFileToPinpad(emvParameterFile, !isContactlessParamRequired);
                                valuePairs.Add(new NameValuePair("emvParameterFile", emvParameterFileName));                        
                                // Set before subscribing so the finally block, which runs when
                                // this method returns, leaves completion to the upload callbacks.
                                ReplInProgrss = true;
                                sendFileCommand.OnProgress()            
                                    .Subscribe(x =>
                                        {
                                            Logger.Debug("Uploading file to PIN pad.");
                                            page.IsProgressActive = true;
                                            GenericProgressAction(x, null);
                                        });

                                sendFileCommand.OnComplete()
                                    .Subscribe(x =>
                                    {
                                        ReplInProgrss = false;
                                        valuePairs.Add(new NameValuePair("emvParameterFileStatus", x.Status.ToString()));
                                        valuePairs.Add(new NameValuePair("emvParameterFileResult", x.ResultInfo.ToString()));
                                        // Without a contactless file the raw reply is no longer
                                        // needed; with one it is kept for the second generation
                                        // below.
                                        if(isContactlessParamRequired == false)
                                        {
                                            if (File.Exists(chaseParameterFile))
                                            {
                                                File.Delete(chaseParameterFile);
                                            }
                                        }
                                        // Fallback indicators collected by the parser are copied
                                        // into key-value storage whether or not the upload
                                        // succeeded.
                                        foreach (var item in emvParameterParser.RIDFallBackIndicatorCollection)
                                        {
                                            kvs[item.Key] = item.Value;
                                        }
                                        // A successful write is counted; the single-file case
                                        // finishes the bookkeeping here, and in both cases a
                                        // record for this serial is prepared with IsContactLess 0
                                        // and the parsed file creation date as its timestamp.
                                        if (x.Status == CommandStatus.Success)//if file upload success save the latest file detail to EMVPrmaeter table for fututre polling.
                                        {
                                            IntCntrFileUpload += 1;

                                            if (isContactlessParamRequired == false)
                                            {
                                                NeedPINPadReboot = false;
                                                UpdateParameter(majorRBAVersion);
                                                valuePairs.Add(new NameValuePair("IntCntrFileUpload", IntCntrFileUpload.ToString()));
                                                UpdateAnalyticsLog(valuePairs);
                                            }

                                            EMVParameter eMVParameter = new EMVParameter();
                                            eMVParameter.DeviceSerialNumber = deviceSerialNumber;
                                            eMVParameter.DeviceName = emvParameterParser.DeviceName;
                                            eMVParameter.IsContactLess = 0;
                                            eMVParameter.Timestamp = GetEpochTime(emvParameterParser.FileCreationDate.Value);
                                            eMVParameter.Content = File.ReadAllText(emvParameterFile);    
                                            eMVParametersToUpdate.Add(eMVParameter);
                                        }
                                        if (File.Exists(emvParameterFile))
                                        {
                                            File.Delete(emvParameterFile);
                                        }

                                        // The contactless file is generated from the same raw
                                        // reply only after the first upload has finished, so the
                                        // two writes to the pad never overlap.
                                        if (isContactlessParamRequired == true && GenerateAndValidateFile(emvParameterParser, chaseParameterFile, emvParameterClessFile, emvParameterClessFileName, ref valuePairs, isContactlessParamRequired))
                                        {
                                            if (File.Exists(chaseParameterFile))
                                            {
                                                File.Delete(chaseParameterFile);
                                            }

                                            valuePairs.Add(new NameValuePair("chaseParameterFile", emvParameterClessFileName));
                                            var sendClessFileCommand = SendFileToPinpad(emvParameterClessFile, true);
                                            ReplInProgrss = true;
                                            sendClessFileCommand.OnProgress()
                                                    .Subscribe(c =>
                                                    {
                                                        Logger.Debug("Uploading file to PIN pad.");
                                                        page.IsProgressActive = true;
                                                        GenericProgressAction(c, null);
                                                    });

                                            sendClessFileCommand.OnComplete()
                                                        .Subscribe(c =>
                                                        {
                                                            ReplInProgrss = false;
                                                            valuePairs.Add(new NameValuePair("chaseParameterFileStatus", c.Status.ToString()));
                                                            valuePairs.Add(new NameValuePair("emvParameterFileResult", c.ResultInfo.ToString()));
                                                            if (c.Status == CommandStatus.Success)
                                                            {
                                                                NeedPINPadReboot = false;
                                                                IntCntrFileUpload += 1;
                                                                EMVParameter eMVClessParameter = new EMVParameter();
                                                                eMVClessParameter.DeviceSerialNumber = deviceSerialNumber;
                                                                eMVClessParameter.DeviceName = emvParameterParser.DeviceName;
                                                                eMVClessParameter.IsContactLess = 1;
                                                                eMVClessParameter.Timestamp = GetEpochTime(emvParameterParser.FileCreationDate.Value);
                                                                eMVClessParameter.Content = File.ReadAllText(emvParameterClessFile);
                                                                eMVParametersToUpdate.Add(eMVClessParameter);
                                                            }
                                                            foreach (var item in emvParameterParser.RIDFallBackIndicatorCollection)
                                                            {
                                                                kvs[item.Key] = item.Value;
                                                            }
                                                            if (File.Exists(emvParameterClessFile))
                                                            {
                                                                File.Delete(emvParameterClessFile);
                                                            }
                                                            page.IsProgressActive = true;
                                                            GenericProgressAction(c, null);
                                                            // Records are written and the serial added to the
                                                            // contactless-limit list only when both uploads
                                                            // succeeded (counter reaches 2); that is what stops
                                                            // UpdatePinpadForContactlessLimitIncrease from
                                                            // triggering again.
                                                            if (IntCntrFileUpload == 2)
                                                            {
                                                                emvParameterBusinessLogic.WriteAllRecords(eMVParametersToUpdate);
                                                                UpdateParameter(majorRBAVersion);
                                                                var existingClsSerialNumbers = kvs["PinPadSerialNosToBeUpdateContactLessLimit"].Split(',');
                                                                var deviceClsSerialNumbers = existingClsSerialNumbers.Where(s => !string.IsNullOrWhiteSpace(s)).Distinct().ToList();
                                                                if (deviceClsSerialNumbers.IndexOf(deviceSerialNumber) < 0)
                                                                {
                                                                    deviceClsSerialNumbers.Add(deviceSerialNumber);
                                                                }
                                                                kvs["PinPadSerialNosToBeUpdateContactLessLimit"] = string.Join(",", deviceClsSerialNumbers.ToArray());
                                                            }
                                                            valuePairs.Add(new NameValuePair("IntCntrFileUpload", IntCntrFileUpload.ToString()));
                                                            UpdateAnalyticsLog(valuePairs);

                                                            // After the second upload, either reboot the pad for
                                                            // the changed preferences or end the progress and
                                                            // set the application ready.
                                                            if (NeedPINPadReboot)
                                                            {
                                                                ReplInProgrss = true;
                                                                PINPadRebootForPrefernceChange();
                                                            }
                                                            else
                                                            {
                                                                page.IsProgressActive = false;
                                                                page.ProgressMessage = null;
                                                                SetApplicationStateReady();
                                                            }
                                                        });
                                            ExecuteCommand(sendClessFileCommand);
                                        }
                                        else
                                        {
                                            // Reached when no contactless file is needed or its
                                            // generation failed. In the contactless case only
                                            // analytics are sent; otherwise the prepared records,
                                            // possibly none if the upload failed, are written.
                                            if (isContactlessParamRequired == true)
                                            {
                                                UpdateAnalyticsLog(valuePairs);
                                            }
                                            else
                                            {
                                                emvParameterBusinessLogic.WriteAllRecords(eMVParametersToUpdate);
                                            }
                                            if (NeedPINPadReboot)
                                            {
                                                ReplInProgrss = true;
                                                PINPadRebootForPrefernceChange();
                                            }
                                            else
                                            {
                                                page.IsProgressActive = false;
                                                page.ProgressMessage = null;
                                                SetApplicationStateReady();
                                            }
                                        }
                                    });
                                ExecuteCommand(sendFileCommand);                        
                            }
                        }

                    }
                    else if (response.StatusCode == HttpStatusCode.NoContent)
                    {
                        message = "File is not available on the server.";
                        Logger.Debug(message);
                        Logger.Inform("PIN pad " + deviceSerialNumber + " and RBA version " + RBAResult + " is not updated");
                        valuePairs.Add(new NameValuePair("Error", "\"" + message + "\""));
                    }

                    response.Close();
                }
                else
                {
                    message = "Either pinpad is not connected or not ready for file upload.";
                    Logger.Debug(message);
                    valuePairs.Add(new NameValuePair("Error", "\"" + message + "\""));
                }
            }
            catch (WebException webEx)
            {
                if (webEx.Response == null)
                {
                    message = "Unable to get the response from the server.";
                }
                else if (((HttpWebResponse)webEx.Response).StatusCode == HttpStatusCode.NotModified)
                {
                    message = "File is up to date.";
                    RemoveUpdatedSerialNumber(deviceSerialNumber, majorRBAVersion);
                    kvs["PinPadSerialNosToBeUpdateEMVParameter"] = DownloadEMVParameterForPinPadSerialNumber.ToString();
                    Logger.Inform("PIN pad:" + deviceSerialNumber + " and RBA version :" + RBAResult + " has up to date  EMV parameter file");
                }
                else if (((HttpWebResponse)webEx.Response).StatusCode == HttpStatusCode.Unauthorized)
                {
                    message = "Unauthorized to download the parameter download file.";
                }
                else
                {
                    message = "Unable to get the response from the server.";
                }
                Logger.Debug(message);
                valuePairs.Add(new NameValuePair("Error", "\"" + message + "\""));
            }
            catch (Exception ex)
            {
                message = ex.Message;
                Logger.Debug(message);
                valuePairs.Add(new NameValuePair("Error", "\"" + message + "\""));
            }
            finally
            {
                // Only when no upload callback is still pending. This path runs for every early
                // return and error above.
                if (!ReplInProgrss)
                {
                    if (NeedPINPadReboot)
                    {
                        UpdateAnalyticsLog(valuePairs);
                        PINPadRebootForPrefernceChange();
                    }
                    else
                    {
                        UpdateAnalyticsLog(valuePairs);
                        ClosePINPadPort();
                        Messenger.SendMessage(new EnableExitInConnectionWizard() { IsEnable = true });
                        page.IsProgressActive = false;
                        page.ProgressMessage = null;
                        SetApplicationStateReady(); 
                    }
                }
            }
        }

        /// <summary>
        /// Appends context, merchant account and RBA version to the given list and sends it
        /// asynchronously; the send result is written to the error log. Because the list is changed
        /// in place, a second call with the same list repeats those pairs. An empty list sends
        /// nothing.
        /// </summary>
        private void UpdateAnalyticsLog(List<NameValuePair> valuePairs)
        {
            var analyticsLogger = _context.Resolve<IAnalyticsLogger>();
            var kvs = _context.Resolve<KeyValueStorage>();
            if (valuePairs.Count > 0 && analyticsLogger != null)
            {
                valuePairs.Add(new NameValuePair("appcontext", "EMVParameterDownload"));                
                valuePairs.Add(new NameValuePair("MerchantAccountNumber", kvs["MerchantAccountNumber"]));
                valuePairs.Add(new NameValuePair("RBAVersion", RBAResult));
                analyticsLogger.LogInfoAsync(
                    (args2, result) =>
                    {
                        Logger.Error(string.Format("Sent:{0}", result));
                    },
                    valuePairs.ToArray());
            }
        }

        /// <summary>
        /// Reboots the pad and, when the reboot completes, enables Exit and sets the application
        /// ready. The current page must be a GenericProgressPage, because the cast result is used
        /// without a null check.
        /// </summary>
        private void PINPadRebootForPrefernceChange()
        {
            var page = CurrentPage as GenericProgressPage;
            page.ProgressMessage = "Updating PIN pad. Please do not disconnect the device.";
            var rebootCommand = this.RebootEMVSettingPINPadPinpad();
            rebootCommand.OnComplete().Subscribe(
                    (rebootStatus) =>
                    {
                        Messenger.SendMessage(new EnableExitInConnectionWizard()
                        {
                            IsEnable = true
                        });
                        page.IsProgressActive = false;
                        page.ProgressMessage = null;
                        this.SetApplicationStateReady();
                    });
        }
        /// <summary>
        /// True only when the parser generates the file, the file exists, and no stored record has
        /// the same creation timestamp for this serial or for a record without a serial. For
        /// example, a stored record for serial 123 with timestamp "1000" and a file created at
        /// epoch 1000 counts as a duplicate. A duplicate removes the serial from the pending list,
        /// stores the list, sets ready unless a reboot is pending, deletes the file and returns
        /// false.
        /// </summary>
        private bool GenerateAndValidateFile(EMVParameterParser emvParameterParser, string chaseParameterFile, string ParameterFile, string ParameterFileName, ref List<NameValuePair> valuePairs, bool isContactLess = false)
        {
            var kvs = _context.Resolve<KeyValueStorage>();
            string message = string.Empty;
            if (emvParameterParser.Generate(chaseParameterFile, ParameterFile, isContactLess))
            {
                if (File.Exists(ParameterFile))
                {
                    IEMVParameterBusinessLogic emvParameterBusinessLogic = ComponentContextProvider.Context.Resolve<BusinessLogicProvider>().EMVParameter;
                    var emvParameters = emvParameterBusinessLogic.GetAllRecords();
                    if (emvParameters.Any(x => ((x.DeviceSerialNumber == deviceSerialNumber && x.Timestamp == GetEpochTime(emvParameterParser.FileCreationDate.Value))) || (string.IsNullOrEmpty(x.DeviceSerialNumber) && x.Timestamp == GetEpochTime(emvParameterParser.FileCreationDate.Value))))
                    {
                        message = "PIN pad " + deviceSerialNumber + " already has latest file : " + ParameterFileName;
                        Logger.Debug(message);
                        valuePairs.Add(new NameValuePair("Error", "\"" + message + "\""));
                        RemoveUpdatedSerialNumber(deviceSerialNumber, majorRBAVersion);
                        kvs["PinPadSerialNosToBeUpdateEMVParameter"] = DownloadEMVParameterForPinPadSerialNumber.ToString();
                        if (!NeedPINPadReboot)
                        {
                            SetApplicationStateReady();
                        }
                        if (File.Exists(ParameterFile))
                        {
                            File.Delete(ParameterFile);
                        }
                        return false;
                    }
                    return true;
                }
                else
                {
                    message = "EMV parameter file " + ParameterFileName + " not found for " + RBAResult + " RBA version";
                    Logger.Debug(message);
                    valuePairs.Add(new NameValuePair("Error", "\"" + message + "\""));
                    return false;
                }
            }
            else
            {
                message = "EMV parameter file " + ParameterFileName + " Generation failed  " + RBAResult + " RBA version";
                Logger.Debug(message);
                valuePairs.Add(new NameValuePair("Error", "\"" + message + "\""));
                return false;
            }
        }
        /// <summary>
        /// Issues the reboot command and discards the returned observable.
        /// </summary>
        private void RebootPinpad()
        {
            var cmdChangeDeviceTypeTo5000 = new RootCommand("RebootPinPad");
            this.POSService.REPLCommand(cmdChangeDeviceTypeTo5000);
        }

        /// <summary>
        /// Same reboot command as RebootPinpad but returns the observable so callers can react when
        /// it completes. Both use the POSService property, which must be assigned first.
        /// </summary>
        private IObservable<REPLCommandProgress> RebootEMVSettingPINPadPinpad()
        {
            RootCommand cmdChangeDeviceTypeTo5000 = new RootCommand("RebootPinPad");
            return this.POSService.REPLCommand(cmdChangeDeviceTypeTo5000);
        }

        /// <summary>
        /// Builds "FileWriteToPinpad &lt;path&gt;_&lt;flag&gt;", where the flag is "1" to reboot
        /// after writing and "0" not to. For example, C:\d\EMVDEBIT.XML with a reboot gives
        /// "FileWriteToPinpad C:\d\EMVDEBIT.XML_1".
        /// </summary>
        private IObservable<REPLCommandProgress> SendFileToPinpad(string emvParameterFile, bool isRebootRequired = true)
        {
            string rebootFlag = isRebootRequired == true ? "1" : "0";
            var cmdEMVFileWriteToPinpad = new RootCommand(string.Format("FileWriteToPinpad {0}_{1}", emvParameterFile, rebootFlag));
            return this.POSService.REPLCommand(cmdEMVFileWriteToPinpad);
        }

        /// <summary>
        /// Bookkeeping after a successful upload: stores the update time, clears the
        /// custom-download flag, removes the serial from the pending list and writes the list back
        /// to storage.
        /// </summary>
        private void UpdateParameter(int RBAVersion)
        {
            SetLastUpdatedTimestampForParameterDownloadFile();
            var kvs = _context.Resolve<KeyValueStorage>();
            isCustomEMVParameterDownload = false;
            RemoveUpdatedSerialNumber(deviceSerialNumber, RBAVersion);
            kvs["PinPadSerialNosToBeUpdateEMVParameter"] = DownloadEMVParameterForPinPadSerialNumber.ToString();
            Logger.Inform("PIN pad:" + deviceSerialNumber + " and RBA version :" + RBAResult + " is updated with the latest EMV parameter file");
        }

        /// <summary>
        /// Acts only for RBA 23 or above 6000; a version of 0 is replaced by a fresh GetRBAversion
        /// query. The list is split on commas, the first exact match is removed and the rest are
        /// joined again. For example, "A,B,C" without "B" becomes "A,C". Only the whole string is
        /// trimmed, not each entry.
        /// </summary>
        private void RemoveUpdatedSerialNumber(string serialNumber, int RBAversion= 0)
        {
            Logger.Inform("RemoveUpdatedSerialNumber for PINPad" + RBAversion.ToString());
            if (RBAversion == 0)
            {
                RBAversion = GetRBAversion();
            }
            if (RBAversion == 23 || RBAversion > 6000)
            {
                if (DownloadEMVParameterForPinPadSerialNumber.ToString().Contains(serialNumber))
                {
                    List<string> deviceSerialNumbers = DownloadEMVParameterForPinPadSerialNumber.ToString().Trim().Split(',').ToList();
                    deviceSerialNumbers.Remove(serialNumber);
                    if(serialNumber.Count() > 0)
                    {
                        string tempString = string.Join(",", deviceSerialNumbers.ToArray());
                        DownloadEMVParameterForPinPadSerialNumber = new StringBuilder(tempString);
                    }
                    else
                    {
                        DownloadEMVParameterForPinPadSerialNumber = new StringBuilder(string.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Same command chain as the Verified branch of GetDefaultConnectionPage. Going through
        /// ExecuteCommand, it replaces the subscriptions of any command still active.
        /// </summary>
        private void SetApplicationStateReady()
        {
            RootCommand cmdSetReady = new RootCommand(SetApplicationReadyCommand) { ProgressHandled = true };

            var replCommand = (Service.REPLCommand(cmdSetReady))
                .StartWith(new REPLCommandProgress(cmdSetReady, CommandStatus.New, ""))
                .Do(x =>
                {
                    GenericProgressAction(x, 
                        () => SetCurrentPage(new SuccessfullyConnectedPage()));
                });

            ExecuteCommand(replCommand);
        }

        /// <summary>
        /// Reads the pad clock as "MMddyyHHmmss" (ParseExact throws on any other shape) and resets
        /// it when it differs from local time by more than one minute. The reset moves the clock
        /// forward in 364-day steps and then sets the system time. For example, a pad about 800
        /// days behind gets pad+364 and pad+728, the loop ends at 1092, and a final call sets the
        /// current time.
        /// </summary>
        private void UpdatePinPadDateIfNeeded()
        {
            string deviceDate = GetRestQueryResult("GetDeviceDate");
            Logger.Debug("UpdatePinPadDateIfNeeded GetDeviceDate " + deviceDate);
            if (!string.IsNullOrEmpty(deviceDate))
            {
                var analyticsLogger = _context.Resolve<IAnalyticsLogger>();
                var kvs = _context.Resolve<KeyValueStorage>();
                DateTime padDate = DateTime.ParseExact(deviceDate, "MMddyyHHmmss", System.Globalization.CultureInfo.InvariantCulture);
                DateTime systemDate = DateTime.Now;
                Logger.Debug("UpdatePinPadDateIfNeeded sysDate " + systemDate.ToString("MMddyyHHmmss"));
                var TimeDiff = systemDate - padDate;
                if (Math.Abs(TimeDiff.TotalMinutes) > 1)
                {
                    int repeatInterval = 0;
                    // Days are counted from today's midnight, so the value is fractional and can
                    // be negative when the pad is only minutes behind; then the loop does not run
                    // and only the final set is sent.
                    TimeSpan daysDiff =  DateTime.Today - padDate;
                    var days = daysDiff.TotalDays;
                   
                    //PAX device won't allow date and time change if difference > 364 days.
                    //Backdate check is also there in payment engine dll and hence setting this limit to 364.
                    for (repeatInterval = 364; repeatInterval < days; repeatInterval += 364)
                    {
                        // invoke the SetDeviceDate REST with backdated date to set in steps. 
                        this.SetDeviceDate(padDate.AddDays(repeatInterval).ToString("MMddyyHHmmss",System.Globalization.CultureInfo.InvariantCulture));
                    }

                    if(repeatInterval != days)
                    {
                        this.SetDeviceDate(systemDate.ToString("MMddyyHHmmss", System.Globalization.CultureInfo.InvariantCulture));
                    }

                    // Time spent setting the date, sent to analytics together with both clock
                    // values.
                    var timeTaken = (int)(DateTime.Now - systemDate).TotalMilliseconds;
                    if (analyticsLogger != null)
                    {
                        analyticsLogger.LogInfoAsync(
                            (args2, result) =>
                            {
                                Logger.Error(string.Format("Sent:{0}", result));
                            },
                            NameValuePair.NewPair("appcontext","UpdatePinpadDateIfNeeded"),
                            NameValuePair.NewPair("MerchantAccountNumber", kvs["MerchantAccountNumber"]),
                            NameValuePair.NewPair("PinpadDate", padDate.ToString()),
                            NameValuePair.NewPair("CurrentDate", systemDate.ToString()),
                            NameValuePair.NewPair("TimeTakenToSetDate", timeTaken));
                    }
                    Logger.Debug(string.Format("Setting PINPAD date to {0}. Time taken : {1}", systemDate, timeTaken));
                }
                else
                {
                    Logger.Debug("UpdatePinPadDateIfNeeded pinpad datetime and current datetime difference is less then 1 Minute");
                }
            }
            else
            {
                Logger.Debug("UpdatePinPadDateIfNeeded pinpad datetime is empty");
            }
        }
        /// <summary>
        /// Entry point of the PIN pad update after login. It builds one chain: a synthetic Progress
        /// item, the IsEMVPinpadConnected command, then a handler that picks the path (date sync,
        /// stop, EMVDEBIT, OGZ, no token, or download). The chain continues through OnFailure()
        /// into a final SetApplicationReady with the success page. Only errors thrown while
        /// building and starting the chain reach this method's catch; errors inside the callbacks
        /// go to ProcessException through ExecuteCommand.
        /// </summary>
        private void EMVParameterDownload(REPLCommandProgress replCommandProgress)
        {
            string errorMessage = string.Empty;
            var page = CurrentPage as GenericProgressPage;
            string RBAVersionMajor = string.Empty;
            if (page == null)
                return;
            page.IsProgressActive = true;
            try
            {
                var posService = _context.Resolve<POSService>();

                var analyticsLogger = _context.Resolve<IAnalyticsLogger>();

                // The full version text is only logged and sent to analytics; the paths below use
                // the shorter RBAVersion query.
                RBAVersionMajor = GetRestQueryResult("RBAVersionFull");
                Logger.Debug("Connected PINpad RBA version is" + RBAVersionMajor);

                if (analyticsLogger != null)
                {
                    analyticsLogger.LogInfoAsync(
                        (args2, result) =>
                        {
                            Logger.Error(string.Format("Sent:{0}", result));
                        },
                        NameValuePair.NewPair("RBAVersion", RBAVersionMajor));
                }

                RootCommand cmdDeviceReadyForFileUpload = new RootCommand(string.Format("IsEMVPinpadConnected")) { ProgressHandled = true };

                RootCommand cmdSetApplicationReady = new RootCommand(SetApplicationReadyCommand) { ProgressHandled = true };

                var replCommand = Observable.Return<REPLCommandProgress>(
                        (new REPLCommandProgress(cmdDeviceReadyForFileUpload, CommandStatus.Progress, "")))
                    .Do(
                        x =>
                        {
                            Logger.Debug("Getting PIN pad status.");
                            page.IsProgressActive = true;
                            GenericProgressAction(x, null);
                        })
                    .SelectMany(v => Service.REPLCommand(cmdDeviceReadyForFileUpload)
                        .Do(x =>
                        {
                            // The date sync runs for each item the device check emits, before any
                            // of the checks below.
                            UpdatePinPadDateIfNeeded();
                            string isNonIntuitPinpad = GetRestQueryResult("IsNonIntuitPinpad");
                            // A TRUE answer from the device-type query stops the update and only
                            // marks the application ready.
                            if (!string.IsNullOrEmpty(isNonIntuitPinpad) && isNonIntuitPinpad.ToUpper() == "TRUE")
                            {
                                errorMessage = "Your PIN Pad can not be detected (Invalid version of RBA found), Non Intuit Pinpad connected";
                                Logger.Debug(errorMessage);
                                SetApplicationStateReady();
                                return;
                            }

                            string isOGZApplied = GetRestQueryResult("IsOGZApplied"); //isOGZApplied applies to only pinpad 5000
                            // An empty OGZ flag or a failed device check both mean the pad is not
                            // usable for upload, so only the ready step runs.
                            if (string.IsNullOrEmpty(isOGZApplied) || x.Status != CommandStatus.Success)
                            {
                                errorMessage = "Either pinpad is not connected or not ready for file upload.";
                                Logger.Debug(errorMessage);
                                SetApplicationStateReady();
                                return;
                            }
                            RBAResult = GetRestQueryResult("RBAVersion");

                            // Same parsing as GetRBAversion: for the L5000 name the dots are
                            // removed and the first four digits kept ("6.8.10" gives 6810); for
                            // others the first two characters are used ("23.0.1" gives 23).
                            // Substring throws on shorter text.
                            int RBAversionMajor = 0;
                            if (!string.IsNullOrEmpty(RBAResult))
                            {
                                if (GetRestQueryResult("GetPinpadDeviceName") == "L5000")
                                {
                                    var RBAResultVersion = RBAResult.Replace(".", "");
                                    RBAversionMajor = Convert.ToInt32(RBAResultVersion.Substring(0, 4));
                                }
                                else
                                {
                                    RBAversionMajor = Convert.ToInt32(RBAResult.Substring(0, 2));
                                }
                            }
                            string isNewEMVApplied = GetRestQueryResult("IsNewEMVApplied"); //Applies to only Pinpad 5000
                            // RBA 23 without the new EMV flag gets the EMVDEBIT refresh instead of
                            // a download, followed by the ready step.
                            if (RBAversionMajor == 23 && isNewEMVApplied != "TRUE")
                            {
                                SetEMVDEBIT(x);
                                SetApplicationStateReady();
                                return;
                            }
                            else
                            {
                                // Versions 6.2 and later within major 6, and any major 10 or
                                // higher, qualify; for example, 6.1 does not. There an RBA from 1
                                // to 15 without the OGZ flag gets the OGZ file instead of a
                                // download.
                                if (((Environment.OSVersion.Version.Major >= 6) && (Environment.OSVersion.Version.Minor >= 2)) || Environment.OSVersion.Version.Major >= 10)
                                {
                                    if (!isOGZApplied.Equals("True", StringComparison.OrdinalIgnoreCase) && RBAversionMajor <= 15 && RBAversionMajor != 0)
                                    {
                                        WriteOGZFile(x);
                                        return;
                                    }
                                }
                            }
                            // The async token fetch runs on the thread pool and is waited on with
                            // .Result; an empty token is fetched once more.
                            string oAuthHeader = Task.Run(() => GetOAuthHeader()).Result;
                            if (string.IsNullOrEmpty(oAuthHeader))
                            {
                                oAuthHeader = Task.Run(() => GetOAuthHeader()).Result;
                            }

                            // Either preference query answering TRUE, in any case, makes the end
                            // of the flow reboot the pad.
                            string NeedEMVDebitPreference = GetRestQueryResult("SetEMVDebitPreference");
                            if (!string.IsNullOrWhiteSpace(NeedEMVDebitPreference) && NeedEMVDebitPreference.ToUpper() == "TRUE")
                            {
                                NeedPINPadReboot = true;
                            }

                            string NeedPINPadRebootTime = GetRestQueryResult("SetPinPadRebootTime");
                            if (!string.IsNullOrWhiteSpace(NeedPINPadRebootTime) && NeedPINPadRebootTime.ToUpper() == "TRUE")
                            {
                                NeedPINPadReboot = true;
                            }

                            // Without a token no download is possible: a pending reboot runs first
                            // and its completion sets ready; otherwise the port is closed and
                            // ready is set at once.
                            if (string.IsNullOrEmpty(oAuthHeader))
                            {
                                this.POSService = _context.Resolve<POSService>();
                                if(NeedPINPadReboot == true && this.POSService != null)
                                {
                                    page.ProgressMessage = "Updating PIN pad. Please do not disconnect the device.";
                                    var rebootCommand = this.RebootEMVSettingPINPadPinpad();
                                    rebootCommand.OnComplete().Subscribe(
                                            (rebootStatus) =>
                                            {
                                                errorMessage = "Merchant account is not connected.";
                                                page.ProgressMessage = null;
                                                Logger.Debug(errorMessage);
                                                this.SetApplicationStateReady();
                                            });
                                }
                                else
                                {
                                    ClosePINPadPort();
                                    errorMessage = "Merchant account is not connected.";
                                    Logger.Debug(errorMessage);
                                    SetApplicationStateReady();
                                    return;
                                }
                            }
                            // A token hands control to the download, which owns the rest of the
                            // flow including the final ready or reboot.
                            if (!string.IsNullOrEmpty(oAuthHeader))
                            {
                                this.StartParamterDownloadProcess(x, oAuthHeader);
                                return;
                            }
                        })
                        .OnFailure())
                    .SelectMany(a => Observable.Return<REPLCommandProgress>(
                            (new REPLCommandProgress(cmdSetApplicationReady, CommandStatus.New, "")))
                        .Do(x => GenericProgressAction(x, null)))
                    .SelectMany(a => Service.REPLCommand(cmdSetApplicationReady)
                        .Do(x => GenericProgressAction(x, () =>
                        {
                            SetCurrentPage(new SuccessfullyConnectedPage());
                            Messenger.SendMessage(new EnableExitInConnectionWizard()
                            {
                                IsEnable = true
                            });
                        })));

                ExecuteCommand(replCommand);
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                Logger.Debug(errorMessage);
            }
            finally
            {
                // Only errors caught above reach here; the progress page is cleared and the ready
                // step runs once.
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    page.IsProgressActive = false;
                    page.ProgressMessage = null;
                    SetApplicationStateReady();
                }
            }
        }

        /// <summary>
        /// Runs in place of a download for RBA 23: it disables Exit, tells the pad to use
        /// EMVDEBIT.XML, marks the new file as applied, blocks the calling thread for 60 seconds
        /// while the pad reboots, then reconnects. The current page must be a GenericProgressPage,
        /// because the cast result is used without a null check.
        /// </summary>
        public void SetEMVDEBIT(REPLCommandProgress replCommandProgress)
        {
            var page = this.CurrentPage as GenericProgressPage;
            var message = string.Empty;
            Messenger.SendMessage(new EnableExitInConnectionWizard() { IsEnable = false });
            message = "Refreshing PIN pad. Please do not disconnect the device, It will take about a minute.";
            Logger.Debug(message);
            page.ProgressMessage = message;
            page.IsProgressActive = true;
            // A local serial read here, separate from the field of the same name.
            var deviceSerialNumber = GetRestQueryResult("GetPinpadDeviceSerialNumber");
            var service = _context.Resolve<POSService>();
            service.RESTQuery(String.Format("setup/SetEMVDAT EMVDEBIT.XML"));
            SetIsEMVNewFilePushed();
            System.Threading.Thread.Sleep(60 * 1000);//Wait for pinpad to REBOOT
            
            GetRestQueryResult("ReconnectPinpad");//To reconnect pinpad to POS client.
            IEMVParameterBusinessLogic _logic = ComponentContextProvider.Context.Resolve<BusinessLogicProvider>().EMVParameter;
            
            POSRest posRest = _context.Resolve<POSRest>();
            
            // The version is queried again after the reconnect, and the record is written only
            // when it is still 23.
            int RBAVersion = GetRBAversion();

            // Production-family environments store the PROD resource and a fixed timestamp, all
            // others the QA resource. Both apply only to RBA 23, and the record is stored with no
            // serial-specific device name other than BELRANIX350.
            if (posRest != null &&
                (posRest.WebEnvironment == WebEnvironment.ProductionReady ||
                 posRest.WebEnvironment == WebEnvironment.ProductionSandbox ||
                 posRest.WebEnvironment == WebEnvironment.Production ||
                 posRest.WebEnvironment == WebEnvironment.Production_Final ||
                 posRest.WebEnvironment == WebEnvironment.Production_Last ||
                 posRest.WebEnvironment == WebEnvironment.ProductionStaging ||
                 posRest.WebEnvironment == WebEnvironment.Production_Legacy))
            {
                if (RBAVersion == 23)
                {
                    _logic.Write(deviceSerialNumber, "1528761600000", Resource.PROD_EMVDEBIT.ToString(), 0, "BELRANIX350");
                }
            }
            else
            {
                if (RBAVersion == 23)
                {
                    _logic.Write(deviceSerialNumber, "1526601600000", Resource.QA_EMVDEBIT.ToString(), 0, "BELRANIX350");
                }
            }
        }

        /// <summary>
        /// Returns 0 when no RBA version is available and updates RBAResult as a side effect. The
        /// L5000 name keeps four digits after removing dots; other devices keep the first two
        /// characters.
        /// </summary>
        private int GetRBAversion()
        {
            RBAResult = GetRestQueryResult("RBAVersion");

            int RBAversionMajor = 0;
            if (!string.IsNullOrEmpty(RBAResult))
            {
                if (GetRestQueryResult("GetPinpadDeviceName") == "L5000")
                {
                    var RBAResultVersion = RBAResult.Replace(".", "");
                    RBAversionMajor = Convert.ToInt32(RBAResultVersion.Substring(0, 4));
                }
                else
                {
                    RBAversionMajor = Convert.ToInt32(RBAResult.Substring(0, 2));
                }
            }
            return RBAversionMajor;
        }

        /// <summary>
        /// Waits for the database connection for up to 100 rounds of 100 ms (the counter grows by
        /// 100 up to 10000). It then fetches a bearer token only when IsAuthMigrated is true, and
        /// otherwise returns an empty string.
        /// </summary>
        private async Task<string> GetOAuthHeader()
        {
            Logger.Debug("GetOAuthHeader: function started");
            string oAuthHeader = string.Empty;
            var service = _context.Resolve<POSServiceAppHandler>();
            int LoopCount = 0;
            while (!DbConnectionManager.Instance.Connected && LoopCount < 10000)
            {
                System.Threading.Thread.Sleep(100);
                LoopCount = LoopCount + 100;
            }

            if (IsAuthMigrated())
            {
                var kvs = _context.Resolve<KeyValueStorage>();
                var posRest = _context.Resolve<POSRest>();

                // Loads the Sysadmin payment login into POSRest before the auth client is
                // initialized, so the token request uses that login.
                LoadPaymentsAuthInfo("Sysadmin");
                Logger.Debug("GetOAuthHeader: LoadPaymentsAuthInfo after function ");
                await posRest.InitializeAuthClient();
                Logger.Debug("GetOAuthHeader: InitializeAuthClient after function ");
                oAuthHeader = await posRest.GetOAuth2BearerToken();
                Logger.Debug("GetOAuthHeader: GetOAuth2BearerToken after function " + (oAuthHeader.Length > 0 ? "received oauth bearer token" : "empty token"));
            }
            return oAuthHeader;
        }

        /// <summary>
        /// Returns the workstation's AuthMigrated value. It also sets WorkStationName, sets RealmId
        /// ("0" when no Realm is stored) and sets the payments user to Sysadmin; an exception in
        /// that block returns false.
        /// </summary>
        public bool IsAuthMigrated()
        {
            IWorkstationInfoBusinessLogic _logic = ComponentContextProvider.Context.Resolve<BusinessLogicProvider>().Workstation;
            var workStationInfo = _logic.GetWorkstationInfo();
            var posRest = _context.Resolve<POSRest>();
            var kvs = _context.Resolve<KeyValueStorage>();
            try
            {
                WorkStationName = string.IsNullOrEmpty(workStationInfo.ComputerName) ? Environment.MachineName : workStationInfo.ComputerName;
                var realmID = kvs["Realm"];
                posRest.RealmId = string.IsNullOrEmpty(realmID) ? "0" : realmID;
                posRest.POSUserNameForPayments = "Sysadmin";
            }
            catch (Exception)
            {
                return false;
            }
            if (workStationInfo != null)
            {
                return Convert.ToBoolean(workStationInfo.AuthMigrated);
            }
            return false;
        }
        private readonly IComponentContext _context;

        public string WorkStationName { get; set; }

        /// <summary>
        /// Separate from the Service field; assigned from the container in LoadPaymentsAuthInfo and
        /// EMVParameterDownload, and used by the reboot and file-send commands.
        /// </summary>
        private POSService POSService
        {
            get;
            set;
        }

        /// <summary>
        /// Looks up the given user's payment auth data and keeps that login only if its workstation
        /// list names this machine (case-insensitive). Otherwise it falls back to Sysadmin's data,
        /// or to the stored WebLogin when Sysadmin has none. It also requests the company name
        /// asynchronously and sets RealmId. Any exception is swallowed, and the last auth data
        /// looked up, or null, is returned.
        /// </summary>
        public PaymentsAuthData LoadPaymentsAuthInfo(string posUserName)
        {
            PaymentsAuthData pAuthInfo = null;
            var posRest = _context.Resolve<POSRest>();
            var kvs = _context.Resolve<KeyValueStorage>();
            this.POSService = _context.Resolve<POSService>();
            // Overwrites the value IsAuthMigrated set, so workstation matching always uses the
            // machine name.
            WorkStationName = Environment.MachineName;

            try
            {
                IPaymentsAuthInfoBusinessLogic pAuthDataLogic = ComponentContextProvider.Context.Resolve<BusinessLogicProvider>().PaymentsAuthInfo;
                IEmployeeBusinessLogic eLogic = ComponentContextProvider.Context.Resolve<BusinessLogicProvider>().Employee;
                var eObj = eLogic.GetEmployeeDetail("Sysadmin");
                var eInst = eLogic.GetEmployeeDetail(posUserName);
                pAuthInfo = pAuthDataLogic.GetPaymentsAuthData(eInst.SID);
                
                if (pAuthInfo != null)
                {
                    var workStations = new WorkStations(pAuthInfo.WSInfo);
                    var value = workStations.WS.Where(posinstance => posinstance.WSName.ToUpper() == WorkStationName.ToUpper()).Select(posinstance => posinstance.WSName).FirstOrDefault();
                    if (!String.IsNullOrEmpty(value))
                    {
                        posRest.POSUserNameForPayments = posUserName;
                        posRest.PaymentsWebLogin = pAuthInfo.WebLogin;
                    }
                    else
                    {
                        pAuthInfo = pAuthDataLogic.GetPaymentsAuthData(eObj.SID);
                        posRest.POSUserNameForPayments = "Sysadmin";
                        posRest.PaymentsWebLogin = (pAuthInfo != null) ? pAuthInfo.WebLogin : kvs["WebLogin"];
                    }
                }

                // The company name is filled in when the asynchronous reply arrives, which can be
                // after this method returns.
                var result = this.POSService.RESTQueryAsync("databases\\current");
                result.Subscribe(
                    (string resp) =>
                    {
                        posRest.POSCompanyName = XdomHelper.ElementAttributeString(
                            XElement.Parse(resp), "Database", "name");
                    });

                posRest.RealmId = kvs["Realm"];
            }
            catch (Exception)
            {
                
            }

            return pAuthInfo;
        }

        /// <summary>
        /// Maps the web environment to the parameter endpoint; several environments share an
        /// endpoint, and any environment not listed, Production included, uses the default.
        /// </summary>
        private string GetV2Url(WebEnvironment webEnvironment)
        {
            string url;
            switch (webEnvironment)
            {
                case WebEnvironment.Preproduction:
                    url = "https://prf.api.payments.example/quickbooks/v4/payments/emv-applications";
                    break;
                case WebEnvironment.ProductionReady:
                case WebEnvironment.ProductionStaging:
                    url = "https://api.payments.example/quickbooks/v4/payments/stgq/emv-applications";
                    break;
                case WebEnvironment.ProductionSandbox:
                case WebEnvironment.Production_Legacy:
                    url = "https://api.payments.example/quickbooks/v4/payments/stgv/emv-applications";
                    break;
                case WebEnvironment.SandboxE2E:
                    url = "https://e2e.api.payments.example/quickbooks/v4/payments/emv-applications";
                    break;
                case WebEnvironment.Sandbox:
                    url = "https://qal.api.payments.example/quickbooks/v4/payments/emv-applications";
                    break;
                case WebEnvironment.SandboxQA2:
                    url = "https://qal.api.payments.example/quickbooks/v4/payments/qa2/emv-applications";
                    break;
                case WebEnvironment.Production_Final:
                    url = "https://api.payments.example/quickbooks/v4/payments/stgf/emv-applications";
                    break;
                case WebEnvironment.Production_Last:
                    url = "https://api.payments.example/quickbooks/v4/payments/stgl/emv-applications";
                    break;
                default:
                    url = "https://api.payments.example/quickbooks/v4/payments/emv-applications";
                    break;
            }
            return url;
        }

        /// <summary>
        /// Shared progress handler. It does nothing, and does not run onSuccess, unless the current
        /// page is a GenericProgressPage, which is why callers set a progress page before starting
        /// a command. New resets the page, Progress updates messages, Fail shows the error and may
        /// navigate, and Success stops the spinner and runs onSuccess.
        /// </summary>
        private void GenericProgressAction(REPLCommandProgress replCommandProgress, Action onSuccess)
        {
            var page = CurrentPage as GenericProgressPage;

            if (page == null)
                return;

            if (replCommandProgress.Status == CommandStatus.New)
            {
                page.IsProgressActive = true;
                page.ErrorMessage = null;
                page.ProgressMessage = null;
                return;
            }
            else if (replCommandProgress.Status == CommandStatus.Progress)
            {
                // Progress text is split on "CUSTOMMESSAGE": the first part becomes
                // ProgressMessage and the second UpdateMessage. For example,
                // "CopyingCUSTOMMESSAGE2 of 5" gives "Copying" and "2 of 5" and disables Exit. A
                // second part containing "ERRORMESSAGE" instead enables Exit, disables Previous
                // and Next, and leaves UpdateMessage unchanged. Empty parts are dropped.
                string[] progress = replCommandProgress.ResultInfo.Split(new string[] {"CUSTOMMESSAGE"}, StringSplitOptions.RemoveEmptyEntries);
                if (progress.Any())
                {
                    page.ProgressMessage = progress[0];
                    if (progress.Count() > 1)
                    {
                        if (progress[1].Contains("ERRORMESSAGE"))
                        {
                            Messenger.SendMessage(new EnableExitInConnectionWizard()
                                                  	{
                                                  		IsEnable = true
                                                  	});
                            Messenger.SendMessage(new DisablePrevNextInConnectionWizard()
                                                      {
                                                          IsEnable = false
                                                      });
                            return;
                        }
                        page.UpdateMessage = progress[1];
                        Messenger.SendMessage(new EnableExitInConnectionWizard()
                                              	{
                                              		IsEnable = false
                                              	});
                    }
                }
                return;
            }
            #region Fail and Success
            // Failure keeps the page but shows the command's result text. Only a failed
            // ConnectToServer command also navigates: a client whose latest history entry is the
            // details or client startup page goes to help, and every other case rebuilds the
            // connection page.
            if (replCommandProgress.Status == CommandStatus.Fail)
            {
                page.IsProgressActive = false;
                page.ProgressMessage = null;
                page.ErrorMessage = replCommandProgress.ResultInfo;
                if (replCommandProgress.Command.Command.StartsWith(ConnectToServerCommand))
                {
                    WizardPage currentPage = _history.Count > 0 ? _history.Peek() : null;
                    if (!_isServer && currentPage != null)
                    {
                        if (currentPage.PageId == ConnectToServerDetailsPageId
                             || currentPage.PageId == ClientStartupPageId)
                        {
                            SetCurrentPage(new HelpWithConnectionWizardPage(HelpWithConnectionPageId));
                        }
                        else
                            SetCurrentPage(GetConnectionWizardPage());
                    }
                    else
                        SetCurrentPage(GetConnectionWizardPage());
                }
                Messenger.SendMessage(new EnableExitInConnectionWizard()
                                      	{
                                      		IsEnable = true
                                      	});
            }
            else if (replCommandProgress.Status == CommandStatus.Success)
            {
                page.IsProgressActive = false;
                if (onSuccess != null)
                {
                    onSuccess();
                }
            }
            #endregion
        }

        /// <summary>
        /// Rebuilds the page from the stored application state after a command; null leaves the
        /// current page showing.
        /// </summary>
        private void RestartWizard()
        {
            WizardPage page = GetDefaultConnectionPage();
            if (page != null)
                SetCurrentPage(page);
        }
        #endregion


        /// <summary>
        /// Shows a progress page (reusing ReplaceStorePageId), then runs the first checked option:
        /// open the recent practice company, copy a real company and open it, or restore a chosen
        /// or bundled backup into it. It returns null because the page is already set.
        /// </summary>
        WizardPage GetOpenPracticeModePage()
        {
            var practicePage = CurrentPage as OpenPracticeModeWizardPage;

            var progressPage = new GenericProgressPage(ReplaceStorePageId)
            {
                PageDescription = "Opening Practice Mode ...",
            };
            SetCurrentPage(progressPage);

            if (practicePage.OpenRecentPracticeChecked)
            {
                // For example, with single-user mode the text is OpenExistingCompany "Sample
                // Practice" yes.
                string cmdString = String.Format("{0} \"{1}\" {2}",
                        OpenExistingCompanyCommand,
                        PracticeCompanyName,
                        (practicePage.SingleUserMode ? "yes" : "no"));               

                var tempCommand = new RootCommand(cmdString) { ProgressHandled = true };
                var replCommand = (Service.REPLCommand(tempCommand))
                    .StartWith(new REPLCommandProgress(tempCommand, CommandStatus.New, ""))
                    .Do(x => GenericProgressAction(x, RestartWizard));

                ExecuteCommand(replCommand);
            }
            else if (practicePage.CopyRealCompanyChecked)
            {
                // copy Real to Practice
                string backupCmd = String.Format("{0} \"{1}\" \"{2}\"", CopyCompanyCommand,
                    practicePage.SelectedCompany, PracticeCompanyName);

                String restoreCmd = String.Format("{0} \"{1}\" {2}",
                        OpenExistingCompanyCommand,
                        PracticeCompanyName,
                        (practicePage.SingleUserMode ? "yes" : "no"));

                var cmd = new RootCommand(backupCmd) { ProgressHandled = true };
                var cmdOpenExisting = new RootCommand(restoreCmd) { ProgressHandled = true };

                // Two commands in sequence: a synthetic New, the copy, another synthetic New, then
                // the open. The copy passes through OnSuccess() before the open is chained, and
                // only the final success runs RestartWizard.
                var replCommand =
                    Observable.Return<REPLCommandProgress>(
                            (new REPLCommandProgress(cmd, CommandStatus.New, "")))
                    .Do(x => GenericProgressAction(x, null))
                    .SelectMany(v => Service.REPLCommand(cmd)
                            .Do(x => GenericProgressAction(x, null)).OnSuccess())
                    .SelectMany(a => Observable.Return<REPLCommandProgress>(
                                        (new REPLCommandProgress(cmdOpenExisting, CommandStatus.New, "")))
                        .Do(x => GenericProgressAction(x, null)))
                    .SelectMany(a => Service.REPLCommand(cmdOpenExisting)
                        .Do(x => GenericProgressAction(x, RestartWizard)));

                ExecuteCommand(replCommand);
            }
            else if (practicePage.BrowseToBackupChecked)
            {
                CreatePracticeCompany(practicePage.AlternateBackupFile, practicePage.SingleUserMode);
            }
            else if (practicePage.OpenAlSportsHutChecked)
            {
                CreatePracticeCompany(practicePage.AlSportsHutBackupFile, practicePage.SingleUserMode);
            }
            return null;
        }

        void CreatePracticeCompany(String fileToRestore, bool userMode)
        {
            string restoreCmd = String.Format("{0} \"{1}\" \"{2}\" {3}",
                RestoreBackupCommand, PracticeCompanyName,
                fileToRestore, userMode ? "yes" : "no");

            String cmdOpenString = String.Format("{0} \"{1}\" {2}",
                OpenExistingCompanyCommand,
                PracticeCompanyName,
                (userMode ? "yes" : "no"));

            var RestoreLastCommand = new RootCommand(restoreCmd) { ProgressHandled = true };
            var cmdOpenExisting = new RootCommand(cmdOpenString) { ProgressHandled = true };

            var replCommand =
                Observable.Return<REPLCommandProgress>(
                        (new REPLCommandProgress(RestoreLastCommand, CommandStatus.New, "")))
                        .Do(x => GenericProgressAction(x, null))
                .SelectMany(v => Service.REPLCommand(RestoreLastCommand)
                        .Do(x => GenericProgressAction(x, null)).OnSuccess())
                .SelectMany(a => Observable.Return<REPLCommandProgress>(
                                    (new REPLCommandProgress(cmdOpenExisting, CommandStatus.New, "")))
                    .Do(x => GenericProgressAction(x, null)))
                .SelectMany(a => Service.REPLCommand(cmdOpenExisting)
                    .Do(x => GenericProgressAction(x, RestartWizard)));

            ExecuteCommand(replCommand);
        }


        #region ProcessOpenCompany

        /// <summary>
        /// Maps the chosen server option to its page. Single-user mode is the opposite of network
        /// mode. Open-existing without a current company, or no option chosen, returns null.
        /// </summary>
        WizardPage GetServerStartupPage()
        {
            var serverPage = CurrentPage as ServerStartupWizardPage;

            if (serverPage.DoOpenExistingChecked)// do open existing
            {
                if(!String.IsNullOrEmpty(serverPage.CurrentCompany))
                    return new OpenExistingCompanyPage(OpenExistingCompanyPageId, serverPage.CurrentCompany)
                           	{
                                SingleUserMode = !serverPage.NetworkMode
                           	};
            }
            else if (serverPage.DoCreateNewChecked)  // do create new + open
            {
                return new CreateNewCompanyWizardPage(CreateNewCompanyPageId)
                {
                    DoHeadquarterStore = true,
                    ExistingCompanies = serverPage.ExistingCompanies,
                    IsMultiStoreEdition = Preferences.LicenseIs(QBPOSEdition.Multistore),
                    SingleUserMode = !serverPage.NetworkMode
                };
            }
            else if (serverPage.DoOpenBackupChecked)
            {
                var currentDBServerInfo = ParseDatabaseInfoQuery("databases/current");

                return ConnectionWizardHelper.GetRestoreFromBackupPage(this, RestoreTypeSelectionPageId, 
                        currentDBServerInfo != null ? currentDBServerInfo.CompanyName : null,
                        !serverPage.NetworkMode);
            }
            else if (serverPage.DoConvertFromPreviousChecked)
            {
                // Determine existing ones and prev version to convert
                var page = new ConvertFromPreviousVersionWizardPage(ConvertFromPreviousVersionPageId)
                           	{
                           		ExistingCompanies = serverPage.ExistingCompanies,
                                SingleUserMode = !serverPage.NetworkMode
                           	};
                page.PreviousVersions.AddRange(_previousVersions);
                if (_previousVersions.Count > 0)
                    page.SelectedVersion = _previousVersions[0];

                return page;
            }
            else if (serverPage.DoRenameTheCompany)
            {
                return new RenameTheCompanyWizardPage(RenameCompanyPageId)
                       {
                           CurrentName = serverPage.CurrentCompany,
                           ExistingCompanies = serverPage.ExistingCompanies
                       };
            }
            else if (serverPage.DoOpenPracticeChecked)
            {
                var page = new OpenPracticeModeWizardPage(OpenPracticeModePageId, _context)
                           	{
                           	    FreeEdition = serverPage.FreeEdition,
                           	    NetworkMode = serverPage.NetworkMode,
                           	    ExistingCompanies = serverPage.ExistingCompanies,
                                HasRecentPractice = serverPage.PracticeExists
                           	};

                // Practice defaults: open the recent practice company if one exists, else copy a
                // real company if any, else browse to a backup.
                if (page.ExistingCompanies != null && page.ExistingCompanies.Count > 0)
                {
                    page.SelectedCompany = page.ExistingCompanies[0];
                }
                page.CopyRealCompanyChecked = false;

                if (page.HasRecentPractice)
                {
                    page.OpenRecentPracticeChecked = true;
                    page.CopyRealCompanyChecked = false;
                    page.BrowseToBackupChecked = false;
                }
                else if (page.ExistingCompanies != null)
                {
                    page.OpenRecentPracticeChecked = false;
                    page.CopyRealCompanyChecked = true;
                    page.BrowseToBackupChecked = false;
                }
                else
                {
                    page.OpenRecentPracticeChecked = false;
                    page.CopyRealCompanyChecked = false;
                    page.BrowseToBackupChecked = true;
                }

                return page;
            }

            return null;
        }

        /// <summary>
        /// Snapshots the EMV records before opening, so they can be written back later. For
        /// example: OpenExistingCompany "Shop" no. Success runs RestartWizard.
        /// </summary>
        WizardPage ProcessOpenExistingCompany()
        {
            var page = CurrentPage as OpenExistingCompanyPage;
            GetEMVParameterRecords();
            string cmdString = String.Format("{0} \"{1}\" {2}",
                    OpenExistingCompanyCommand,
                    page.CompanyName,
                    (page.SingleUserMode ? "yes" : "no"));

            var tempCommand = new RootCommand(cmdString) {ProgressHandled = true};

            var replCommand = (Service.REPLCommand(tempCommand))
                .StartWith(new REPLCommandProgress(tempCommand, CommandStatus.New, ""))
                .Do(x => GenericProgressAction(x, RestartWizard));

            ExecuteCommand(replCommand);
            return null;
        }

        #endregion ProcessOpenCompany

        #region ProcessCreateNewCompany

        /// <summary>
        /// Snapshots the EMV records and sets isCopyPreviousEMVRecords, so the next successful
        /// login writes them back into the new company. The text looks like CreateNewCompany "Shop"
        /// no, with the store number appended for a remote store, such as CreateNewCompany "Shop"
        /// no 3.
        /// </summary>
        WizardPage ProcessCreateNewCompany()
        {
            var page = CurrentPage as CreateNewCompanyWizardPage;
            GetEMVParameterRecords();
            isCopyPreviousEMVRecords = true;
            var progressPage = new GenericProgressPage(CreateNewCompanyProgressPageId)
            {
                PageDescription = "Create New Company",
            };
            SetCurrentPage(progressPage);

            string cmdString = String.Format("{0} \"{1}\" {2}",
                CreateNewCompanyCommand,
                page.CompanyName.Trim(),
                (page.SingleUserMode ? "yes" : "no"));

            if (page.DoRemoteStore && page.StoreNumber != null)
            {
                    cmdString += " " + page.StoreNumber.ToString();
            }

            var tempCommand = new RootCommand(cmdString) {ProgressHandled = true};

            var replCommand = (Service.REPLCommand(tempCommand))
                .StartWith(new REPLCommandProgress(tempCommand, CommandStatus.New, ""))
                .Do(x => GenericProgressAction(x, RestartWizard));

            ExecuteCommand(replCommand);
            return null;
        }

        /// <summary>
        /// Replaces the snapshot with all current EMV records; it is called before open, create,
        /// convert and restore.
        /// </summary>
        void GetEMVParameterRecords()
        {
            IEMVParameterBusinessLogic eMVParameterLogic = ComponentContextProvider.Context.Resolve<BusinessLogicProvider>().EMVParameter;
            if (eMVParameterLogic != null)
            {
                emvParameters = eMVParameterLogic.GetAllRecords();
            }
        }

        /// <summary>
        /// Writes INTWINFIX.OGZ from the executable's directory to the pad with reboot flag "0",
        /// for a Success input only. A failed write sends failure analytics and sets ready. A
        /// successful write sends success analytics, marks the OGZ as applied and continues through
        /// OnSuccess() to SetApplicationReady with the success page.
        /// </summary>
        private void WriteOGZFile(REPLCommandProgress replCommandProgress)
        {
            string errorMessage = string.Empty;
            var page = CurrentPage as GenericProgressPage;
            string message = string.Empty;
            var kvs = _context.Resolve<KeyValueStorage>();
            if (page == null)
                return;

            try
            {
                var posService = _context.Resolve<POSService>();
                if (replCommandProgress.Status == CommandStatus.Success)
                {
                    var cmdOGZFileWriteToPinpad = new RootCommand(string.Format("FileWriteToPinpad {0}_{1}", Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "INTWINFIX.OGZ"), "0")) { ProgressHandled = true };

                    RootCommand cmdSetApplicationReady = new RootCommand(SetApplicationReadyCommand) { ProgressHandled = true };
                    var analyticsLogger = _context.Resolve<IAnalyticsLogger>();

                    Messenger.SendMessage(new EnableExitInConnectionWizard() { IsEnable = false });
                    message = "Updating PIN pad. Please do not disconnect the device.";
                    Logger.Debug(message);
                    page.ProgressMessage = message;
                    page.IsProgressActive = true;
                    
                    var replCommand =
                        Observable.Return<REPLCommandProgress>(
                            (new REPLCommandProgress(cmdOGZFileWriteToPinpad, CommandStatus.Progress, "")))
                        .Do(x =>
                        {
                            Logger.Debug("Writing OGZ file.");
                            page.IsProgressActive = true;
                            GenericProgressAction(x, null);
                        })
                        .SelectMany(v => Service.REPLCommand(cmdOGZFileWriteToPinpad)
                                            .Do(x =>
                                            {
                                                if (x.Status == CommandStatus.Fail)
                                                {
                                                    errorMessage = "Failed to write the OGZ file to PIN pad.";

                                                    if (analyticsLogger != null)
                                                    {
                                                        analyticsLogger.LogInfoAsync(
                                                            (args2, result) =>
                                                            {
                                                                Logger.Error(string.Format("Sent:{0}", result));
                                                            },
                                                            NameValuePair.NewPair("appcontext", "OGZFileDownload"),
                                                            NameValuePair.NewPair("MerchantAccountNumber", kvs["MerchantAccountNumber"]),
                                                            NameValuePair.NewPair("status", "failed"));
                                                    }

                                                    Logger.Debug(errorMessage);
                                                    page.IsProgressActive = false;
                                                    page.ProgressMessage = null;
                                                    SetApplicationStateReady();
                                                }
                                                else
                                                {
                                                    if (analyticsLogger != null)
                                                    {
                                                        analyticsLogger.LogInfoAsync(
                                                            (args2, result) =>
                                                            {
                                                                Logger.Error(string.Format("Sent:{0}", result));
                                                            },
                                                            NameValuePair.NewPair("appcontext", "OGZFileDownload"),
                                                            NameValuePair.NewPair("MerchantAccountNumber", kvs["MerchantAccountNumber"]),
                                                            NameValuePair.NewPair("DeviceSerialNumber", deviceSerialNumber),
                                                            NameValuePair.NewPair("RBAVersion", RBAResult),
                                                            NameValuePair.NewPair("status", "success"),
                                                            NameValuePair.NewPair("statusmessage", "File uploaded successfully."));
                                                    }

                                                    SetIsOGZApplied();
                                                    Logger.Debug(RBAResult + " OGZ file uploaded successfully.");

                                                    page.ProgressMessage = null;
                                                    page.IsProgressActive = true;
                                                    GenericProgressAction(x, null);
                                                }
                                            }).OnSuccess())
                        .SelectMany(a => Observable.Return<REPLCommandProgress>(
                                                    (new REPLCommandProgress(cmdSetApplicationReady, CommandStatus.New, "")))
                                                .Do(x => GenericProgressAction(x, null)))
                        .SelectMany(a => Service.REPLCommand(cmdSetApplicationReady)
                                            .Do(x => GenericProgressAction(x, () =>
                                                {
                                                    SetCurrentPage(new SuccessfullyConnectedPage());
                                                    Messenger.SendMessage(new EnableExitInConnectionWizard() { IsEnable = true });
                                                })));

                    ExecuteCommand(replCommand);
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                Logger.Debug(errorMessage);
            }
            finally
            {
                // Only errors caught while building the chain land here; they re-enable Exit,
                // clear the page and set ready.
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    Messenger.SendMessage(new EnableExitInConnectionWizard() { IsEnable = true });
                    page.IsProgressActive = false;
                    page.ProgressMessage = null;
                    SetApplicationStateReady();
                }
            }
        }

        /// <summary>
        /// Waits for the database connection up to about 10 seconds, snapshots the current table,
        /// writes the three default records, then writes back the earlier snapshot and the current
        /// one. A snapshot is written back only when it holds more than one record. The copy flag
        /// is cleared in every case.
        /// </summary>
        private void WriteEMVParameterRecords()
        {
            try
            {
                int LoopCount = 0;
                while (!DbConnectionManager.Instance.Connected && LoopCount < 10000)
                {
                    System.Threading.Thread.Sleep(100);
                    LoopCount = LoopCount + 100;
                }
                IEMVParameterBusinessLogic _logic = ComponentContextProvider.Context.Resolve<BusinessLogicProvider>().EMVParameter;
                IList<EMVParameter> newEMVParameter = _logic.GetAllRecords();
                WriteEMVParameterRecord("1", "EMVCONTACT", 0, "BELRANIX350");
                WriteEMVParameterRecord("2", "EMVDEBIT", 0, "L5000");
                WriteEMVParameterRecord("3", "EMVCLESS", 1, "L5000");
                if (emvParameters != null && emvParameters.Count > 1)
                {
                    _logic.WriteAllRecords(emvParameters);
                }
                if (newEMVParameter != null && newEMVParameter.Count > 1)
                {
                    _logic.WriteAllRecords(newEMVParameter);
                }
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.Message);
            }
            finally { isCopyPreviousEMVRecords = false; }
        }
        /// <summary>
        /// Picks the PROD_ prefix and its fixed timestamp for production-family environments, and
        /// the QA_ prefix for the rest or when POSRest is missing. It then writes the resource
        /// named prefix + file as default record id. For example, "EMVDEBIT" in production reads
        /// "PROD_EMVDEBIT". A missing resource throws on ToString and is only logged.
        /// </summary>
        private void WriteEMVParameterRecord(string id, string defaultFile, byte IsContactLess, string DeviceName)
        {
            try
            {
                string softwareVersion;
                string tag50value;

                IEMVParameterBusinessLogic _logic = ComponentContextProvider.Context.Resolve<BusinessLogicProvider>().EMVParameter;
                POSRest posRest = _context.Resolve<POSRest>();
                if (posRest != null)
                {
                    if (posRest.WebEnvironment == WebEnvironment.ProductionReady ||
                        posRest.WebEnvironment == WebEnvironment.ProductionSandbox ||
                        posRest.WebEnvironment == WebEnvironment.Production ||
                        posRest.WebEnvironment == WebEnvironment.Production_Final ||
                        posRest.WebEnvironment == WebEnvironment.Production_Last ||
                        posRest.WebEnvironment == WebEnvironment.ProductionStaging ||
                        posRest.WebEnvironment == WebEnvironment.Production_Legacy)
                    {
                        softwareVersion = "1460419200000";
                        tag50value = "PROD_";
                    }
                    else
                    {
                        softwareVersion = "1440115200000";
                        tag50value = "QA_";
                    }
                }
                else
                {
                    softwareVersion = "1440115200000";
                    tag50value = "QA_";
                }
                defaultFile = tag50value + defaultFile;
                _logic.WriteDefault(id, null, softwareVersion, Resource.ResourceManager.GetObject(defaultFile).ToString(), IsContactLess, DeviceName);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.Message);
            }
        }


        #endregion
        /// <summary>
        /// Shows a progress page, snapshots the EMV records and runs, for example,
        /// ConvertFromPreviousVersion "Shop" "&lt;version&gt;" yes. Success runs RestartWizard.
        /// </summary>
        WizardPage ProcessConvertFromPreviousVersion(string companyName, string version, bool singleUserMode)
        {
            var progressPage = new GenericProgressPage(RestoreProgressPageId)
            {
                PageDescription = "Converting from Previous Version",
            };
            SetCurrentPage(progressPage);

            GetEMVParameterRecords();
            String cmdStr = String.Format("{0} \"{1}\" \"{2}\" {3}",
                ConvertFromPreviousCommand, companyName, version, singleUserMode ? "yes" : "no");

            var previous = new RootCommand(cmdStr) {ProgressHandled = true};

            var replCommand = Service.REPLCommand(previous)
                    .StartWith(new REPLCommandProgress(previous, CommandStatus.New, ""))
                    .Do(x => GenericProgressAction(x, RestartWizard));

            ExecuteCommand(replCommand);
            return null;
        }

        #region Restore from Backup

        WizardPage ProcessRestoreCompany(string companyName, string fileName, bool singleUserMode)
        {
            var dialog = new CustomConfirmationDialog(String.Format(
                   "This operation will overwrite existing data in company  '{0}' from selected backup file.\n Do you want to continue with Restore?",companyName), "");

            GetEMVParameterRecords();
            var result = dialog.ShowDialog();
            if (result == true)
            {
                var progressPage = new GenericProgressPage(RestoreProgressPageId)
                {
                    PageDescription = "Restoring Backup",
                };
                SetCurrentPage(progressPage);

                String cmdStr = String.Format("{0} \"{1}\" \"{2}\" {3}",
                    RestoreBackupCommand, companyName, fileName, singleUserMode ? "yes" : "no");

                var restoreCommand = new RootCommand(cmdStr) {ProgressHandled = true};

                var replCommand = (Service.REPLCommand(restoreCommand))
                    .StartWith(new REPLCommandProgress(restoreCommand, CommandStatus.New, ""))
                    .Do(x => GenericProgressAction(x, RestartWizard));

                ExecuteCommand(replCommand);
            }
            return null;
        }

        #endregion Restore from Backup

        /// <summary>
        /// The text is BackupCompany, then the quoted location when given, then Images=YES when
        /// images are included. For example, D:\bk with images gives BackupCompany "D:\bk"
        /// Images=YES. On success the wizard is cancelled and then the success page is shown.
        /// </summary>
        WizardPage ProcessBackupCompany(String location, bool incImages)
        {
            var cmdStr = BackupCompanyCommand;
            if (!String.IsNullOrEmpty(location))
            {
                cmdStr += (" \"" + location +"\"");
            }
            if (incImages)
                cmdStr = cmdStr + " " + "Images=YES";

            // ready to backup
            var progressPage = new GenericProgressPage(BackupProgressPageId)
            {
                PageDescription = "Backing Up ...",
            };
            SetCurrentPage(progressPage);

            var backupCommand = new RootCommand(cmdStr) {ProgressHandled = true};

            var replCommand = Service.REPLCommand(backupCommand)
                    .StartWith(new REPLCommandProgress(backupCommand, CommandStatus.New, ""))
                    .Do(x => GenericProgressAction(x, () =>
                        {
                            CancelWizard(null);
                            var page = new BackupSuccessWizardPage(BackupSuccessPageId)
                                       	{
                                       		PageDescription = "Back Up Created"
                                       	};

                            // now launch success dialog
                            SetCurrentPage(page);
                        }));

            ExecuteCommand(replCommand);
            return null;
        }

        /// <summary>
        /// Shows a progress page and runs, for example, RenameTheCompany "New Name"; success runs
        /// RestartWizard.
        /// </summary>
        WizardPage ProcessRenameCompany(String companyName)
        {
            var progressPage = new GenericProgressPage(RenameCompanyProgressPageId)
                               {
                                   PageDescription = "Renaming Company",
                               };
            SetCurrentPage(progressPage);

            String cmdString = String.Format("{0} \"{1}\"",
                    RenameTheCompanyCommand, companyName);

            var cmd = new RootCommand(cmdString) {ProgressHandled = true};

            var replCommand = (Service.REPLCommand(cmd))
                .StartWith(new REPLCommandProgress(cmd, CommandStatus.New, ""))
                .Do(x => GenericProgressAction(x, RestartWizard));

            ExecuteCommand(replCommand);
            return null;
        }

        #region Connect to Server
        /// <summary>
        /// Acts only on a ConnectToServerStartupPage and sends the chosen service name; success
        /// opens the login page.
        /// </summary>
        WizardPage ConnectToServer()
        {
            if (CurrentPage is ConnectToServerStartupPage)
            {
                var page = CurrentPage as ConnectToServerStartupPage;
                string cmdConnect = String.Format("{0} \"{1}\"",
                    ConnectToServerCommand, page.ServerInfo.ServiceName);

                var cmd = new RootCommand(cmdConnect) {ProgressHandled = true};
                var replCommand = (Service.REPLCommand(cmd))
                    .StartWith(new REPLCommandProgress(cmd, CommandStatus.New, ""))
                    .Do(x => GenericProgressAction(x, () => SetCurrentPage(ConnectionWizardHelper.GetLoginPage(this))));

                ExecuteCommand(replCommand);
            }
            return null;
        }

        #endregion Connect to Server

        #region Login
        /// <summary>
        /// Credentials come from the login page, whose Password is cleared as soon as it is read. A
        /// progress page instead has its messages cleared and sends empty credentials. On success
        /// the saved EMV records are written back first when flagged, and then the PIN pad update
        /// starts.
        /// </summary>
        WizardPage LoginToDatabase()
        {
            string username = "";
            string password = "";
            if (CurrentPage is LoginSecurityPage)
            {
                var page = CurrentPage as LoginSecurityPage;
                username = page.UserName;
                password = page.Password;
                page.Password = null;
            }

            if (CurrentPage is GenericProgressPage)
            {
                var page = CurrentPage as GenericProgressPage;
                page.ErrorMessage = null;
                page.ProgressMessage = null;

            }
            string cmdLogin = String.Format("{0} \"{1}\" \"{2}\"",
                LoginToDatabaseCommand, username, password);


            var cmd = new RootCommand(cmdLogin) {ProgressHandled = true};
            var replCommand = (Service.REPLCommand(cmd))
                .StartWith(new REPLCommandProgress(cmd, CommandStatus.New, ""))
                .Do(x => GenericProgressAction(x, () => {
                    if (isCopyPreviousEMVRecords)
                    {
                        WriteEMVParameterRecords();
                    }
                    EMVParameterDownload(x);
                }));

            ExecuteCommand(replCommand);
            return null;
        }
        #endregion Login

        /// <summary>
        /// Does nothing, and leaves _doneAdminTasks false, when GetServiceAdministrator returns
        /// false. Otherwise it sets the entitlement service to delayed automatic start (OS major 6
        /// or later) and starts it, starts the database service, registers the firewall as
        /// requested, and marks the tasks done.
        /// </summary>
        void DoAdminTasks(bool doStartService, bool doRegisterFirewall, bool doStartEntitlementService)
        {
            var helper = new QBPOSAdminHelper();

            if (!helper.GetServiceAdministrator())
            {
                return;
            }

            if (doStartEntitlementService)
            {
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    helper.ChangeServiceStartupTypeToAutomaticDelayed(IntuitEntitlementServiceV8);
                }

                helper.StartService(IntuitEntitlementServiceV8);
            }

            if (doStartService)
            {
                helper.StartService("QBPOSDBServiceV19");
            }

            if (doRegisterFirewall)
            {
                helper.RegisterFirewall();
            }

            _doneAdminTasks = true;
        }

        #region REPL handling

        /// <summary>
        /// Keeps one command active at a time: the previous command's subscriptions are disposed,
        /// the new one is published so both subscribers share one run, and Connect starts it after
        /// they subscribe so no early item is missed.
        /// </summary>
        void ExecuteCommand(IObservable<REPLCommandProgress> replCommand)
        {
            if (_replCommand != null)
            {
                if (_commandSubscriber != null)
                {
                    _commandSubscriber.Dispose();
                    _commandSubscriber = null;
                }

                if (_exitSubscriber != null)
                {
                    _exitSubscriber.Dispose();
                    _exitSubscriber = null;
                }
            }

            _replCommand = replCommand.Publish();

            if (_replCommand != null)
            {
                // Ignores items and errors; error and completion handling belong to the second
                // subscriber.
                _commandSubscriber = _replCommand.Subscribe(p => { }, e => { });
                _exitSubscriber = _replCommand.Subscribe(
                    p => { }, ProcessException, ProcessComplete);
                _commandConnector = _replCommand.Connect();
            }
        }

        /// <summary>
        /// Cleans up the command state first, then replaces the page with an exception page.
        /// </summary>
        void ProcessException(Exception e)
        {
            ProcessComplete();

            SetCurrentPage(new WizardGenericException(e));
        }
        /// <summary>
        /// Disposes every handle and clears _replCommand, which tells CancelWizard that no command
        /// is running any more.
        /// </summary>
        void ProcessComplete()
        {
            if (_exitSubscriber != null)
            {
                _exitSubscriber.Dispose();
                _exitSubscriber = null;
            }

            if (_commandSubscriber != null)
            {
                _commandSubscriber.Dispose();
                _commandSubscriber = null;
            }

            if (_commandConnector != null)
            {
                _commandConnector.Dispose();
                _commandConnector = null;
            }

            _replCommand = null;
        }
        #endregion

        #region IWizardVm
        /// <summary>
        /// Caption of the Next button; SetStyle raises its change notification on each page change.
        /// </summary>
        public string NextCaption
        {
            get
            {
                if(CurrentPage != null)
                {
                    // Next is relabelled for action pages. Result and Finish pages show Finish.
                    if (CurrentPage.PageId == LoginPageId)
                        return "Log In";

                    if (CurrentPage.PageId == CreateNewCompanyPageId)
                        return "Create";

                    if (CurrentPage.PageId == ConvertFromPreviousVersionPageId)
                        return "Convert";

                    if (CurrentPage.PageId == RenameCompanyPageId)
                        return "Rename";

                    if (CurrentPage.PageId == BackupCompanyPageId)
                        return "Back Up";

                    if (CurrentPage.PageType == WizardPageType.Results || CurrentPage.PageType == WizardPageType.Finish)
                        return "Finish";
                }
                return DefaultNextCaption;
            }
        }
       
        /// <summary>
        /// While a command is active, cancel only sends a REPL cancel and leaves the wizard open.
        /// Otherwise it clears the overlay, refreshes command attributes, asks WPF to requery
        /// commands and closes through the base class.
        /// </summary>
        public override void CancelWizard(object obj)
        {
            if (_replCommand != null)
                Service.SendREPLCancel();
            else
            {
                _context.Resolve<OverlayManager>().ClearViewModel();
                _context.Resolve<POSCommands>().RefreshAttributes();
                CommandManager.InvalidateRequerySuggested();
                base.CancelWizard(obj);
            }
        }
        /// <summary>
        /// Next is hidden only on the update-application page.
        /// </summary>
        public bool NextVisible
        {
            get { return CurrentPage == null || CurrentPage.PageId != UpdateApplicationPageId; }
        }
        #endregion

    }
}
