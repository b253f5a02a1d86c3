/*
 * Lays out items in an equal-sized grid of rows by columns and, when it hosts an ItemsControl's
 * items, creates containers only for the block of items that starts at _firstVisibleIndex and
 * fills one page. The scroll methods move that index by whole rows through SetOffset, which clamps
 * it with AdjustOffset and invalidates measure. MeasureOverride then trims children outside the
 * new block, recycling them when it can, and generates the missing containers in item order. It
 * records the block in _currentVisibleIndex and _currentVisibleCount for the next pass.
 * ArrangeOverride stores the final size in _viewPort, which Rows, Columns and the scroll metrics
 * read, and places children cell by cell.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace QBPOSShell.Presentation.Controls
{
    public class VirtualizingUniformGrid : VirtualizingPanel, IScrollInfo
    {
        /// <summary>
        /// Cell size in pixels, used only when Columns or Rows is not set: a value above 1 lets
        /// those getters derive the count from the viewport. It has no Affects flags, so changing
        /// it does not trigger layout by itself.
        /// </summary>
        public static readonly DependencyProperty DimensionProperty =
            DependencyProperty.Register("Dimension", typeof(double), typeof(VirtualizingUniformGrid),
                new FrameworkPropertyMetadata(0.0));

        public double Dimension
        {
            get { return (double)GetValue(DimensionProperty); }
            set { SetValue(DimensionProperty, value); }
        }

        public static readonly DependencyProperty ColumnsProperty =
            System.Windows.Controls.Primitives.UniformGrid.ColumnsProperty.AddOwner(
                typeof(VirtualizingUniformGrid),
                new FrameworkPropertyMetadata(0,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        public static readonly DependencyProperty RowsProperty =
            System.Windows.Controls.Primitives.UniformGrid.RowsProperty.AddOwner(
                typeof(VirtualizingUniformGrid),
                new FrameworkPropertyMetadata(0,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Falls back to how many cells of Dimension width fit in the last viewport, truncated, and
        /// never returns less than 1; a 500 pixel viewport with Dimension 120 gives 4 columns.
        /// Because _viewPort comes from a previous measure or arrange, the first pass sees width 0
        /// and gets 1.
        /// </summary>
        public int Columns
        {
            get
            {
                var columns = (int)GetValue(ColumnsProperty);

                if (columns <= 0)
                {
                    var d = (double)GetValue(DimensionProperty);
                    if (d > 1.0)
                        columns = (int)(_viewPort.Width / d);
                }

                if (columns < 1) columns = 1;

                return columns;
            }
            set
            {
                // Non-positive values are stored as 3; values set through SetValue or bindings
                // skip this setter, so the getter still has to handle 0.
                SetValue(ColumnsProperty, value > 0 ? value : 3);
            }
        }

        /// <summary>
        /// Mirrors Columns using the viewport height, with the same fallback to 1 and the same
        /// setter rule.
        /// </summary>
        public int Rows
        {
            get
            {
                var rows = (int)GetValue(RowsProperty);

                if (rows <= 0)
                {
                    var d = (double)GetValue(DimensionProperty);
                    if (d > 1.0)
                        rows = (int)(_viewPort.Height / d);
                }

                if (rows < 1) rows = 1;

                return rows;
            }
            set
            {
                SetValue(RowsProperty, value > 0 ? value : 3);
            }
        }

        /// <summary>
        /// Item index of the first cell; AdjustOffset keeps it a non-negative multiple of Columns.
        /// </summary>
        private int _firstVisibleIndex;
        /// <summary>
        /// Item index held by InternalChildren[0] after the last measure, or -1 when no children
        /// are realized.
        /// </summary>
        private int _currentVisibleIndex = -1;
        /// <summary>
        /// Number of children realized by the last measure, one per item from _currentVisibleIndex
        /// on.
        /// </summary>
        private int _currentVisibleCount;
        /// <summary>
        /// Counts containers the generator reported as newly realized.
        /// </summary>
        private int _realizedCount;
        /// <summary>
        /// Set when items are removed, replaced or moved; on the next measure it stops recycling
        /// and makes every kept container be prepared again, because slots may no longer match
        /// items.
        /// </summary>
        private bool _restructured;

        /// <summary>
        /// Size from the last measure or arrange; Rows, Columns, offsets and extents are computed
        /// from it.
        /// </summary>
        private Size _viewPort = new Size(0, 0);

        protected override Size MeasureOverride(Size availableSize)
        {
            var rows = Rows;
            var cols = Columns;

            int itemCount = GetItemsCount();

            // This has to be called before calculating the 
            // first visible index because it is necessary
            // to know the items count.
            _firstVisibleIndex = AdjustOffset(_firstVisibleIndex, rows, cols, itemCount);

            if (IsItemsHost)
            {
                var owner = ItemsControl.GetItemsOwner(this);
                var generator = ItemContainerGenerator;
                if (generator != null)
                {
                    // Last item index of the page, clamped to the last item: with first index 8
                    // and a 3 by 4 grid it is 19, with 15 items it becomes 14, and with no items
                    // it is -1 so the loop below adds nothing.
                    int last = _firstVisibleIndex + (rows * cols) - 1;

                    if (last >= itemCount)
                        last = itemCount - 1;

                    // remove not visible children
                    if (_currentVisibleCount > 0)
                    {
                        // Trimming by index is only valid when the children still match the
                        // recorded block; otherwise every child is removed and the block is reset.
                        if (_currentVisibleCount == InternalChildren.Count)
                        {
                            int r = -1;
                            int c = 0;

                            // Scrolled forward: drop the children before the new first index. With
                            // the block at 0 holding 12 and the first index now 4, c is 4 and the
                            // block becomes 4 with 8 children.
                            if (_currentVisibleIndex < _firstVisibleIndex)
                            {
                                r = _currentVisibleIndex;
                                c = Math.Min(_firstVisibleIndex - _currentVisibleIndex, _currentVisibleCount);

                                _currentVisibleIndex = _firstVisibleIndex;
                                _currentVisibleCount -= c;

                                RemoveInternalChildRange(0, c);
                            }
                            else if (_currentVisibleIndex + _currentVisibleCount - 1 > last)
                            {
                                r = last + 1;
                                c = Math.Min(_currentVisibleIndex + _currentVisibleCount - 1 - last, _currentVisibleCount);

                                _currentVisibleCount -= c;

                                RemoveInternalChildRange(InternalChildren.Count - c, c);
                            }

                            // try to recycle invalidated containers
                            if (c > 0 && !_restructured)
                            {
                                var rg = generator as IRecyclingItemContainerGenerator;
                                if (rg != null)
                                {
                                    var gp = rg.GeneratorPositionFromIndex(r);
                                    if (gp.Offset == 0)
                                        rg.Recycle(gp, c);
                                }
                            }
                        }
                        else
                        {
                            if (InternalChildren.Count > 0)
                                RemoveInternalChildRange(0, InternalChildren.Count);
                            _currentVisibleIndex = -1;
                            _currentVisibleCount = 0;
                        }
                    }

                    // Starting at a realized item is allowed, so GenerateNext returns existing
                    // containers for items already realized and creates the rest.
                    var genPosition = generator.GeneratorPositionFromIndex(_firstVisibleIndex);

                    using (generator.StartAt(genPosition, GeneratorDirection.Forward, true))
                    {
                        for (int i = 0; i + _firstVisibleIndex <= last; i++)
                        {
                            var index = i + _firstVisibleIndex;

                            var child = generator.GenerateNext(out bool newlyRealized) as UIElement;

                            if (child == null) continue;

                            if (newlyRealized) _realizedCount++;
                            // From here the flag means the container must be prepared; it is
                            // cleared only when the same container already sits at its slot and no
                            // restructure happened.
                            newlyRealized = true;

                            // A child's slot is its index minus the first index: with no block yet
                            // children are appended, items before the old block are inserted at
                            // their slot, items after it are appended, and inside it a different
                            // container replaces the child at that slot.
                            if (_currentVisibleIndex < 0)
                                AddInternalChild(child);
                            else if (index < _currentVisibleIndex)
                                InsertInternalChild(index - _firstVisibleIndex, child);
                            else if (index >= _currentVisibleIndex + _currentVisibleCount)
                                AddInternalChild(child);
                            else if (child != InternalChildren[index - _firstVisibleIndex])
                            {
                                RemoveInternalChildRange(index - _firstVisibleIndex, 1);
                                InsertInternalChild(index - _firstVisibleIndex, child);
                            }
                            else
                            {
                                if (!_restructured)
                                    newlyRealized = false;
                            }

                            if (newlyRealized)
                                generator.PrepareItemContainer(child);
                        }
                    }

                    // Records the block for the next pass's trimming; with no items the count is
                    // 0.
                    _currentVisibleIndex = _firstVisibleIndex;
                    _currentVisibleCount = (last - _firstVisibleIndex) + 1;
                    _restructured = false;

                    // An unbounded axis falls back to a fixed total split by the count, so
                    // infinite width with 4 columns gives 200; the result is both the viewport and
                    // the desired size.
                    var width = double.IsInfinity(availableSize.Width) ? 800.0 / cols : availableSize.Width;
                    var height = double.IsInfinity(availableSize.Height) ? 600.0 / rows : availableSize.Height;
                    _viewPort = new Size(width, height);
                }
            }
            else
            {
                // Without an items owner, the viewport is whatever the base measure returns.
                _viewPort = base.MeasureOverride(availableSize);
            }

            return _viewPort;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Stored first so Rows and Columns, when derived from Dimension, use the arranged
            // size.
            _viewPort = finalSize;

            var rows = Rows;
            var cols = Columns;
            var maxItemsCount = rows * cols;

            if (IsItemsHost)
            {
                var generator = ItemContainerGenerator;
            }

            // Every cell gets an equal share: 800 by 600 with 3 rows and 4 columns gives 200 by
            // 200.
            var childSize = new Size(finalSize.Width / cols, finalSize.Height / rows);

            for (var i = 0; i < InternalChildren.Count; i++)
            {
                if (i < maxItemsCount)
                {
                    // r holds the column and c the row: child 5 in 4 columns sits in column 1, row
                    // 1.
                    var r = i % cols;
                    var c = i / cols;
                    InternalChildren[i].Arrange(new Rect(new Point(r * childSize.Width, c * childSize.Height), childSize));
                }
                else
                {
                    // Children beyond one page are arranged into an empty rect so they take no
                    // space.
                    InternalChildren[i].Arrange(new Rect(0, 0, 0, 0));
                }
            }

            // Lets the ScrollViewer re-read extent and offset after the viewport changed.
            ScrollOwner?.InvalidateScrollInfo();

            return finalSize;
        }

        protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
        {
            // Remove, Replace and Move mark the next measure as restructured; other actions are
            // not handled here.
            switch (args.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    _restructured = true;
                    InvalidateArrange();
                    break;
            }
        }

        /// <summary>
        /// Clamps a requested first index so a page never starts past the last full page, then
        /// rounds it down to a multiple of cols; the result is 0 when everything fits or the value
        /// is negative.
        /// </summary>
        private static int AdjustOffset(int offset, int rows, int cols, int itemCount)
        {
            var maxCount = rows * cols;
            if (maxCount >= itemCount)
            {
                offset = 0;
            }
            else if (offset > itemCount - maxCount)
            {
                // Past the end, the page starts at the row that leaves exactly rows rows: with 30
                // items, 4 columns and 3 rows, offset 25 exceeds 18, ceil(30/4) is 8, 8 minus 3 is
                // 5, so the offset is 20 and items 20 to 29 show.
                offset = itemCount / cols;
                if (itemCount % cols != 0)
                    offset++;

                offset = offset - rows;
                offset *= cols;
            }

            // Aligns to a row start, so 7 with 4 columns becomes 4.
            if (offset > 0)
                offset -= (offset % cols);
            else
                offset = 0;

            return offset;
        }

        private void SetOffset(int newOffset)
        {
            SetOffset(newOffset, Rows, Columns);
        }

        private void SetOffset(int newOffset, int rows, int cols)
        {
            int itemCount = GetItemsCount();

            var offset = AdjustOffset(newOffset, rows, cols, itemCount);
            // An unchanged offset skips re-measuring.
            if (offset == _firstVisibleIndex) return;

            _firstVisibleIndex = offset;

            InvalidateMeasure();
        }

        #region Scroll commands

        /// <summary>
        /// Line moves shift by one row and page moves by a full page; overshoot in either direction
        /// is clamped by AdjustOffset.
        /// </summary>
        public void LineUp()
        {
            SetOffset(_firstVisibleIndex - Columns);
        }

        public void LineDown()
        {
            SetOffset(_firstVisibleIndex + Columns);
        }

        public void PageUp()
        {
            SetOffset(_firstVisibleIndex - (Columns * Rows));
        }

        public void PageDown()
        {
            SetOffset(_firstVisibleIndex + (Columns * Rows));
        }

        public void MouseWheelUp()
        {
            LineUp();
        }

        public void MouseWheelDown()
        {
            LineDown();
        }

        public void SetVerticalOffset(double offset)
        {
            int rows = Rows;
            int cols = Columns;

            int firstVisibleIndex = 0;

            if (offset > 0.0)
            {
                // Converts pixels to rows by the row height and rounds up: a 300 pixel viewport
                // with 3 rows has 100 pixel rows, so offset 150 gives row 2 and, with 4 columns,
                // first index 8.
                var r = offset / (_viewPort.Height / rows);
                var c = Math.Ceiling(r);
                if (r - c > 0.75)
                    c += 1;

                firstVisibleIndex = ((int)Math.Round(c)) * cols;
            }

            SetOffset(firstVisibleIndex, rows, cols);
        }

        public double VerticalOffset
        {
            get
            {
                var rows = Rows;
                var cols = Columns;

                if (_firstVisibleIndex > 0)
                {
                    // Inverse of SetVerticalOffset: the first index's row times the row height, so
                    // index 8 with 4 columns and 100 pixel rows reports 200.
                    var lastRow = _firstVisibleIndex / cols;

                    var rh = (_viewPort.Height / rows);

                    return rh * lastRow;
                }

                return 0.0;
            }
        }

        /// <summary>
        /// Horizontal scrolling is not supported: these members do nothing, HorizontalOffset stays
        /// 0 and ExtentWidth equals the viewport width.
        /// </summary>
        public void LineLeft()
        {
        }

        public void LineRight()
        {
        }

        public void PageLeft()
        {
        }

        public void PageRight()
        {
        }

        public void MouseWheelLeft()
        {
        }

        public void MouseWheelRight()
        {
        }

        public double HorizontalOffset => 0;

        public void SetHorizontalOffset(double offset)
        {
        }

        public Rect MakeVisible(System.Windows.Media.Visual visual, Rect rectangle)
        {
            if (rectangle.IsEmpty ||
               visual == null ||
               ReferenceEquals(visual, this) ||
               !IsAncestorOf(visual))
            {
                return Rect.Empty;
            }

            return Rect.Empty;
        }

        public ScrollViewer ScrollOwner
        {
            get;
            set;
        }

        public bool CanVerticallyScroll { get; set; }

        public bool CanHorizontallyScroll { get; set; }

        public double ExtentWidth => ViewportWidth;

        public double ExtentHeight
        {
            get
            {
                var rows = Rows;
                var cols = Columns;
                var items = GetItemsCount();

                // Rows needed for all items, rounded up; past one page the extent grows by row
                // height, so 30 items in 4 columns with 100 pixel rows give 800.
                var totalRows = items / cols + (items % cols > 0 ? 1 : 0);

                var h = totalRows > rows
                    ? _viewPort.Height / rows * totalRows
                    : _viewPort.Height;

                return h;
            }
        }

        public double ViewportWidth => _viewPort.Width;

        public double ViewportHeight => _viewPort.Height;

        private int GetItemsCount()
        {
            int itemCount;

            if (IsItemsHost)
            {
                var owner = ItemsControl.GetItemsOwner(this);
                // When hosting items the count comes from the owner, otherwise from the direct
                // children.
                itemCount = owner.HasItems ? owner.Items.Count : 0;
            }
            else
                itemCount = InternalChildren.Count;

            return itemCount;
        }

        #endregion
    }
}
