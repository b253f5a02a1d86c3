/*
 * Wizard page described as marked for shutdown. CanGoNext stays false until DoSkip is true, and
 * then the base page's rule decides.
 */
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class MarkedForShutdownActionPage : WizardPage
    {
        public MarkedForShutdownActionPage(int pageId)
            : base(pageId, WizardPageType.Normal)
        {
            PageDescription = "Marked For Shutdown";
        }
        public bool DoSkip { get; set; }
        public override bool CanGoNext()
        {
            if (DoSkip == false) return false;
            return base.CanGoNext();
        }
    }
}
