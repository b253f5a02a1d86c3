/*
 * Input dialog for the logged-out state: the OK command is relabelled "Log in" and only command
 * elements bound to OK are kept, so every other base command is dropped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class LoggedOutVM : InputDlgVM
    {
        public LoggedOutVM(POSService service, object entity)
            : base(service, entity)
        {
            OKText = "Log in";
        }

        protected override IEnumerable<Common.CommandElement> GetCommandElements()
        {
            return base.GetCommandElements().Where(ce => ce.Command == OK);
        }
    }
}
