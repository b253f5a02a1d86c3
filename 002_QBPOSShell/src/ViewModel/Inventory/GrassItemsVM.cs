using Autofac;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel.Inventory
{
    /// <summary>The component lines of an assembly or group being edited (its "ItemList" scope).</summary>
    public class GrassItemsVM : DocItemsVM<GrassItemVM>
    {
        public GrassItemsVM(IComponentContext context, string replState, ServiceData data)
            : base(context, replState, data)
        {
        }

        protected override GrassItemVM CreateItem(IComponentContext context, string replState, ServiceDataScope sds)
        {
            return new GrassItemVM(context, replState, sds);
        }
    }

    /// <summary>A component line of an assembly or group.</summary>
    public class GrassItemVM : DocItemVM
    {
        public GrassItemVM(IComponentContext context, string replState, ServiceDataScope data)
            : base(context, replState, data)
        {
        }
    }
}
