using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QBPOSShell.Presentation.Utils
{
    /// <summary>
    /// Raised on the list an item is dropped on. InsertAt is the row the item was dropped on (for a
    /// drop below the last row: the end of the list), RemoveAt the item's row in SourceItems.
    /// </summary>
    public class DropEventArgs : RoutedEventArgs
    {
        public DropEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }

        public object Data { get; set; }
        public int InsertAt { get; set; }
        public int RemoveAt { get; set; }
        public ItemsControl TargetItems { get; set; }
        public ItemsControl SourceItems { get; set; }
    }

    /// <summary>
    /// Drag-reordering between and within item lists. A list takes part once it has a
    /// PreviewDropped handler: its items can be dragged onto itself or onto another such list. A
    /// drop raises PreviewDropped on the target list, and unless a handler marks it handled the
    /// item is moved from the source list to the target list.
    /// </summary>
    public static class DragDropHelper
    {
        /// <summary>
        /// Registered under another name than the attached event, so that XAML finds no routed
        /// event PreviewDropped and adds handlers through AddPreviewDroppedHandler, which makes
        /// the list take part.
        /// </summary>
        public static readonly RoutedEvent PreviewDroppedEvent = EventManager.RegisterRoutedEvent(
            "ItemsPreviewDropped", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DragDropHelper));

        private const string DataFormat = "QBPOSShell.Presentation.Utils.DragDropHelper";

        private static Point _startPoint;
        private static object _pressedItem;

        private class DragSource
        {
            public ItemsControl Items;
            public object Data;
        }

        public static void AddPreviewDroppedHandler(DependencyObject d, RoutedEventHandler handler)
        {
            var items = d as ItemsControl;
            if (items == null)
                return;
            items.AddHandler(PreviewDroppedEvent, handler);
            items.AllowDrop = true;
            items.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
            items.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            items.PreviewMouseMove -= OnPreviewMouseMove;
            items.PreviewMouseMove += OnPreviewMouseMove;
            items.Drop -= OnDrop;
            items.Drop += OnDrop;
        }

        private static int RowAt(ItemsControl items, object element)
        {
            var container = element is DependencyObject ? ItemsControl.ContainerFromElement(items, (DependencyObject)element) : null;
            return container == null ? -1 : items.ItemContainerGenerator.IndexFromContainer(container);
        }

        private static void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var items = (ItemsControl)sender;
            var row = RowAt(items, e.OriginalSource);
            _startPoint = e.GetPosition(null);
            _pressedItem = row < 0 ? null : items.Items[row];
        }

        private static void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || _pressedItem == null)
                return;
            var moved = _startPoint - e.GetPosition(null);
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            var source = new DragSource { Items = (ItemsControl)sender, Data = _pressedItem };
            _pressedItem = null;
            DragDrop.DoDragDrop(source.Items, new DataObject(DataFormat, source), DragDropEffects.Move);
        }

        private static void OnDrop(object sender, DragEventArgs e)
        {
            var source = e.Data.GetData(DataFormat) as DragSource;
            if (source == null)
                return;
            e.Handled = true;
            var target = (ItemsControl)sender;
            var row = RowAt(target, e.OriginalSource);
            var args = new DropEventArgs(PreviewDroppedEvent, target)
            {
                Data = source.Data,
                SourceItems = source.Items,
                TargetItems = target,
                RemoveAt = source.Items.Items.IndexOf(source.Data),
                InsertAt = ItemsReorder.InsertIndex(row, target.Items.Count, target == source.Items),
            };
            target.RaiseEvent(args);
            if (args.Handled)
                return;
            ItemsReorder.Move((IList)source.Items.ItemsSource ?? source.Items.Items, args.RemoveAt,
                (IList)target.ItemsSource ?? target.Items, args.InsertAt, args.Data);
        }
    }

    /// <summary>
    /// Index arithmetic of a drop, kept apart from the WPF plumbing.
    /// </summary>
    public static class ItemsReorder
    {
        /// <summary>
        /// Row is the row dropped on, -1 below the last row. Within one list the item is first
        /// removed, so a drop below the last row puts it at count - 1.
        /// </summary>
        public static int InsertIndex(int row, int count, bool sameList)
        {
            if (row < 0 || row > count)
                row = count;
            return sameList && row == count ? count - 1 : row;
        }

        public static void Move(IList source, int removeAt, IList target, int insertAt, object item)
        {
            source.RemoveAt(removeAt);
            target.Insert(insertAt, item);
        }
    }
}
