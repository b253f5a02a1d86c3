using System;
using Autofac;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel
{
    /// <summary>
    /// Item list for a receiving document, bound to the "ItemList" field; each row shares the
    /// overlay manager.
    /// </summary>
    public class ReceiveItemsVM : DocItemsVM<ReceiveItemVM>
    {
        private readonly OverlayManager _overlay;

        public ReceiveItemsVM(IComponentContext context, String replState, ServiceData data, OverlayManager overlay)
            : base(context, replState, data, "ItemList")
        {
            _overlay = overlay;
        }

        protected override ReceiveItemVM CreateItem(IComponentContext context, String replState, ServiceDataScope sds)
        {
            // The base's first load runs before _overlay is set: those lines get the shell's dialog overlay, the one VoucherVM passes.
            return new ReceiveItemVM(context, replState, sds, _overlay ?? context.Resolve<ShellVM>().DlgOverlay);
        }
    }
}
