using System.Windows.Controls;

namespace QBPOSShell.View.Sale
{
	public partial class CashPayment : UserControl
	{
		/// <summary>
		/// The cash dialog: the amount, the quick amount buttons, remove, OK and Cancel.
		/// </summary>
		public CashPayment()
		{
			InitializeComponent();
		}
	}
}
