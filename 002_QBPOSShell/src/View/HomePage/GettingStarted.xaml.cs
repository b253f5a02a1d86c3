using System.Windows.Controls;

namespace QBPOSShell.View.HomePage
{
    /// <summary>
    /// Interaction logic for GettingStarted.xaml
    /// </summary>
    public partial class GettingStarted : UserControl
    {
        public GettingStarted()
        {
            // Loads GettingStarted.xaml, which declares no child content.
            InitializeComponent();
        }
    }
}
