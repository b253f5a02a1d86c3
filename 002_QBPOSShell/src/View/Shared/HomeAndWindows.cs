using System.Windows.Controls;

namespace QBPOSShell.View.Shared
{
    /// <summary>
    /// The side panel's Home button; the side panel sets its height and hides it when collapsed.
    /// </summary>
    public class HomeAndWindows : Button
    {
    }
}
