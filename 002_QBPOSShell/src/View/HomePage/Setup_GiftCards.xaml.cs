using System.Windows.Controls;

namespace QBPOSShell.View.HomePage {
    /// <summary>
    /// Interaction logic for Setup_GiftCards.xaml
    /// </summary>
    public partial class Setup_GiftCards : UserControl {
        /// <summary>
        /// The view is an empty Grid; this class only loads the XAML.
        /// </summary>
        public Setup_GiftCards() {
            this.InitializeComponent();
        }
    }
}
