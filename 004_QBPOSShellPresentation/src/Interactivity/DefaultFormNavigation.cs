namespace QBPOSShell.Presentation.Interactivity
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Keyboard = System.Windows.Input.Keyboard;

    /// <summary>
    /// The Default form navigation class is a helper that allows interaction from form elements
    /// via arrow keys - Up/ Left/ Right... and maps them to form navigation actions
    /// - Up/ Down/ Left/ Right / Next / Previous
    /// </summary>
    public class DefaultFormNavigation : FormNavigationBehavior<Panel>
    {
        /// <summary>
        /// Moves from the element that has keyboard focus, not from the sender; with nothing
        /// focused it does nothing.
        /// </summary>
        protected override void MatrixNavigate(UIElement sender, Orientation orientation, int step)
        {
            var control = Keyboard.FocusedElement as UIElement;
            if (control == null)
            {
                return;
            }

            if (orientation == Orientation.Horizontal)
            {
                // A negative step goes left and any other step goes right.
                control.MoveFocus(step < 0 ? new TraversalRequest(FocusNavigationDirection.Left) : new TraversalRequest(FocusNavigationDirection.Right));
            }
            else
            {
                // A positive step goes down; zero or negative goes up.
                control.MoveFocus(step > 0 ? new TraversalRequest(FocusNavigationDirection.Down) : new TraversalRequest(FocusNavigationDirection.Up));
            }
        }

        protected override void LinearNavigate(UIElement sender, int step)
        {
            var control = Keyboard.FocusedElement as UIElement;
            if (control != null)
            {
                // Next and Previous follow tab order.
                control.MoveFocus(step > 0 ? new TraversalRequest(FocusNavigationDirection.Next) : new TraversalRequest(FocusNavigationDirection.Previous));
            }
        }
    }
}
