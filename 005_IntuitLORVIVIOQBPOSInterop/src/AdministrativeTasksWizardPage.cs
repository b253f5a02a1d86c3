/*
 * Wizard page for a task that needs a Windows administrator. SkipTask can be set by anyone, while
 * the three Do* flags can be set only from inside this assembly.
 */
using Intuit.LORVIVIO.Common;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class AdministrativeTasksWizardPage : WizardPage
    {
        public AdministrativeTasksWizardPage(int pageId)
            : base(pageId, WizardPageType.Normal)
        {
            PageDescription = "Windows Administrator Required";
        }
        public bool SkipTask { get; set; }
        public bool DoStartService { get; internal set; }
        public bool DoConfigureFirewall { get; internal set; }
        public bool DoStartEntitlementService { get; internal set; }
    }
}
