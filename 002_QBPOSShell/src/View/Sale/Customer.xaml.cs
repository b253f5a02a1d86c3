using System.Windows.Controls;

namespace QBPOSShell.View.Sale
{
    /// <summary>
    /// Interaction logic for Customer.xaml
    /// </summary>
    public partial class Customer : UserControl
    {
        /// <summary>
        /// Customer view; all behaviour is defined in XAML.
        /// </summary>
        public Customer()
        {
            InitializeComponent();
        }
    }
}
