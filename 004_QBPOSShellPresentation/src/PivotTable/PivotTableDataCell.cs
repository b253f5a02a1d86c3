/*
 * Shows one number of the pivot matrix and reports edits of it back to the table. SetDataSource
 * pulls the number from the Matrix. A binding that writes to its source raises SourceUpdated, and
 * the handler sends the new Value with the cell's two header nodes through the
 * PivotTable.CellModified command. IsReadOnly is coerced from the visual parent, so a read-only
 * table forces its cells read-only whatever they were set to.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using QBPOSShell.Presentation.PivotTable.MatrixData;

namespace QBPOSShell.Presentation.PivotTable
{
    /// <summary>
    /// Value cell of the pivot table: a data cell or a total. An edit of the value executes
    /// PivotTable.CellModified; the cell stays read-only while the table is.
    /// </summary>
    public class PivotTableDataCell : Control
    {
        /// <summary>
        /// Defaults to true, so a cell is editable only when something sets it to false and its
        /// table allows it.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(PivotTableDataCell),
                new FrameworkPropertyMetadata(true, null, CoerceIsReadOnly));

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(PivotTableDataCell),
                new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double?), typeof(PivotTableDataCell),
                new FrameworkPropertyMetadata(null));

        static PivotTableDataCell()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PivotTableDataCell), new FrameworkPropertyMetadata(typeof(PivotTableDataCell)));
        }

        public PivotTableDataCell()
        {
            // SourceUpdated arrives only from bindings with NotifyOnSourceUpdated set, and it also
            // bubbles up from elements inside the cell's template.
            AddHandler(Binding.SourceUpdatedEvent, new System.EventHandler<DataTransferEventArgs>(OnValueUpdated));
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public PivotTableDataArea Area { get; set; }

        public AxisNode AxisX { get; set; }

        public AxisNode AxisY { get; set; }

        /// <summary>
        /// x and y are matrix indexes; Matrix.AllDimValuesIndex on one of them asks for a total.
        /// </summary>
        public void SetDataSource(Matrix matrix, ushort x, ushort y)
        {
            Value = matrix.GetValue(x, y);
        }

        private static object CoerceIsReadOnly(DependencyObject d, object value)
        {
            // Example: the parent table is read-only and the cell is set to false, so the coercion
            // returns true. With no PivotTable as the direct visual parent, or with a writable
            // one, the set value stands. Coercion runs when the value is set or when CoerceValue
            // is called, not by itself when the table changes.
            var table = System.Windows.Media.VisualTreeHelper.GetParent(d) as PivotTable;
            return table != null && table.IsReadOnly ? true : value;
        }

        private void OnValueUpdated(object sender, DataTransferEventArgs e)
        {
            PivotTable.CellModified.Execute(new DataCellModifiedInfo { AxisX = AxisX, AxisY = AxisY, NewValue = Value }, this);
        }
    }

    public class PivotTableFillerCell : Control
    {
        public PivotTableArea Area { get; set; }
    }

    public class DataCellModifiedInfo
    {
        public AxisNode AxisX { get; set; }

        public AxisNode AxisY { get; set; }

        public double? NewValue { get; set; }
    }
}
