using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QBPOSShell.Presentation.KeyboardButton
{
    /// <summary>
    /// Button which can send either simple keys (like Tab, Escape...)
    /// or complex keystroke (like "ab")
    /// </summary>
    public class KeyboardButton : Button
    {
        /// <summary>
        /// String property
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof (KeyboardButton));

        /// <summary>
        /// String property
        /// </summary>
        public static readonly DependencyProperty KeystrokeProperty =
            DependencyProperty.Register("Keystroke", typeof(string), typeof(KeyboardButton));

        /// <summary>
        /// Key property
        /// </summary>
        public static readonly DependencyProperty SimpleKeyProperty =
            DependencyProperty.Register("SimpleKey", typeof(Key), typeof(KeyboardButton));

        /// <summary>
        /// Constructor
        /// </summary>
        public KeyboardButton()
        {
            // Not focusable, so a click leaves Keyboard.FocusedElement on the field that should
            // receive the key or text.
            Focusable = false;
            // Key.None means no simple key, and OnClick falls back to Keystroke.
            SimpleKey = Key.None;
            // find a default style in resource dictionary
            Style = (Style)TryFindResource("ButtonStyle_KeyboardButton");
        }

        /// <summary>
        /// Text of the button
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// Key to be sent on button OnClick
        /// </summary>
        public string Keystroke
        {
            get { return (string)GetValue(KeystrokeProperty); }
            set
            {
                SetValue(KeystrokeProperty, value);
            }
        }

        /// <summary>
        /// Key to be sent on button OnClick
        /// </summary>
        public Key SimpleKey
        {
            get { return (Key)GetValue(SimpleKeyProperty); }
            set
            {
                SetValue(SimpleKeyProperty, value);
            }
        }

        /// <summary>
        /// mouse click event on the button
        /// </summary>
        protected override void OnClick()
        {
            // if it is a simple key, simulate key down event
            if (SimpleKey != Key.None)
            {
                //simulate press a simple key.
                var keyEvent = new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, SimpleKey) { RoutedEvent = Keyboard.KeyDownEvent };
                // SimpleKey wins over Keystroke when both are set. This raises only KeyDown, with
                // a zero timestamp, through the input manager to the focused element.
                InputManager.Current.ProcessInput(keyEvent);
            }
            // else, send a key stroke
            else if (!string.IsNullOrEmpty(Keystroke))
            {
                //simulate key stroke event.
                var keyEvent = new TextCompositionEventArgs(Keyboard.PrimaryDevice, new TextComposition(InputManager.Current, Keyboard.FocusedElement, Keystroke)) { RoutedEvent = UIElement.TextInputEvent };
                // Sent as TextInput to the focused element, so a text box inserts the whole string
                // as if it were typed. A null or empty Keystroke sends nothing.
                InputManager.Current.ProcessInput(keyEvent);
            }
        }

        /// <summary>
        /// used to raise the PropertyChanged event on extraordinary occations
        /// </summary>
        /// <param name="name"></param>
        public void RaisePropertyChanged(string name)
        {
            if(null != PropertyChanged)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Raised by RaisePropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
