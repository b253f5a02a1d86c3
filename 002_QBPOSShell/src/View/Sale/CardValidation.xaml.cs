using System.Windows;
using System.Windows.Controls;

namespace QBPOSShell.View.Sale
{
    /// <summary>
    /// Interaction logic for CardValidation.xaml
    /// </summary>
    public partial class CardValidation : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CardValidation"/> class.
        /// </summary>
        public CardValidation()
        {
            // Only loads CardValidation.xaml; this code-behind holds no logic of its own.
            InitializeComponent();
        }
    }
}
