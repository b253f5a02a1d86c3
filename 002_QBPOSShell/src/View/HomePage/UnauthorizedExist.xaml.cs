using System.Windows.Controls;

namespace QBPOSShell.View.HomePage {
    /// <summary>
    /// Interaction logic for UnauthorizedExist.xaml
    /// </summary>
    public partial class UnauthorizedExist : UserControl {
        /// <summary>
        /// The view is an empty Grid; this class only loads the XAML.
        /// </summary>
        public UnauthorizedExist() {
            this.InitializeComponent();
        }
    }
}
