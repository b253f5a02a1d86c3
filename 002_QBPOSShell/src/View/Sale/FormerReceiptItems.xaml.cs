using System.Windows.Controls;

namespace QBPOSShell.View.Sale
{
    /// <summary>
    /// Interaction logic for FormerReceiptItems.xaml
    /// </summary>
    public partial class FormerReceiptItems : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public FormerReceiptItems()
        {
            // Builds the visual tree from the XAML; this control adds no code-behind logic.
            InitializeComponent();
        }
    }
}
