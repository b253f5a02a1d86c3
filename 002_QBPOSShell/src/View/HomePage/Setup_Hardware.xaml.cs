/*
 * Code-behind for the hardware setup page; its constructor only builds the markup-defined content.
 */
namespace QBPOSShell.View.HomePage
{
    public partial class Setup_Hardware
    {
        public Setup_Hardware() {
            InitializeComponent();
        }

    }
}
