using System.Windows.Controls;

namespace QBPOSShell.View.Sale
{
	public partial class CheckPayment : UserControl
	{
		/// <summary>
		/// The check and gift certificate dialog: charge or refund, the number, the amount, remove, OK and Cancel.
		/// </summary>
		public CheckPayment()
		{
			InitializeComponent();
		}
	}
}
