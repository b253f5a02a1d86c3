using System;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class LicensePrefs
    {
        public LicensePrefs()
        {
            Clear();
        }

        public bool IsTrial { get; set; }
        /// <summary>
        /// IsTrial follows edition entitlements, so IsRealTrial is the flag for an actual trial
        /// period.
        /// </summary>
        public bool IsRealTrial { get; set; } //Need this to track the original meaning of trial, beacuase the IsTrial parameter has been used now to follow Pro/premier/enterprise entitlements
        public int TrialDaysLeft { get; set; }

        public DateTime InstallDate { get; set; }
        public string RegistrationStatus { get; set; }
        public string EditionLabel { get; set; }
        public QBPOSEdition Edition { get; set; }
        public bool Practice { get; set; }
        public Guid DatabaseID { get; set; }

        /// <summary>
        /// Only edition, practice and database fields are reset; trial, install date and
        /// registration status are kept.
        /// </summary>
        public void Clear()
        {
            EditionLabel = "";
            Edition = QBPOSEdition.Free;
            Practice = false;
            DatabaseID = Guid.Empty;
        }
    }
}
