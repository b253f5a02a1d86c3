/*
 * Collects the visible Selector controls placed inside the items shown by the panel's Selectors
 * list and always chooses the newly offered one. GetSelectors walks each generated item container
 * once, taking the first visible Selector among its direct visual children.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using QBPOSShell.Presentation.View;

namespace QBPOSShell.View.HomePage
{
	/// <summary>
	/// Interaction logic for QuickFindPanel.xaml
	/// </summary>
	public partial class QuickFindPanel : UserControl, ISelectorSelector
	{
		public QuickFindPanel()
		{
			this.InitializeComponent();
		}

		#region ISelectorSelector Members

		public IEnumerable<Selector> GetSelectors()
		{
			List<Selector> selectors = new List<Selector>();

			for(int i = 0; i < Selectors.Items.Count; i++)
			{
				DependencyObject container = Selectors.ItemContainerGenerator.ContainerFromIndex(i);
				// ContainerFromIndex returns null for items whose containers are not yet
				// generated, so those items are skipped.
				if (container == null)
					continue;

				for(int k = 0; k < VisualTreeHelper.GetChildrenCount(container); k++)
				{
					DependencyObject child = VisualTreeHelper.GetChild(container, k);

					// Only direct children are checked, and the break keeps at most one Selector
					// per item.
					if (child is Selector && (child as Selector).Visibility == Visibility.Visible)
					{
						selectors.Add((Selector)child);
						break;
					}
				}
			}

			return selectors;
		}

		public Selector SelectSelector(Selector newSelector, Selector oldSelector)
		{
			return newSelector;
		}

		#endregion
	}
}
