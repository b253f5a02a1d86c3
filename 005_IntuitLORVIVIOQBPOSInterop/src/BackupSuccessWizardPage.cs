/*
 * A Finish-type wizard page with no members or state of its own beyond its page id.
 */
using Intuit.LORVIVIO.Common;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class BackupSuccessWizardPage : ChangeNotifyWizardPage
    {
        public BackupSuccessWizardPage(int pageId)
            : base(pageId, WizardPageType.Finish)
        { }
    }
}
