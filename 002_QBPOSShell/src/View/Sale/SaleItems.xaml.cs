/*
 * Shows a sale's line items in a DataGrid whose columns are built in code each time a DataContext
 * arrives, with headers read from that DataContext as IFieldLabels. BeginningEdit and
 * CellEditEnding keep InEditMode current. Tab and Shift+Tab are taken from the grid and passed to
 * the parent through two events. The parent then moves focus back in with RequestFocusForGrid or
 * RequestFocusForGridInReverseOrder, which place the current cell at the first or last cell.
 * Selection changes scroll the newest selected item into view, and DatagridEndEdit commits a
 * pending row edit.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using QBPOSShell.Utils;
using QBPOSShell.ViewModel;
using System.Windows.Data;
using System.Windows.Input;
using Intuit.LORVIVIO.Common;

namespace QBPOSShell.View.Sale
{
	public partial class SaleItems : UserControl 
	{
        public event EventHandler OnChangeFocusOnTab;
        public event EventHandler OnChangeFocusOnShiftTab;

        /// <summary>
        /// True from BeginningEdit until CellEditEnding, which the grid raises whether the edit is
        /// committed or cancelled.
        /// </summary>
        public bool InEditMode { get; private set; }

		public SaleItems()
		{
			// Required to initialize variables
			InitializeComponent();
            DataContextChanged += new System.Windows.DependencyPropertyChangedEventHandler(SaleItems_DataContextChanged);
            ItemsGrid.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(ItemsGrid_SelectionChanged);
            ItemsGrid.PreviewKeyDown += ItemsGrid_PreviewKeyDown;
            ItemsGrid.BeginningEdit += (s, e) => InEditMode = true;
            ItemsGrid.CellEditEnding += (s, e) => InEditMode = false;
		}


        /// <summary>
        /// Columns are rebuilt on every non-null DataContext change, replacing any earlier set.
        /// </summary>
        void SaleItems_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // A null DataContext leaves the previous columns in place; any non-null DataContext
            // must implement IFieldLabels, or the header casts below throw.
            if (DataContext == null)
                return;

            // Without this, each later DataContext change would append a second set of eight
            // columns.
            ItemsGrid.Columns.Clear();

            // give room for check boxes / images
            // column[0] is an unbound image column
            // present for all OLIs
            DataGridColumn c = new DataGridTemplateColumn() { Width = 50 };
            ItemsGrid.Columns.Add(c);

            // If "ItemListStyle" is not found, TryFindResource gives null and the column keeps its
            // default element style.
            c = new DataGridTextColumn()
                    {
                        Header = ((IFieldLabels)DataContext).FieldLabel("ItemNum"),
                        Width = 90
                    };
            ((DataGridTextColumn)c).ElementStyle = (Style)ItemsGrid.TryFindResource("ItemListStyle");
            // OneWay makes this a display-only column; nothing typed here is written back to the
            // item.
            Binding binding = new Binding
            {
                Mode = BindingMode.OneWay,
                // This reads from a bound item displayed on a row.
                Path = new PropertyPath("ItemNo")
            };
            ((DataGridTextColumn)c).Binding = binding;

            ItemsGrid.Columns.Add(c);

            // The star width gives the description whatever width the fixed columns leave.
            c = new DataGridTemplateColumn()
            {
                Header = ((IFieldLabels)DataContext).FieldLabel("Desc1"),
                Width = new DataGridLength(1.0, DataGridLengthUnitType.Star)
            };
            ((DataGridTemplateColumn)c).CellTemplate = CellLayoutMaker.MakeTemplate("Name", "", false);
            ItemsGrid.Columns.Add(c);

            // Two labels share one header, so labels "A" and "B" give the header "A/B".
            c = new DataGridTemplateColumn()
            {
                Header = ((IFieldLabels)DataContext).FieldLabel("Attr") + "/" + ((IFieldLabels)DataContext).FieldLabel("Size"),
                Width = 100
            };
            ((DataGridTemplateColumn)c).CellTemplate = CellLayoutMaker.MakeDoubleTemplate("Attribute", "Size", "", "", false);
            ItemsGrid.Columns.Add(c);

            // The three numeric columns (price, quantity, extended price) pass true to
            // MakeTemplate and use the right-aligned header style; the text columns pass false.
            c = new DataGridTemplateColumn()
            {
                Header = ((IFieldLabels)DataContext).FieldLabel("InvcItemPrc"),
                HeaderStyle = (Style)TryFindResource("ColumnHeaderStyle_RightAligned"),
                Width = 80
            };
            ((DataGridTemplateColumn)c).CellTemplate = CellLayoutMaker.MakeTemplate("Price", "StringFormat={StaticResource FMT_Currency}", true);
            ItemsGrid.Columns.Add(c);

            c = new DataGridTemplateColumn()
            {
                Header = ((IFieldLabels)DataContext).FieldLabel("Qty"),
                HeaderStyle = (Style)TryFindResource("ColumnHeaderStyle_RightAligned"),
                Width = 90                
            };
            ((DataGridTemplateColumn)c).CellTemplate = CellLayoutMaker.MakeTemplate("Qty", "", true);
            ItemsGrid.Columns.Add(c);

            // "ExtPrcWidth" must resolve to a DataGridLength, because the unboxing cast throws on
            // a missing resource.
            c = new DataGridTemplateColumn()
            {
                Header = ((IFieldLabels)DataContext).FieldLabel("ExtPrc"),
                HeaderStyle = (Style)TryFindResource("ColumnHeaderStyle_RightAligned"),
                Width = (DataGridLength)(TryFindResource("ExtPrcWidth"))
            };
            ((DataGridTemplateColumn)c).CellTemplate = CellLayoutMaker.MakeTemplate("ExtPrice", "StringFormat={StaticResource FMT_Currency}", true);
            ItemsGrid.Columns.Add(c);

			// for tax code indicator
            c = new DataGridTemplateColumn()
            {
                Width = 40                
            };
            ((DataGridTemplateColumn)c).CellTemplate = CellLayoutMaker.MakeTemplate("TaxCode", "", false);
            ItemsGrid.Columns.Add(c);
        }

        void ItemsGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.AddedItems == null)
                return;
            // With several items added at once, only the last one in AddedItems is scrolled to.
            if (e.AddedItems.Count > 0)
            {
                ItemsGrid.ScrollIntoView(e.AddedItems[e.AddedItems.Count-1]);
            }
        }

        /// <summary>
        /// The grid is one Tab stop: Tab leaves it forward and Shift+Tab backward, and the parent
        /// says where focus goes.
        /// </summary>
        void ItemsGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Tab)
                return;
            // Only Shift alone counts as reverse, so Ctrl+Shift+Tab goes to OnChangeFocusOnTab.
            var handler = e.KeyboardDevice.Modifiers == ModifierKeys.Shift ? OnChangeFocusOnShiftTab : OnChangeFocusOnTab;
            // With no subscriber the key is left unhandled and the grid's own Tab navigation
            // between cells applies.
            if (handler == null)
                return;
            handler(this, null);
            // Marking the key handled stops the grid from also moving to the next cell.
            e.Handled = true;
        }

        public void RequestFocusForGrid()
        {
            FocusCell(0, 0);
        }

        public void RequestFocusForGridInReverseOrder()
        {
            // With 3 rows and 8 columns this targets cell (2, 7); with no rows the row index is -1
            // and only the grid gets focus.
            FocusCell(ItemsGrid.Items.Count - 1, ItemsGrid.Columns.Count - 1);
        }

        void FocusCell(int row, int column)
        {
            XamlHelper.SetFocus(ItemsGrid);
            // The check covers an empty grid, where there is no cell to make current.
            if (row >= 0 && column >= 0)
                ItemsGrid.CurrentCell = new DataGridCellInfo(ItemsGrid.Items[row], ItemsGrid.Columns[column]);
        }

        public void DatagridEndEdit()
        {
            // Commits the whole row and leaves edit mode, which also raises CellEditEnding and
            // clears InEditMode.
            ItemsGrid.CommitEdit(DataGridEditingUnit.Row, true);
        }
	}
}
