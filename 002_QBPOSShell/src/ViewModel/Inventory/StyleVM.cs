using Intuit.LORVIVIO.QBPOSInterop;
using QBPOSShell.ViewModel.Shared;

namespace QBPOSShell.ViewModel.Inventory
{
    /// <summary>
    /// The item list's style pane: the style bundle of the current item (its "ItemList" scope lists
    /// the bundle's items) and the bundle line of the current item.
    /// </summary>
    public class StyleVM : ServiceData
    {
        private ServiceDataScope _selected;

        public StyleVM(GeneralListVM<EditInventoryItemVM> parent, Preferences preferences)
            : base(null, SchemaHelper.GetEntitySchema(parent.POSService, SchemaType.Style), parent.POSService)
        {
        }

        public ServiceDataScope Selected
        {
            get { return _selected; }
            set { _selected = value; RaisePropertyChanged("Selected"); }
        }
    }
}
