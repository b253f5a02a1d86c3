/*
 * Page models for a company connection wizard: opening, creating, restoring, converting, or
 * connecting to a located server. Each page overrides CanGoNext, so navigation depends only on
 * that page's own fields. Pages that take a new name trim it and reject a case-insensitive match
 * in ExistingCompanies and names failing ConnectionWizardUtils.IsFileNameCorrect. As a side effect
 * they set IsNameExist so bound UI can flag the name. GenericProgressPage blocks navigation while
 * work is running. ClientCompanyLookupWizardPage starts a REST query in its constructor and fills
 * Servers when the response arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Xml.Linq;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.BusinessLogic;
using System.IO;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class GenericProgressPage : ChangeNotifyWizardPage
    {
        public GenericProgressPage(int pageId, WizardPageType pageType)
            : base(pageId, pageType)
        {
        }

        public GenericProgressPage(int pageId)
            : this(pageId, WizardPageType.ActionPage)
        {
        }

        /// <summary>
        /// Both directions are blocked while progress is active; otherwise the base class decides.
        /// </summary>
        public override bool CanGoNext()
        {
            if (IsProgressActive) return false;
            return base.CanGoNext();
        }

        public override bool CanGoBack()
        {
            if (IsProgressActive) return false;
            return base.CanGoBack();
        }

        string _progressMessage;
        public string ProgressMessage
        {
            get { return _progressMessage; }
            // Each setter raises a change notification for binding; the message setters are
            // internal, so only this assembly sets them.
            internal set { _progressMessage = value; RaisePropertyChanged("ProgressMessage"); }
        }

        string _updateMessage;
        public string UpdateMessage
        {
            get { return _updateMessage; }
            internal set { _updateMessage = value; RaisePropertyChanged("UpdateMessage"); }
        }

        string _errorMessage;
        public string ErrorMessage
        {
            get { return _errorMessage; }
            internal set { _errorMessage = value; RaisePropertyChanged("ErrorMessage"); }
        }

        bool _isProgressActive;
        public bool IsProgressActive
        {
            get { return _isProgressActive; }
            // CanGoNext and CanGoBack read this on every call, so a change applies the next time
            // navigation is queried.
            set { _isProgressActive = value; RaisePropertyChanged("IsProgressActive"); }
        }
    }

    public class OpenExistingCompanyPage : GenericProgressPage
    {
        public OpenExistingCompanyPage(int pageId, string companyName)
            : base(pageId, WizardPageType.ActionPage)
        {
            // The description shows the name as passed in, untrimmed.
            PageDescription = "Opening Company: " + companyName;
            CompanyName = companyName;
        }

        public string CompanyName { get; private set; }
        public bool SingleUserMode { get; set; }
    }

    public class RestoreFromBackupSelectionWizardPage : ChangeNotifyWizardPage
    {
        public RestoreFromBackupSelectionWizardPage(int pageId)
            : base(pageId, WizardPageType.LookupPage)
        {
            PageDescription = "Restore from Backup";
            // The default backup starts selected, but the FromDefaultBackup and
            // FromAlternateLocation getters override both flags while Backups is empty.
            _fromDefaultBackup = true;
            _fromAlternateLocation = false;
            _backups = new List<BackupFile>();
            ExistingCompanies = new List<string>();
        }

        /// <summary>
        /// Check order matters. An empty or duplicate name fails first. Then "Sample Practice" (any
        /// case) returns true early, skipping the file-name check that would reject it and both
        /// backup-source checks. After that, the alternate location takes precedence over the
        /// default backup.
        /// </summary>
        public override bool CanGoNext()
        {
            if (String.IsNullOrEmpty(CompanyName)) { return false; }
            string realName = CompanyName.Trim();

            // ExistingCompanies is never null here because the constructor creates it and its
            // setter is private.
            IsNameExist = ExistingCompanies.Any(c => String.Compare(realName, c, true) == 0);
            if (IsNameExist) return false;

            if (String.Compare(realName, "Sample Practice", true) == 0) return true;

            // IsNameExist also flags an invalid file name, not only a duplicate.
            IsNameExist = !ConnectionWizardUtils.IsFileNameCorrect(realName);
            if (IsNameExist) return false;

            if (FromAlternateLocation)
            {
                if (String.IsNullOrEmpty(AlternateBackupFile)) return false;
                // The file must exist on disk at the moment the check runs.
                return File.Exists(AlternateBackupFile);
            }
            else if (FromDefaultBackup)
            {
                return !String.IsNullOrEmpty(CurrentBackupFileName);
            }

            // Reached only when Backups is nonempty and both source flags are off, since
            // FromAlternateLocation reports true whenever Backups is empty.
            return false;
        }

        public bool SingleUserMode { get; set; }

        // BackupFile with name and path
        public string CurrentBackupFileName { get; set; }

        // Backup files
        readonly List<BackupFile> _backups;
        public List<BackupFile> Backups { get { return _backups; } }

        public List<string> ExistingCompanies { get; private set; }

        // from alternative "Browse..." files
        string _alternateBackupFile;
        /// <summary>
        /// A nonempty path switches the source to the alternate location, but clearing the path
        /// does not switch back. FromDefaultBackup is left unchanged; CanGoNext tests the alternate
        /// location first, so that choice wins.
        /// </summary>
        public string AlternateBackupFile
        {
            get { return _alternateBackupFile; }
            set
            {
                _alternateBackupFile = value;
                if (!String.IsNullOrEmpty(_alternateBackupFile))
                {
                    if (!FromAlternateLocation)
                        FromAlternateLocation = true;
                }
            }
        }

        public string CompanyName { get; set; }

        private bool _fromDefaultBackup;
        public bool FromDefaultBackup
        {
            get
            {
                // With no backups listed, the default source is reported off regardless of the
                // stored flag.
                if (_backups.Count == 0) { return false; }
                return _fromDefaultBackup;
            }

            set
            {
                _fromDefaultBackup = value;
                RaisePropertyChanged("FromDefaultBackup");
            }
        }

        private bool _fromAlternateLocation;
        public bool FromAlternateLocation
        {
            get
            {
                // With no backups listed, browsing is the only possible source, so this reports
                // true.
                if (_backups.Count == 0) { return true; }
                return _fromAlternateLocation;
            }

            set
            {
                _fromAlternateLocation = value;
                RaisePropertyChanged("FromAlternateLocation");
            }
        }

        bool _isNameExist;
        public bool IsNameExist
        {
            get { return _isNameExist; }
            set { _isNameExist = value; RaisePropertyChanged("IsNameExist"); }
        }
    }

    public class ConvertFromPreviousVersionWizardPage : ChangeNotifyWizardPage
    {
        public ConvertFromPreviousVersionWizardPage(int pageId)
            : base(pageId, WizardPageType.LookupPage)
        {
            PageDescription = "Convert from Previous Version";
            _previousVersions = new List<string>();
        }

        /// <summary>
        /// Unlike the restore page, ExistingCompanies may be null here because it is not
        /// initialised; the duplicate check is then skipped. "Sample Practice" gets no exemption
        /// and is rejected by the file-name check.
        /// </summary>
        public override bool CanGoNext()
        {
            if (String.IsNullOrEmpty(CompanyName)) { return false; }
            string realName = CompanyName.Trim();
            if (ExistingCompanies != null)
            {
                IsNameExist = ExistingCompanies.Any(c => String.Compare(realName, c, true) == 0);
                if (IsNameExist) return false;
            }
            IsNameExist = !ConnectionWizardUtils.IsFileNameCorrect(realName);
            if (IsNameExist) return false;

            // A previous version must be chosen before the base class is consulted.
            if (String.IsNullOrEmpty(SelectedVersion)) return false;
            return base.CanGoNext();
        }

        readonly List<string> _previousVersions;
        public List<string> PreviousVersions { get { return _previousVersions; } }

        public string SelectedVersion { get; set; }

        public string CompanyName { get; set; }

        public List<string> ExistingCompanies { get; internal set; }
        
        public bool SingleUserMode { get; set; }

        bool _isNameExist;
        public bool IsNameExist
        {
            get { return _isNameExist; }
            set { _isNameExist = value; RaisePropertyChanged("IsNameExist"); }
        }
    }

    public class CreateNewCompanyWizardPage : ChangeNotifyWizardPage, IDataErrorInfo
    {
        public CreateNewCompanyWizardPage(int pageId)
            : base(pageId, WizardPageType.LookupPage)
        {
            PageDescription = "Create New Company";
            // Defaults: a headquarters store, not a remote store, and not the multi-store edition.
            DoHeadquarterStore = true;
            DoRemoteStore = false;
            IsMultiStoreEdition = false;
        }

        public override bool CanGoNext()
        {
            if (String.IsNullOrEmpty(CompanyName)) { return false; }
            string realName = CompanyName.Trim();

            if (ExistingCompanies != null)
            {
                IsNameExist = ExistingCompanies.Any(c => String.Compare(realName, c, true) == 0);
                if (IsNameExist) return false;
            }

            IsNameExist = !ConnectionWizardUtils.IsFileNameCorrect(realName);
            if (IsNameExist) return false;

            // A remote store needs a store number from 2 to 999 inclusive. For example, null or 1
            // blocks Next, while 2 or 999 passes. Without a remote store, StoreNumber is ignored.
            if (DoRemoteStore)
            {
                if (StoreNumber.HasValue && (StoreNumber.Value < 2 || StoreNumber.Value > 999))
                {
                    return false;
                }
                else if (StoreNumber == null)
                {
                    return false;
                }
            }

            return base.CanGoNext();
        }

        public bool SingleUserMode { get; set; }
        public bool IsMultiStoreEdition { get; set; }

        bool _isNameExist;
        public bool IsNameExist
        {
            get { return _isNameExist; }
            set { _isNameExist = value; RaisePropertyChanged("IsNameExist"); }
        }

        public List<string> ExistingCompanies { get; internal set; }

        public string CompanyName { get; set; }

        public bool DoHeadquarterStore { get; set; }

        bool _doRemoteStore;
        public bool DoRemoteStore
        {
            get { return _doRemoteStore; }
            // The setter raises "StoreNumber" rather than its own name, so bound validation of
            // StoreNumber through the indexer is re-run when the mode toggles.
            set { _doRemoteStore = value; RaisePropertyChanged("StoreNumber"); }
        }

        int? _storeNumber;
        public int? StoreNumber
        {
            get { return _storeNumber; }
            set { _storeNumber = value; RaisePropertyChanged("StoreNumber"); }
        }

        /// <summary>
        /// IDataErrorInfo per-property validation for binding; null means no error. The rules
        /// mirror CanGoNext but work on the untrimmed name and skip the file-name check. So "Acme "
        /// is not flagged here, yet CanGoNext trims it and blocks Next if "Acme" already exists.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (columnName == "StoreNumber")
                {
                    if (DoRemoteStore)
                    {
                        if (StoreNumber.HasValue && (StoreNumber.Value < 2 || StoreNumber.Value > 999))
                        {
                            return "valid range: 2 - 999";
                        }
                        if (StoreNumber == null)
                        {
                            return "cannot be empty";
                        }
                    }
                }
                else if (columnName == "CompanyName")
                {
                    if (String.IsNullOrEmpty(CompanyName))
                        return "cannot be empty";

                    if (ExistingCompanies != null && ExistingCompanies.Any(c => String.Compare(CompanyName, c, true) == 0))
                        return "name already exists";
                }

                return null;
            }
        }

        public string Error
        {
            // An empty string reports no object-level error; only per-property messages from the
            // indexer are used.
            get { return ""; }
        }
    }

    public class ServerStartupWizardPage : ChangeNotifyWizardPage
    {
        public ServerStartupWizardPage(int pageId)
            : base(pageId, WizardPageType.LookupPage)
        {
            PageDescription = "Start Company";
        }

        public override bool CanGoNext()
        {
            // Only the open-existing choice is validated here; every other choice is left to the
            // base class.
            if (DoOpenExistingChecked)
            {
                if (String.IsNullOrEmpty(CurrentCompany)) { return false; }
            }

            return base.CanGoNext();
        }

        // do open existing
        public bool DoOpenExistingChecked { get; set; }

        // create new Company
        public bool DoCreateNewChecked { get; set; }

        public bool DoOpenBackupChecked { get; set; }
        public bool DoConvertFromPreviousChecked { get; set; }

        public bool DoRenameTheCompany { get; set; }

        public bool DoOpenPracticeChecked { get; set; }

        public bool HasPreviousVersions { get; set; }

        // free edition or multi user version
        public bool FreeEdition { get; set; }

        public bool NetworkMode { get; set; }

        public bool PracticeExists { get; set; }

        public string CurrentlyOpenCompany { get; set; }

        // current company name
        string _currentCompany;
        /// <summary>
        /// Setting a nonempty company selects the open-existing option and notifies the UI.
        /// Clearing it leaves that option unchanged, so CanGoNext then fails until a company is
        /// chosen.
        /// </summary>
        public string CurrentCompany
        {
            get { return _currentCompany; }
            set
            {
                _currentCompany = value;
                if (!String.IsNullOrEmpty(_currentCompany))
                {
                    DoOpenExistingChecked = true;
                    RaisePropertyChanged("DoOpenExistingChecked");
                }
            }
        }

        public List<string> ExistingCompanies { get; internal set; }
    }

    public class ClientCompanyLookupWizardPage : GenericProgressPage
    {
        readonly POSService _service;
        IObservable<string> _serverQuery;
        public readonly List<ServerInfo> Servers;

        /// <summary>
        /// The server lookup starts as soon as the page is constructed, with ProgressMessage set
        /// until a callback clears it.
        /// </summary>
        public ClientCompanyLookupWizardPage(int pageId, POSService service)
            : base(pageId, WizardPageType.ActionPage)
        {
            // Setup the base class
            PageDescription = "Locating servers...";
            ProgressMessage = "Locating available servers...";

            _service = service;
            Servers = new List<ServerInfo>();

            // Look for the servers
            _serverQuery = service.RESTQueryAsync("databases/real");
            // Each of the three handlers (next, error, completed) clears _serverQuery and
            // ProgressMessage when it runs.
            _serverQuery.Subscribe(LookupNext, LookupException, LookupCompleted);
        }

        void LookupNext(string response)
        {
            // Each Database element becomes a ServerInfo: a missing name or computer attribute
            // gives null, and the element text becomes ServiceName. Entries are sorted by server,
            // then company, case-insensitively. The ordering is lazy and runs during AddRange.
            IOrderedEnumerable<ServerInfo> servers = XElement.Parse(response).Elements("Database")
                .Select(e =>
                    {
                        XAttribute name = e.Attribute("name");
                        XAttribute computerName = e.Attribute("computer");
                        ServerInfo si = new ServerInfo
                        {
                            CompanyName = name == null ? null : name.Value,
                            Server = computerName == null ? null : computerName.Value,
                            ServiceName = e.Value,
                        };
                        return si;
                    })
                .OrderBy(s => s.Server, StringComparer.CurrentCultureIgnoreCase)
                .ThenBy(s => s.CompanyName, StringComparer.CurrentCultureIgnoreCase);
            // Entries are appended, so if more than one response arrives, each batch is sorted
            // separately and the batches accumulate.
            Servers.AddRange(servers);

            ProgressMessage = null;
            _serverQuery = null;
        }

        void LookupException(Exception obj)
        {
            _serverQuery = null;
            ProgressMessage = null;
            // The exception message is exposed for display; any servers already added stay in the
            // list.
            ErrorMessage = obj.Message;
        }

        void LookupCompleted()
        {
            _serverQuery = null;
            ProgressMessage = null;
        }
    }

    public class ClientStartupWizardPage : ChangeNotifyWizardPage
    {
        public ClientStartupWizardPage(int pageId)
            : base(pageId, WizardPageType.LookupPage)
        {
            PageDescription = "Select Company";
            ExistingCompanies = new List<ServerInfo>();
        }

        /// <summary>
        /// Connecting to a located server requires a selection; specifying details always allows
        /// Next; with neither option chosen, Next is disabled. The base class is not consulted.
        /// </summary>
        public override bool CanGoNext()
        {
        	if (DoConnectToLocated) { return SelectedCompany != null; }
        	if (DoSpecifyDetails) { return true; }
        	return false;
        }

        public List<ServerInfo> ExistingCompanies { get; private set; }

        ServerInfo _selectedCompany;
        public ServerInfo SelectedCompany
        {
            get { return _selectedCompany; }
            set
            {
                // A non-null selection turns on DoConnectToLocated without clearing
                // DoSpecifyDetails. CanGoNext checks DoConnectToLocated first, so the selection
                // then decides.
                _selectedCompany = value;
                if (_selectedCompany != null)
                {
                    DoConnectToLocated = true;
                    RaisePropertyChanged("DoConnectToLocated");
                }
            }
        }

        public bool DoConnectToLocated { get; set; }
        public bool DoSpecifyDetails { get; set; }

        public bool IsConnected { get; set; }

        public DelegatingCommand ShowHelp { get; set; }
    }
}
