/*
 * Selects all of a TextBox's text when the box gains focus by keyboard or by mouse, and reports
 * through the two-way IsAllSelected property whether the whole non-empty text is selected. The
 * mouse path depends on event order: PreviewMouseLeftButtonDown records whether everything was
 * already selected before the click, and GotMouseCapture then uses that flag to decide whether to
 * select all.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace QBPOSShell.Presentation.Interactivity
{
    public class SelectAllTextOnFocusBehavior : Behavior<TextBox>
    {
        public static readonly DependencyProperty IsAllSelectedProperty =
            DependencyProperty.Register("IsAllSelected", typeof(bool), typeof(SelectAllTextOnFocusBehavior),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// True when a left press began with the whole text selected; it is read and cleared by the
        /// next mouse capture.
        /// </summary>
        private bool _selectedAll;

        public bool IsAllSelected
        {
            get { return (bool)GetValue(IsAllSelectedProperty); }
            set { SetValue(IsAllSelectedProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.GotKeyboardFocus += AssociatedObjectGotKeyboardFocus;
            AssociatedObject.GotMouseCapture += AssociatedObjectGotMouseCapture;
            AssociatedObject.PreviewMouseLeftButtonDown += AssociatedObjectMouseLeftDown;
            AssociatedObject.SelectionChanged += AssociatedObjectSelectionChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.GotKeyboardFocus -= AssociatedObjectGotKeyboardFocus;
            AssociatedObject.GotMouseCapture -= AssociatedObjectGotMouseCapture;
            AssociatedObject.PreviewMouseLeftButtonDown -= AssociatedObjectMouseLeftDown;
            AssociatedObject.SelectionChanged -= AssociatedObjectSelectionChanged;
        }

        private void AssociatedObjectSelectionChanged(object sender, RoutedEventArgs e)
        {
            // Empty text counts as not all selected; otherwise a zero-length selection would equal
            // the zero text length.
            IsAllSelected = AssociatedObject.Text.Length > 0 && AssociatedObject.SelectionLength == AssociatedObject.Text.Length;
        }

        private void AssociatedObjectGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            AssociatedObject.SelectAll();
            // Cleared so that the mouse capture following a click into an unfocused box still
            // selects all.
            _selectedAll = false;
        }

        private void AssociatedObjectGotMouseCapture(object sender, MouseEventArgs e)
        {
            // When the click began with all text already selected, SelectAll is skipped and the
            // click is free to change the selection.
            if (_selectedAll)
            {
                _selectedAll = false;
                return;
            }
            AssociatedObject.SelectAll();
        }

        private void AssociatedObjectMouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            _selectedAll = AssociatedObject.Text.Length > 0 && AssociatedObject.SelectionLength == AssociatedObject.Text.Length;
        }
    }
}
