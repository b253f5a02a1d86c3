using System.Windows.Controls;

namespace QBPOSShell.View.HomePage
{
    /// <summary>
    /// Interaction logic for FreeNavigator.xaml
    /// </summary>
    public partial class FreeNavigator : UserControl
    {
        public FreeNavigator()
        {
            // Loads the empty layout root declared in FreeNavigator.xaml; no other setup happens
            // here.
            InitializeComponent();
        }
    }
}
