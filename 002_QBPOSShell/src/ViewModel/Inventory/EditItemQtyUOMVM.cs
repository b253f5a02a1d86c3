/*
 * Exposes one document item to IEditableObject data binding, turning begin, commit and cancel into
 * text commands sent through the item's service. An edit starts by naming the item's position and
 * ends with a post or cancel.
 */
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using System.ComponentModel;

namespace QBPOSShell.ViewModel.Inventory
{
    public class EditItemQtyUOMVM : RegionViewModel, IDocItem, System.ComponentModel.IEditableObject
    {
        public GrassItemVM Item { get; set; }
        public EditItemUOMVM UOMVM { get; set; }

        public EditItemQtyUOMVM(IComponentContext context, GrassItemVM item, bool needsUOM)
        {
            Item = item;

            // UOMVM stays null when needsUOM is false, so EndEdit must check it.
            if (needsUOM)
            {
                UOMVM = new EditItemUOMVM(item, Item.Service);
            }
        }

        public int NaturalPos
        {
            get { return Item.NaturalPos; }
        }

        #region IEditableObject Members

        public void BeginEdit()
        {
            Item.Service.REPLCommand("StartEditDocItem " + NaturalPos);
        }

        public void EndEdit()
        {
            // The unit-of-measure edit is ended first, so it finishes before the item edit is
            // posted.
            if (this.UOMVM != null)
                this.UOMVM.EndEdit();

            Item.Service.REPLCommand("PostEditDocItem");
        }

        public void CancelEdit()
        {
            Item.Service.REPLCommand("CancelEditDocItem");
        }

        #endregion
    }
}
