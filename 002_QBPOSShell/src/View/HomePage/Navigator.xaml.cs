using System.Windows.Controls;

namespace QBPOSShell.View.HomePage
{
    /// <summary>
    /// Interaction logic for Navigator.xaml
    /// </summary>
    public partial class Navigator : UserControl
    {
        public Navigator()
        {
            // Loads the empty layout root declared in Navigator.xaml.
            InitializeComponent();
        }
    }
}
