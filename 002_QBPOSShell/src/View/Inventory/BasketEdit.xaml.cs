/*
 * Builds and drives an editable grid of basket lines whose columns are created in code from the
 * bound object each time the DataContext changes. After loading, editing starts in the last column
 * of the first row, which is the quantity column. While a text cell is being edited, its TextBox
 * is tracked so that arrow keys can move editing to a neighbouring editable column or to the row
 * above or below. Enter reopens editing after the grid has processed the key. The tracked TextBox
 * is released whenever a cell or row edit ends.
 */
namespace QBPOSShell.View.Inventory
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Intuit.LORVIVIO.Common;
    using ViewModel.Basket;
    
    public partial class BasketEdit
    {
        /// <summary>
        /// The TextBox of the cell currently in edit mode, or null; it is set in
        /// DataGridPreparingCellForEdit and cleared by StopEditing.
        /// </summary>
        TextBox _editingTextBox;

        public BasketEdit() {
            InitializeComponent();
            this.DataContextChanged += this.BasketEditDataContextChanged;
            this.dataGrid.PreparingCellForEdit += this.DataGridPreparingCellForEdit;
            this.dataGrid.CellEditEnding += this.DataGridCellEditEnding;
            this.dataGrid.RowEditEnding += this.DataGridRowEditEnding;
            this.Loaded += this.BasketEditLoaded;
        }

        void BasketEditLoaded(object sender, RoutedEventArgs e) {
            // SystemIdle priority defers the call until pending layout and rendering work has run,
            // so the row and cell containers that SetFocusToGrid looks up can exist by then.
            this.Dispatcher.BeginInvoke(new Action(SetFocusToGrid), DispatcherPriority.SystemIdle);
        }

        /// <summary>
        /// Depth-first search: each child is tested, then its own subtree, before the next sibling
        /// is tried; the result is the first descendant of type T, or null when there is none.
        /// </summary>
        static T GetVisualChild<T>(Visual parent) where T : Visual {
            T child = default(T);
            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++) {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T ?? GetVisualChild<T>(v);
                if (child != null) {
                    break;
                }
            }
            return child;
        }

        void SetFocusToGrid() {
            XamlHelper.SetFocus(this.dataGrid);
            // With no rows there is nothing to select or edit, so only the grid itself keeps
            // focus.
            if (this.dataGrid.Items.Count <= 0) {
                return;
            }

            this.dataGrid.SelectedIndex = 0;
            // BasketEditDataContextChanged always adds Qty as the last column, so editing starts
            // on the quantity of the first row.
            this.dataGrid.CurrentColumn = this.dataGrid.Columns[this.dataGrid.Columns.Count - 1];
            var row = (DataGridRow)this.dataGrid.ItemContainerGenerator.ContainerFromIndex(this.dataGrid.SelectedIndex);
            var presenter = GetVisualChild<DataGridCellsPresenter>(row);
            // The cell is looked up through the row's cells presenter by display index; the lookup
            // gives null when that cell has not been generated yet.
            var cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(this.dataGrid.CurrentColumn.DisplayIndex);
            if (cell == null) {
                // Scrolling the cell into view lets the grid generate it, and then the lookup is
                // tried once more.
                this.dataGrid.ScrollIntoView(row, this.dataGrid.Columns[this.dataGrid.CurrentColumn.DisplayIndex]);
                cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(this.dataGrid.CurrentColumn.DisplayIndex);
            }
            if (cell != null) {
                XamlHelper.SetFocus(cell);
            }
            // BeginEdit acts on the current cell, which is the first row in the last column, even
            // when no cell container was found to focus.
            this.dataGrid.BeginEdit();
        }

        void DataGridRowEditEnding(object sender, DataGridRowEditEndingEventArgs e) {
            StopEditing();
        }

        /// <summary>
        /// Detaches the key handler from the tracked TextBox and forgets it; runs when either a
        /// cell edit or a row edit ends, so keys in a finished editor are no longer intercepted.
        /// </summary>
        void StopEditing() {
            if (_editingTextBox != null) {
                _editingTextBox.PreviewKeyDown -= this.EditingTextBoxPreviewKeyDown;
            }

            _editingTextBox = null;
        }

        void DataGridCellEditEnding(object sender, DataGridCellEditEndingEventArgs e) {
            StopEditing();
        }

        void DataGridPreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e) {
            // if this row is a keyitem, there will be no TextBox 
            if (!(e.EditingElement is TextBox)) {
                return;
            }

            // The editor is remembered for the key handler and for StopEditing, and it takes focus
            // so that typing goes straight into it.
            _editingTextBox = (TextBox)e.EditingElement;
            _editingTextBox.PreviewKeyDown += this.EditingTextBoxPreviewKeyDown;
            XamlHelper.SetFocus(_editingTextBox);
        }

        /// <summary>
        /// Keys this handler acts on get e.Handled so the TextBox does not also process them; any
        /// key it leaves unhandled keeps its normal behaviour.
        /// </summary>
        void EditingTextBoxPreviewKeyDown(object sender, KeyEventArgs e) {
            if (_editingTextBox == null || !e.IsDown) {
                return;
            }

            switch (e.Key) {
                case Key.Left:
                    // Moving happens only when the caret is at the start or the whole text is
                    // selected, and a column exists to the left; otherwise Left just moves the
                    // caret. Empty text always qualifies, since a selection length of 0 equals a
                    // text length of 0.
                    if ((_editingTextBox.CaretIndex != 0 &&
                         _editingTextBox.SelectionLength != _editingTextBox.Text.Length) ||
                        this.dataGrid.CurrentColumn.DisplayIndex <= 0) {
                        break;
                    }

                    // Walks left to the nearest editable column, e.g. from Qty at display index 5
                    // to an editable Money column at 4; if every column to the left is read-only,
                    // nothing changes and the key stays unhandled.
                    for (int i = this.dataGrid.CurrentColumn.DisplayIndex - 1; i >= 0; i--) {
                        if (!this.dataGrid.ColumnFromDisplayIndex(i).IsReadOnly) {
                            this.dataGrid.CurrentColumn = this.dataGrid.ColumnFromDisplayIndex(i);
                            e.Handled = true;
                            this.dataGrid.BeginEdit();
                            break;
                        }
                    }
                    break;
                case Key.Right:
                    // Mirror of Left: the caret must be at the end or the text fully selected, and
                    // a column must exist to the right.
                    if ((_editingTextBox.CaretIndex != _editingTextBox.Text.Length &&
                         _editingTextBox.SelectionLength != _editingTextBox.Text.Length) ||
                        this.dataGrid.CurrentColumn.DisplayIndex >= this.dataGrid.Columns.Count - 1) {
                        break;
                    }
                    // Walks right to the nearest editable column; from Qty, the last column, the
                    // check above already stops before this loop.
                    for (int i = this.dataGrid.CurrentColumn.DisplayIndex + 1; i < this.dataGrid.Columns.Count; i++) {
                        if (!this.dataGrid.ColumnFromDisplayIndex(i).IsReadOnly) {
                            this.dataGrid.CurrentColumn = this.dataGrid.ColumnFromDisplayIndex(i);
                            e.Handled = true;
                            this.dataGrid.BeginEdit();
                            break;
                        }
                    }
                    break;
                case Key.Up:
                    {
                        // SelectedIndex identifies the edited row; at the first row (0) or with no
                        // selection (-1), Up does nothing.
                        int idx = this.dataGrid.SelectedIndex;
                        if (idx <= 0) {
                            break;
                        }
                        // The container of the row being left is taken before the selection
                        // changes, because focus is moved away from it below.
                        var row = (DataGridRow)this.dataGrid.ItemContainerGenerator.ContainerFromIndex(idx);
                        object previousRow = this.dataGrid.Items[idx - 1];
                        // The current column is saved here and restored below so that editing
                        // continues in the same column of the newly selected row.
                        DataGridColumn c = this.dataGrid.CurrentColumn;

                        // re-select the new current element
                        this.dataGrid.SelectedItem = previousRow;
						// scroll to the newly selected element
                        this.dataGrid.ScrollIntoView(previousRow);
                        // move focus away to force leaving edit mode
                        row.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                        // restore original method to give old element its view and starting edit mode
                        this.dataGrid.CurrentColumn = c;
                        e.Handled = true;
                        // Opens the cell at the newly selected row in the saved column.
                        this.dataGrid.BeginEdit();
                        break;
                    }
                case Key.Down:
                    {
                        int idx = this.dataGrid.SelectedIndex;
                        // At the last row, Down does nothing.
                        if (idx >= this.dataGrid.Items.Count - 1) {
                            break;
                        }
                        // As with Up, the old row's container is captured before the selection
                        // moves to the next item.
                        var row = (DataGridRow)this.dataGrid.ItemContainerGenerator.ContainerFromIndex(idx);
                        object nextRow = this.dataGrid.Items[idx + 1];
                        DataGridColumn c = this.dataGrid.CurrentColumn;

                        //reselect the new current element
                        this.dataGrid.SelectedItem = nextRow;
                        // scroll to the newly selected element
                        this.dataGrid.ScrollIntoView(nextRow);
                        // move focus away to force leaving edit mode
                        row.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                        // get new element that has the focus  
                        row = (DataGridRow)this.dataGrid.ItemContainerGenerator.ContainerFromIndex(idx + 1);
                        // we give focus again to the new row to let the framework put it back in view mode
                        row.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                        // restore original method to give old element its view and starting edit mode
                        this.dataGrid.CurrentColumn = c;
                        e.Handled = true;
                        this.dataGrid.BeginEdit();
                        break;
                    }
                case Key.Return:
                    // The key is not marked handled, so the grid's own Enter handling runs first;
                    // BeginEdit is queued at ContextIdle so it reopens editing on whichever cell
                    // is current after that.
                    this.Dispatcher.BeginInvoke(new Action(BeginEdit), DispatcherPriority.ContextIdle);
                    break;
            }
        }

        /// <summary>
        /// A parameterless wrapper so the grid's BeginEdit can be queued as an Action.
        /// </summary>
        void BeginEdit() {
            this.dataGrid.BeginEdit();
        }

        /// <summary>
        /// Creates a text column bound to the given property path and appends it to the grid. Auto
        /// width sizes the column to its content, and star width gives it a share of the remaining
        /// space. The PropertyChanged trigger pushes every keystroke to the source instead of
        /// waiting for focus loss.
        /// </summary>
        DataGridTextColumn MakeColumn(string name, bool isAutoWidth, string header, Style style,
                                      Style editStyle, bool isReadOnly) {
            var column = new DataGridTextColumn {
                Width = isAutoWidth ? new DataGridLength(1, DataGridLengthUnitType.Auto)
                                    : new DataGridLength(1, DataGridLengthUnitType.Star),
                Header = header,
                IsReadOnly = isReadOnly,
                ElementStyle = style,
                Binding = new Binding {
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    Path = new PropertyPath(name)
                }
            };

            // Without an edit style the column keeps the grid's default TextBox editing style.
            if (editStyle != null) {
                column.EditingElementStyle = editStyle;
            }
            // Columns are appended, so the order of MakeColumn calls sets the display order.
            this.dataGrid.Columns.Add(column);
            return column;
        }

        /// <summary>
        /// Rebuilds every column for each new DataContext. The bound object must expose public
        /// Headers, IsMoneyVisible, IsMoneyReadOnly and MoneyTitle properties, which are read by
        /// reflection; if one is missing, GetProperty returns null and the GetValue call throws.
        /// </summary>
        void BasketEditDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if (this.DataContext == null) {
                return;
            }
            this.dataGrid.Columns.Clear();

            var headers = (Headers)this.DataContext.GetType().GetProperty("Headers").GetValue(this.DataContext, null);

            // Styles built in code are sealed, which makes them read-only before several columns
            // share them.
            var leftRightValueTextBoxStyle = new Style(typeof(TextBox));
            leftRightValueTextBoxStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(2, 0, 0, 0)));
            leftRightValueTextBoxStyle.Setters.Add(new Setter(TextBox.TextAlignmentProperty, TextAlignment.Right));
            leftRightValueTextBoxStyle.Seal();

            var leftRightValueTextBlockStyle = new Style(typeof(TextBlock));
            leftRightValueTextBlockStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(2, 2, 4, 0)));
            leftRightValueTextBlockStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
            leftRightValueTextBlockStyle.Setters.Add(new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));
            leftRightValueTextBlockStyle.Seal();

            var centeredValueTextBlockStyle = new Style(typeof(TextBlock));
            centeredValueTextBlockStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(2, 2, 4, 0)));
            centeredValueTextBlockStyle.Setters.Add(new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));
            centeredValueTextBlockStyle.Seal();

            // The four item columns are read-only and bind to paths under Data; only Desc1 uses
            // star width, so it takes the remaining space.
            MakeColumn("Data.ItemNum", true, headers["ItemNum"], leftRightValueTextBlockStyle, null, true);
            MakeColumn("Data.Desc1", false, headers["Desc1"], centeredValueTextBlockStyle, null, true);
            MakeColumn("Data.Attr", true, headers["Attr"], centeredValueTextBlockStyle, null, true);
            MakeColumn("Data.Size", true, headers["Size"], centeredValueTextBlockStyle, null, true);

            // if master flag contains money, show it
            if ((bool)this.DataContext.GetType().GetProperty("IsMoneyVisible").GetValue(this.DataContext, null)) {
                // Money is editable only when IsMoneyReadOnly is false, and only then does it get
                // the borderless cell style also used by Qty.
                bool isReadOnly = (bool)this.DataContext.GetType().GetProperty("IsMoneyReadOnly").GetValue(this.DataContext, null);
                var column = MakeColumn("Money", true, (string)this.DataContext.GetType().GetProperty("MoneyTitle").GetValue(this.DataContext, null), leftRightValueTextBlockStyle, leftRightValueTextBoxStyle, isReadOnly);
                // "N" formats the value as a number with group separators, e.g. 1234.5 shows as
                // 1,234.50 under en-US.
                column.Binding.StringFormat = "N";
                if (!isReadOnly) {
                    column.CellStyle = (Style)this.TryFindResource("DataGridCellStyleNoBorder");
                }
            }

            // Qty is always added last and is always editable, which SetFocusToGrid and the
            // Right-key boundary check rely on; its header is a fixed string rather than a value
            // taken from Headers.
            MakeColumn("Qty", true, "Doc. Qty", leftRightValueTextBlockStyle, leftRightValueTextBoxStyle, false).CellStyle = (Style)this.TryFindResource("DataGridCellStyleNoBorder");
        }

    }
}
