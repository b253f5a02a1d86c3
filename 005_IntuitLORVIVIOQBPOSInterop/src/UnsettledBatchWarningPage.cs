/*
 * Wizard page that warns about unprocessed EFT transactions. Its AuthorizeCreditCards command
 * sends an IdleSettle REPLCommand through the POS service. The command subscribes after OnSuccess
 * without handlers, so the page keeps no result from the call.
 */
using System;
using System.Reactive.Linq;
using Intuit.LORVIVIO.Common;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class UnsettledBatchWarningPage : ChangeNotifyWizardPage
    {

        public UnsettledBatchWarningPage(POSService service, int pageId)
            : base(pageId, WizardPageType.Normal)
        {
            PageDescription = "Unprocessed EFT transactions detected";
            AuthorizeCreditCards = new DelegatingCommand
            {
                ExecuteRequested = DoAuthorize,
            };
            Service = service;
        }

        public POSService Service { get; private set; }

        private void DoAuthorize(object obj)
        {
            var settle = new REPLCommand("", "IdleSettle");
            Service.REPLCommand(settle).OnSuccess().Subscribe();
        }

        public DelegatingCommand AuthorizeCreditCards { get; private set; }
        public string CompanyName { get; set; }
        public string Confirmation { get; set; }
    }
}
