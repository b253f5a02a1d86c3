/*
 * Runs Command when the left mouse button is double-clicked inside an ItemsControl, passing the
 * data item of the row or list item clicked. OnAttached picks the item container type from the
 * control's type and wires Loaded and Unloaded, which add and remove the mouse handler.
 * HandleMouse filters on the click count and skips clicks inside a ScrollBar. It then maps the
 * clicked element to its item through the ItemContainerGenerator.
 */
namespace QBPOSShell.Presentation.Interactivity
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    using Intuit.LORVIVIO.Common;

    using WpfInteractivity = System.Windows.Interactivity;

    public class DoubleClickBehavior : WpfInteractivity.Behavior<ItemsControl>
    {
        /// <summary>
        /// Kept in a field so RemoveHandler receives the same delegate instance that AddHandler
        /// registered.
        /// </summary>
        private readonly MouseButtonEventHandler _mouseHandler;
        /// <summary>
        /// Item container type. It stays null for ItemsControls that aren't a DataGrid, ListView or
        /// ListBox, and the command then gets a null parameter.
        /// </summary>
        private Type _type;

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(DoubleClickBehavior));

        public DoubleClickBehavior()
        {
            _mouseHandler = HandleMouse;
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// Walks up the TemplatedParent chain. It returns false as soon as a ScrollBar is found, so
        /// double-clicks on a scroll bar's parts don't run the command. It returns true when the
        /// chain ends at null or at a non-FrameworkElement.
        /// </summary>
        private static bool ProcessDoubleClick(object source)
        {
            if (source == null) return true;
            if (source is ScrollBar) return false;
            return !(source is FrameworkElement) || ProcessDoubleClick(((FrameworkElement)source).TemplatedParent);
        }

        void HandleMouse(object sender, MouseButtonEventArgs e)
        {
            var source = e.OriginalSource;
            if (e.ClickCount != 2 || Command == null) return;
            if (!ProcessDoubleClick(source)) return;

            var elem = e.OriginalSource as UIElement;
            object param = null;

            if (elem != null && _type != null)
            {
                DependencyObject d = elem.ParentOfType(_type);
                // A double-click whose element yields no container does nothing; the command is
                // not run.
                if (d == null)
                {
                    return;
                }
                param = AssociatedObject.ItemContainerGenerator.ItemFromContainer(d);
            }

            if (Command.CanExecute(param))
            {
                Command.Execute(param);
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.Loaded += AssociatedObject_Loaded;
            AssociatedObject.Unloaded += AssociatedObject_Unloaded;

            // ListView is tested before ListBox because ListView derives from ListBox.
            if (AssociatedObject is DataGrid)
            {
                _type = typeof(DataGridRow);
            }
            else if (AssociatedObject is ListView)
            {
                _type = typeof(ListViewItem);
            }
            else if (AssociatedObject is ListBox)
            {
                _type = typeof(ListBoxItem);
            }
        }

        void AssociatedObject_Unloaded(object sender, RoutedEventArgs e)
        {
            AssociatedObject.RemoveHandler(UIElement.MouseLeftButtonDownEvent, _mouseHandler);
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            // handledEventsToo is true so the handler still sees presses that inner elements, such
            // as grid cells, have already marked handled.
            AssociatedObject.AddHandler(UIElement.MouseLeftButtonDownEvent, _mouseHandler, true);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
            AssociatedObject.Unloaded -= AssociatedObject_Unloaded;
        }
    }
}
