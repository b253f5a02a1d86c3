using System.Windows.Controls;

namespace QBPOSShell.View.HomePage
{
    /// <summary>
    /// Interaction logic for MainMenu.xaml
    /// </summary>
    public partial class MainMenu : UserControl
    {

        /// <summary>
        /// Constructor.
        /// </summary>
        public MainMenu()
        {
            // Builds the menu from the XAML; there is no code-behind logic.
            InitializeComponent();
        }

    }
}
