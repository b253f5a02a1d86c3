using System.Collections;

namespace Intuit.LORVIVIO.Common
{
    /// <summary>
    /// Holds the current multi-selection of a grid, as the view's MultiSelectRelay reports it.
    /// </summary>
    public class MultiSelectReceiver
    {
        public MultiSelectReceiver()
        {
            LastSelection = new ArrayList();
        }

        /// <summary>
        /// The items are copied, because the grid's SelectedItems is a live collection.
        /// </summary>
        public void SelectionChanged(IList selectedItems)
        {
            LastSelection = selectedItems == null ? new ArrayList() : new ArrayList(selectedItems);
        }

        public IList LastSelection { get; private set; }

        public bool HasSelection
        {
            get { return LastSelection.Count > 0; }
        }

        public bool IsSingleSelection
        {
            get { return LastSelection.Count == 1; }
        }

        public bool IsOneOrTwoSelection
        {
            get { return LastSelection.Count == 1 || LastSelection.Count == 2; }
        }
    }
}
