using System.Windows;
using System.Windows.Controls;

namespace QBPOSShell.View.HomePage
{
	public partial class IPDPanel : UserControl
	{
		public IPDPanel()
		{
            // Builds the BELRANIX grid declared in the XAML.
            this.InitializeComponent();
		}
	}
}
