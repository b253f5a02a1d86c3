/*
 * Code-behind for the reorder points edit view; once the view has loaded, it requests keyboard
 * focus for itself through XamlHelper.SetFocus.
 */
namespace QBPOSShell.View.Inventory.Details
{
    using System.Windows;
    using Intuit.LORVIVIO.Common;

    public partial class ItemReorderPointsEdit 
    {
        public ItemReorderPointsEdit() {
            InitializeComponent();
            this.Loaded += this.ItemReorderPointsEdit_Loaded;
        }

        void ItemReorderPointsEdit_Loaded(object sender, RoutedEventArgs e) {
            XamlHelper.SetFocus(this);
        }
    }
}
