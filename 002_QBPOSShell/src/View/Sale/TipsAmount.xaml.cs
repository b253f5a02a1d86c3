using System.Windows.Controls;
using System.Windows;

namespace QBPOSShell.View.Sale
{
    /// <summary>
    /// Interaction logic for TipsAmount.xaml
    /// </summary>
    public partial class TipsAmount : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public TipsAmount()
        {
            // Builds the visual tree from the XAML; this control adds no code-behind logic.
            InitializeComponent();
        }
    }
}
