using System.Windows.Controls;

namespace QBPOSShell.View.HomePage
{
    /// <summary>
    /// Interaction logic for BasicNavigator.xaml
    /// </summary>
    public partial class BasicNavigator : UserControl
    {
        public BasicNavigator()
        {
            // Loads the empty layout root declared in BasicNavigator.xaml; the panel has no
            // behaviour of its own.
            InitializeComponent();
        }
    }
}
