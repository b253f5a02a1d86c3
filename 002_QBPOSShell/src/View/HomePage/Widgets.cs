/*
 * Code-behind for the widgets view, exposing its ipdPanel element.
 */
using System.Windows.Controls;

namespace QBPOSShell.View.HomePage
{
	public partial class Widgets
	{
		public Widgets()
		{
			InitializeComponent();
		}

		public IPDPanel IPDPanel { get { return ipdPanel;} }
	}
}
