/*
 * Wizard page that offers an application update, with fixed texts for the descriptions, messages
 * and buttons. WebPatchURL comes from the General section of posshell.ini through INIHelper. If
 * that read gives null or empty, the built-in default is used.
 */
using System.Linq;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class UpdateApplicationActionPage : WizardPage
    {
        public UpdateApplicationActionPage(int pageId)
            : base(pageId, WizardPageType.Normal)
        {
            PageDescription = "There's a new QuickBooks Desktop Point of Sale\nsoftware update waiting for you.";
            WebPatchPageDescription = "Sorry, we hit an error!";
            ErrorMessage = "This update fixes issues that folks like you have told us about.";
            WebPatchErrorMessage = "Please try downloading the new QuickBooks Desktop Point of Sale\nsoftware update from the Intuit website.";
            AutoPatchBtnContent = "Check for Updates";
            WebPatchBtnContent = "Update Now";

            // The default is passed to the reader and also applied afterwards, so an empty value
            // in the file still produces the default.
            WebPatchURL = INIHelper.GetInstance().IniReadValue("General", "IntuitSupportURL", "posshell.ini", INTUIT_SUPPORT_URL);

            if (string.IsNullOrEmpty(WebPatchURL))
            {
                WebPatchURL = INTUIT_SUPPORT_URL;
            }
            showUpgradeLink = true;
        }
        public bool CanSkip { get; set; }
        /// <summary>
        /// Instance field initializers run before the constructor body, so this default is already
        /// set when the constructor reads it.
        /// </summary>
        private readonly string INTUIT_SUPPORT_URL = "http://updates.example/support/ProductUpdates.aspx?lid=UpdateDownloads(SUB%20HDR)";
        public string ErrorMessage { get; set; }
        public string WebPatchPageDescription { get; set; }
        public string AutoPatchBtnContent { get; set; }
        public string WebPatchBtnContent { get; set; }
        public string WebPatchURL { get; set; }
        public string WebPatchMsg { get; set; }
        public string WebPatchErrorMessage { get; set; }
    }
}
