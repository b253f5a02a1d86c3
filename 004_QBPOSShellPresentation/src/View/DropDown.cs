using System.Windows.Controls;

namespace QBPOSShell.Presentation.View
{
    /// <summary>
    /// The home page's quick find box: an editable combo box listing what the typed text finds.
    /// </summary>
    public class DropDown : ComboBox
    {
    }
}
