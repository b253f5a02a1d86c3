using System.Windows.Controls;

namespace QBPOSShell.View.HomePage
{
    /// <summary>
    /// Interaction logic for HelpMenu.xaml
    /// </summary>
    public partial class HelpMenu : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public HelpMenu()
        {
            // Builds the menu from the XAML; there is no code-behind logic.
            InitializeComponent();
        }
    }
}
