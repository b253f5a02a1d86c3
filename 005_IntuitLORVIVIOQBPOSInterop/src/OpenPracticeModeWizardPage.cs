/*
 * Wizard page for choosing the source of a practice company: a recent practice company, the sample
 * backup file under the application path, a copy of an existing company, or a backup file the user
 * browses to. Setting SelectedCompany, or setting AlternateBackupFile to a non-empty path, ticks
 * the matching option. CanGoNext checks the options in a fixed order, so the first ticked option
 * decides the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autofac;
using Intuit.LORVIVIO.Common;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class OpenPracticeModeWizardPage : ChangeNotifyWizardPage
    {
        public OpenPracticeModeWizardPage(int pageId, IComponentContext context)
            : base(pageId, WizardPageType.Normal)
        {
            // The sample path is built by plain string joining, so ApplicationPath needs a
            // trailing separator. For example, "C:\App\" gives "C:\App\Sample
            // Data\samplepractice.qpb".
            Preferences prefs = context.Resolve<Preferences>();
            AlSportsHutBackupFile = prefs.LocalPrefs.ApplicationPath + @"Sample Data\samplepractice.qpb";
            PageDescription = "Open Practice Mode";
        }
        public bool FreeEdition { get; set; }
        public bool NetworkMode { get; set; }
        public bool HasRecentPractice { get; set; }
        public bool OpenRecentPracticeChecked { get; set; }
        public bool OpenAlSportsHutChecked { get; set; }
        public bool CopyRealCompanyChecked { get; set; }
        private string _selectedCompany;
        public string SelectedCompany
        {
            get
            {
                return _selectedCompany;
            }
            set
            {
                // Any assignment, even null, ticks the copy option. CanGoNext then refuses an
                // empty selection.
                _selectedCompany = value;
                CopyRealCompanyChecked = true;
                RaisePropertyChanged("CopyRealCompanyChecked");
            }
        }
        public List<String> ExistingCompanies { get; set; }
        public bool BrowseToBackupChecked { get; set; }
        private string _alternateBackupFile;
        public string AlternateBackupFile
        {
            get
            {
                return _alternateBackupFile;
            }
            set
            {
                _alternateBackupFile = value;
                if (string.IsNullOrEmpty(_alternateBackupFile) == false)
                {
                    BrowseToBackupChecked = true;
                    RaisePropertyChanged("BrowseToBackupChecked");
                }
            }
        }
        public string AlSportsHutBackupFile { get; private set; }
        public bool SingleUserMode
        {
            get
            {
                return !NetworkMode;
            }
        }

        /// <summary>
        /// The options are checked in this order: recent practice, copy company, browsed backup,
        /// sample file. For example, if CopyRealCompanyChecked and OpenAlSportsHutChecked are both
        /// true but no company is selected, the result is false.
        /// </summary>
        public override bool CanGoNext()
        {
            if (OpenRecentPracticeChecked)
            {
                return true;
            }
            if (CopyRealCompanyChecked)
            {
                if (string.IsNullOrEmpty(_selectedCompany) == true)
                {
                    return false;
                }

                return true;
            }
            if (BrowseToBackupChecked)
            {
                if (string.IsNullOrEmpty(AlternateBackupFile)) return false;
                // The file's existence is checked on every call, not at the moment the path was
                // set.
                return File.Exists(AlternateBackupFile);
            }
            return OpenAlSportsHutChecked;
        }
    }
}
