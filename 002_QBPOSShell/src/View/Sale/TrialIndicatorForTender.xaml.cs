using System.Windows.Controls;

namespace QBPOSShell.View.Sale
{
    /// <summary>
    /// Interaction logic for TrialIndicatorForTender.xaml
    /// </summary>
    public partial class TrialIndicatorForTender : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TrialIndicatorForTender"/> class.
        /// </summary>
        public TrialIndicatorForTender()
        {
            InitializeComponent();
        }
    }
}
