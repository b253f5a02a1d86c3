/*
 * A Finish-type wizard page with the fixed page id 1000 and a success description.
 */
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class SuccessfullyConnectedPage : WizardPage
    {
        public SuccessfullyConnectedPage()
            : base(1000, WizardPageType.Finish)
        {
            PageDescription = "Connected Successfully";
        }
    }
}
