/*
 * Wizard page for choosing where a backup goes: the default location or an alternate file path.
 * Setting AlternateLocation to a non-empty path selects the alternate option and records whether
 * that file already exists. CanGoNext then refuses an existing file unless DoOverrideBackup is
 * set. Each derived flag that changes is passed to RaisePropertyChanged.
 */
using System.IO;
using Intuit.LORVIVIO.Common;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class BackupCompanyWizardPage : ChangeNotifyWizardPage
    {
        public BackupCompanyWizardPage(int pageId)
            : base(pageId, WizardPageType.Normal)
        {
            // The default location starts selected. This goes through the setter, so
            // IsBackupFileExists starts false.
            UseDefaultLocation = true;
        }
        private bool _usedefaultlocation;
        public bool UseDefaultLocation
        {
            get
            {
                return _usedefaultlocation;
            }
            set
            {
                // Choosing the default location resets IsBackupFileExists to false, whatever the
                // alternate path holds.
                if (value == true)
                {
                    IsBackupFileExists = false;
                    RaisePropertyChanged("IsBackupFileExists");
                    _usedefaultlocation = value;
                    return;
                }
                // When moving away from the default, the existence check runs again on any
                // alternate path entered earlier, so a file created or removed since then is
                // noticed.
                if (string.IsNullOrEmpty(_alternateLocation) == false)
                {
                    IsBackupFileExists = File.Exists(_alternateLocation);
                    RaisePropertyChanged("IsBackupFileExists");
                }
                _usedefaultlocation = value;
            }
        }
        public bool UseAlternateLocation { get; set; }
        private string _alternateLocation;
        public string AlternateLocation
        {
            get
            {
                return _alternateLocation;
            }
            set
            {
                _alternateLocation = value;
                // A null or empty path is stored but changes no flags. For example, entering the
                // path of a file that already exists sets IsBackupFileExists to true and resets
                // DoOverrideBackup to false, so overwriting must be confirmed again.
                if (string.IsNullOrEmpty(_alternateLocation) == false)
                {
                    UseAlternateLocation = true;
                    RaisePropertyChanged("UseAlternateLocation");
                    IsBackupFileExists = File.Exists(_alternateLocation);
                    RaisePropertyChanged("IsBackupFileExists");
                    if (IsBackupFileExists)
                    {
                        DoOverrideBackup = false;
                        RaisePropertyChanged("DoOverrideBackup");
                    }
                }
            }
        }

        public bool IncludeImages { get; set; }
        public bool IsPicturesOn { get; set; }
        public bool DoOverrideBackup { get; set; }
        public bool IsBackupFileExists { get; set; }
        /// <summary>
        /// The default location defers to the base rule. The alternate location needs a non-empty
        /// path and, if that file exists, DoOverrideBackup. If neither option is chosen, the result
        /// is false.
        /// </summary>
        public override bool CanGoNext()
        {
            if (UseDefaultLocation)
            {
                return base.CanGoNext();
            }
            if (UseAlternateLocation)
            {
                if (string.IsNullOrEmpty(AlternateLocation)) return false;
                if (IsBackupFileExists == true && DoOverrideBackup == false) return false;
                return true;
            }
            return false;
        }
    }
}
