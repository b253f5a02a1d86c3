/*
 * Code-behind for the store quantity edit view; once the view has loaded, it requests keyboard
 * focus for itself through XamlHelper.SetFocus.
 */
namespace QBPOSShell.View.Inventory.Details
{
    using System.Windows;
    using Intuit.LORVIVIO.Common;

    public partial class ItemStoreQtyEdit
    {
        public ItemStoreQtyEdit() {
            InitializeComponent();
            this.Loaded += this.ItemStoreQtyEdit_Loaded;
        }
        
        void ItemStoreQtyEdit_Loaded(object sender, RoutedEventArgs e) {
            XamlHelper.SetFocus(this);
        }
    }
}
