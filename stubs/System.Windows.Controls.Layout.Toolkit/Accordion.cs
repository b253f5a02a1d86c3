// Stand-in for the WPF Toolkit's Accordion and AccordionItem (System.Windows.Controls.Layout.Toolkit):
// a list of expandable items of which one is open at a time.
namespace System.Windows.Controls
{
    public class Accordion : ItemsControl
    {
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is AccordionItem;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new AccordionItem();
        }

        internal void OnItemSelected(AccordionItem selected)
        {
            foreach (var item in Items)
            {
                var container = ItemContainerGenerator.ContainerFromItem(item) as AccordionItem;
                if (container != null && container != selected)
                {
                    container.IsSelected = false;
                }
            }
        }
    }

    public class AccordionItem : Expander
    {
        /// <summary>
        /// Selection is just IsExpanded here, so every item can be closed at once; the toolkit's
        /// default SelectionMode One keeps exactly one open.
        /// </summary>
        public bool IsSelected
        {
            get { return IsExpanded; }
            set { IsExpanded = value; }
        }

        protected override void OnExpanded()
        {
            base.OnExpanded();
            var accordion = ItemsControl.ItemsControlFromItemContainer(this) as Accordion;
            if (accordion != null)
            {
                accordion.OnItemSelected(this);
            }
        }
    }
}
