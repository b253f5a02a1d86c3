/*
 * Runs a modal dialog where the user picks which members of a list are shown and in what order.
 * Source holds every member. A member's IsDesignedIn flag puts it in the selected list, and its
 * position in Source sets its place there, while the available list is always re-sorted by
 * Caption. Show stores the list and an update callback before opening the dialog. Each button or
 * drop handler reorders Source or flips the flag, then calls RefreshLists, which runs the callback
 * and rebuilds both list boxes from fresh collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using QBPOSShell.Presentation.Utils;

namespace QBPOSShell.Presentation.ItemListCustomizer
{
    /// <summary>
    /// Interaction logic for ItemListCustomizer.xaml
    /// </summary>
    public partial class ItemListCustomizer : IListCustomizer
    {
        /// <summary>
        /// The list box for selected members, taken from the window's resources in the constructor;
        /// every handler below reads it.
        /// </summary>
        private readonly ListBox _selectedList;
        /// <summary>
        /// Callback set by Show and run on each refresh, so Show must be called before any handler
        /// runs.
        /// </summary>
        private Action _onUpdate;
        public ILayoutReset LayoutReset { get; set; }

        public ItemListCustomizer()
        {
            InitializeComponent();

            // Gives the headers "Available Fields" and "Selected Fields" until a caller sets
            // another name.
            FieldName = "Field";

            // Points the XAML bindings at this window's own properties.
            DataContext = this;
            var resource = TryFindResource("selectedList");
            if(null != resource && resource is ListBox)
                _selectedList = (ListBox)resource;
        }

        public IList<IListMember> Source
        {
            get; set;
        }

        public ObservableCollection<IListMember> AvailableList
        {
            get
            {
                // Each read builds a new collection, so a list box rebound to it shows the current
                // flags; it is null until Source is set.
                return Source == null? null :
                    new ObservableCollection<IListMember>(Source.Where(x => !x.IsDesignedIn).OrderBy(x => x.Caption));
            }
        }

        public ObservableCollection<IListMember> SelectedList
        {
            get
            {
                // Keeps Source order, which is the display order of the selected members.
                return Source == null? null : 
                    new ObservableCollection<IListMember>(Source.Where(x => x.IsDesignedIn));
            }
        }

        public string FieldName
        {
            get; set;
        }

        public string AvailableFields
        {
            get
            {
                return "Available " + FieldName + "s";
            }
        }

        public string SelectedFields
        {
            get
            {
                return "Selected " + FieldName + "s";
            }
        }

        private void SelectedListPreviewDropped(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            var data = ((DropEventArgs) e).Data;
            if (data == null)
                return;

            var insertAt = ((DropEventArgs) e).InsertAt;
            // Dropping past the last row appends after all selected members. Otherwise the drop
            // takes the Source position of the row it landed on, read after the loop below
            // reorders Source.
            var target = insertAt < ((DropEventArgs) e).TargetItems.Items.Count
                ? ((DropEventArgs) e).TargetItems.Items[insertAt] as IListMember
                : null;

            // Moves each displayed selected member except the dropped one to the front of Source
            // in display order, so Source lines up with the rows before the insert position is
            // worked out.
            for (int count = 0; count < _selectedList.Items.Count; count++)
            {
                var item = _selectedList.Items[count];

                if (item == data)
                    continue;

                Source.RemoveAt(Source.IndexOf((IListMember)item));
                Source.Insert(count, (IListMember)item);
            }

            // Example: with Source [A, B, X] and A and B selected, dropping X past the end gives
            // index 2, so X lands after B; dropping it on row A gives index 0, and Source becomes
            // [X, A, B].
            var index = target != null
                ? Source.IndexOf(target)
                : SelectedList.Count();

            Source.RemoveAt(Source.IndexOf(data as IListMember));
            Source.Insert(index, data as IListMember);

            var selectedItem = (IListMember)data;
            selectedItem.IsDesignedIn = true;
            RefreshLists(selectedItem);
        }

        private void AvailableListPreviewDropped(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // A drop within the available list does nothing, since that list is re-sorted by
            // Caption anyway.
            if (((DropEventArgs)e).TargetItems == ((DropEventArgs)e).SourceItems) 
                return;

            var data = ((DropEventArgs)e).Data;
            if (data == null)
                return;

            var item = (IListMember) data;

            // Source order is left alone; the member reappears in the available list in Caption
            // order.
            item.IsDesignedIn = false;
            RefreshLists(item);
        }

        private void AddButtonClick(object sender, RoutedEventArgs e)
        {
            if (availableList.SelectedItem == null) return;
          
            // Same reordering as in the drop handler, so the selected members sit at the front of
            // Source in display order.
            for (int count = 0; count < _selectedList.Items.Count; count++)
            {
                var item = _selectedList.Items[count];

                if (item == availableList.SelectedItem) 
                    continue;

                Source.RemoveAt(Source.IndexOf((IListMember)item));
                Source.Insert(count, (IListMember)item);
            }

            Source.RemoveAt(Source.IndexOf((IListMember)availableList.SelectedItem));
            // SelectedList.Count() is read before the flag is set, so it counts only the members
            // already selected, and the new one is appended after them.
            Source.Insert(SelectedList.Count(), (IListMember)availableList.SelectedItem);

            var selectedItem = (IListMember) availableList.SelectedItem;
            selectedItem.IsDesignedIn = true;
            RefreshLists(selectedItem);
        }

        private void RemoveButtonClick(object sender, RoutedEventArgs e)
        {
            // Only clears the flag; Source is not reordered.
            if (_selectedList.SelectedItem == null) return;

            ((IListMember)_selectedList.SelectedItem).IsDesignedIn = false;
            RefreshLists(null);
        }

        private void RefreshLists(IListMember si)
        {
            // Runs the caller's callback before rebuilding, so it sees the changed flags and
            // order.
            _onUpdate();
            availableList.ItemsSource = AvailableList;
            _selectedList.ItemsSource = SelectedList;

            if (si == null)
                return;

            // Selects, scrolls to and focuses the given member so it stays visible after the
            // rebuild.
            _selectedList.SelectedItem = si;
            _selectedList.ScrollIntoView(si);
            _selectedList.Focus();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void InvokePropertyChanged(string fieldName)
        {
            // Copies the handler to a local so that a subscriber removed between the check and the
            // call cannot make it null.
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null)
                propertyChanged(this, new PropertyChangedEventArgs(fieldName));
        }

        private void BorderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, which this handler's event ensures, and
            // lets the user drag the window by this element.
            DragMove();
        }

        private void ButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void Show(IList<IListMember> list, Action onUpdate)
        {
            Source = list;
            _onUpdate = onUpdate;
            // ShowDialog blocks until ButtonClick closes the window, and meanwhile the edits
            // change the caller's list in place.
            ShowDialog();
        }

        private void MoveUpButtonClick(object sender, RoutedEventArgs e)
        {
            if (_selectedList.SelectedItem == null || _selectedList.SelectedIndex <= 0) return;

            var selectedItem = _selectedList.SelectedItem;
            // Example: Source [A, X, B] with A and B selected and B on row 1. B sits at index 2
            // and row 0 (A) at index 0, so removing B and inserting it at 0 gives [B, A, X].
            var selectedIndex = Source.IndexOf((IListMember)selectedItem);
            var index = _selectedList.Items.IndexOf(_selectedList.SelectedItem);
            var idx = Source.IndexOf((IListMember)_selectedList.Items[index - 1]);

            Source.RemoveAt(selectedIndex);
            Source.Insert(idx, (IListMember)selectedItem);

            _selectedList.SelectedItem = selectedItem;

            RefreshLists(null);
        }

        private void MoveDownButtonClick(object sender, RoutedEventArgs e)
        {
            if (_selectedList.SelectedItem == null || _selectedList.SelectedIndex >= _selectedList.Items.Count - 1) return;

            var selectedItem = _selectedList.SelectedItem;
            var selectedIndex = Source.IndexOf((IListMember)selectedItem);
            var index = _selectedList.Items.IndexOf(_selectedList.SelectedItem);
            // The next row's index is taken before the removal, which shifts that row left by one,
            // so inserting there lands after it. Example: [A, X, B] with A selected gives idx 2,
            // then [X, B], then [X, B, A].
            var idx = Source.IndexOf((IListMember)_selectedList.Items[index + 1]);

            Source.RemoveAt(selectedIndex);
            Source.Insert(idx, (IListMember)selectedItem);

            _selectedList.SelectedItem = selectedItem;

            RefreshLists(null);
        }

        private void ResetButtonClick(object sender, RoutedEventArgs e)
        {
            if(LayoutReset == null) return;

            // Later edits go to the list the reset returns, not the one passed to Show.
            Source = LayoutReset.ResetLayout();
            RefreshLists(null);
        }
    }

    public class DragContainer
    {
        public IListMember Data { get; set;}
    }

    /// <summary>
    /// Enables the move buttons. "up" is false when SelectedIndex is 0 or below, and any other
    /// parameter is false on the last row; for example, with three rows and row 2 selected, "down"
    /// is turned off.
    /// </summary>
    public class SelectedItemToBooleanConverter : IValueConverter
    {
        public ListBox Items{ get; set;}

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // With no list or no bound value, neither button is enabled.
            if (Items == null || value == null) 
                return false;

            var isUp = parameter is string && ((string)parameter) == "up";

            if (isUp && Items.SelectedIndex <= 0)
                return false;

            return !(!isUp && Items.SelectedIndex == Items.Items.Count - 1);
        }

        public object ConvertBack(
            object value, Type targetType, 
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
