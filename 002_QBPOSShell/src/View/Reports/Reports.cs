/*
 * Code-behind for the reports view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace QBPOSShell.View.Reports
{
	public partial class Reports : UserControl
	{
		public Reports()
		{
			InitializeComponent();
		}
	}
}
