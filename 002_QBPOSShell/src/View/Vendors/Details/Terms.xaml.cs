using System.Windows.Controls;

namespace QBPOSShell.View.Vendors.Details
{
    /// <summary>
    /// Interaction logic for Terms.xaml
    /// </summary>
    public partial class Terms : UserControl
    {
        public Terms()
        {
            // Loads Terms.xaml, which declares no child content.
            InitializeComponent();
        }
    }
}
