namespace QBPOSShell.ViewModel.Sale
{
    using System;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interactivity;

    /// <summary>
    /// Card Dip / Swipe Control Behavior to handle case of 
    /// Terminal Based Servers (eg. Shift4 or TSYS etc.)
    /// for magnetic stripe card (using track data), the enter key is pressed after receving track data.
    /// In this case we want to save the data on the textbox and also move to the next field.
    /// </summary>
    public class CardSwipeControlCRRemoveAndNavigateBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// Controls change event reentry
        /// </summary>
        private bool _changing = false;

        /// <summary>
        /// Wire up appropriate event handlers when our behavior
        /// attaches to an instance of a UIElement.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            this.AssociatedObject.PreviewKeyDown += this.AssociatedObject_PreviewKeyDown;
            this.AssociatedObject.TextChanged += this.AssociatedObject_TextChanged;

            // The flag is reset on attach so a behavior reattached after an interrupted change
            // still reacts to text changes.
            _changing = false;
        }

        /// <summary>
        /// Detatch event handlers
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();

            this.AssociatedObject.PreviewKeyDown -= this.AssociatedObject_PreviewKeyDown;
            this.AssociatedObject.TextChanged -= this.AssociatedObject_TextChanged;
        }

        /// <summary>
        /// Gets or sets a value indicating if focus should move
        /// to the next control when data has been saved.
        /// </summary>
        public bool MoveFocus { get; set; }

        /// <summary>
        /// Event handler to indicated that editing operation on the textbox
        /// has been completed. Saves the user data and looks if movement of focus
        /// should happen on the associated text control.
        /// </summary>
        /// <param name="sender">Event originator</param>
        /// <param name="e">Keyboard data</param>
        private void AssociatedObject_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter && e.Key != Key.Return)
            {
                return;
            }

            // Enter is always swallowed, even when focus does not move, so the reader's trailing
            // key never reaches the text box or a default button.
            e.Handled = true;
            
            if (!this.MoveFocus)
            {
                return;
            }

            // A synthetic Tab key is pushed through the input manager so focus moves by the normal
            // tab order, as if the user pressed Tab.
            var tabArgs = new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, Key.Tab);
            tabArgs.RoutedEvent = Keyboard.KeyDownEvent;
            InputManager.Current.ProcessInput(tabArgs);
        }

        /// <summary>
        /// CR sends track data + CR or track data + CRLF
        /// We are now trimming for track, so extra char removed anyway
        /// but lets check for \r and \n only here.. and move to next ctrl
        /// </summary>
        /// <param name="sender">sender of event</param>
        /// <param name="e">event</param>
        private void AssociatedObject_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Setting Text below raises TextChanged again; this guard stops that nested call from
            // reprocessing the text.
            if (_changing)
            {
                return;
            }

            try
            {
                _changing = true;
                if (string.IsNullOrEmpty(this.AssociatedObject.Text))
                {
                    return;
                }

                // Decided before stripping, because the line breaks are the only sign that input
                // ended; text recognised as track data never moves focus here.
                bool isCrLf = !PaymentVM.IsTrackData(this.AssociatedObject.Text) 
                    && (this.AssociatedObject.Text.EndsWith("\r") || this.AssociatedObject.Text.EndsWith("\n"));

                var txt = this.AssociatedObject.Text;
                // All line breaks are removed, not only trailing ones, so "1234\r\n" becomes
                // "1234".
                txt = txt.Replace("\n", "");
                txt = txt.Replace("\r", "");
                this.AssociatedObject.Text = txt;

                // Focus stays put when the text was only line breaks, since nothing remains after
                // stripping.
                if (isCrLf && !string.IsNullOrEmpty(txt))
                {
                    //moving away to next item
                    this.AssociatedObject.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }

            }
            finally
            {
                // Cleared in finally so the early return on empty text, or a failure, cannot leave
                // the handler disabled.
                _changing = false;
            }
        }
    }
}
