/*
 * A base class for keyboard navigation inside a Panel. Derived classes decide how to move focus
 * through MatrixNavigate and LinearNavigate, while this class maps keys to those calls. The
 * tunnelling PreviewKeyDown handles Enter, Escape and arrows coming from a TextBox. The bubbling
 * KeyDown handles arrows that reach the panel unhandled, and GotKeyboardFocus selects the whole
 * text of a TextBox that gains focus.
 */
namespace QBPOSShell.Presentation.Interactivity
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;

    using Keyboard = System.Windows.Input.Keyboard;
    using WpfInteractivity = System.Windows.Interactivity;

    public abstract class FormNavigationBehavior<T> : WpfInteractivity.Behavior<T>
        where T : Panel
    {
        protected override void OnAttached()
        {
            this.AssociatedObject.PreviewKeyDown += this.Panel_PreviewKeyDown;
            this.AssociatedObject.KeyDown += this.Panel_KeyDown;
            this.AssociatedObject.GotKeyboardFocus += Panel_GotKeyboardFocus;
            
            base.OnAttached();
        }

        private static void Panel_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (e.OriginalSource is TextBox)
            {
                var control = e.OriginalSource as TextBox;

                if (control.IsInitialized)
                {
                    control.SelectAll();
                }
                else
                {
                    // A TextBox not yet initialized gets its text selected on its Initialized
                    // event instead; SelectText removes itself after the first run.
                    control.Initialized += SelectText;
                }
            }
        }

        private static void SelectText(object sender, EventArgs e)
        {
            if (sender is TextBox)
            {
                var control = sender as TextBox;

                control.Initialized -= SelectText;
                control.SelectAll();
            }
        }

        private void Panel_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right)
            {
                // Up and Down map to vertical, Left and Right to horizontal. Up and Left step -1,
                // Down and Right step 1.
                this.MatrixNavigate(
                                    this.AssociatedObject, 
                                    (e.Key == Key.Up || e.Key == Key.Down) ? Orientation.Vertical : Orientation.Horizontal, 
                                    (e.Key == Key.Up || e.Key == Key.Left) ? -1 : 1);
                e.Handled = true;
            }
        }

        protected abstract void MatrixNavigate(UIElement sender, Orientation orientation, int step);

        private void Panel_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.OriginalSource is TextBox)
            {
                var textBox = e.OriginalSource as TextBox;
                var text = textBox.Text;
                // Edited means text is present and not fully selected. Example: for "abc" with
                // SelectionStart 0 and SelectionLength 3, as right after focus, this is false;
                // with the caret at 2 and nothing selected it is true.
                var textChanged = !String.IsNullOrEmpty(text) && (textBox.SelectionStart != 0 || textBox.SelectionLength != text.Length);

                if (e.Key == Key.Return || e.Key == Key.Return)
                {
                    // A multi-line box keeps Enter for new lines, and no navigation happens.
                    if (textBox.AcceptsReturn)
                    {
                        return;
                    }

                    // Edited text is pushed to the binding source and reselected; unedited text
                    // gets the caret at its end. Either way, focus then moves to the next element.
                    if (textChanged)
                    {
                        BindingExpression expression = textBox.GetBindingExpression(TextBox.TextProperty);
                        if (expression != null)
                        {
                            expression.UpdateSource();
                        }

                        textBox.SelectAll();
                    }
                    else
                    {
                        textBox.SelectionLength = 0;
                        textBox.CaretIndex = text != null ? text.Length : 0;
                    }

                    this.LinearNavigate(this.AssociatedObject, 1);
                    e.Handled = true;
                }
                else if (e.Key == Key.Escape)
                {
                    // Escape reloads the text from the binding source, dropping the edit. With no
                    // edit, the key is left unhandled for other handlers.
                    if (textChanged)
                    {
                        BindingExpression expression = textBox.GetBindingExpression(TextBox.TextProperty);
                        if (expression != null)
                        {
                            expression.UpdateTarget();
                        }

                        textBox.SelectAll();
                        e.Handled = true;
                    }
                }
                else if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right)
                {
                    // While text is being edited, arrows move the caret inside the box instead of
                    // leaving it.
                    if (!textChanged)
                    {
                        this.MatrixNavigate(
                                            textBox, 
                                            (e.Key == Key.Up || e.Key == Key.Down) ? Orientation.Vertical : Orientation.Horizontal, 
                                            (e.Key == Key.Up || e.Key == Key.Left) ? -1 : 1);
                        e.Handled = true;
                    }
                }
            }
        }

        protected abstract void LinearNavigate(UIElement sender, int step);
    }
}
