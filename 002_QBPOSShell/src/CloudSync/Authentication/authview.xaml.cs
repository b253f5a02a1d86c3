using System.Windows.Controls;

namespace QBPOSShell.CloudSync.Authentication
{
    public partial class AuthView : UserControl
    {
        /// <summary>
        /// Empty view; the grid named _layout in the markup is the only content it builds.
        /// </summary>
        public AuthView()
        {
            InitializeComponent();
        }
    }
}
