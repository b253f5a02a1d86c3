/*
 * Shows a two-axis pivot grid as a virtualizing WPF panel. The items of ItemsSource are grouped
 * into a MatrixData.Matrix by the properties named in AxisXSource and AxisYSource, and cell values
 * are computed from the property named by FactSource. Property and collection changes only drop
 * the matrix or set flags and invalidate measure. MeasureOverride then rebuilds the matrix through
 * BuildMatrix, picks the scroll offsets, and creates or rebinds one child per visible grid
 * position, and ArrangeOverride sizes the children evenly. Line, page, pixel and target-index
 * scrolling are also recorded in fields and resolved at the next measure. Selection is kept as
 * axis positions so it survives cell recycling; the selected cell's items are published through
 * SelItems, and Ctrl or Shift multi-selection is broadcast through Messenger.
 */
namespace QBPOSShell.Presentation.PivotTable {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using Intuit.LORVIVIO.Common;
    using Presentation.Interactivity;
    using Messenger = Intuit.LORVIVIO.Common.Messenger;
    using MatrixData;

    /// <summary>
    /// Children live in InternalChildren in row-major order, with child (r, c) at index r *
    /// _availableX + c. Row 0 and column 0 hold the axis header nodes, and the last row and last
    /// column hold totals. The four corners hold filler cells. Every other position holds a data
    /// cell, or a filler where there is no data to show.
    /// </summary>
    public class PivotTable : VirtualizingPanel, System.Windows.Controls.Primitives.IScrollInfo
    {
        #region dependency properties

        /// <summary>
        /// Output value written by ArrangeOverride: the pitch of one grid cell including one
        /// grid-line thickness. The layout code doesn't read it back, so setting it from outside
        /// changes nothing.
        /// </summary>
        public double CellWidth
        {
            get {return (double) GetValue(CellWidthProperty);}
            set {SetValue(CellWidthProperty, value);}
        }

        /// <summary>
        /// Output value written by ArrangeOverride, the row counterpart of CellWidth.
        /// </summary>
        public double CellHeight
        {
            get { return (double)GetValue(CellHeightProperty); }
            set { SetValue(CellHeightProperty, value); }
        }

        /// <summary>
        /// Holds the matrix items of the cell chosen by a plain selection. A single non-enumerable
        /// item assigned from outside selects the cell that contains it.
        /// </summary>
        public object SelItems
        {
            get {return GetValue(SelItemsProperty);}
            set {SetValue(SelItemsProperty, value);}
        }

