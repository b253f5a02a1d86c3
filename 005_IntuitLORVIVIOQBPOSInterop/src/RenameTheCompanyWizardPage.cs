/*
 * Wizard page that checks a new company name. CanGoNext trims the entry and rejects it if it
 * matches an existing company, ignoring case, or if it fails
 * ConnectionWizardUtils.IsFileNameCorrect. The outcome is recorded in IsNameExist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Intuit.LORVIVIO.Common;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class RenameTheCompanyWizardPage : ChangeNotifyWizardPage
    {
        public RenameTheCompanyWizardPage(int pageId)
            : base(pageId, WizardPageType.Normal)
        {
            PageDescription = "Rename The Company";
        }
        private string _currentName;
        public string CurrentName
        {
            get
            {
                return _currentName;
            }
            set
            {
                _currentName = value;
                // The description follows the current name. For example, "Shop" gives "Rename
                // Company: Shop".
                PageDescription = string.Format("Rename Company: {0}", _currentName);
                RaisePropertyChanged("PageDescription");
            }
        }

        public string NewCompanyName { get; set; }
        public List<string> ExistingCompanies { get; internal set; }
        public override bool CanGoNext()
        {
            if (string.IsNullOrEmpty(NewCompanyName)) return false;
            string realName = NewCompanyName.Trim();
            if (ExistingCompanies != null)
            {
                // The flag is reset first so that a name rejected earlier does not leave it set.
                // For example, " shop " matches an existing "SHOP" once trimmed.
                IsNameExist = false;
                if (ExistingCompanies.Any(c => String.Compare(realName, c, true) == 0))
                {
                    IsNameExist = true;
                    return false;
                }
            }
            // IsNameExist also becomes true when the name fails the file-name check, so the flag
            // covers both reasons for rejection.
            IsNameExist = !ConnectionWizardUtils.IsFileNameCorrect(realName);
            if (IsNameExist) return false;
            return base.CanGoNext();
        }
        private bool _isNameExist;
        public bool IsNameExist
        {
            get
            {
                return _isNameExist;
            }
            set
            {
                _isNameExist = value;
                RaisePropertyChanged("IsNameExist");
            }
        }
    }
}
