/*
 * Raises the RequestKeyboard routed command whenever keyboard focus moves to a TextBox inside the
 * attached element, so a command binding above it can react. The focus handler is hooked on attach
 * and unhooked on detach, and ReactiveRelay lets this command pass its CanExecute filter and
 * ignores it on execute.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace QBPOSShell.Presentation.Interactivity
{
    public class InputScopeBehavior : Behavior<UIElement>
    {
        private static readonly RoutedCommand CmdRequestKeyboard = new RoutedCommand("Request Keyboard", typeof(InputScopeBehavior));

        protected override void OnAttached()
        {
            base.OnAttached();
            base.AssociatedObject.GotKeyboardFocus += HandleKeyboardFocus;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            base.AssociatedObject.GotKeyboardFocus -= HandleKeyboardFocus;
        }

        private static void HandleKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var txt = e.NewFocus as TextBox;
            if (txt == null)
                return;
            // Execution is queued on the dispatcher instead of running inside the focus event, and
            // the focused TextBox is the command target, so the routed command starts its route
            // from that box.
            System.Action action = () => RequestKeyboard.Execute(null, txt);
            ((UIElement)sender).Dispatcher.BeginInvoke(action);
        }

        public static RoutedCommand RequestKeyboard
        {
            get { return CmdRequestKeyboard; }
        }
    }
}
