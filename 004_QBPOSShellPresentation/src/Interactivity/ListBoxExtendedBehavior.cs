/*
 * Turns a click on an item's text or border, or a Return key press with no modifiers, into a call
 * of the bindable SelectCommand, passing the list box's current SelectedItem. The mouse handler is
 * added with handledEventsToo set to true, so it still sees clicks that the ListBox or its items
 * have already marked handled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace QBPOSShell.Presentation.Interactivity
{
    public class ListBoxExtendedBehavior : Behavior<ListBox>
    {
        public static readonly DependencyProperty SelectCommandProperty =
            DependencyProperty.Register("SelectCommand",
                                        typeof (ICommand),
                                        typeof (ListBoxExtendedBehavior));

        /// <summary>
        /// Kept in a field so that RemoveHandler in OnDetaching gets the same delegate instance
        /// that AddHandler registered.
        /// </summary>
        private readonly MouseButtonEventHandler _mouseHandler;

        public ListBoxExtendedBehavior()
        {
            _mouseHandler = HandleMouse;
        }

        public ICommand SelectCommand
        {
            get { return (ICommand)GetValue(SelectCommandProperty); }
            set { SetValue(SelectCommandProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.AddHandler(UIElement.MouseLeftButtonDownEvent, _mouseHandler, true);
            this.AssociatedObject.KeyDown += HandleKeyDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.RemoveHandler(UIElement.MouseLeftButtonDownEvent, _mouseHandler);
            this.AssociatedObject.KeyDown -= HandleKeyDown;
        }

        private void HandleMouse(object sender, MouseButtonEventArgs e)
        {
            // Only clicks whose original source is a TextBlock or a Border count, so clicks on
            // other visual parts are ignored.
            if (!(e.OriginalSource is TextBlock || e.OriginalSource is Border))
                return;
            if (SelectCommand == null)
                return;
            SelectCommand.Execute(this.AssociatedObject.SelectedItem);
        }

        private void HandleKeyDown(object sender, KeyEventArgs e)
        {
            // Shift+Return, Ctrl+Return and other keys are ignored.
            if (!(e.Key == Key.Return && e.KeyboardDevice.Modifiers == ModifierKeys.None))
                return;
            if (SelectCommand == null)
                return;
            // The key is marked handled only when a command exists, so Return still reaches other
            // handlers when no SelectCommand is bound.
            e.Handled = true;
            SelectCommand.Execute(this.AssociatedObject.SelectedItem);
        }
    }
}
