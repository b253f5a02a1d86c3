/*
 * Wizard page that looks up a company file for a computer name the user enters. The FindCompany
 * command queries the service for "databases/real", raises the progress flag, and handles the
 * reply on the dispatcher. The first Database element whose computer attribute matches
 * ComputerName, ignoring case, supplies CompanyFile. Any other outcome goes through
 * ServerLookupException, which sets connectionFailed and calls showHelp. The ComputerName and
 * CompanyFile setters keep ReadyToConnect true only while both are non-blank. While a lookup runs,
 * the progress flag blocks the command and Back, and blocks Next unless connectionFailed is set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Intuit.LORVIVIO.Common;
using System.Xml.Linq;
using System.Reactive.Linq;
using System.Reactive;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// Hook on find computer and find company files
    /// </summary>
    public class ConnectToServerDetailsPage : ChangeNotifyWizardPage
    {
        /// <summary>
        /// The command behind FindCompany. Its can-execute check is CanDoFindCompany.
        /// </summary>
        private readonly DelegatingCommand _findcompany;
        private readonly POSService posService;
        /// <summary>
        /// Called by ServerLookupException on every failed lookup. Callers assign it before
        /// FindCompany runs.
        /// </summary>
        public Action<object> showHelp;

        public ConnectToServerDetailsPage(int pageId, POSService service)
            : base(pageId, WizardPageType.Normal)
        {
            PageDescription = "Select Company";
            _findcompany = new DelegatingCommand
            {
                ExecuteRequested = FindCompanyFileName,
                CanExecuteRequested = CanDoFindCompany
            };
            posService = service;
            connectionFailed = false;
            DisplayProgressImage = false;
            RaisePropertyChanged("DisplayProgressImage");
        }
        private void FindCompanyFileName(object obj)
        {
            // The query starts before the progress flag is raised. ObserveOnDispatcher makes both
            // handlers run on the dispatcher thread.
            var response = posService.RESTQueryAsync("databases/real");
            DisplayProgressImage = true;
            RaisePropertyChanged("DisplayProgressImage");
            response.ObserveOnDispatcher().Subscribe(ServerLookupFinished, ServerLookupException);
        }
        void ServerLookupFinished(string response)
        {
            DisplayProgressImage = false;
            RaisePropertyChanged("DisplayProgressImage");
            // XElement.Parse throws on a malformed response, and a Database element with no
            // computer or name attribute throws on .Value; either is treated as a failed lookup.
            try
            {
                IEnumerable<XElement> databases = XElement.Parse(response).Elements("Database");
                // Only the first match counts. For example, with entries for SERVER1 and server1
                // and a ComputerName of "Server1", the first one listed wins.
                foreach (var database in databases)
                {
                    if (string.Equals(database.Attribute("computer").Value, ComputerName, StringComparison.OrdinalIgnoreCase))
                    {
                        CompanyFile = database.Attribute("name").Value;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                ServerLookupException(ex);
                return;
            }
            // Reached when no Database element matches, including when the list is empty. This is
            // handled as a failed lookup.
            ServerLookupException(new Exception());
        }
        /// <summary>
        /// One failure path for three cases: a service error, a parse error, or no match. Setting
        /// connectionFailed lets CanGoNext return true from then on.
        /// </summary>
        void ServerLookupException(Exception obj)
        {
            DisplayProgressImage = false;
            RaisePropertyChanged("DisplayProgressImage");
            connectionFailed = true;
            showHelp(new object());
        }
        public bool CanDoFindCompany(object arg)
        {
            // A computer name consisting only of whitespace passes this check, even though
            // ReadyToConnect treats it as missing.
            if (string.IsNullOrEmpty(_computerName))
            {
                return false;
            }
            if (DisplayProgressImage)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Next is allowed once both fields are set and no lookup is running, or at any time after
        /// a failed lookup.
        /// </summary>
        public override bool CanGoNext()
        {
            if (!DisplayProgressImage && ReadyToConnect)
            {
                return true;
            }
            if (connectionFailed)
            {
                return true;
            }

            return false;
        }
        public override bool CanGoBack()
        {
            if (DisplayProgressImage)
            {
                return false;
            }

            return base.CanGoBack();
        }
        public ICommand FindCompany
        {
            get
            {
                return _findcompany;
            }
        }

        public bool ReadyToConnect { get; set; }
        public bool DisplayProgressImage { get; set; }
        public bool DisplayProgress { get; set; }
        private string _computerName;
        public string ComputerName
        {
            get
            {
                return _computerName;
            }
            set
            {
                _computerName = value;
                // Both setters recompute ReadyToConnect, so ComputerName and CompanyFile can be
                // set in either order.
                if (string.IsNullOrWhiteSpace(_computerName) ||
                    string.IsNullOrWhiteSpace(_companyFile))
                {
                    ReadyToConnect = false;
                }
                else
                {
                    ReadyToConnect = true;
                }
                RaisePropertyChanged("ReadyToConnect");
            }
        }
        private string _companyFile;
        public string CompanyFile
        {
            get
            {
                return _companyFile;
            }
            set
            {
                _companyFile = value;
                if (string.IsNullOrWhiteSpace(_companyFile) ||
                    string.IsNullOrWhiteSpace(_computerName))
                {
                    ReadyToConnect = false;
                }
                else
                {
                    ReadyToConnect = true;
                }
                RaisePropertyChanged("CompanyFile");
                RaisePropertyChanged("ReadyToConnect");
            }
        }
        public bool connectionFailed;
    }
}
