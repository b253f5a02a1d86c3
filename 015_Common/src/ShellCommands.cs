namespace Intuit.LORVIVIO.Common
{
    using System.Windows.Input;

    /// <summary>
    /// Commands of the entity views, in the pattern of the shell's own ShellCommands.
    /// </summary>
    public static class ShellCommands
    {
        /// <summary>
        /// Opens the item a view points at, in place of the view.
        /// </summary>
        private static readonly RoutedCommand CmdDrillDown = new RoutedCommand("Drill Down", typeof(ShellCommands));

        /// <summary>
        /// Returns from one drill-down step.
        /// </summary>
        private static readonly RoutedCommand CmdGoBack = new RoutedCommand("Go Back", typeof(ShellCommands));

        /// <summary>
        /// Returns from every drill-down step to the main view.
        /// </summary>
        private static readonly RoutedCommand CmdBackToMainView = new RoutedCommand("Back To Main View", typeof(ShellCommands));

        public static RoutedCommand DrillDown
        {
            get { return CmdDrillDown; }
        }

        public static RoutedCommand GoBack
        {
            get { return CmdGoBack; }
        }

        public static RoutedCommand BackToMainView
        {
            get { return CmdBackToMainView; }
        }
    }
}
