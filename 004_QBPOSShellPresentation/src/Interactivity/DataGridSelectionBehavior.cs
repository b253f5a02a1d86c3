/*
 * Saves a DataGrid's selection, current column and current cell when the grid becomes disabled,
 * and puts them back later at SystemIdle dispatcher priority. With CheckInvalidate off, the
 * restore is queued straight away. With it on, the behavior waits until the DataContext raises
 * PropertyChanged for IsInvalidated and queues the restore then. Selected rows are saved as
 * positions in Items, not as item references, so the restore picks whatever items sit at those
 * positions after the list has changed. The DataContext must implement INotifyPropertyChanged.
 */
namespace QBPOSShell.Presentation.Interactivity
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;

    using WpfInteractivity = System.Windows.Interactivity;

    public class DataGridSelectionBehavior : WpfInteractivity.Behavior<DataGrid>
    {
        private int _selectedIndex;
        private DataGridColumn _selectedColumn;
        private DataGridCellInfo _selectedCell;
        /// <summary>
        /// Row positions taken from Items.IndexOf at save time; an item not found there is stored
        /// as -1 and skipped on restore.
        /// </summary>
        private readonly List<int> _selectedItems;
        /// <summary>
        /// Set when a save happened in CheckInvalidate mode and a restore is still waiting for the
        /// IsInvalidated notification.
        /// </summary>
        private bool _invalidated;

        public DataGridSelectionBehavior()
        {
            this._selectedItems = new List<int>();
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.IsEnabledChanged += this.AssociatedObjectIsEnabledChanged;
            this.AssociatedObject.DataContextChanged += this.AssociatedObjectDataContextChanged;
        }

        private void AssociatedObjectDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.AssociatedObject.DataContext != null)
            {
                ((INotifyPropertyChanged)this.AssociatedObject.DataContext).PropertyChanged += this.ListPropertyChanged;
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.IsEnabledChanged -= this.AssociatedObjectIsEnabledChanged;
            this.AssociatedObject.DataContextChanged -= this.AssociatedObjectDataContextChanged;
            if (this.AssociatedObject.DataContext != null)
            {
                ((INotifyPropertyChanged)this.AssociatedObject.DataContext).PropertyChanged -= this.ListPropertyChanged;
            }
        }

        private void AssociatedObjectIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to disabled triggers a save; becoming enabled does nothing.
            if (this.AssociatedObject.IsEnabled)
            {
                return;
            }

            this.SaveGridState();

            if (this.CheckInvalidate)
            {
                this._invalidated = true;
                return;
            }

            // SystemIdle is the lowest active priority, so the restore runs after pending layout
            // and binding work on the dispatcher has finished.
            this.Dispatcher.BeginInvoke(
                                        new System.Action(this.RestoreSelection), 
                                        DispatcherPriority.SystemIdle);
        }

        private void ListPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Ignores every notification unless CheckInvalidate is on, the property is
            // IsInvalidated and a save is pending. The flag is then cleared so later notifications
            // don't restore again.
            if (!this.CheckInvalidate || !"IsInvalidated".Equals(e.PropertyName) || !this._invalidated)
            {
                return;
            }

            this.Dispatcher.BeginInvoke(
                                        new System.Action(this.RestoreSelection), 
                                        DispatcherPriority.SystemIdle);
            this._invalidated = false;
        }

        private void RestoreSelection()
        {
            if (this.AssociatedObject.DataContext == null)
            {
                return;
            }

            // Setting SelectedIndex selects a single row; the other rows are added in Extended
            // mode only. Saved indexes that no longer lie within Items are skipped.
            this.AssociatedObject.SelectedIndex = this._selectedIndex;

            if (this.AssociatedObject.SelectionMode == DataGridSelectionMode.Extended)
            {
                // Example: rows at positions 1 and 3 were selected and the list now has 2 items.
                // SelectedIndex becomes 1 and position 3 is skipped by the range check.
                foreach (var index in this._selectedItems)
                {
                    if (index >= 0 && index < this.AssociatedObject.Items.Count)
                    {
                        this.AssociatedObject.SelectedItems.Add(this.AssociatedObject.Items[index]);
                    }
                }
            }

            // Cleared so a later restore without a new save adds no stale rows.
            this._selectedItems.Clear();

            this.AssociatedObject.CurrentColumn = this._selectedColumn;
            this.AssociatedObject.CurrentCell = this._selectedCell;
        }

        private void SaveGridState()
        {
            this._selectedItems.Clear();
            foreach (var selectedItem in this.AssociatedObject.SelectedItems)
            {
                this._selectedItems.Add(this.AssociatedObject.Items.IndexOf(selectedItem));
            }

            // Saved apart from the row list because RestoreSelection sets SelectedIndex first,
            // before adding the other rows.
            this._selectedIndex = this.AssociatedObject.SelectedIndex;
            this._selectedColumn = this.AssociatedObject.CurrentColumn;
            this._selectedCell = this.AssociatedObject.CurrentCell;
        }

        public bool CheckInvalidate { get; set; }
    }
}
