/*
 * Chooses the WPF data template for each quick-find result by the item's runtime type and, for
 * ServiceData, by its Entity text. Each template is looked up once by resource key through
 * TryFindResource on the container and then cached in a static field, so every selector instance
 * reuses whatever the first successful lookup found. When the item or container is null, the
 * container is not a FrameworkElement, the type or entity is not matched, or the resource is
 * missing, the choice falls back to the base selector.
 */
using System.Windows;
using System.Windows.Controls;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.View.HomePage
{
	public class QuickFindTemplateSelector : DataTemplateSelector
	{
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			DataTemplate template = null;
			
			if (item != null && container != null && container is FrameworkElement)
			{
				FrameworkElement element = container as FrameworkElement;

                if (item is TopicEntry)
                {
                    if (_helpTemplate == null)
                    {
                        _helpTemplate = element.TryFindResource("HelpTopicEntry") as DataTemplate;
                    }

                    template = _helpTemplate;
                }
                else if (item is SeeMoreResults)
                {
                    if (_seeMoreResultsTemplate == null)
                    {
                        _seeMoreResultsTemplate = element.TryFindResource("SeeMoreResults") as DataTemplate;
                    }

                    template = _seeMoreResultsTemplate;
                }
				else if (item is CommandEntity)
				{
					if (_commandTemplate == null)
						_commandTemplate = element.TryFindResource("PosCommandEntry") as DataTemplate;

					template = _commandTemplate;
				}
				else if (item is ServiceData)
				{
					string type = (item as ServiceData).Entity;
					// The comparison ignores case, so an Entity of "Customer" or "CUSTOMER" picks
					// CustomerEntry. Any other entity, including null, leaves template null.
					if (string.Compare(type, "customer", true) == 0)
					{
						if (_customerTemplate == null)
							_customerTemplate = element.TryFindResource("CustomerEntry") as DataTemplate;

						template = _customerTemplate;
					}
					else if (string.Compare(type, "item", true) == 0)
					{
						if (_inventoryTemplate == null)
							_inventoryTemplate = element.TryFindResource("InventoryEntry") as DataTemplate;

						template = _inventoryTemplate;
					}
					else if (string.Compare(type, "receipt",true) == 0)
					{
						if (_receiptTemplate == null)
							_receiptTemplate = element.TryFindResource("ReceiptEntry") as DataTemplate;

						template = _receiptTemplate;
					}
				}
			}

			if (template != null)
			{
				return template;
			}

			return base.SelectTemplate(item, container);
		}

		/// <summary>
		/// These fields are static, so they are shared by all instances. A lookup that returned
		/// null is tried again on the next call.
		/// </summary>
		private static DataTemplate _helpTemplate;
		private static DataTemplate _commandTemplate;
		private static DataTemplate _customerTemplate;
		private static DataTemplate _inventoryTemplate;
		private static DataTemplate _receiptTemplate;
		private static DataTemplate _seeMoreResultsTemplate;
	}
}