        /// <summary>
        /// Forwards to the virtual instance method so derived panels can change the reaction.
        /// </summary>
        static void OnSelItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PivotTable)d).OnSelItemsChanged(e);
        }

        /// <summary>
        /// Only a single, non-null, non-enumerable item assigned while no modifier key is held
        /// moves the selection.
        /// </summary>
        protected virtual void OnSelItemsChanged(DependencyPropertyChangedEventArgs e)
        {
            // Without a matrix there is nothing to map the value onto, so any current selection is
            // dropped.
            if (_matrix == null)
            {
                RemoveCellSelection();
                return;
            }
            if (e.NewValue == null)
            {
                return;
            }
            // Values the control assigns itself come from Matrix.GetItems, which are enumerable
            // (UpdateExtendedSelection casts them with Cast<object>). So they stop here instead of
            // reselecting the cell they came from.
            if (e.NewValue is IEnumerable)
            {
                return;
            }
            // With any modifier held, an assigned item doesn't move the selection, so a
            // multi-selection built by Ctrl or Shift is kept.
            if (Keyboard.Modifiers != ModifierKeys.None)
            {
                return;
            }
            MatrixKey key;
            // TryGetObjectKey finds the item's matrix position, and SetSelectedCell(MatrixKey)
            // turns it into axis positions. An item not in the matrix changes nothing.
            if (_matrix.TryGetObjectKey(e.NewValue, out key))
            {
                SetSelectedCell(key);
            }
        }
        public IEnumerable ItemsSource
        {
            get {return (IEnumerable)GetValue(ItemsSourceProperty);}
            set {SetValue(ItemsSourceProperty, value);}
        }

        static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PivotTable)d).OnItemsSourceChanged(e);
        }

        /// <summary>
        /// Moves the CollectionChanged subscription from the old collection to the new one, so only
        /// the current source can invalidate the matrix. The matrix is only dropped here;
        /// BuildMatrix runs at the next measure.
        /// </summary>
        protected virtual void OnItemsSourceChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null)
            {
                var col = e.OldValue as System.Collections.Specialized.INotifyCollectionChanged;
                if (col != null)
                {
                    col.CollectionChanged -= CollectionChanged;
                }
            }
            if (e.NewValue != null)
            {
                var col = e.NewValue as System.Collections.Specialized.INotifyCollectionChanged;
                if (col != null)
                {
                    col.CollectionChanged += CollectionChanged;
                }
            }
            // Setting _matrixChanged makes that measure recreate every child instead of only
            // rebinding them.
            this._matrix = null;
            this._matrixChanged = true;
            InvalidateMeasure();
        }

        /// <summary>
        /// Returns the value unchanged, so no coercion is applied.
        /// </summary>
        static object CoerceItemsSourceValue(DependencyObject d, object value)
        {
            return value;
        }

        /// <summary>
        /// Any change to the item set drops the whole matrix, and the next measure rebuilds it from
        /// scratch; there is no incremental update. Move and any other action leave the matrix as
        /// it is.
        /// </summary>
        void CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // With no matrix there is nothing to invalidate, and the next measure builds one if
            // ItemsSource is set.
            if (_matrix == null)
            {
                return;
            }
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    this._matrix = null;
                    _matrixChanged = true;
                    InvalidateMeasure();
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Pools of cell controls reused across rebuilds: RecycleUI puts cells back and
        /// MeasureOverride takes them out. They are created in OnInitialized, and MeasureOverride
        /// uses them, so the panel must be initialized before it is measured.
        /// </summary>
        private ContentRecycler<PivotTableDataCell> _pivotDataCellRecycler;
        private ContentRecycler<PivotTableFillerCell> _pivotFillerCellRecycler;

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            _pivotDataCellRecycler = new ContentRecycler<PivotTableDataCell>();
            _pivotFillerCellRecycler = new ContentRecycler<PivotTableFillerCell>();
        }

        /// <summary>
        /// The cell chosen by a plain click or a keyboard selection. For a Shift selection it stays
        /// as the anchor of the range.
        /// </summary>
        private PivotTableDataCell _selectedCell;

        /// <summary>
        /// Axis positions of the current cell: indices into AxisX and AxisY, equal to the nodes'
        /// VisualIndex. -1 means no cell. MeasureOverride reselects whichever rebound data cell has
        /// these positions.
        /// </summary>
        internal int SelectedX = -1;
        internal int SelectedY = -1;

        #region Properties
        /// <summary>
        /// Brushes for the top and left edge strips drawn by OnRender. These are plain properties,
        /// so changing them doesn't re-render the panel by itself.
        /// </summary>
        public Brush HorizontalGridLinesBrush { get; set; }
        public Brush VerticalGridLinesBrush { get; set; }
        /// <summary>
        /// Width of those strips and of the gap ArrangeOverride leaves between cells.
        /// </summary>
        public double GridLineThickness { get; set; }
        /// <summary>
        /// Preferred cell size in pixels. MeasureOverride derives the number of columns and rows
        /// from these values and never makes a cell larger than them.
        /// </summary>
        private double _widthHint = 120;
        private double _heightHint = 30;

        /// <summary>
        /// Starts with empty axes and no visible grid lines: transparent brushes and zero
        /// thickness.
        /// </summary>
        public PivotTable()
        {
            AxisX = new List<AxisNode>();
            AxisY = new List<AxisNode>();
            this._widthHint = 120;
            this._heightHint = 30;
            this.HorizontalGridLinesBrush = Brushes.Transparent;
            this.VerticalGridLinesBrush = Brushes.Transparent;
            GridLineThickness = 0.0;
        }

        /// <summary>
        /// Clicks whose source isn't a data cell go to the base handler.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            var cell = e.Source as PivotTableDataCell;
            if (cell == null)
            {
                base.OnMouseLeftButtonDown(e);
                return;
            }
            // Totals cells have an Area other than Data. Clicks on them are dropped without being
            // marked handled.
            if (cell.Area != PivotTableDataArea.Data)
            {
                return;
            }
            // A click on the cell that is already current and selected changes nothing. Any other
            // click goes through SetSelectedCell, which applies Ctrl, Shift or plain selection.
            if (!cell.IsSelected || cell != _selectedCell)
            {
                SetSelectedCell(cell);
            }
            e.Handled = true;
        }

        #endregion

        /// <summary>
        /// Setting goes through the same modifier-aware path as a click, so the keys held at that
        /// moment decide the outcome.
        /// </summary>
        internal PivotTableDataCell SelectedCell
        {
            get { return _selectedCell; }
            set { SetSelectedCell(value); }
        }

        /// <summary>
        /// Checks whether the axis positions are inside the visible data area and, if not, queues a
        /// scroll that brings them in at the next measure. The visible data area is _availableX - 2
        /// columns wide, because the header column and the totals column hold no data. A negative
        /// index means that axis needs no scrolling. Returns true when the cell is already visible
        /// and false when a measure was queued.
        /// </summary>
        internal bool ScrollToView(int indexX, int indexY)
        {
            int x = indexX - offsetX;
            int y = indexY - offsetY;
            int visibleX = this._availableX - 2;
            int visibleY = this._availableY - 2;
            bool xVisible = indexX < 0 || (x >= 0 && x < visibleX);
            bool yVisible = indexY < 0 || (y >= 0 && y < visibleY);
            if (xVisible && yVisible)
            {
                return true;
            }
            if (!xVisible)
            {
                if (indexX < offsetX)
                {
                    // A position before the window becomes the first visible one.
                    this._scrollToX = indexX;
                }
                else
                {
                    // A position after the window becomes the last visible one. With offsetX 0,
                    // five visible columns and indexX 7, _scrollToX is 7 - 5 + 1 = 3, so columns 3
                    // to 7 show.
                    this._scrollToX = indexX - visibleX + 1;
                }
            }
            if (!yVisible)
            {
                if (indexY < offsetY)
                {
                    this._scrollToY = indexY;
                }
                else
                {
                    this._scrollToY = indexY - visibleY + 1;
                }
            }
            this.InvalidateMeasure();
            return false;
        }

        /// <summary>
        /// Selects by axis position. Returns true when the call is finished at once: no matrix (the
        /// selection is cleared), an index out of range, the position already selected, or a
        /// visible cell selected directly. Returns false when the cell had to be scrolled into
        /// view; MeasureOverride then completes the selection.
        /// </summary>
        internal bool SetSelectedCell(int indexX, int indexY)
        {
            if (this._matrix == null)
            {
                RemoveCellSelection();
                return true;
            }
            if (indexX < 0 || indexX >= AxisX.Count)
            {
                return true;
            }
            if (indexY < 0 || indexY >= AxisY.Count)
            {
                return true;
            }
            // Comparing with SelectedX and SelectedY makes a repeated request for the same
            // position cost nothing.
            if (indexX == this.SelectedX && indexY == this.SelectedY)
            {
                return true;
            }
            int x = indexX - offsetX;
            int y = indexY - offsetY;
            int visibleX = this._availableX - 2;
            int visibleY = this._availableY - 2;
            bool xVisible = x >= 0 && x < visibleX;
            bool yVisible = y >= 0 && y < visibleY;
            if (xVisible && yVisible)
            {
                // A visible position maps to child (y + 1, x + 1), skipping the header row and
                // column. With _availableX 7, x 2 and y 1, the child index is 2 * 7 + 3 = 17.
                int idx = ((y + 1)*this._availableX + x + 1);
                // Index 0 is the top-left corner filler, so it is excluded. A filler at the
                // position, as in an aggregation row or column, isn't selected.
                if (idx > 0 && idx < this.InternalChildren.Count)
                {
                    var cell = this.InternalChildren[idx] as PivotTableDataCell;
                    if (cell != null)
                    {
                        SetSelectedCell(cell);
                    }
                }

                return true;
            }
            if (!xVisible)
            {
                // As in ScrollToView, a cell before the offset becomes the first visible one and a
                // cell after it the last, so moving one column past the edge scrolls one column.
                // The lower bound is clamped here, the upper one by AdjustOffset in MeasureOverride.
                this._scrollToX = indexX < this.offsetX ? indexX : indexX - visibleX + 1;
                if (this._scrollToX < 0)
                {
                    this._scrollToX = 0;
                }
            }
            if (!yVisible)
            {
                this._scrollToY = indexY < this.offsetY ? indexY : indexY - visibleY + 1;
                if (this._scrollToY < 0)
                {
                    this._scrollToY = 0;
                }
            }
            // The positions are recorded before the cell exists. The rebuild in MeasureOverride
            // finds the data cell with these VisualIndex values and selects it, while SelItems is
            // published at once from the nodes' MatrixIndex values.
            this.SelectedX = indexX;
            this.SelectedY = indexY;
            this.UpdateSelectedItems(new MatrixKey() { IndexX = this.AxisX[indexX].MatrixIndex, IndexY = this.AxisY[indexY].MatrixIndex });
            this.InvalidateMeasure();
            return false;
        }

        /// <summary>
        /// Publishes the items at one matrix key through SelItems. The key holds matrix indices
        /// (AxisNode.MatrixIndex), not axis positions.
        /// </summary>
        void UpdateSelectedItems(MatrixKey key)
        {
            if (this._matrix == null)
            {
                return;
            }
            SelItems = this._matrix.GetItems(key.IndexX, key.IndexY);
        }

        /// <summary>
        /// Collects the items of every selected data cell among the current children and broadcasts
        /// them in one StyleMultiSelectMessage. Only realized children are looked at. A cell whose
        /// matrix entry has no items adds nothing. ToList runs the query before sending, so
        /// receivers get a fixed list.
        /// </summary>
        void UpdateExtendedSelection()
        {
            if (this._matrix == null)
            {
                return;
            }
            var sel = InternalChildren.OfType<PivotTableDataCell>().Where(x => x.IsSelected).SelectMany(x =>
            {
                var items = this._matrix.GetItems(x.AxisX.MatrixIndex, x.AxisY.MatrixIndex);
                if (items == null)
                {
                    return Enumerable.Empty<object>();
                }
                return items.Cast<object>();
            });
            Messenger.SendMessage(new StyleMultiSelectMessage(sel.ToList()));
        }

        /// <summary>
        /// Applies a selection according to the modifier keys held now. Ctrl toggles one cell and
        /// Shift selects a rectangle from the anchor; both only broadcast through
        /// UpdateExtendedSelection and leave SelItems unchanged. A plain selection makes the cell
        /// the only selected one and publishes its items.
        /// </summary>
        void SetSelectedCell(PivotTableDataCell cell)
        {
            if (this._matrix == null)
            {
                RemoveCellSelection();
                return;
            }
            if (cell == null)
            {
                RemoveCellSelection();
                return;
            }
            // Totals cells can't be selected.
            if (cell.Area != PivotTableDataArea.Data)
            {
                return;
            }

            switch (Keyboard.Modifiers)
            {
                // Ctrl leaves _selectedCell, SelectedX and SelectedY unchanged, so the anchor for
                // a later Shift selection stays where it was.
                case ModifierKeys.Control:
                    cell.IsSelected = !cell.IsSelected;
                    UpdateExtendedSelection();
                    break;
                case ModifierKeys.Shift:
                    // Shift without an anchor does nothing.
                    if (_selectedCell == null)
                    {
                        break;
                    }
                    // The anchor and target VisualIndex values on each axis go through
                    // MiscUtils.Normalize. Each realized data cell with both axes set is then
                    // selected exactly when MiscUtils.Between places both of its positions inside
                    // those ranges, and every other such cell is deselected.
                    var xRange = MiscUtils.Normalize(_selectedCell.AxisX.VisualIndex, cell.AxisX.VisualIndex);
                    var yRange = MiscUtils.Normalize(_selectedCell.AxisY.VisualIndex, cell.AxisY.VisualIndex);
                    this.InternalChildren.OfType<PivotTableDataCell>()
                        .Where(x => x.AxisX != null && x.AxisY != null)
                        .ForEach(x => x.IsSelected = MiscUtils.Between(x.AxisX.VisualIndex, xRange) && MiscUtils.Between(x.AxisY.VisualIndex, yRange));
                    UpdateExtendedSelection();
                    // The current position moves to the target while _selectedCell stays the
                    // anchor, so further Shift clicks extend from the same cell.
                    this.SelectedX = cell.AxisX.VisualIndex;
                    this.SelectedY = cell.AxisY.VisualIndex;
                    break;
                default:
                    if (_selectedCell != null)
                    {
                        // Keyboard focus inside the old cell but not on the cell itself means an
                        // element within it has focus. If that element is a TextBox, its Text
                        // binding is pushed to the source so the typed value is committed before
                        // the cell is deselected.
                        var focused = _selectedCell.IsKeyboardFocusWithin;
                        if (focused && !_selectedCell.IsKeyboardFocused)
                        {
                            var editControl = Keyboard.FocusedElement as TextBox;
                            if (editControl != null)
                            {
                                var b = editControl.GetBindingExpression(TextBox.TextProperty);
                                if (b != null)
                                {
                                    b.UpdateSource();
                                }
                            }
                        }
                        // Clears every selected realized cell, which also drops any Ctrl or Shift
                        // selection.
                        this.InternalChildren.OfType<PivotTableDataCell>()
                            .Where(x => x.IsSelected)
                            .ForEach(x => x.IsSelected = false);
                    }
                    _selectedCell = cell;
                    this.SelectedX = cell.AxisX.VisualIndex;
                    this.SelectedY = cell.AxisY.VisualIndex;
                    _selectedCell.IsSelected = true;
                    // SelItems gets the items of the new cell's matrix entry.
                    UpdateSelectedItems(new MatrixKey() {IndexX = cell.AxisX.MatrixIndex, IndexY = cell.AxisY.MatrixIndex});
                    break;
            }
        }

        /// <summary>
        /// Maps matrix indices to axis positions by a linear search over each axis, taking the
        /// first node whose MatrixIndex matches. If either axis has no such node, nothing is
        /// selected.
        /// </summary>
        void SetSelectedCell(MatrixKey key)
        {
            int indexX = -1;
            int indexY = -1;
            for (int i = 0; i < AxisX.Count; i++)
            {
                if (key.IndexX == AxisX[i].MatrixIndex)
                {
                    indexX = i;
                    break;
                }
            }
            for (int i = 0; i < AxisY.Count; i++)
            {
                if (key.IndexY == AxisY[i].MatrixIndex)
                {
                    indexY = i;
                    break;
                }
            }
            if (indexX < 0 || indexY < 0)
            {
                return;
            }
            SetSelectedCell(indexX, indexY);
        }

        /// <summary>
        /// Deselects the current cell. If focus is inside it on a child element, focus moves back
        /// to the cell first. SelectedX and SelectedY are reset only when no cell object is held;
        /// when one is, they keep their values.
        /// </summary>
        void RemoveCellSelection()
        {
            if (_selectedCell != null)
            {
                if (_selectedCell.IsKeyboardFocusWithin && !_selectedCell.IsKeyboardFocused)
                {
                    _selectedCell.Focus();
                }
                _selectedCell.IsSelected = false;
                _selectedCell = null;
                return;
            }
            this.SelectedX = -1;
            this.SelectedY = -1;
        }

        #region Attached properties

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource",
            typeof(IEnumerable),
            typeof(PivotTable),
            new FrameworkPropertyMetadata(null, OnItemsSourceChanged, CoerceItemsSourceValue));

        /// <summary>
        /// Typed as object: the control writes item collections into it, and callers may write a
        /// single item to select the cell that contains it.
        /// </summary>
        public static readonly DependencyProperty SelItemsProperty = DependencyProperty.Register(
            "SelItems",
            typeof (object),
            typeof (PivotTable),
            new FrameworkPropertyMetadata(null, OnSelItemsChanged));

        /// <summary>
        /// CellWidth and CellHeight read 0 until the first arrange.
        /// </summary>
        public static readonly DependencyProperty CellWidthProperty = DependencyProperty.Register(
            "CellWidth",
            typeof (double),
            typeof (PivotTable),
            new FrameworkPropertyMetadata(0.0));

        public static readonly DependencyProperty CellHeightProperty = DependencyProperty.Register(
            "CellHeight",
            typeof(double),
            typeof(PivotTable),
            new FrameworkPropertyMetadata(0.0));

        /// <summary>
        /// Defaults to true.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof (bool), typeof (PivotTable),
                new FrameworkPropertyMetadata(true, OnIsReadOnlyChanged, CoerceIsReadOnlyValue));

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        static void OnIsReadOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PivotTable)d).OnIsReadOnlyChanged(e);
        }

        /// <summary>
        /// Each realized data cell re-evaluates its own coerced IsReadOnly value. Cells waiting in
        /// the recycler pools aren't children and aren't touched.
        /// </summary>
        protected virtual void OnIsReadOnlyChanged(DependencyPropertyChangedEventArgs e)
        {
            foreach (var ch in InternalChildren)
            {
                if (ch is PivotTableDataCell)
                {
                    var el = ch as PivotTableDataCell;
                    el.CoerceValue(PivotTableDataCell.IsReadOnlyProperty);
                }
            }
        }

        static object CoerceIsReadOnlyValue(DependencyObject d, object value)
        {
            return value;
        }

        public static readonly DependencyProperty FactSourceProperty =
            DependencyProperty.Register("FactSource", typeof(string), typeof(PivotTable),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.None,
                    OnFactSourceChanged));

        static void OnFactSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PivotTable)d).OnFactSourceChanged(e);
        }

        /// <summary>
        /// Swaps the fact property on the existing matrix and recalculates without rebuilding it.
        /// _matrixDataChanged makes the next measure rebind every cell even if the offsets and size
        /// are unchanged. Without a matrix, BuildMatrix reads the new name later.
        /// </summary>
        protected virtual void OnFactSourceChanged(DependencyPropertyChangedEventArgs e)
        {
            if (_matrix != null)
            {
                _factProp = this._properties[FactSource];
                this._matrix.CalculateFacts(this._factProp);
                this._matrixDataChanged = true;
                InvalidateMeasure();
            }
        }

        public string FactSource
        {
            get { return (string)GetValue(FactSourceProperty); }
            set { SetValue(FactSourceProperty, value); }
        }

        public static readonly DependencyProperty AxisXConfigProperty =
           DependencyProperty.Register("AxisXConfig", typeof(IEnumerable<AxisNodeConfig>), typeof(PivotTable),
               new FrameworkPropertyMetadata(null, OnAxisXConfigChanged));

        static void OnAxisXConfigChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PivotTable)d).OnAxisXConfigChanged(e);
        }

        /// <summary>
        /// Dropping the matrix is enough: the next measure calls BuildMatrix, which reads the new
        /// configuration and sets _matrixChanged so the children are recreated.
        /// </summary>
        protected virtual void OnAxisXConfigChanged(DependencyPropertyChangedEventArgs e)
        {
            this._matrix = null;
            InvalidateMeasure();
        }

        public IEnumerable<AxisNodeConfig> AxisXConfig
        {
            get { return (IEnumerable<AxisNodeConfig>)GetValue(AxisXConfigProperty); }
            set { SetValue(AxisXConfigProperty, value); }
        }

        public static readonly DependencyProperty AxisYConfigProperty =
           DependencyProperty.Register("AxisYConfig", typeof(IEnumerable<AxisNodeConfig>), typeof(PivotTable),
               new FrameworkPropertyMetadata(null, OnAxisYConfigChanged));

        static void OnAxisYConfigChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PivotTable)d).OnAxisYConfigChanged(e);
        }

        /// <summary>
        /// Same handling as the X configuration.
        /// </summary>
        protected virtual void OnAxisYConfigChanged(DependencyPropertyChangedEventArgs e)
        {
            this._matrix = null;
            InvalidateMeasure();
        }

        public IEnumerable<AxisNodeConfig> AxisYConfig
        {
            get { return (IEnumerable<AxisNodeConfig>)GetValue(AxisYConfigProperty); }
            set { SetValue(AxisYConfigProperty, value); }
        }


        /// <summary>
        /// Only stored. The new hint applies at the next measure, which this setter doesn't
        /// request.
        /// </summary>
        public double WidthHint
        {
            get { return this._widthHint; }
            set { this._widthHint = value; }
        }

        public double HeightHint
        {
            get { return this._heightHint; }
            set { this._heightHint = value; }
        }

        /// <summary>
        /// Name of the property whose value places an item on the X axis. Only BuildMatrix reads
        /// it, so a change has no effect until something else drops the matrix, such as a new
        /// ItemsSource.
        /// </summary>
        public string AxisXSource
        {
            get
            {
                return this._axisXsource;
            }
            set
            {
                this._axisXsource = value;
            }
        }

        public string AxisYSource
        {
            get
            {
                return this._axisYsource;
            }
            set
            {
                this._axisYsource = value;
            }
        }

        private string _axisXsource;
        private string _axisYsource;

        private bool _autogenerate = true;

        /// <summary>
        /// When true, BuildMatrix also creates axis dimensions from the values found in the source,
        /// besides the configured ones.
        /// </summary>
        public bool AutoDimensions
        {
            get { return this._autogenerate; }
            set { this._autogenerate = value; }
        }

        #endregion

        #region Protected
        /// <summary>
        /// Matrix indices with a fixed role here. TotalsMatrixIndex is passed to SetDataSource in
        /// place of an axis index to bind a totals cell. OtherMatrixIndex is the index of the Other
        /// node, which is added to an axis when the matrix has keys for it.
        /// </summary>
        private const ushort TotalsMatrixIndex = 32768;
        private const ushort OtherMatrixIndex = 32770;

        /// <summary>
        /// _matrixDataChanged means facts were recalculated and cells need rebinding.
        /// _matrixChanged means the child grid must be recreated, for a new matrix or a new grid
        /// size. MeasureOverride clears both.
        /// </summary>
        bool _matrixDataChanged;
        bool _matrixChanged;
        /// <summary>
        /// null means no matrix is built. Every change that invalidates the data sets it to null
        /// and leaves the rebuild to MeasureOverride.
        /// </summary>
        private MatrixData.Matrix _matrix;
        /// <summary>
        /// Property descriptors of the item type, found by BuildMatrix. Property names such as
        /// FactSource are looked up here.
        /// </summary>
        PropertyDescriptorCollection _properties;
        PropertyDescriptor _factProp;

        /// <summary>
        /// Header nodes in display order. A node's VisualIndex is its position in this list, and
        /// its MatrixIndex is the matrix column or row it shows. The nodes themselves are the
        /// children placed in row 0 and column 0.
        /// </summary>
        internal readonly List<AxisNode> AxisX;
        internal readonly List<AxisNode> AxisY;
        /// <summary>
        /// Grid size in cells from the last rebuild, header and totals lines included. All child
        /// index arithmetic outside the rebuild uses these values, so they are 0 until a grid
        /// exists.
        /// </summary>
        int _availableX, _availableY;
        /// <summary>
        /// First axis position requested by ScrollToView or SetSelectedCell, or -1 for none. It
        /// takes priority over every other scroll request.
        /// </summary>
        int _scrollToX = -1;
        int _scrollToY = -1;

        /// <summary>
        /// Pending line, page, first or last request from the IScrollInfo methods.
        /// </summary>
        private ScrollRequest _scrollX;
        private ScrollRequest _scrollY;

        private bool _canVerticallyScroll = true;
        private bool _canHorizontallyScroll = true;
        // NaN while no offset is requested.
        private double _horizontalOffset = double.NaN;
        private double _verticalOffset = double.NaN;

        private ScrollViewer _scrollOwner;
        /// <summary>
        /// Axis position of the first visible data column and row. Only the end of MeasureOverride
        /// changes them.
        /// </summary>
        int offsetX;
        int offsetY;

        /// <summary>
        /// Pixel size of one cell from the last measure, used to convert between the ScrollViewer's
        /// pixel offsets and whole columns or rows.
        /// </summary>
        double _cellWidth;
        double _cellHeight;

        /// <summary>
        /// Scrollable size and visible size reported to the ScrollViewer through IScrollInfo.
        /// </summary>
        private Size _extent = new Size(0, 0);
        private Size _viewPort = new Size(0, 0);

        #endregion

        #region Utility Methods

        /// <summary>
        /// Clamps a first-visible position so a page of page entries fits within total and the
        /// result is never below 0. With page 5 and total 10, 8 becomes 5, -2 becomes 0 and 3 stays
        /// 3. When total is smaller than page the result is 0, and a page of 0 gives 0.
        /// </summary>
        private static int AdjustOffset(int offset, int page, int total)
        {
            if (page == 0)
            {
                return 0;
            }
            if (offset + page > total)
            {
                offset = total - page;
            }
            if (offset > 0)
            {
                return offset;
            }
            return 0;
        }

        /// <summary>
        /// Applies a line or page request and then clamps the result. With offset 3, page 5 and
        /// total 10, PagePlus gives 8, clamped to 5; OneMinus gives 2; Last gives 5. None only
        /// clamps the current offset.
        /// </summary>
        private static int CalcScrollOffset(int offset, int page, int total, ScrollRequest request)
        {
            switch (request)
            {
                case ScrollRequest.OnePlus:
                    offset++;
                    break;
                case ScrollRequest.OneMinus:
                    offset--;
                    break;
                case ScrollRequest.PagePlus:
                    offset += page;
                    break;
                case ScrollRequest.PageMinus:
                    offset -= page;
                    break;
                case ScrollRequest.First:
                    offset = 0;
                    break;
                case ScrollRequest.Last:
                    offset = total - page;
                    break;
            }
            return AdjustOffset(offset, page, total);
        }

        /// <summary>
        /// Returns a cell control to its pool after clearing the state that belongs to its old
        /// position. Elements with a null DataContext are left alone. Axis nodes match neither cell
        /// type and aren't pooled; the axis lists keep them.
        /// </summary>
        private void RecycleUI(FrameworkElement element)
        {
            if (element == null)
            {
                return;
            }
            if (element.DataContext == null)
            {
                return;
            }
            var pivCell = element as PivotTableDataCell;
            if (pivCell != null)
            {
                // Selection, edit state, axes and Value are reset, so a reused cell starts
                // unselected, read-only and detached from the old matrix position.
                if (pivCell.IsSelected)
                {
                    pivCell.IsSelected = false;
                }
                if (!pivCell.IsReadOnly)
                {
                    pivCell.IsReadOnly = true;
                }
                pivCell.AxisX = null;
                pivCell.AxisY = null;
                pivCell.Value = null;
                _pivotDataCellRecycler.Recycle(pivCell);
                return;
            }
            var pivFiller = element as PivotTableFillerCell;
            if (pivFiller != null)
            {
                _pivotFillerCellRecycler.Recycle(pivFiller);
                return;
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the matrix if needed and picks the new offsets. It then either recreates the
        /// whole child grid (when _matrixChanged is set) or keeps the controls and rebinds them to
        /// the new offsets. Each return gives _viewPort, not the content size.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            if (_matrix == null && ItemsSource != null)
            {
                // This is retried on every measure while the matrix can't be built, for example
                // while a column name is missing, because BuildMatrix leaves _matrix null in that
                // case.
                BuildMatrix(ItemsSource);
            }
            if (_matrix == null)
            {
                return _viewPort;
            }

            // On each axis two grid lines hold no data: the header line and the totals line.
            const int axOffset = 2;
            const int ayOffset = 2;
            int totalWidth = axOffset + AxisX.Count;
            int totalHeight = ayOffset + AxisY.Count;

            int availableX = totalWidth;
            int availableY = totalHeight;
            if (!double.IsInfinity(availableSize.Width))
            {
                // The column count is rounded to the nearest whole number and cells never exceed
                // the hint. Width 1000 with hint 120 gives 8 columns of 125 pixels, capped at 120.
                // At least the two non-data columns are kept.
                availableX = (int)Math.Round(availableSize.Width / _widthHint);
                if (availableX < axOffset)
                {
                    availableX = axOffset;
                }
                _cellWidth = availableSize.Width / availableX;
                if (_cellWidth > _widthHint)
                {
                    _cellWidth = _widthHint;
                }
                _viewPort.Width = availableSize.Width;
            }
            else
            {
                // An unbounded width shows every column at the hint width.
                _cellWidth = _widthHint;
                _viewPort.Width = availableX*_cellWidth;
            }
            if (!double.IsInfinity(availableSize.Height))
            {
                // Rows use truncation instead of rounding. Height 100 with hint 30 gives 3 rows of
                // 33.3 pixels, capped at 30.
                availableY = (int)(availableSize.Height / _heightHint);
                if (availableY < ayOffset)
                {
                    availableY = ayOffset;
                }
                _cellHeight = availableSize.Height/availableY;
                if (_cellHeight > _heightHint)
                {
                    _cellHeight = _heightHint;
                }
                _viewPort.Height = availableSize.Height;
            }
            else
            {
                _cellHeight = _heightHint;
                _viewPort.Height = availableY*_cellHeight;
            }

            // The extent covers every axis line at the current cell size, so the ScrollViewer
            // sizes its thumbs in cells.
            _extent.Width = totalWidth*_cellWidth;
            _extent.Height = totalHeight*_cellHeight;

            // A window larger than the content shows only the content's lines; the remaining
            // positions are fillers.
            var actAvailX = (availableX >= totalWidth) ? totalWidth : availableX;
            var actAvailY = (availableY >= totalHeight) ? totalHeight : availableY;

            // should be positive
            var actDataAreaX = actAvailX - axOffset;
            var actDataAreaY = actAvailY - ayOffset;

            var newOffsetX = this.offsetX;
            var newOffsetY = this.offsetY;

            // Offset sources in priority order: an explicit target position, a line or page
            // request, a pixel offset from the ScrollViewer, and otherwise the current offset
            // re-clamped to the new page size. The page passed is the window's data-column count,
            // which can exceed AxisX.Count; AdjustOffset then returns 0.
            if (this._scrollToX >= 0)
            {
                newOffsetX = AdjustOffset(this._scrollToX, availableX - axOffset, AxisX.Count);
            }
            else if (_scrollX != ScrollRequest.None)
            {
                newOffsetX = CalcScrollOffset(this.offsetX, availableX - axOffset, AxisX.Count, _scrollX);
            }
            else if (_horizontalOffset > _cellWidth/4)
            {
                // Pixel offsets become whole columns by rounding up. For example, 130 with
                // 120-pixel cells gives column 2. An offset of a quarter cell or less (the start,
                // or the left end at negative infinity) gives the first column.
                newOffsetX = AdjustOffset((int)Math.Ceiling(_horizontalOffset/_cellWidth), availableX - axOffset, AxisX.Count);
            }
            else if (_horizontalOffset <= _cellWidth/4)
            {
                newOffsetX = 0;
            }
            else
            {
                // Reached only when _horizontalOffset is NaN, meaning no pixel request, because
                // both comparisons above are false for NaN.
                newOffsetX = AdjustOffset(offsetX, availableX - axOffset, AxisX.Count);
            }
            // All horizontal requests are used up by this measure, whether or not they changed the
            // offset.
            _scrollX = ScrollRequest.None;
            _horizontalOffset = double.NaN;
            this._scrollToX = -1;
            // The vertical offset is chosen the same way from _scrollToY, _scrollY and
            // _verticalOffset.
            if (this._scrollToY >= 0)
            {
                newOffsetY = AdjustOffset(this._scrollToY, availableY - ayOffset, AxisY.Count);
            }
            else if (_scrollY != ScrollRequest.None)
            {
                newOffsetY = CalcScrollOffset(this.offsetY, availableY - ayOffset, AxisY.Count, _scrollY);
            }
            else if (_verticalOffset > _cellHeight/4)
            {
                newOffsetY = AdjustOffset((int)Math.Ceiling(_verticalOffset / _cellHeight), availableY - ayOffset, AxisY.Count);
            }
            else if (_verticalOffset <= _cellHeight/4)
            {
                newOffsetY = 0;
            }
            else
            {
                newOffsetY = AdjustOffset(offsetY, availableY - ayOffset, AxisY.Count);
            }
            _scrollY = ScrollRequest.None;
            _verticalOffset = double.NaN;
            this._scrollToY = -1;
            // A different window size also needs a new child grid, because the child count and the
            // indexing depend on it.
            this._matrixChanged |= ((this._availableX != availableX) || (this._availableY != availableY));
            var requestedScrollChanged = ((this.offsetX != newOffsetX) || (this.offsetY != newOffsetY) || _matrixDataChanged);
            // Nothing moved and nothing was rebuilt or recalculated, so the children stay as they
            // are and no redraw events are raised.
            if (!_matrixChanged && !requestedScrollChanged)
            {
                return _viewPort;
            }
            // BeforeRedraw is raised before any child is removed or rebound.
            InvokeBeforeRedraw();
            if (this._matrixChanged)
            {
                this._matrixChanged = false;
                // Every old child is pooled and removed before the new grid is filled, so the
                // pools can hand the same controls back straight away.
                if (InternalChildren.Count > 0)
                {
                    foreach (FrameworkElement ch in InternalChildren)
                    {
                        RecycleUI(ch);
                    }
                    RemoveInternalChildRange(0, InternalChildren.Count);
                }
                // Creates availableY by availableX children in row-major order, with filler cells
                // beyond the content's lines. Header positions get the axis nodes themselves, and
                // totals and data positions get data cells, which the second pass below may swap
                // for fillers.
                for (int i = 0; i < availableY; i++)
                {
                    for (int j = 0; j < availableX; j++)
                    {
                        int vx = -1;
                        if (j > 0 && j < availableX)
                        {
                            vx = j - 1 + newOffsetX;
                        }
                        int vy = -1; 
                        if (i > 0 && i < availableY)
                        {
                            vy = i - 1 + newOffsetY;
                        }
                        var nx = vx >= 0 && vx < AxisX.Count ? AxisX[vx] : null;
                        var ny = vy >= 0 && vy < AxisY.Count ? AxisY[vy] : null;
                        Control cell;
                        if (i == 0 || i == availableY - 1) // first or last line of virtual space
                        {
                            if (j == 0 || j == availableX - 1) // first or last column of virtual space
                            {
                                cell = _pivotFillerCellRecycler.Get();
                            }
                            else if (j - 1 < actDataAreaX)   // due to virtual space availility
                            {
                                if (i == 0)     // first line X
                                {
                                    cell = nx;
                                }
                                else    // last line Y
                                {
                                    cell = _pivotDataCellRecycler.Get();
                                }
                            }
                            else
                            {
                                cell = _pivotFillerCellRecycler.Get();
                            }
                        }
                        else // y data area
                        {
                            if (i - 1 < actDataAreaY)
                            {
                                if (j == 0) // first column Y
                                {
                                    cell = ny;
                                }
                                else if (j == availableX - 1) // last column F
                                {
                                    cell = _pivotDataCellRecycler.Get();
                                }
                                else    // data cell
                                {
                                    if (j - 1 < actDataAreaX)
                                    {
                                        cell = _pivotDataCellRecycler.Get();
                                    }
                                    else
                                    {
                                        cell = _pivotFillerCellRecycler.Get();
                                    }
                                }
                            }
                            else
                            {
                                cell = _pivotFillerCellRecycler.Get();
                            }
                        }
                        // Inserting at i * availableX + j in loop order appends each child, so a
                        // child's index equals its row-major position.
                        InsertInternalChild((i*availableX) + j, cell);
                    }
                }
                // From here on, the index arithmetic uses the new grid size.
                this._availableX = availableX;
                this._availableY = availableY;
            }

            this._matrixDataChanged = false;

            // Rebinds the header row: the visible X nodes are removed, and the nodes starting at
            // newOffsetX are inserted at positions 1 to actDataAreaX. Removal comes first because
            // an element can have only one visual parent, and a node that stays visible may move
            // to another column.
            RemoveInternalChildRange(1, actDataAreaX);
            for (int c = 0; c < actDataAreaX; c++)
            {
                InsertInternalChild(1 + c, AxisX[newOffsetX + c]);
            }
            
            // Row headers are all removed before any is inserted, for the same reason. Removal
            // runs from the last row up, so each removal index is still unshifted; insertion then
            // runs downward, and each insert restores the positions of the rows after it. With
            // _availableX 6 and two data rows, children 12 and 6 are removed, then nodes are
            // inserted at 6 and 12.
            for (int r = actDataAreaY; r > 0; r--)
            {
                RemoveInternalChildRange((r*_availableX), 1);
            }
            for (int r = 1; r <= actDataAreaY; r++)
            {
                InsertInternalChild((r*_availableX), AxisY[newOffsetY + r - 1]);
            }

            // A second pass over every position sets the Area of fillers and makes sure header
            // positions hold the right nodes. It swaps cell types where an aggregation node needs
            // a filler or a regular node needs a data cell, and binds data cells to the matrix. A
            // cell is reused in place whenever its type already fits.
            for (int r = 0; r < _availableY; r++)
            {
                for (int c = 0; c < _availableX; c++)
                {
                    int vx = -1;
                    if (c > 0 && c < _availableX)
                    {
                        vx = c - 1 + newOffsetX;
                    }
                    int vy = -1;
                    if (r > 0 && r < _availableY)
                    {
                        vy = r - 1 + newOffsetY;
                    }
                    var nx = vx >= 0 && vx < AxisX.Count ? AxisX[vx] : null;
                    var ny = vy >= 0 && vy < AxisY.Count ? AxisY[vy] : null;

                    if (r == 0 || r == _availableY - 1) // line of virtual space or header
                    {
                        if (c == 0 || c == _availableX - 1) // vrtual or header
                        {
                            var filler = this.InternalChildren[r * _availableX + c] as PivotTableFillerCell;
                            if (c == 0)
                            {
                                filler.Area = r == 0 ? PivotTableArea.TopLeftCorner : PivotTableArea.BottomLeftCorner;
                            }
                            else
                            {
                                filler.Area = r == 0 ? PivotTableArea.TopRightCorner : PivotTableArea.BottomRightCorner;
                            }
                        }
                        else if (c - 1 < actDataAreaX)   // line x or spacing x
                        {
                            if (r == 0)     // line x
                            {
                                // The node is normally already in place after the reinsertion
                                // above, so the reference check replaces the child only when it
                                // differs.
                                if (!ReferenceEquals(nx, this.InternalChildren[r * _availableX + c]))
                                {
                                    RemoveInternalChildRange(r * _availableX + c, 1);
                                    InsertInternalChild(r * _availableX + c, nx);
                                }
                            }
                            else    // spacing x
                            {
                                var i = r * _availableX + c;
                                // The totals position under an aggregation column holds a filler,
                                // not a data cell.
                                if (nx.NodeConfig.NodeType == NodeType.Aggregation)
                                {
                                    var filler = this.InternalChildren[i] as PivotTableFillerCell;
                                    if (filler == null)
                                    {
                                        RecycleUI(InternalChildren[i] as FrameworkElement);
                                        RemoveInternalChildRange(i, 1);
                                        filler = _pivotFillerCellRecycler.Get();
                                        InsertInternalChild(i, filler);
                                    }
                                    filler.Area = PivotTableArea.TotalsX;
                                }
                                else
                                {
                                    var filler = this.InternalChildren[i] as PivotTableDataCell;
                                    if (filler == null)
                                    {
                                        RecycleUI(InternalChildren[i] as FrameworkElement);
                                        RemoveInternalChildRange(i, 1);
                                        filler = _pivotDataCellRecycler.Get();
                                        InsertInternalChild(i, filler);
                                    }
                                    filler.Area = PivotTableDataArea.TotalsX;
                                    // The totals cell for column nx is bound to the matrix pair
                                    // (nx.MatrixIndex, TotalsMatrixIndex).
                                    filler.SetDataSource(this._matrix,
                                        nx.MatrixIndex,
                                        TotalsMatrixIndex);
                                }
                            }
                        }
                        else
                        {
                            var filler = this.InternalChildren[r * _availableX + c] as PivotTableFillerCell;
                            // Beyond the content's columns, the top row holds HeaderX fillers and
                            // the bottom row TotalsX fillers.
                            filler.Area = r == 0 ? PivotTableArea.HeaderX : PivotTableArea.TotalsX;
                        }
                    }
                    else if (r - 1 < actDataAreaY)   // data area in vy
                    {
                        if (c == 0) // line y
                        {
                            if (!ReferenceEquals(ny, this.InternalChildren[r * _availableX + c]))
                            {
                                RemoveInternalChildRange(r * _availableX + c, 1);
                                InsertInternalChild(r * _availableX + c, ny);
                            }
                        }
                        else if (c == _availableX - 1) // spacing y
                        {
                            var i = r * _availableX + c;
                            // The totals position beside an aggregation row holds a filler.
                            if (ny.NodeConfig.NodeType == NodeType.Aggregation)
                            {
                                var filler = this.InternalChildren[i] as PivotTableFillerCell;
                                if (filler == null)
                                {
                                    RecycleUI(InternalChildren[i] as FrameworkElement);
                                    RemoveInternalChildRange(i, 1);
                                    filler = _pivotFillerCellRecycler.Get();
                                    InsertInternalChild(i, filler);
                                }
                                filler.Area = PivotTableArea.TotalsY;
                            }
                            else
                            {
                                var filler = this.InternalChildren[r * _availableX + c] as PivotTableDataCell;
                                if (filler == null)
                                {
                                    RecycleUI(InternalChildren[i] as FrameworkElement);
                                    RemoveInternalChildRange(i, 1);
                                    filler = _pivotDataCellRecycler.Get();
                                    InsertInternalChild(i, filler);
                                }
                                filler.Area = PivotTableDataArea.TotalsY;
                                // Row totals are bound to (TotalsMatrixIndex, ny.MatrixIndex), the
                                // mirror of column totals.
                                filler.SetDataSource(this._matrix,
                                    TotalsMatrixIndex,
                                    ny.MatrixIndex);
                            }
                        }
                        else // data cell
                        {
                            if (c - 1 < actDataAreaX)
                            {
                                var i = r * _availableX + c;
                                // A data position where either axis node is an aggregation shows a
                                // filler instead of a value.
                                if (nx.NodeConfig.NodeType == NodeType.Aggregation
                                    || ny.NodeConfig.NodeType == NodeType.Aggregation)
                                {
                                    var filler = this.InternalChildren[i] as PivotTableFillerCell;
                                    if (filler == null)
                                    {
                                        RecycleUI(InternalChildren[i] as FrameworkElement);
                                        RemoveInternalChildRange(i, 1);
                                        filler = _pivotFillerCellRecycler.Get();
                                        InsertInternalChild(i, filler);
                                    }
                                    filler.Area = PivotTableArea.Data;
                                }
                                else
                                {
                                    var data = this.InternalChildren[r * _availableX + c] as PivotTableDataCell;
                                    if (data == null)
                                    {
                                        RecycleUI(InternalChildren[i] as FrameworkElement);
                                        RemoveInternalChildRange(i, 1);
                                        data = _pivotDataCellRecycler.Get();
                                        InsertInternalChild(i, data);
                                    }
                                    data.Area = PivotTableDataArea.Data;
                                    data.IsReadOnly = true;
                                    data.SetDataSource(this._matrix,
                                        nx.MatrixIndex,
                                        ny.MatrixIndex);
                                    data.Focusable = true;
                                    data.AxisX = nx;
                                    data.AxisY = ny;
                                    // Recycled and rebound cells land on new positions after a
                                    // scroll or rebuild. Selection is therefore restored from the
                                    // positions SelectedX/SelectedY, not kept on the control.
                                    if (data.AxisX.VisualIndex == this.SelectedX && data.AxisY.VisualIndex == this.SelectedY)
                                    {
                                        // This goes through the modifier-aware path, so the keys
                                        // held at measure time decide the outcome, as for a click.
                                        // With no modifier held, the cell becomes _selectedCell
                                        // and SelItems is republished.
                                        SetSelectedCell(data);
                                    }
                                    else
                                    {
                                        // Every other rebound data cell is deselected, so a Ctrl
                                        // or Shift selection doesn't survive a scroll or rebuild.
                                        data.IsSelected = false;
                                    }
                                    data.IsReadOnly = false;
                                }
                            }
                            else
                            {
                                var filler = this.InternalChildren[r * _availableX + c] as PivotTableFillerCell;
                                filler.Area = PivotTableArea.Data;
                            }
                        }
                    }
                    else //spacing Y/spacing F/bottom spacing
                    {
                        // In rows beyond the content, the left column holds HeaderY fillers, the
                        // right column TotalsY fillers and the others Data fillers.
                        var filler = this.InternalChildren[r * _availableX + c] as PivotTableFillerCell;
                        if (c == 0)
                        {
                            filler.Area = PivotTableArea.HeaderY;
                        }
                        else if (c == _availableX - 1)
                        {
                            filler.Area = PivotTableArea.TotalsY;
                        }
                        else
                        {
                            filler.Area = PivotTableArea.Data;
                        }
                    }
                }
            }

            Debug.WriteLine("offsetX = {0}, offsetY = {1}", newOffsetX, newOffsetY);
            // The offsets are stored only now, so every comparison above saw the previous values.
            offsetX = newOffsetX;
            offsetY = newOffsetY;
            // AfterRedraw is queued at Background priority, which the dispatcher runs after
            // pending layout and rendering work, so handlers see the arranged children.
            this.Dispatcher.BeginInvoke((Action) InvokeAfterRedraw, System.Windows.Threading.DispatcherPriority.Background);
            return _viewPort;
        }

        /// <summary>
        /// Divides the final size evenly over the grid after reserving one grid-line thickness,
        /// then shrinks each cell by that thickness so gaps of that width remain between cells.
        /// With width 1000, thickness 1 and 8 columns, the pitch is 999 / 8 = 124.875, each cell is
        /// 123.875 wide, and cell c starts at c * 124.875 + 1.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // The viewport takes the arranged size, replacing the value MeasureOverride set.
            _viewPort = finalSize;
            double w = 0.0;
            double h = 0.0;
            var cellSize = new Size(0, 0);
            var wd = finalSize.Width - GridLineThickness;
            var hd = finalSize.Height - GridLineThickness;
            if (_availableX > 0 && _availableY > 0)
            {
                w = wd/_availableX;
                h = hd/_availableY;
                // With a pitch of 1 pixel or less, the cells are arranged at zero size.
                if (w > 1 && h > 1)
                {
                    cellSize = new Size(w - GridLineThickness, h - GridLineThickness);
                }
            }
            for (int r = 0; r < _availableY; r++)
            {
                for (int c = 0; c < _availableX; c++)
                {
                    var cl = this.InternalChildren[r*_availableX + c];
                    var rc = new Rect(
                        new Point(c*w + GridLineThickness, r*h + GridLineThickness),
                        cellSize);
                    cl.Arrange(rc);
                }
            }
            // CellWidth and CellHeight report the pitch plus one thickness.
            CellWidth = w + GridLineThickness;
            CellHeight = h + GridLineThickness;
            // The ScrollViewer re-reads extent, viewport and offsets after every arrange.
            if (_scrollOwner != null)
            {
                _scrollOwner.InvalidateScrollInfo();
            }
            return finalSize;
        }

        /// <summary>
        /// Draws only one strip along the top edge and one along the left edge with the grid-line
        /// brushes. The lines between cells are the gaps left by ArrangeOverride, through which
        /// whatever is drawn behind the cells shows.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (GridLineThickness > 0.0)
            {
                var x = GridLineThickness;
                Rect rect = new Rect(new System.Windows.Size(this.RenderSize.Width, x));
                drawingContext.DrawRectangle(this.HorizontalGridLinesBrush, null, rect);
                rect = new Rect(new System.Windows.Size(x, this.RenderSize.Height));
                drawingContext.DrawRectangle(this.VerticalGridLinesBrush, null, rect);
            }
        }

        #region Collection things

        /// <summary>
        /// Builds the matrix and both axis lists from the source. The item properties come from an
        /// ITypedList source, otherwise from the first item, otherwise from the single type
        /// argument of a generic source type. A missing or unknown axis column, or an unset
        /// FactSource, is traced and leaves _matrix null. On success _matrixChanged is set, so the
        /// rest of MeasureOverride recreates the children.
        /// </summary>
        void BuildMatrix(IEnumerable source)
        {
            // The old selection belongs to the old matrix, so it is cleared first. The cast picks
            // the PivotTableDataCell overload, which clears on null.
            SetSelectedCell((PivotTableDataCell)null);
            this._matrix = null;
            this._properties = null;
            if (source == null)
            {
                return;
            }
            if (source is ITypedList)
            {
                _properties = (source as ITypedList).GetItemProperties((PropertyDescriptor[])null);
            }
            if (_properties == null)
            {
                var e = source.GetEnumerator();
                e.Reset();
                if (e.MoveNext())
                {
                    var o = e.Current;
                    // An item can describe its own properties; otherwise reflection over its
                    // runtime type is used.
                    if (o is ICustomTypeDescriptor)
                    {
                        _properties = (o as ICustomTypeDescriptor).GetProperties((Attribute[])null);
                    }
                    else
                    {
                        _properties = TypeDescriptor.GetProperties(o.GetType());
                    }
                }
            }
            if (_properties == null)
            {
                var st = source.GetType();
                // A closed generic type with one argument, such as List<T>, still yields the item
                // type when the source is empty.
                if (st.IsGenericType && !st.ContainsGenericParameters)
                {
                    var gargs = st.GetGenericArguments();
                    if (gargs.Length == 1)
                    {
                        var ghost = gargs[gargs.Length - 1];
                        _properties = TypeDescriptor.GetProperties(ghost);
                    }
                }
            }
            Debug.Assert(_properties != null);
            if (_properties == null)
            {
                Trace.TraceWarning("Cannot get property description: {0}", source.GetType().FullName);
                return;
            }
            if (this._axisXsource == null)
            {
                Trace.TraceWarning("PivotTable: Axis X column is not defined.");
                return;
            }
            if (this._axisYsource == null)
            {
                Trace.TraceWarning("PivotTable: Axis Y column is not defined.");
                return;
            }
            // FactSource must be set, but the build continues when the name matches no property;
            // no facts are calculated then.
            if (FactSource == null)
            {
                Trace.TraceWarning("PivotTable: Fact column is not defined.");
                return;
            }
            var axp = _properties[this._axisXsource];
            if (axp == null)
            {
                Trace.TraceWarning("PivotTable: Axis X column {0} is not found.", this._axisXsource);
                return;
            }
            var ayp = _properties[this._axisYsource];
            if (ayp == null)
            {
                Trace.TraceWarning("PivotTable: Axis Y column {0} is not found.", this._axisYsource);
                return;
            }

            // Configured nodes become dimensions typed to the axis property's type, and the
            // dictionary maps each dimension back to its config for the header nodes below.
            // Dictionary.Add throws if two configs produce keys that compare equal.
            var xconfig = new Dictionary<IDimension, AxisNodeConfig>();
            if (AxisXConfig != null)
            {
                foreach (var nc in AxisXConfig)
                {
                    var d = nc.NodeCriteria.CreateTypedDimension(axp.PropertyType);
                    if (d != null)
                    {
                        xconfig.Add(d, nc);
                    }
                    else
                    {
                        Trace.TraceWarning("Dimension cannot be create : Criteria: {0}; Type: {1}",
                            nc.Criteria, axp.PropertyType);
                    }
                }
            }
            var yconfig = new Dictionary<IDimension, AxisNodeConfig>();
            if (AxisYConfig != null)
            {
                foreach (var nc in AxisYConfig)
                {
                    var d = nc.NodeCriteria.CreateTypedDimension(ayp.PropertyType);
                    if (d != null)
                    {
                        yconfig.Add(d, nc);
                    }
                    else
                    {
                        Trace.TraceWarning("Dimension cannot be create : Criteria: {0}; Type: {1}",
                            nc.Criteria, ayp.PropertyType);
                    }
                }
            }
            _matrix = new MatrixData.Matrix(xconfig.Keys, yconfig.Keys);

            // With AutoDimensions on, dimensions are also created from the values present in the
            // source.
            if (this._autogenerate)
            {
                _matrix.CreateDimensionsFromTheSource(source, axp, ayp);
            }
            _factProp = _properties[this.FactSource];
            _matrix.CreateMatrix(source, axp, ayp);
            // Facts are calculated only when FactSource names an existing property.
            if (_factProp != null)
            {
                _matrix.CalculateFacts(_factProp);
            }
            this.AxisX.Clear();
            this.AxisY.Clear();
            // When the matrix has any X key with the Other index, the Other node goes first on the
            // axis.
            if (_matrix.AnyXKeyExists(OtherMatrixIndex))
            {
                var aggrNode = new AxisNodeConfig()
                {
                    Header = "Other",
                    Criteria = "::OTHER",
                };
                var anode = new AxisNode()
                {
                    MatrixIndex = OtherMatrixIndex,
                    IsAxisX = true,
                    NodeConfig = aggrNode,
                    DataContext = aggrNode
                };
                AxisX.Add(anode);
            }
            foreach (var _x in _matrix.DimensionX)
            {
                AxisNodeConfig nc = null;
                if (!_x.AutoGenerated)
                {
                    xconfig.TryGetValue(_x.Dimension, out nc);
                }
                if (nc == null)
                {
                    // A null dimension gets an empty header. Any other dimension is headed by the
                    // text of its lower boundary, or by null when it has none.
                    if (_x.Dimension.DimensionType == DimensionType.Null)
                    {
                        nc = new AxisNodeConfig()
                        {
                            Header = "",
                            Criteria = "::NULL",
                        };
                    }
                    else
                    {
                        var h = _x.Dimension.LowerBoundary != null ? _x.Dimension.LowerBoundary.ToString() : null;
                        nc = new AxisNodeConfig()
                        {
                            Header = h,
                            Criteria = NodeCriteria.Shield(h),
                        };
                    }
                }
                var n = new AxisNode()
                {
                    MatrixIndex = (ushort)_x.Index,
                    IsAxisX = true,
                    NodeConfig = nc,
                    DataContext = nc
                };
                AxisX.Add(n);
            }
            if (_matrix.AnyYKeyExists(OtherMatrixIndex))
            {
                var aggrNode = new AxisNodeConfig()
                {
                    Header = "Other",
                    Criteria = "::OTHER",
                };
                var anode = new AxisNode()
                {
                    MatrixIndex = OtherMatrixIndex,
                    IsAxisX = false,
                    NodeConfig = aggrNode,
                    DataContext = aggrNode
                };
                AxisY.Add(anode);
            }
            // The Y axis is built the same way, with the Other node first when the matrix has Y
            // keys for it.
            foreach (var _y in _matrix.DimensionY)
            {
                AxisNodeConfig nc = null;
                if (!_y.AutoGenerated)
                {
                    yconfig.TryGetValue(_y.Dimension, out nc);
                }
                if (nc == null)
                {
                    if (_y.Dimension.DimensionType == DimensionType.Null)
                    {
                        nc = new AxisNodeConfig()
                        {
                            Header = "",
                            Criteria = "::NULL",
                        };
                    }
                    else
                    {
                        var h = _y.Dimension.LowerBoundary != null ? _y.Dimension.LowerBoundary.ToString() : null;
                        nc = new AxisNodeConfig()
                        {
                            Header = h,
                            Criteria = NodeCriteria.Shield(h),
                        };
                    }
                }
                var n = new AxisNode()
                {
                    MatrixIndex = (ushort)_y.Index,
                    IsAxisX = false,
                    NodeConfig = nc,
                    DataContext = nc
                };
                AxisY.Add(n);
            }
            // VisualIndex is the position in the axis list. SelectedX, SelectedY and the Shift
            // ranges are compared against it.
            for (int i = 0; i < AxisX.Count; i++)
            {
                AxisX[i].VisualIndex = (ushort)i;
            }
            for (int i = 0; i < AxisY.Count; i++)
            {
                AxisY[i].VisualIndex = (ushort)i;
            }
            this._matrixChanged = true;
        }

        #endregion

        #region IScrollInfo Implementation

        /// <summary>
        /// Each scroll method records a request and invalidates measure, and MeasureOverride
        /// applies it. Requests replace each other rather than add up, so two LineDown calls before
        /// one measure scroll a single row.
        /// </summary>
        public void LineUp()
        {
            _scrollY = ScrollRequest.OneMinus;
            InvalidateMeasure();
        }

        public void LineDown()
        {
            _scrollY = ScrollRequest.OnePlus;
            InvalidateMeasure();
        }

        public void PageUp()
        {
            _scrollY = ScrollRequest.PageMinus;
            InvalidateMeasure();
        }

        public void PageDown()
        {
            _scrollY = ScrollRequest.PagePlus;
            InvalidateMeasure();
        }

        public void LineLeft()
        {
            _scrollX = ScrollRequest.OneMinus;
            InvalidateMeasure();
        }

        public void LineRight()
        {
            _scrollX = ScrollRequest.OnePlus;
            InvalidateMeasure();
        }

        public void PageLeft()
        {
            _scrollX = ScrollRequest.PageMinus;
            InvalidateMeasure();
        }

        public void PageRight()
        {
            _scrollX = ScrollRequest.PagePlus;
            InvalidateMeasure();
        }

        /// <summary>
        /// Indicates an MouseWheelUp event was raised.  Scrolls up.
        /// </summary>
        public void MouseWheelUp()
        {
            LineUp();
        }

        /// <summary>
        /// Indicates an MouseWheelDown event was raised.  Scrolls down.
        /// </summary>
        public void MouseWheelDown()
        {
            LineDown();
        }

        /// <summary>
        /// Indicates an MouseWheelLeft event was raised.  Scrolls left.
        /// </summary>
        public void MouseWheelLeft()
        {
            LineLeft();
        }

        /// <summary>
        /// Indicates an MouseWheelRight event was raised.  Scrolls right.
        /// </summary>
        public void MouseWheelRight()
        {
            LineRight();
        }

        /// <summary>
        /// Horizontal scroll position.
        /// </summary>
        public double HorizontalOffset
        {
            // Pixel position derived from the first visible column: offsetX 3 with 120-pixel cells
            // reports 360.
            get { return this.offsetX * _cellWidth; }
        }

        /// <summary>
        /// Vertical scroll position.
        /// </summary>
        public double VerticalOffset
        {
            get { return this.offsetY * _cellHeight; }
        }

        /// <summary>
        /// Stores a pixel request that MeasureOverride turns into a column index by rounding up.
        /// </summary>
        public void SetHorizontalOffset(double offset)
        {
            _horizontalOffset = offset;
            InvalidateMeasure();
        }

        /// <summary>
        /// Set the VerticalOffset to the passed value.
        /// </summary>
        public void SetVerticalOffset(double offset)
        {
            // Converted to a row index by rounding up, like the horizontal offset.
            _verticalOffset = offset;
            InvalidateMeasure();
        }

        /// <summary>
        /// Returns Rect.Empty in every case and scrolls nothing. Bringing a cell into view is done
        /// by axis position, through ScrollToView and SetSelectedCell.
        /// </summary>
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            if (rectangle.IsEmpty || visual == null || visual == this || !this.IsAncestorOf(visual))
            {
                return Rect.Empty;
            }

            return Rect.Empty;
        }

        public bool CanVerticallyScroll
        {
            get { return _canVerticallyScroll; }
            set { _canVerticallyScroll = value; }
        }

        public bool CanHorizontallyScroll
        {
            get { return _canHorizontallyScroll; }
            set { _canHorizontallyScroll = value; }
        }

        /// <summary>
        /// Set by the hosting ScrollViewer; ArrangeOverride uses it to refresh the scroll bars.
        /// </summary>
        public ScrollViewer ScrollOwner
        {
            get { return _scrollOwner; }
            set { _scrollOwner = value; }
        }

        /// <summary>
        /// Horizontal size of the extent.
        /// </summary>
        public double ExtentWidth
        {
            get { return _extent.Width; }
        }

        /// <summary>
        /// Vertical size of the extent.
        /// </summary>
        public double ExtentHeight
        {
            get { return _extent.Height; }
        }

        /// <summary>
        /// Horizontal size of the viewport for this content.
        /// </summary>
        public double ViewportWidth
        {
            get { return _viewPort.Width; }
        }

        /// <summary>
        /// Vertical size of the viewport for this content.
        /// </summary>
        public double ViewportHeight
        {
            get { return _viewPort.Height; }
        }
        #endregion

        public static RoutedCommand CellModified = new RoutedCommand("CellModified", typeof (PivotTable));
        public static RoutedCommand AxisModified = new RoutedCommand("AxisModified", typeof (PivotTable));

        /// <summary>
        /// Inside the class this name hides System.EventHandler, so BeforeRedraw and AfterRedraw
        /// handlers receive only the sender.
        /// </summary>
        public delegate void EventHandler(object sender);

        public event EventHandler BeforeRedraw;

        public event EventHandler AfterRedraw;

        /// <summary>
        /// The handler is copied to a local before the null check, so the delegate can't change
        /// between the check and the call.
        /// </summary>
        void InvokeBeforeRedraw()
        {
            var h = BeforeRedraw;
            if (h != null)
            {
                h(this);
            }
        }

        /// <summary>
        /// Runs from the dispatcher queue item posted at the end of MeasureOverride.
        /// </summary>
        void InvokeAfterRedraw()
        {
            var h = AfterRedraw;
            if (h != null)
            {
                h(this);
            }
        }
    }
}
