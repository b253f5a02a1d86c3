using System.Windows.Controls;
using System.Windows.Input;

namespace QBPOSShell.Presentation.View
{
    /// <summary>
    /// The home page's quick find box: an editable combo box listing what the typed text finds.
    /// A hit is picked by a click or by Enter on the highlighted hit.
    /// </summary>
    public class DropDown : ComboBox
    {
        /// <summary>
        /// Up or Down on the closed list opens it to highlight a hit, instead of picking the next one.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (!IsDropDownOpen && HasItems && (e.Key == Key.Up || e.Key == Key.Down) && Keyboard.Modifiers == ModifierKeys.None)
            {
                IsDropDownOpen = true;
                e.Handled = true;
                return;
            }
            base.OnPreviewKeyDown(e);
        }
    }
}
