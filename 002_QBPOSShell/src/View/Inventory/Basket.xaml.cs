/*
 * Shows a basket entry and plays the "QtyStoryboard" animation whenever the bound object reports a
 * change to its Qty property. The storyboard is looked up once in the constructor, and a change
 * listener is attached each time a non-null DataContext is assigned.
 */
namespace QBPOSShell.View.Inventory
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using ViewModel.Basket;
   
    public partial class Basket 
    {
        private Storyboard _sb;

        /// <summary>
        /// Initializes a new instance of the Basket class.
        /// </summary>
        public Basket() {
            // Required to initialize variables
            this.InitializeComponent();
            this.DataContextChanged += this.BasketDataContextChanged;
            // TryFindResource yields null when the resource is missing, leaving _sb null;
            // BasketPropertyChanged then skips the animation.
            _sb = (Storyboard)this.TryFindResource("QtyStoryboard");
        }

        /// <summary>
        /// The new DataContext must implement INotifyPropertyChanged, or the cast below throws.
        /// </summary>
        void BasketDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if (this.DataContext == null) {
                return;
            }

            ((INotifyPropertyChanged)this.DataContext).PropertyChanged += BasketPropertyChanged;
        }

        void BasketPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (!e.PropertyName.Equals("Qty") || _sb == null) {
                return;
            }

            _sb.Begin();
        }
    }
}
