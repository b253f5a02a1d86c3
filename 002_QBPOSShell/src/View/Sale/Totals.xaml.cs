using System.Windows.Controls;

namespace QBPOSShell.View.Sale
{
    /// <summary>
    /// Interaction logic for Totals.xaml
    /// </summary>
    public partial class Totals
    {
        /// <summary>
        /// Totals view; all behaviour is defined in XAML.
        /// </summary>
        public Totals()
        {
            InitializeComponent();
        }

    }
}
