using System.Windows.Controls;

namespace QBPOSShell.Presentation.View
{
    /// <summary>
    /// Text box of a list search.
    /// </summary>
    public class FindBox : TextBox
    {
    }
}
