/*
 * WPF user control whose layout is defined entirely in its XAML.
 */
using System.Windows.Controls;

namespace QBPOSShell.CloudSync
{
    public partial class PaymentsWidget : UserControl
    {
        public PaymentsWidget()
        {
            // Builds the XAML-declared elements; without it the control renders empty.
            InitializeComponent();
        }
    }
}
