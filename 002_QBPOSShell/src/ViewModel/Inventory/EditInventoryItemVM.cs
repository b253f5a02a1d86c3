/*
 * Drives the item edit screen for the engine state QBPOS\InventoryItem, built over an
 * InventoryItemVM made with the inventory schema. It starts on the "main" panel. Each Show command
 * only sets VisualState to its own fixed panel name and raises the change, so the view can switch
 * panels.
 */
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel.Inventory
{
    /// <summary>
    /// The item edit screen (engine state QBPOS\InventoryItem); the Show commands pick the panel it
    /// shows (VisualState, named as the item list's detail panels are).
    /// </summary>
    public class EditInventoryItemVM : EntityVM
    {
        private string _visualState = "main";

        public EditInventoryItemVM(POSService service, IComponentContext context)
            : base(service, "QBPOS\\InventoryItem", new InventoryItemVM(null, SchemaHelper.GetInventorySchema(service), service, context.Resolve<Preferences>(), context))
        {
            EntityName = "Item";
            ShowPrice = Show("price");
            ShowUnits = Show("unit");
            ShowVendors = Show("vendor");
            ShowReorderPoints = Show("reorder");
            ShowStoreQty = Show("storeQty");
            ShowStyle = Show("style");
            ShowPicture = Show("picture");
        }

        /// <summary>
        /// Each call makes a separate command bound to one panel name; for example ShowUnits sets
        /// VisualState to "unit".
        /// </summary>
        DelegatingCommand Show(string panel)
        {
            return new DelegatingCommand { ExecuteRequested = _ => VisualState = panel };
        }

        public string VisualState
        {
            get { return _visualState; }
            // Raises the change even when the value is unchanged, so choosing the panel already
            // shown still notifies the view.
            set { _visualState = value; RaisePropertyChanged("VisualState"); }
        }

        public DelegatingCommand ShowPrice { get; private set; }
        public DelegatingCommand ShowUnits { get; private set; }
        public DelegatingCommand ShowVendors { get; private set; }
        public DelegatingCommand ShowReorderPoints { get; private set; }
        public DelegatingCommand ShowStoreQty { get; private set; }
        public DelegatingCommand ShowStyle { get; private set; }
        public DelegatingCommand ShowPicture { get; private set; }
    }
}
