/*
 * Shows two list selectors, one for items and one for search results, each inside an expander, and
 * keeps their maximum height tied to the main window's height. The constructor sizes them from the
 * current main window height, and while loaded the control follows the main window's SizeChanged
 * event. As an ISelectorSelector, it reports both lists and expands the one that becomes active
 * when it has entries.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using QBPOSShell.Presentation.View;

namespace QBPOSShell.View.Shared
{
    /// <summary>
    /// Interaction logic for FindEntryItem.xaml
    /// </summary>
    public partial class FindEntryItem : ISelectorSelector
    {
        /// <summary>
        /// Set while subscribed to the main window's SizeChanged, so repeated Loaded events do not
        /// add the handler twice.
        /// </summary>
        private bool _sizeChangedHandled;


        public FindEntryItem()
        {
            InitializeComponent();
            Loaded += HandleLoaded;
            Unloaded += HandleUnloaded;
            SizeAccordion(Application.Current.MainWindow.ActualHeight);
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            if (_sizeChangedHandled) return;
            Application.Current.MainWindow.SizeChanged += MainWindow_SizeChanged;
            _sizeChangedHandled = true;
        }

        private void HandleUnloaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing on unload stops the main window from calling back into this control
            // after it leaves the tree.
            Application.Current.MainWindow.SizeChanged -= MainWindow_SizeChanged;
            _sizeChangedHandled = false;
        }

        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SizeAccordion(e.NewSize.Height);
        }

        private void SizeAccordion(double windowHeight)
        {
            // Each list gets the window height minus 300, clamped at zero: 800 gives 500, and 250
            // gives 0.
            items.MaxHeight = System.Math.Max(0, windowHeight - 300);
            searchResults.MaxHeight = System.Math.Max(0, windowHeight - 300);
        }

        public System.Collections.Generic.IEnumerable<Selector> GetSelectors()
        {
            yield return items;
            yield return searchResults;
        }

        public Selector SelectSelector(Selector newSelector, Selector oldSelector)
        {
            // The matching expander opens only when the new selector has items; the selector
            // passed in is always returned unchanged.
            if (newSelector == items && newSelector.Items.Count > 0)
            {
                itemsEx.IsSelected = true;
            }
            else if (newSelector == searchResults && newSelector.Items.Count > 0)
            {
                searchResultsEx.IsSelected = true;
            }
            return newSelector;
        }
    }

    public partial class FindEntryItemInvnRecv
    {
        public FindEntryItemInvnRecv()
        {
            InitializeComponent();
        }
    }

}
