/*
 * Dialog view model that shows a QuickItemPickVM inside a CombinedDlgVM, captioned "Quick Pick
 * Item", with a single button labelled Close.
 */
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel.Sale
{
    public class QuickPickItemDlgVM : CombinedDlgVM
    {
        public QuickPickItemDlgVM(IComponentContext context, OverlayManager ownerOverlay, string replState)
            : base(context.Resolve<POSService>(), new QuickItemPickVM(context, ownerOverlay, replState), false)
        {
            Caption = "Quick Pick Item";
            OKText = "Close";
        }

        protected override IEnumerable<CommandElement> GetCommandElements()
        {
            // Keeps only the command bound to OK, dropping every other command the base supplies.
            return base.GetCommandElements().Where(a => a.Command == OK);
        }
    }
}
