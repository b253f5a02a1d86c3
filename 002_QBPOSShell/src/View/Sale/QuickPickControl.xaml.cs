using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace QBPOSShell.View.Sale
{
    /// <summary>
    /// Interaction logic for QuickPickControl.xaml
    /// </summary>
    public partial class QuickPickControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QuickPickControl"/> class.
        /// </summary>
        public QuickPickControl()
        {
            // Loads QuickPickControl.xaml. ThumbDragDelta has an empty body, so drag deltas routed
            // to it change nothing from this class.
            InitializeComponent();
        }

        /// <summary>
        /// Handles the DragDelta event of the Thumb control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.Primitives.DragDeltaEventArgs"/> instance containing the event data.</param>
        private void ThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
        }
    }
}
