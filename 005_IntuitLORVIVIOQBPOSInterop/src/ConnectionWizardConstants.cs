/*
 * Fixed texts for an update prompt: a header and message for an automatic patch, another pair for
 * downloading it from the web, and labels for two buttons.
 */
namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class ConnectionWizardConstants
    {
        public ConnectionWizardConstants()
        {
        }

        /// <summary>
        /// Each embedded \n breaks its text into two lines.
        /// </summary>
        public const string AutoPatchUpgradeHeader = "There's a new QuickBooks Desktop Point of Sale\nsoftware update waiting for you.";
        public const string WebPatchUpgradeHeader  = "Sorry, we hit an error!";

        public const string AutoPatchErrorMsg      = "This update fixes issues that folks like you have told us about.";
        public const string WebPatchErrorMsg       = "Please try downloading the new QuickBooks Desktop Point of Sale\nsoftware update from the Intuit website.";

        public const string CheckForUpdatesBtn     = "Check for Updates";
        public const string UpdateNowBtn           = "Update Now";
    }
}
