using System.Windows.Controls;

namespace QBPOSShell.View.Sale
{
	public partial class CheckPayment : UserControl
	{
		/// <summary>
		/// This view's layout holds only an empty grid.
		/// </summary>
		public CheckPayment()
		{
			InitializeComponent();
		}
	}
}
