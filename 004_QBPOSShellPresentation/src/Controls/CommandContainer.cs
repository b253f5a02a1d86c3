using System.Windows;
using System.Windows.Controls;

namespace QBPOSShell.Presentation.Controls
{
    /// <summary>
    /// Shows the CommandElements of its DataContext (a dialog's view model) as buttons; the
    /// binding and the button template come from its theme style.
    /// </summary>
    public class CommandContainer : ItemsControl
    {
        static CommandContainer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CommandContainer), new FrameworkPropertyMetadata(typeof(CommandContainer)));
        }
    }
}
