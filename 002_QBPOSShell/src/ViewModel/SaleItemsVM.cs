using Autofac;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel
{
    /// <summary>
    /// Item list of the receipt, bound to its "ItemList" field; each row shares the dialog overlay.
    /// </summary>
    public class SaleItemsVM : DocItemsVM<SaleItemVM>
    {
        public SaleItemsVM(IComponentContext context, string replState, ServiceData data, OverlayManager overlay)
            : base(context, replState, data)
        {
            _overlay = overlay;
        }

        readonly OverlayManager _overlay;

        protected override SaleItemVM CreateItem(IComponentContext context, string replState, ServiceDataScope sds)
        {
            // The base's first load runs before _overlay is set: those rows get the shell's dialog overlay, the one SaleVM passes.
            return new SaleItemVM(context, replState, sds, _overlay ?? context.Resolve<ShellVM>().DlgOverlay);
        }
    }
}
