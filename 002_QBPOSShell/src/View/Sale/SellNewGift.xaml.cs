using System.Windows;
using System.Windows.Controls;

namespace QBPOSShell.View.Sale
{
    /// <summary>
    /// Interaction logic for SellNewGift.xaml
    /// </summary>
    public partial class SellNewGift : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public SellNewGift()
        {
            // Builds the visual tree from the XAML; this control adds no code-behind logic.
            InitializeComponent();
        }
    }
}
