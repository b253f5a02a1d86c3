/*
 * Extends the combo box with a text length limit and a switch that skips its own preview key
 * handling while the drop-down is closed. OnGotFocus finds the editable text box through the
 * automation peer tree and copies MaxLength onto it. The limit is therefore applied each time
 * focus arrives, not when the property changes.
 */
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;

namespace QBPOSShell.Presentation.MaxLengthComboBox
{
    /// <summary>
    /// Control used to display field with AutoCompleteNumberCombobox
    /// </summary>
    public class MaxLengthComboBox : ComboBox
    {
        /// <summary>
        /// MaxLength Dependency Property
        /// </summary>
        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength",
                      typeof(int),
                      typeof(MaxLengthComboBox), new FrameworkPropertyMetadata(0));

        /// <summary>
        /// IsPreviewKeyDownSkipped Dependency Property
        /// </summary>
        public static readonly DependencyProperty IsPreviewKeyDownSkippedProperty = DependencyProperty.Register("IsPreviewKeyDownSkipped",
                      typeof(bool),
                      typeof(MaxLengthComboBox), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Makes the control look up a default style keyed to its own type instead of the ComboBox
        /// style.
        /// </summary>
        static MaxLengthComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(MaxLengthComboBox),
                new FrameworkPropertyMetadata(typeof(MaxLengthComboBox)));
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public MaxLengthComboBox()
        {

            // Zero is the text box value for no length limit.
            MaxLength = 0;
        }

        /// <summary>
        /// OnPreviewKeyDown method
        /// </summary>
        /// <param name="e">KeyEventArgs event parameter</param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // With the drop-down open, the base handling always runs; while it is closed and
            // IsPreviewKeyDownSkipped is true, keys bypass the combo box's preview processing.
            if (IsDropDownOpen || !IsPreviewKeyDownSkipped)
                base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// OnGotFocus method
        /// </summary>
        /// <param name="e">RoutedEventArgs event parameter</param>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);

            // The automation children include the template's TextBox peer, whose Owner is the
            // TextBox itself; if no such peer is found, nothing is set.
            var peer = new ComboBoxAutomationPeer(this);
            var children = peer.GetChildren();
            if (children == null) 
                return;

            foreach (var tb in children.OfType<TextBoxAutomationPeer>())
            {
                ((TextBox)tb.Owner).MaxLength = MaxLength;
                // Only the first text box peer gets the limit.
                break;
            }
        }

        /// <summary>
        /// Get/Set MaxLength
        /// </summary>
        public int MaxLength
        {
            // Defaults to 0 through the property metadata.
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }


        /// <summary>
        /// Get/Set IsPreviewKeyDownSkipped
        /// </summary>
        public bool IsPreviewKeyDownSkipped
        {
            get { return (bool)GetValue(IsPreviewKeyDownSkippedProperty); }
            set { SetValue(IsPreviewKeyDownSkippedProperty, value); }
        }
    }
}
