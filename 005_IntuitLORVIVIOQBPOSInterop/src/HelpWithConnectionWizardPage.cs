/*
 * Wizard page titled for fixing a connection. CanGoNext always returns false, so this page offers
 * no forward step.
 */
using Intuit.LORVIVIO.Common;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class HelpWithConnectionWizardPage : WizardPage
    {
        public HelpWithConnectionWizardPage(int pageId)
            : base(pageId, WizardPageType.Normal)
        {
            PageDescription = "Fixing the Connection";
        }
        public override bool CanGoNext()
        {
            return false;
        }
    }
}
