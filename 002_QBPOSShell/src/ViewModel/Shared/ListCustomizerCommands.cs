/*
 * Defines three static routed commands for list customizing (flip an entry, change width, change
 * order). Each is created once, so every command binding and handler shares the same instance.
 */
using System.Windows.Input;

namespace QBPOSShell.ViewModel.Shared
{
    public static class ListCustomizerCommands
    {
        private static readonly RoutedCommand CmdFlip = new RoutedCommand("Flip Entry", typeof(ListCustomizerCommands));
        private static readonly RoutedCommand CmdWidth = new RoutedCommand("Change Width", typeof(ListCustomizerCommands));
        private static readonly RoutedCommand CmdOrder = new RoutedCommand("Change Order", typeof(ListCustomizerCommands));

        public static RoutedCommand Flip { get { return CmdFlip; } }
        public static RoutedCommand Width { get { return CmdWidth; } }
        public static RoutedCommand Order { get { return CmdOrder; } }
    }
}
