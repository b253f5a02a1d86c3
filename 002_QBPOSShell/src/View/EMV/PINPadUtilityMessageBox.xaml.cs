/*
 * Code-behind whose constructor only loads the control's XAML layout through InitializeComponent.
 */
using System.Windows.Controls;

namespace QBPOSShell.View.EMV
{
    public partial class PINPadUtilityMessageBox : UserControl
    {
        public PINPadUtilityMessageBox()
        {
            InitializeComponent();
        }
    }
}
