/*
 * Drives a WPF list whose DataGrid shows rows of ServiceData, with an optional details pane beside
 * it inside the layer1 grid, split from the list by a splitter. The control reads its view model
 * only by property name through MiscUtils (AreaName, IsDetailsVisible, IsListEditing, CanEdit,
 * KeywordSearch). It stores per-area choices in application settings under keys made of Sort_,
 * Splitter_, Detail_ or Index_ followed by the area name. Editing is keyboard-driven: the grid's
 * preview key handler swallows typing outside edit mode, PreparingCellForEdit attaches a key
 * handler to whichever editor the cell shows, and those handlers move between editable cells and
 * rows until StopEditing detaches them. Many steps are posted to the Dispatcher at idle priorities
 * so they run after the grid has finished its own layout, sorting or key handling.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using QBPOSShell.Presentation.ListDataGrid;
using QBPOSShell.Presentation.MaxLengthComboBox;
using QBPOSShell.Properties;
using QBPOSShell.Utils;

namespace QBPOSShell.View.Shared
{
    public partial class GeneralList
    {
        #region Constructor
        /// <summary>
        /// Wires the grid events and the column generator once per instance; the popup-width
        /// subscription and the main-window size handler are instead tied to Loaded and Unloaded.
        /// </summary>
        public GeneralList()
        {
            InitializeComponent();

            // The command is a dependency property so XAML can bind to it; executing it clicks the
            // header's iwtButton resource.
            OpenIWTMenuCommand = new DelegatingCommand { ExecuteRequested = ExecuteOpenIWTMenu };
            DataContextChanged += GeneralListDataContextChanged;
            Loaded += GeneralListLoaded;
            Unloaded += GeneralListUnloaded;

            dataGrid.SelectionChanged += DataGridSelectionChanged;
            dataGrid.PreviewMouseLeftButtonDown += DataGridPreviewMouseLeftButtonDown;
            dataGrid.Sorting += DataGridSorting;
            // GridColumnsHelper receives the grid together with CellTemplateSelector, which maps a
            // column definition to a named template or to null.
            new GridColumnsHelper(dataGrid, CellTemplateSelector, false);
            dataGrid.PreparingCellForEdit += DataGridPreparingCellForEdit;
            dataGrid.CellEditEnding += DataGridCellEditEnding;
            dataGrid.RowEditEnding += DataGridRowEditEnding;
            dataGrid.BeginningEdit += DataGridBeginningEdit;
            dataGrid.PreviewKeyDown += DataGridPreviewKeyDown;
            // Holds the selection captured by SaveGridState while the grid is disabled, so that
            // RestoreSelection can add it back.
            _selectedItems = new List<object>();

            // Set up Popup Resizing
            _popupWidthSub = Messenger.WhenMessage<PopupWidthMessage>().Subscribe(x =>
            {
                // Each PopupWidthMessage may widen the details pane to the width it carries; the
                // subscription is disposed on Unloaded and created again on Loaded.
                CheckDetailWidth(x.Width);
            });
        }
        #endregion // Constructor

        #region Details Panel Resizing

        /// <summary>
        /// Moves the splitter so the details pane gets the requested width, but only while the pane
        /// is visible and only to enlarge it. Column 0 takes what is left after the requested width
        /// and the splitter column: with layer1 at 1200, a width of 500 and a splitter column of 5,
        /// column 0 becomes 695, and that value is also kept as _splitterPos.
        /// </summary>
        private void CheckDetailWidth(double width)
        {
            if (DataContext == null ||
                !MiscUtils.GetProperty<bool>(DataContext, "IsDetailsVisible")) return;

            // A request narrower than the pane's current width is ignored, so the pane never
            // shrinks through this path.
            if (width < details.ActualWidth) return;

            _splitterPos = layer1.ActualWidth - width -
                           layer1.ColumnDefinitions[1].Width.Value;

            layer1.ColumnDefinitions[0].Width = new GridLength(_splitterPos);            
        }

        #endregion

        #region Data Grid Key Handling
        /// <summary>
        /// Outside edit mode, stops most keys from reaching the grid, so typing on a selected row
        /// cannot start an edit. Navigation, function and modifier keys still pass, and F2 is the
        /// way into edit mode.
        /// </summary>
        void DataGridPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var col = dataGrid.CurrentCell;
            // Space on a fixed-point column is let through untouched, even before the _editing
            // check, when the selected row's attributes say that cell is not read-only. On a
            // read-only cell it falls through to the handling below like any other key.
            if (col.Column != null && 
                ((ITaggedDataGridColumn)col.Column).ColumnDef.FieldType == FieldType.FixedPoint &&
                e.Key == Key.Space)
            {
                // The selected item must be a ServiceData whose Attributes can be indexed by
                // column name and attribute name to give a bool.
                var attributes = ((ServiceData)dataGrid.SelectedItem).Attributes;
                col = dataGrid.CurrentCell;
                if (!attributes[((ITaggedDataGridColumn) col.Column).ColumnDef.Name, "IsReadOnly"]) 
                    return;
            }

            // While a cell is being edited, keys belong to the editor and its own key handler, so
            // nothing is filtered here.
            if(_editing) return;

            switch (e.Key)
            {
                case Key.Tab:
                case Key.Enter:
                case Key.Capital:
                case Key.Escape:
                case Key.Prior:
                case Key.Next:
                case Key.End:
                case Key.Home:
                case Key.Left:
                case Key.Up:
                case Key.Right:
                case Key.Down:
                case Key.F:
                case Key.LWin:
                case Key.RWin:
                case Key.F1:
                case Key.F3:
                case Key.F4:
                case Key.F5:
                case Key.F6:
                case Key.F7:
                case Key.F8:
                case Key.F9:
                case Key.F10:
                case Key.F11:
                case Key.F12:
                case Key.NumLock:
                case Key.LeftShift:
                case Key.RightShift:
                case Key.LeftCtrl:
                case Key.RightCtrl:
                case Key.LeftAlt:
                case Key.RightAlt:
                    break;
                case Key.F2:
                    // Starts editing the current cell and leaves the key unhandled.
                    dataGrid.BeginEdit();
                    return;
                case Key.System:
                    // Keys that arrive as Key.System, such as F10 or Alt combinations, are not
                    // marked handled by either branch.
                    if (e.SystemKey == Key.F10) return;
                    break;
                default:
                    // Any key not listed, including letters, digits and Space on other columns, is
                    // swallowed so that it cannot start an edit.
                    e.Handled = true;
                    break;
            }
        }
        #endregion // Data Grid Key Handling

        #region Open IWT Menu
        #region Dependency Properties
        /// <summary>
        /// Registered without metadata, so the value is null until the constructor assigns a
        /// DelegatingCommand.
        /// </summary>
        public static readonly DependencyProperty OpenIWTMenuCommandProperty =
            DependencyProperty.Register("OpenIWTMenuCommand", typeof(ICommand), typeof(GeneralList));
        public ICommand OpenIWTMenuCommand
        {
            get { return (ICommand)GetValue(OpenIWTMenuCommandProperty); }
            set { SetValue(OpenIWTMenuCommandProperty, value); }
        }
        #endregion // Dependency Properties

        #region Command Implementation
        public void ExecuteOpenIWTMenu(object obj)
        {
            // When the resource is missing or is not a Button, executing the command does nothing.
            var button = header.TryFindResource("iwtButton");
            if (button is Button) MiscUtils.ButtonClick((Button) button);
        }
        #endregion
        #endregion // Open IWT Menu

        #region Editing
        /// <summary>
        /// Every edit passes through this check. It is cancelled when _canEdit is false or when the
        /// row's attributes mark this column read-only. Otherwise _editing is set, so
        /// DataGridPreviewKeyDown stops filtering keys; only StopEditing clears the flag again.
        /// </summary>
        void DataGridBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            var attr = ((ServiceData) dataGrid.SelectedItem).Attributes;
            bool isReadOnly = attr[((ITaggedDataGridColumn) e.Column).ColumnDef.Name, "IsReadOnly"];
            if (!_canEdit || isReadOnly)
            {
                e.Cancel = true;
                return;
            }
            _editing = true;
        }

        /// <summary>
        /// Searches the visual tree under parent depth-first for the first element of type T. Each
        /// child is tested, and if it does not match, its own subtree is searched before the next
        /// sibling. Returns null when nothing matches, which includes a parent with no visual
        /// children yet.
        /// </summary>
        private static T GetControlFromCell<T>(DependencyObject parent) where T : class
        {
            T retVal = null;
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var test = VisualTreeHelper.GetChild(parent, i);
                if (test is T)
                {
                    retVal = test as T;
                    break;
                }
                
                retVal = GetControlFromCell<T>(test);
                if (retVal != null) break;
            }
            return retVal;
        }

        /// <summary>
        /// Hooked to every cell through the style built in GeneralListLoaded, but acts only on
        /// check-box columns that are not already editing. It focuses the cell, makes its row (or,
        /// with cell selection, the cell itself) the only selection and enters edit mode at once,
        /// so a single click reaches the check box.
        /// </summary>
        private void DataGridCellPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var cell = sender as DataGridCell;
            if (cell == null || cell.IsEditing || !(cell.Column is TaggedDataGridCheckBoxColumn)) return;

            if (!cell.IsFocused) cell.Focus();
            if (dataGrid == null) return;

            // With cell-level selection the cell itself is selected; with FullRow selection the
            // containing row is, found by walking up the tree with ParentOfType.
            if (dataGrid.SelectionUnit != DataGridSelectionUnit.FullRow)
            {
                if (!cell.IsSelected)
                {
                    dataGrid.SelectedItems.Clear();
                    cell.IsSelected = true;
                }
            }
            else
            {
                var row = cell.ParentOfType<DataGridRow>();
                if (row != null && !row.IsSelected)
                {
                    dataGrid.SelectedItems.Clear();
                    row.IsSelected = true;
                }
            }

            // dataGrid.BeginEdit raises BeginningEdit, where DataGridBeginningEdit can still
            // cancel the edit for a read-only or non-editable cell.
            dataGrid.BeginEdit();
            cell.IsEditing = true;
        }

        /// <summary>
        /// Runs ContinueEdit at ContextIdle, after the click has been processed, so that any edit
        /// starts on the cell the click made current.
        /// </summary>
        void DataGridPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Func<bool> continueEdit = ContinueEdit;
            Dispatcher.BeginInvoke(continueEdit, System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// While the view model reports IsListEditing, clicking another cell keeps the list in edit
        /// mode by starting an edit on that cell.
        /// </summary>
        private bool ContinueEdit()
        {
            if (DataContext == null) return false;
            var isListEditing =
                MiscUtils.GetProperty<bool>(DataContext, "IsListEditing");
            if (isListEditing) dataGrid.BeginEdit();
            return isListEditing;
        }

        void DataGridRowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            StopEditing();
        }

        void DataGridCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            StopEditing();
        }

        /// <summary>
        /// Detaches whichever editor key handler PreparingCellForEdit attached and forgets the
        /// editor, then clears _editing so that DataGridPreviewKeyDown filters keys again. It runs
        /// for both cell and row edit endings and is also called by EditingPageKeys, so every
        /// editor field may already be null.
        /// </summary>
        void StopEditing()
        {
            if (_editingTextBox != null) _editingTextBox.PreviewKeyDown -= EditingTextBoxPreviewKeyDown;
            if (_editingComboBox != null) _editingComboBox.PreviewKeyDown -= EditingComboBoxPreviewKeyDown;
            if (_editingLookupBox != null) _editingLookupBox.TextBoxKeyDown -= EditingLookupBoxTextBoxKeyDown;
            if (_editingCheckBox != null) _editingCheckBox.PreviewKeyDown -= EditingCheckBoxPreviewKeyDown;
            _editingTextBox = null;
            _editingComboBox = null;
            _editingLookupBox = null;
            _editingCheckBox = null;
            _editing = false;
        }

        /// <summary>
        /// Finds the editor the cell has just produced and hooks the matching key handler. A plain
        /// TextBox is used directly. For a template column (ContentPresenter), the tree is searched
        /// for a LookupBox, then a CheckBox, then a MaxLengthComboBox, and the first one found
        /// wins, so only one editor field is set per edit.
        /// </summary>
        void DataGridPreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            if (e.EditingElement is TextBox)
            {
                _editingTextBox = (TextBox)e.EditingElement;
                _editingTextBox.PreviewKeyDown += EditingTextBoxPreviewKeyDown;
                _editingTextBox.SetFocus(false);
                return;
            }
            
        
            if (!(e.EditingElement is ContentPresenter)) return;
            // Focus on the presenter is posted at ContextIdle, after the current work on the
            // dispatcher, rather than set at once.
            Dispatcher.BeginInvoke(new Action(() => e.EditingElement.SetFocus(false)), System.Windows.Threading.DispatcherPriority.ContextIdle);            
            
            _editingLookupBox = GetControlFromCell<QBPOSShell.Presentation.View.LookupBox>(e.EditingElement);
            if(_editingLookupBox != null)
            {
                _editingLookupBox.TextBoxKeyDown += EditingLookupBoxTextBoxKeyDown;
                return;
            }
            
            _editingCheckBox = GetControlFromCell<CheckBox>(e.EditingElement);
            if (_editingCheckBox != null)
            {
                _editingCheckBox.SetFocus(false);
                _editingCheckBox.PreviewKeyDown += EditingCheckBoxPreviewKeyDown;
                return;
            }

            _editingComboBox = GetControlFromCell<MaxLengthComboBox>(e.EditingElement);
            if (_editingComboBox == null) return;
            
            _editingComboBox.PreviewKeyDown += EditingComboBoxPreviewKeyDown;
            _editingComboBox.SetFocus(false);
        }

        /// <summary>
        /// Keyboard navigation while a combo box edits a cell. Left and Right jump to the nearest
        /// editable cell unless the current column is already first or last in display order. Up
        /// and Down change rows only while the drop-down is closed, leaving an open list to the
        /// combo box. Paging keys commit and scroll, and Return restarts editing after the grid has
        /// handled the key.
        /// </summary>
        void EditingComboBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (_editingComboBox == null || !e.IsDown) return;

            switch (e.Key)
            {
                case Key.F2:
                    // F2 collapses a selection in the combo's text box to a caret at the end of
                    // the text; with nothing selected, F2 is passed on.
                    var rc = _editingComboBox.FindChild<TextBox>();
                    if (rc != null && rc.SelectionLength > 0)
                    {
                        rc.SelectionLength = 0;
                        rc.CaretIndex = rc.Text.Length;
                        e.Handled = true;
                    }
                    break;

                case Key.Left:
                    // Display index 0 has no column to its left, so the key is left to the combo
                    // box; Right has the same limit at Columns.Count - 1.
                    if (dataGrid.CurrentColumn.DisplayIndex <= 0)
                        break;
                    e.Handled = EditKeyLeft();
                    break;

                case Key.Right:
                    if (dataGrid.CurrentColumn.DisplayIndex >= (dataGrid.Columns.Count - 1))
                        break;
                    e.Handled = EditKeyRight();
                    break;

                case Key.Up:
                    if (_editingComboBox.IsDropDownOpen) break;
                    e.Handled = EditKeyUp();
                    break;

                case Key.Down:
                    if (_editingComboBox.IsDropDownOpen) break;
                    e.Handled = EditKeyDown();
                    break;

                case Key.Prior:
                case Key.Next:
                case Key.End:
                case Key.Home:
                    EditingPageKeys(e.Key);
                    break;

                case Key.Return:
                    // Return is left to the grid, and a new edit is posted at ContextIdle unless
                    // the drop-down is open and Return is choosing an item.
                    if (!_editingComboBox.IsDropDownOpen)
                        Dispatcher.BeginInvoke(new Action(BeginEdit), System.Windows.Threading.DispatcherPriority.ContextIdle);
                    break;
            }
        }

        /// <summary>
        /// The same navigation for a LookupBox, except that Left, Right, Up and Down are never
        /// marked handled and Return always posts a new edit. Home and End first move the caret in
        /// the focused text box; only when the caret is already at that end, or text is selected,
        /// do they commit and scroll the grid.
        /// </summary>
        void EditingLookupBoxTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (_editingLookupBox == null) return;

            var focus = e.OriginalSource;
            switch (e.Key)
            {
                case Key.F2:
                    // F2 clears the lookup box's selection through its own RemoveSelection.
                    _editingLookupBox.RemoveSelection();
                    break;
                case Key.Left:
                    if (dataGrid.CurrentColumn.DisplayIndex <= 0)
                        break;
                    EditKeyLeft();
                    break;
                case Key.Right:
                    if (dataGrid.CurrentColumn.DisplayIndex >= (dataGrid.Columns.Count - 1))
                        break;
                    EditKeyRight();
                    break;
                case Key.Up:
                    EditKeyUp();
                    break;
                case Key.Down:
                    EditKeyDown();
                    break;
                case Key.Home:
                case Key.End:
                    if (focus is TextBox && ((TextBox) focus).SelectionLength <= 0 &&
                        ((e.Key == Key.Home && ((TextBox) focus).CaretIndex > 0) ||
                         (e.Key == Key.End && ((TextBox) focus).CaretIndex < ((TextBox) focus).Text.Length)))
                    {
                        e.Handled = true;
                        ((TextBox) focus).CaretIndex = e.Key == Key.Home ? 0 : ((TextBox) focus).Text.Length;
                        break;
                    }
                    EditingPageKeys(e.Key);
                    break;

                case Key.Prior:
                case Key.Next:
                    EditingPageKeys(e.Key);
                    break;

                case Key.Return:
                    Dispatcher.BeginInvoke(new Action(BeginEdit), System.Windows.Threading.DispatcherPriority.ContextIdle);
                    break;
            }
        }

        /// <summary>
        /// A check box has no caret, so Left and Right are not handled here; Up, Down, the paging
        /// keys and Return work as they do in the other editors.
        /// </summary>
        void EditingCheckBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (_editingCheckBox == null || !e.IsDown) return;

            switch (e.Key)
            {
                case Key.Up:
                    e.Handled = EditKeyUp();
                    break;

                case Key.Down:
                    e.Handled = EditKeyDown();
                    break;

                case Key.Prior:
                case Key.Next:
                case Key.End:
                case Key.Home:
                    EditingPageKeys(e.Key);
                    break;

                case Key.Return:
                    Dispatcher.BeginInvoke(new Action(BeginEdit), System.Windows.Threading.DispatcherPriority.ContextIdle);
                    break;
            }
        }

        /// <summary>
        /// Editing keys for a text box. Left and Right move within the text while the caret can
        /// still move. They leave the cell for the nearest editable one only when the caret is at
        /// that edge or the whole text is selected, and never past the first or last display
        /// column.
        /// </summary>
        void EditingTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (_editingTextBox == null || !e.IsDown) return;

            switch (e.Key)
            {
                case Key.F2:
                    if (_editingTextBox.SelectionLength > 0)
                    {
                        _editingTextBox.SelectionLength = 0;
                        _editingTextBox.CaretIndex = _editingTextBox.Text.Length;
                        e.Handled = true;
                    }
                    break;

                case Key.Left:
                    // Example: with the text abc and the caret at 2, Left only moves the caret;
                    // with the caret at 0, or with all three characters selected, it moves to the
                    // previous editable cell.
                    if ((_editingTextBox.CaretIndex != 0 &&
                         _editingTextBox.SelectionLength != _editingTextBox.Text.Length) ||
                        dataGrid.CurrentColumn.DisplayIndex <= 0)
                        break;
                    e.Handled = EditKeyLeft();
                    break;

                case Key.Right:
                    if ((_editingTextBox.CaretIndex != _editingTextBox.Text.Length &&
                         _editingTextBox.SelectionLength != _editingTextBox.Text.Length) ||
                        dataGrid.CurrentColumn.DisplayIndex >= (dataGrid.Columns.Count - 1))
                        break;
                    e.Handled = EditKeyRight();
                    break;

                case Key.Up:
                    e.Handled = EditKeyUp();
                    break;

                case Key.Down:
                    e.Handled = EditKeyDown();
                    break;

                case Key.Prior:
                case Key.Next:
                    EditingPageKeys(e.Key);
                    break;

                case Key.Home:
                case Key.End:
                    // Home and End first move the caret to the start or end of the text. Pressed
                    // again with the caret already there, or with text selected, they commit the
                    // edit and scroll the grid to its left or right edge.
                    if (_editingTextBox.SelectionLength <= 0 && (
                        (e.Key == Key.Home && _editingTextBox.CaretIndex > 0) ||
                        (e.Key == Key.End && _editingTextBox.CaretIndex < _editingTextBox.Text.Length)))
                    {
                        e.Handled = true;
                        _editingTextBox.CaretIndex = e.Key == Key.Home ? 0 : _editingTextBox.Text.Length;
                    }
                    else
                        EditingPageKeys(e.Key);
                    break;

                case Key.Return:
                    Dispatcher.BeginInvoke(new Action(BeginEdit), System.Windows.Threading.DispatcherPriority.ContextIdle);
                    break;

                case Key.Escape:
                    // Escape first undoes typing in the text box; only when Undo returns false
                    // does the key reach the grid unhandled.
                    if (_editingTextBox.Undo()) e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Commits the current edit before scrolling. If the grid has no scroll viewer or
        /// CommitEdit returns false, the key does nothing here. After paging or scrolling to the
        /// left or right end, editing resumes on the current cell at SystemIdle, once the scroll
        /// has been processed.
        /// </summary>
        void EditingPageKeys(Key key)
        {
            if (dataGrid.ScrollViewer == null || !dataGrid.CommitEdit()) return;
            StopEditing();
            switch (key)
            {
                case Key.Prior:
                    dataGrid.ScrollViewer.PageUp();
                    break;
                case Key.Next:
                    dataGrid.ScrollViewer.PageDown();
                    break;
                case Key.Home:
                    dataGrid.ScrollViewer.ScrollToLeftEnd();
                    break;
                case Key.End:
                    dataGrid.ScrollViewer.ScrollToRightEnd();
                    break;
            }
            Dispatcher.BeginInvoke(new Action(BeginEdit), System.Windows.Threading.DispatcherPriority.SystemIdle);
        }

        /// <summary>
        /// Scans display positions to the left of the current column and moves to the first whose
        /// cell is not read-only for the selected row, starting an edit there. Returns false when
        /// every column to the left is read-only, and the caller then leaves the key unhandled.
        /// Example: at display index 3, with index 2 read-only and index 1 editable, it moves to 1.
        /// </summary>
        bool EditKeyLeft()
        {
            for (int i = dataGrid.CurrentColumn.DisplayIndex - 1; i >= 0; --i)
            {
                if (((ServiceData) dataGrid.SelectedItem).Attributes[
                    ((ITaggedDataGridColumn) dataGrid.ColumnFromDisplayIndex(i)).ColumnDef.Name, "IsReadOnly"]) continue;
                dataGrid.CurrentColumn = dataGrid.ColumnFromDisplayIndex(i);
                dataGrid.BeginEdit();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mirror of EditKeyLeft: scans to the right, up to the last display index.
        /// </summary>
        bool EditKeyRight()
        {
            for (int i = dataGrid.CurrentColumn.DisplayIndex + 1; i < dataGrid.Columns.Count; ++i)
            {
                if (((ServiceData) dataGrid.SelectedItem).Attributes[
                    ((ITaggedDataGridColumn) dataGrid.ColumnFromDisplayIndex(i)).ColumnDef.Name, "IsReadOnly"]) continue;
                dataGrid.CurrentColumn = dataGrid.ColumnFromDisplayIndex(i);
                dataGrid.BeginEdit();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Moves the selection one row up, keeps the same column and starts editing there; returns
        /// false on the first row and when there is no selection (index -1). The container of the
        /// row being left is fetched before the selection changes and is used to move keyboard
        /// focus backward.
        /// </summary>
        bool EditKeyUp()
        {
            int i = dataGrid.SelectedIndex;
            if (i <= 0) return false;
            
            var row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(i);
            var item = dataGrid.Items[i - 1];
            var col = dataGrid.CurrentColumn;
            dataGrid.SelectedItem = item;
            dataGrid.ScrollIntoView(item);
            row.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
            dataGrid.CurrentColumn = col;
            dataGrid.BeginEdit();
            return true;
        }

        /// <summary>
        /// Moves one row down, keeps the column and starts editing. Focus is moved forward from the
        /// old row's container and then again from the new row's container.
        /// </summary>
        bool EditKeyDown()
        {
            int i = dataGrid.SelectedIndex;
            // With 5 items and row 4 selected, 4 >= 4, so nothing moves and the key stays
            // unhandled.
            if (i >= (dataGrid.Items.Count-1)) return false;
            
            var row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(i);
            var item = dataGrid.Items[i + 1];
            var col = dataGrid.CurrentColumn;
            dataGrid.SelectedItem = item;
            dataGrid.ScrollIntoView(item);
            row.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(i+1);
            row.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            dataGrid.CurrentColumn = col;
            dataGrid.BeginEdit();
            return true;
        }

        /// <summary>
        /// A parameterless wrapper so that dataGrid.BeginEdit can be posted as an Action; its bool
        /// result is dropped.
        /// </summary>
        void BeginEdit()
        {
            dataGrid.BeginEdit();
        }
        #endregion // Editing

        #region DataContext Changed and Loaded

        /// <summary>
        /// Recreates the popup-width subscription if Unloaded disposed it and re-attaches the
        /// main-window size handler. On the first load only, it also hooks the grid's SizeChanged,
        /// focuses the grid, installs the cell style and the F2 handler on the search box, and
        /// applies the remembered row index.
        /// </summary>
        void GeneralListLoaded(object sender, RoutedEventArgs e)
        {
            if (_popupWidthSub == null)
                _popupWidthSub = Messenger.WhenMessage<PopupWidthMessage>().Subscribe(x => CheckDetailWidth(x.Width));
            // Unloaded removes the window handler, so it is added again on each Loaded.
            Application.Current.MainWindow.SizeChanged -= MainWindowSizeChanged;
            Application.Current.MainWindow.SizeChanged += MainWindowSizeChanged;
            // Loaded can fire again when the control is re-shown. The flag keeps the size handler
            // and cell style from being added more than once.
            if (_sizeChangedHandled) return;

            _sizeChangedHandled = true;

            // Datagrid splitter handling
            dataGrid.SizeChanged += DataGridSizeChanged;

            dataGrid.SetFocus();


            // overwrite datagrid default behavior that when you click cell, it go to edit mode. 
            // Don't go to edit mode more than click one time.
            var s3 = new Style(typeof(DataGridCell))
            {
                BasedOn = dataGrid.CellStyle
            };
            // Through this derived style, each cell sends left clicks to
            // DataGridCellPreviewMouseLeftButtonDown; basing it on the existing cell style keeps
            // that style's other setters.
            var es2 = new EventSetter(
                PreviewMouseLeftButtonDownEvent,
                new MouseButtonEventHandler(DataGridCellPreviewMouseLeftButtonDown));
            s3.Setters.Add(es2);
            // Sealing the style stops any more setters from being added once it has been assigned
            // to the grid.
            s3.Seal();
            dataGrid.CellStyle = s3;

            // _selectedIndex holds the Index_ setting read when the DataContext was set; an index
            // of 0 is not applied here.
            if (_selectedIndex != 0) dataGrid.SelectedIndex = _selectedIndex;
            GeneralListSearch box = header.GetSearchBox();
            // Gives the header's search box an F2 shortcut into grid editing.
            if (box != null) box.PreviewKeyDown += GeneralListSearchPreviewKeyDown;
        }

        /// <summary>
        /// F2 in the search box jumps into the grid. With no selection it selects the first row, or
        /// does nothing when the list is empty. It then focuses the grid, focuses the first
        /// editable cell of the selected row and posts BeginEdit at ContextIdle.
        /// </summary>
        void GeneralListSearchPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F2: Edit
            if (e.Key != Key.F2) return;

            if (dataGrid.SelectedIndex < 0)
            {
                if (dataGrid.Items.Count > 0)
                    dataGrid.SelectedIndex = 0;
                else
                    return;
            }
                

            dataGrid.SetFocus();
            ShowCurrentRow(true);
            Dispatcher.BeginInvoke(new Action(BeginEdit), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Disposing the subscription and detaching the window handler stops a control that has
        /// left the tree from reacting to either; Loaded adds both back.
        /// </summary>
        void GeneralListUnloaded(object sender, RoutedEventArgs e)
        {
            _popupWidthSub.Dispose();
            _popupWidthSub = null;
            Application.Current.MainWindow.SizeChanged -= MainWindowSizeChanged;
        }

        void AdjustColumnWidthClick(object sender, RoutedEventArgs e)
        {
            GridHelper.AdjustColumnWidth(dataGrid);
        }

        /// <summary>A field picked under Customize Columns is flipped in or out of the list's columns.</summary>
        void CustomizeClick(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext must be a column definition; a click on anything
            // else is ignored.
            var field = ((FrameworkElement)e.OriginalSource).DataContext as QBPOSShell.Utils.ColumnDefinition;
            if (field != null)
                ViewModel.Shared.ColumnsCustomizerCommands.Flip.Execute(field, dataGrid);
        }

        /// <summary>
        /// Brings the selected row and its current cell into view and focuses that cell. In a
        /// virtualized grid, the containers of rows or columns scrolled out of view can be absent,
        /// so each lookup retries once after ScrollIntoView and then gives up without error. When
        /// no column is current and firstAvailableColumn is true, the leftmost editable column of
        /// the selected row, by display index, becomes current.
        /// </summary>
        void ShowCurrentRow(bool firstAvailableColumn)
        {
            // Also returns for SelectedIndex -1 and for an index past the last item.
            if(dataGrid.SelectedIndex < 0 || dataGrid.SelectedIndex > (dataGrid.Items.Count - 1)) return;

            var row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(dataGrid.SelectedIndex);
            if (row == null)
            {
                dataGrid.ScrollIntoView(dataGrid.SelectedItem);
                row = (DataGridRow) dataGrid.ItemContainerGenerator.ContainerFromIndex(dataGrid.SelectedIndex);
            }
            if (row == null) return;

            var presenter = row.FindChild<DataGridCellsPresenter>();
            if (presenter == null) return;

            var currCell = dataGrid.CurrentCell;
            if (currCell.Column == null)
            {
                if (!firstAvailableColumn) return;

                for (int i = 0; i < dataGrid.Columns.Count; ++i)
                {
                    var col = dataGrid.ColumnFromDisplayIndex(i);
                    if (((ServiceData) dataGrid.SelectedItem).Attributes[
                        ((ITaggedDataGridColumn) col).ColumnDef.Name, "IsReadOnly"]) continue;
                    dataGrid.CurrentColumn = col;
                    break;
                }
            }

            currCell = dataGrid.CurrentCell;
            if (currCell.Column == null) return;

            var cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(dataGrid.CurrentCell.Column.DisplayIndex);
            if (cell == null)
            {
                dataGrid.ScrollIntoView(row, dataGrid.Columns[dataGrid.CurrentCell.Column.DisplayIndex]);
                cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(dataGrid.CurrentCell.Column.DisplayIndex);
            }
            if (cell != null) cell.SetFocus();
        }

        /// <summary>
        /// An overload for posting as an Action; it never changes the current column.
        /// </summary>
        void ShowCurrentRow()
        {
            ShowCurrentRow(false);
        }

        /// <summary>
        /// Saves the column's sort as a signed field id: positive for ascending, negative for
        /// descending. Example: FieldId 12 sorted descending is saved as -12, which
        /// PostDataContextChanged later reads back as field 12, descending. A column whose
        /// SortDirection is null is not saved.
        /// </summary>
        void UpdateSorting(DataGridColumn col)
        {
            if (col.SortDirection == null) return;

            int fieldId = ((col.SortDirection == ListSortDirection.Ascending)
                               ? ((ITaggedDataGridColumn) col).ColumnDef.FieldId
                               : -((ITaggedDataGridColumn) col).ColumnDef.FieldId);

            // The dispatch is needed so the DataGrid items are updated 
            Dispatcher.BeginInvoke(new Action(ShowCurrentRow), System.Windows.Threading.DispatcherPriority.SystemIdle);

            // Save sorting preference
            var areaName = MiscUtils.GetProperty<string>(DataContext, "AreaName");
            // The setting is written only when a Sort_ entry for this area already exists and has
            // a value; for an undefined name the settings indexer throws, and the empty catch
            // absorbs that.
            var name = "Sort_" + areaName;
            try
            {
                var value = Settings.Default[name];
                if (value != null)
                {
                    Settings.Default[name] = fieldId;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Posted at ContextIdle because Sorting is raised before the grid applies its default
        /// sort, so the column's SortDirection only holds the new direction afterwards.
        /// </summary>
        private void DataGridSorting(object sender, DataGridSortingEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => UpdateSorting(e.Column)), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Scrolls the first newly selected item into view. When a change adds nothing and the grid
        /// is left with no selection at all, any pending row edit is cancelled.
        /// </summary>
        static void DataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var grid = sender as DataGrid;
            if(grid == null) return;

            if(e.AddedItems == null) return;
            if (e.AddedItems.Count == 0)
            {
                if((grid.SelectedItems == null || grid.SelectedItems.Count == 0))
                    grid.CancelEdit(DataGridEditingUnit.Row);
                return;
            }

            grid.ScrollIntoView(e.AddedItems[0]);
        }
        #endregion // DataContext Changed and Loaded

        #region Properties
        /// <summary>
        /// The settings keys are built from the view model's AreaName, read through MiscUtils, not
        /// from this property.
        /// </summary>
        public static readonly DependencyProperty AreaNameProperty =
            DependencyProperty.Register("AreaName", typeof(string), typeof(GeneralList));

        public string AreaName
        {
            get { return (string) GetValue(AreaNameProperty); }
            set { SetValue(AreaNameProperty, value); }
        }

        /// <summary>
        /// AddOwner shares CommonHeader's IWTMenu property, so the same property and metadata serve
        /// both types.
        /// </summary>
        public static readonly DependencyProperty IWTMenuProperty =
            CommonHeader.IWTMenuProperty.AddOwner(typeof(GeneralList));

        public ContextMenu IWTMenu
        {
            get { return (ContextMenu) GetValue(IWTMenuProperty); }
            set { SetValue(IWTMenuProperty, value); }
        }

        public static readonly DependencyProperty DetailViewProperty = 
            DependencyProperty.Register("DetailView", typeof (UIElement), typeof (GeneralList));

        public UIElement DetailView
        {
            get { return (UIElement) GetValue(DetailViewProperty); }
            set { SetValue(DetailViewProperty, value); }
        }
        
        /// <summary>
        /// Saves the splitter position, taken as column 0's actual width, whenever the grid resizes
        /// while column 0 has a fixed width. When column 0 is star-sized, the pane has been hidden
        /// or never shown, and nothing is saved.
        /// </summary>
        void DataGridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (DataContext == null)
                return;

            if (layer1.ColumnDefinitions[0].Width.GridUnitType.Equals(GridUnitType.Star))
            {
                return;
            }

            // Save splitter position
            var areaName = MiscUtils.GetProperty<string>(DataContext, "AreaName");
            var name = "Splitter_" + areaName;
            try
            {
                var value = Settings.Default[name];
                // The position is written only when a Splitter_ entry exists for the area with a
                // non-null value.
                if (value != null)
                {
                    _splitterPos = layer1.ColumnDefinitions[0].ActualWidth;
                    Settings.Default[name] = _splitterPos;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs at Background priority after each DataContext change. It remembers the selected row
        /// by its sid and clears the selection, then restores the details pane and splitter from
        /// settings when the pane is not already shown. It reapplies a saved sort unless the view
        /// model has a KeywordSearch, then reselects the remembered sid or, failing that, the first
        /// row. Every path past the null check ends by setting IsDataContextChangedDone on the view
        /// model.
        /// </summary>
        void PostDataContextChanged()
        {
            if (DataContext == null)
                return;

            CheckReadOnly();

            long? sel = null;
            var scrollableList = (dataGrid.ItemsSource as ServiceBindingList);
            if (scrollableList != null && dataGrid.SelectedIndex >= 0)
            {
                // The row is remembered by sid rather than by index because the sort applied below
                // can reorder the rows.
                sel = scrollableList.GetSidAt(dataGrid.SelectedIndex);
                dataGrid.SelectedIndex = -1;
            }

            // Show Detail Pane
            var areaName = MiscUtils.GetProperty<string>(DataContext, "AreaName");
            var isVisible = MiscUtils.GetProperty<bool>(DataContext, "IsDetailsVisible");
            if (!isVisible)
            {
                var name = "Detail_" + areaName;
                object index;
                try
                {
                    index = Settings.Default[name];
                }
                catch
                {
                    index = null;
                }
                // A stored true posts ShowDetails, which sets IsDetailsVisible and leaves the
                // layout to GeneralListPropertyChanged.
                if (index != null && ((bool)index))
                {
                    Dispatcher.BeginInvoke(new Action(ShowDetails), System.Windows.Threading.DispatcherPriority.ContextIdle);
                }

                name = "Splitter_" + areaName;
                try
                {
                    index = Settings.Default[name];
                }
                catch
                {
                    index = null;
                }
                // A positive stored position is kept in _splitterPos so that showing the pane
                // reuses it; it is applied at once only if column 0 already has a fixed width.
                if (index != null && ((double) index) > 0)
                {
                    _splitterPos = (double) index;
                    if (!layer1.ColumnDefinitions[0].Width.GridUnitType.Equals(GridUnitType.Star))
                    {
                        layer1.ColumnDefinitions[0].Width = new GridLength(_splitterPos);
                    }
                }
            }

            // Set sorting
            var sortName = "Sort_" + areaName;
            object sortIndex;
            try
            {
                sortIndex = Settings.Default[sortName];
            }
            catch
            {
                sortIndex = null;
            }
            var kwSearch = MiscUtils.GetProperty<object>(DataContext, "KeywordSearch");
            // Example: a stored -7 finds the column whose FieldId is 7 and sorts by that column's
            // name, descending. A stored 0, a missing entry or an active keyword search leaves the
            // current order.
            if (sortIndex != null && ((int)sortIndex) != 0 && kwSearch == null)
            foreach (DataGridColumn col in dataGrid.Columns)
            {
                var index = ((int)sortIndex);

                int fieldId = Math.Abs(index);
                
                if(((ITaggedDataGridColumn)col).ColumnDef.FieldId != fieldId)
                    continue;
                
                ListSortDirection sortDir = ((index > 0) ? ListSortDirection.Ascending : ListSortDirection.Descending);
                // Only one sort description is kept: any existing ones are cleared before the
                // saved column's is added, and the column's SortDirection is set so that its
                // header matches.
                dataGrid.Items.SortDescriptions.Clear();
                dataGrid.Items.SortDescriptions.Add(new SortDescription(((ITaggedDataGridColumn)col).ColumnDef.Name, sortDir));
                col.SortDirection = sortDir;
                break;
            }

            // Select the appropriate item
            if (scrollableList == null 
                || scrollableList.Count <= 0)
            {
                MiscUtils.SetProperty(DataContext, "IsDataContextChangedDone", true);
                return;
            }

            // A sid of 0 counts as no selection. When IndexOfSid reports the remembered sid as
            // missing (negative), AppendSid is called first so the sid can be selected again.
            if (sel.HasValue && sel.Value != 0)
            {
                if (scrollableList.IndexOfSid(sel.Value) < 0)
                {
                    scrollableList.AppendSid(sel.Value);
                }

                dataGrid.SelectedIndex = scrollableList.IndexOfSid(sel.Value);
            }
            else dataGrid.SelectedIndex = 0;
            
            MiscUtils.SetProperty(DataContext, "IsDataContextChangedDone", true);
        }
        #endregion // Properties

        #region Grid Column Generators
        /// <summary>
        /// Chooses a named application resource template by column name, compared
        /// case-insensitively through ToLower; any other name gives null. A resource that cannot be
        /// found also gives null, because TryFindResource returns null instead of throwing.
        /// </summary>
        private static DataTemplate CellTemplateSelector(QBPOSShell.Utils.ColumnDefinition col)
        {
            switch (col.Name.ToLower())
            {
                case "rating":
                    return (DataTemplate)Application.Current.TryFindResource("RatingColumnTemplate");

                case "trend":
                    return (DataTemplate)Application.Current.TryFindResource("TrendColumnTemplate");

                case "custnotes":
                    return (DataTemplate)Application.Current.TryFindResource("NotesColumnTemplate");

                case "comments":
                    return (DataTemplate)Application.Current.TryFindResource("CommentsColumnTemplate");

                default:
                    return null;
            }
        }
        #endregion // Grid Column Generators
        
        #region DataContext Changed
        void GeneralListDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Handles only a new non-null DataContext. It reads the remembered row index from the
            // Index_ setting when that value is an int and subscribes to the view model's property
            // changes, so the view model must implement INotifyPropertyChanged. It then posts
            // PostDataContextChanged at Background priority.
            if (DataContext == null) return;

            var name = "Index_" + MiscUtils.GetProperty<string>(DataContext, "AreaName");
            var index = Settings.Default[name];
            if (index is int) _selectedIndex = (int)index;
            ((INotifyPropertyChanged)DataContext).PropertyChanged += GeneralListPropertyChanged;
            Dispatcher.BeginInvoke(new Action(PostDataContextChanged), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Goes through the view model rather than the layout, so GeneralListPropertyChanged does
        /// the actual showing once the property change is reported.
        /// </summary>
        void ShowDetails()
        {
            if (DataContext != null)
                MiscUtils.SetProperty(DataContext, "IsDetailsVisible", true);
        }
        
        /// <summary>
        /// Keeps at least MinColumnWidth for the details side when the main window's width changes
        /// while the pane is open. Column 0 may be at most the parent's width minus layer1's
        /// margins, the splitter and 400. Example: a parent of 1400 with margins of 10 and 10 and a
        /// splitter of 5 gives 975, so a wider column 0 is cut to 975, which also becomes the
        /// splitter position. Math.Max stops the limit from going negative in a very narrow window.
        /// </summary>
        void MainWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (DataContext == null ||
                !MiscUtils.GetProperty<bool>(DataContext, "IsDetailsVisible") ||
                !e.WidthChanged ||
                !(layer1.Parent is FrameworkElement))
                return;

            var maxWidth = Math.Max(0, ((FrameworkElement) layer1.Parent).ActualWidth -
                           layer1.Margin.Right - layer1.Margin.Left -
                           splitter.Width - MinColumnWidth);

            if(layer1.ColumnDefinitions[0].ActualWidth > maxWidth)
            {
                layer1.ColumnDefinitions[0].Width = new GridLength(maxWidth);
                _splitterPos = maxWidth;
            }

            layer1.ColumnDefinitions[0].MaxWidth = maxWidth;
        }
        #endregion

        #region Details Panel
        /// <summary>
        /// Defaults to true. While it is true, CheckReadOnly never reads CanEdit, so _canEdit keeps
        /// its value (false unless set earlier) and DataGridBeginningEdit cancels every edit.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            "IsReadOnly", typeof(bool), typeof(GeneralList), new FrameworkPropertyMetadata(true));
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// Refreshes _canEdit from the view model's CanEdit, but only when this control is not
        /// marked IsReadOnly.
        /// </summary>
        void CheckReadOnly()
        {
            if (IsReadOnly) return;

            _canEdit = MiscUtils.GetProperty<bool>(DataContext, "CanEdit");
        }

        /// <summary>
        /// Reacts to two view model properties. CanEdit refreshes _canEdit. IsDetailsVisible saves
        /// the choice under Detail_ (only when that setting exists with a value) and shows or hides
        /// the pane. When the pane is shown without a known splitter position, column 0 is sized to
        /// about a third of the control's width, rounded to whole grid columns.
        /// </summary>
        void GeneralListPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("CanEdit"))
            {
                CheckReadOnly();
                return;
            }
            
            if (!e.PropertyName.Equals("IsDetailsVisible")) 
                return;

            var isVisible = MiscUtils.GetProperty<bool>(DataContext, "IsDetailsVisible");

            var name = "Detail_" + MiscUtils.GetProperty<string>(DataContext, "AreaName");
            object index;
            try
            {
                index = Settings.Default[name];
            }
            catch
            {
                index = null;
            }
            if (index != null)
            {
                Settings.Default[name] = isVisible;
            }
            
            if (isVisible)
            {
                // Compute initial width for the datagrid column
                double detailWidth = 0;
                if (_splitterPos > 0)
                {
                    detailWidth = _splitterPos;
                }
                else
                {
                    // Example: an ActualWidth of 900 gives a target of 300. With columns of 120,
                    // 150 and 100, the sums 120 and 270 stay under it; 370 overshoots by 70 while
                    // leaving that column out misses by 30, so the column is taken off again and
                    // 270 is used. The closer sum wins, a tie keeps the column, and any further
                    // columns are added to the running sum in the same way.
                    var maxWidth = (ActualWidth / 3);
                    for (int i = 0; i < dataGrid.Columns.Count; ++i)
                    {
                        detailWidth += dataGrid.Columns[i].ActualWidth;
                        if(detailWidth <= maxWidth) continue;
                        if (Math.Abs(detailWidth - maxWidth) <= 
                            Math.Abs(maxWidth - detailWidth + dataGrid.Columns[i].ActualWidth)) continue;
                        // If the first column alone is more than twice the target (for example 700
                        // against 300), column 0 is set to the target itself.
                        if (i == 0)
                            detailWidth = maxWidth;
                        else
                            detailWidth -= dataGrid.Columns[i].ActualWidth;
                    }
                }

                // Reset last column width so it resize
                dataGrid.Columns.Last().Width = dataGrid.Columns.Last().ActualWidth;

                // Display columns
                layer1.ColumnDefinitions[0].Width = new GridLength(detailWidth);
                // Column 0 gets the fixed width and column 2 the remaining star space, with column
                // 0 capped so that column 2 keeps at least MinColumnWidth.
                layer1.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Star);
                layer1.ColumnDefinitions[0].MaxWidth = Math.Max(0, layer1.ActualWidth - splitter.Width - MinColumnWidth);
                layer1.ColumnDefinitions[2].MinWidth = MinColumnWidth;

                // Display Detail Pane
                shadow1.Visibility = Visibility.Visible;
                // The shadows, the details pane and the splitter are shown together here and
                // collapsed together below.
                shadow2.Visibility = Visibility.Visible;
                details.Visibility = Visibility.Visible;
                splitter.Visibility = Visibility.Visible;
                return;
            }

            // Hide Detail Pane
            layer1.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
            // Hiding gives column 0 all the star space again, lets column 2 size to its collapsed
            // content and removes the width cap and minimum; _splitterPos is kept for the next
            // time the pane is shown.
            layer1.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Auto);
            layer1.ColumnDefinitions[0].MaxWidth = Double.PositiveInfinity;
            layer1.ColumnDefinitions[2].MinWidth = 0;

            shadow1.Visibility = Visibility.Collapsed;
            shadow2.Visibility = Visibility.Collapsed;
            details.Visibility = Visibility.Collapsed;
            splitter.Visibility = Visibility.Collapsed;
        }
        #endregion // Details Panel

        #region Grid Focus Handling
        /// <summary>
        /// Disabling the grid saves its selection and current cell, and RestoreSelection puts them
        /// back at SystemIdle. Enabling it focuses the grid and then refocuses the saved cell, with
        /// each step posted at SystemIdle.
        /// </summary>
        void DataGridIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (dataGrid.IsEnabled)
            {
                Dispatcher.BeginInvoke(new Action(GridFocus), System.Windows.Threading.DispatcherPriority.SystemIdle);
                return;
            }

            SaveGridState();
            Dispatcher.BeginInvoke(new Action(RestoreSelection), System.Windows.Threading.DispatcherPriority.SystemIdle);
        }

        void GridFocus()
        {
            dataGrid.SetFocus();
            Dispatcher.BeginInvoke(new Action(RestoreGridState), System.Windows.Threading.DispatcherPriority.SystemIdle);
        }

        /// <summary>
        /// Refocuses the cell saved by SaveGridState and restarts editing if the list was editing.
        /// If the row has no container, it is only scrolled into view and no cell is focused on
        /// this call. A saved column with DisplayIndex -1 is matched by its Header object against
        /// the grid's columns and given that column's display index before the cell is looked up.
        /// </summary>
        void RestoreGridState()
        {
            // Nothing is restored without a saved column or when the saved index is outside the
            // current item range.
            if (_selectedColumn == null || _selectedIndex < 0 || _selectedIndex >= dataGrid.Items.Count)
                return;

            DependencyObject row;
            try
            {
                row = dataGrid.ItemContainerGenerator.ContainerFromIndex(_selectedIndex);
            }
            catch (Exception)
            {
                row = null;
            }

            if (row == null)
                dataGrid.ScrollIntoView(dataGrid.Items[_selectedIndex]);

            if (row != null)
            {
                // Find Item
                var presenter = (row.FindChild<DataGridCellsPresenter>());
                DataGridCell cell = null;
                try
                {
                    if (_selectedColumn.DisplayIndex == -1)
                    {
                        // Restore DisplayIndex
                        var header = _selectedColumn.Header;
                        foreach (DataGridColumn col in dataGrid.Columns)
                        {
                            if (col.Header != header) continue;
                            _selectedColumn.DisplayIndex = col.DisplayIndex;
                            break;
                        }
                    }

                    // Find Cell
                    if (_selectedColumn.DisplayIndex != -1)
                        cell = (DataGridCell) presenter.ItemContainerGenerator.ContainerFromIndex(_selectedColumn.DisplayIndex);
                }
                catch (Exception)
                {
                    // Any failure while locating the cell counts as no cell, which leads to
                    // scrolling the column into view instead.
                    cell = null;
                }

                // Cell not loaded scrol into position
                if (cell == null && _selectedColumn.DisplayIndex != -1)
                {
                    dataGrid.ScrollIntoView(row, dataGrid.Columns[_selectedColumn.DisplayIndex]);
                }

                // A focused cell makes the later BeginEdit apply to the restored position.
                if(cell != null) cell.SetFocus();
            }

            // Continue editing
            if (_isEditing) dataGrid.BeginEdit();
        }

        readonly List<object> _selectedItems;

        /// <summary>
        /// Adds the saved items back to the selection, refreshes _selectedIndex from the result and
        /// restores the saved current column and cell; the saved list is then emptied.
        /// </summary>
        void RestoreSelection()
        {
            foreach (var item in _selectedItems)
            {
                dataGrid.SelectedItems.Add(item);
            }
            _selectedIndex = dataGrid.SelectedIndex;
            _selectedItems.Clear();
            dataGrid.CurrentColumn = _selectedColumn;
            dataGrid.CurrentCell = _selectedCell;
        }

        /// <summary>
        /// The snapshot taken when the grid is disabled: the view model's IsListEditing flag, a
        /// copy of the selected items, the selected index, and the current column and cell.
        /// </summary>
        void SaveGridState()
        {
            _isEditing = MiscUtils.GetProperty<bool>(DataContext, "IsListEditing");
            _selectedItems.Clear();
            foreach (var item in dataGrid.SelectedItems)
            {
                _selectedItems.Add(item);
            }
            _selectedIndex = dataGrid.SelectedIndex;
            _selectedColumn = dataGrid.CurrentColumn;
            _selectedCell = dataGrid.CurrentCell;
        }

        /// <summary>
        /// Used both for the Index_ setting applied on load and for the grid-state snapshot.
        /// </summary>
        int _selectedIndex;
        DataGridColumn _selectedColumn;
        DataGridCellInfo _selectedCell;
        /// <summary>
        /// The last CanEdit value read from the view model; it stays false until CheckReadOnly
        /// reads it.
        /// </summary>
        bool _canEdit;
        /// <summary>
        /// _editing marks an edit that DataGridBeginningEdit allowed, until StopEditing runs;
        /// _isEditing is the IsListEditing value captured by SaveGridState.
        /// </summary>
        bool _editing;
        bool _isEditing;
        #endregion // Grid Focus Handling

        #region Variable Declaration

        bool _sizeChangedHandled;
        /// <summary>
        /// The width of layer1's column 0 last applied or saved; a value of 0 or less means none is
        /// known, so the pane's size is computed from the column widths.
        /// </summary>
        double _splitterPos;
        TextBox _editingTextBox;
        QBPOSShell.Presentation.View.LookupBox _editingLookupBox;
        MaxLengthComboBox _editingComboBox;
        CheckBox _editingCheckBox;
        private IDisposable _popupWidthSub;
        /// <summary>
        /// The width, in device-independent units, that the details side keeps while the pane is
        /// shown.
        /// </summary>
        private const double MinColumnWidth = 400;

        #endregion
    }
}
