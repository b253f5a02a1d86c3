namespace QBPOSShell.ViewModel
{
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media.Media3D;
    using AlvaTro.Windows;

    /// <summary>
    /// Shell's commands.
    /// </summary>
    public static class ShellCommands
    {
        /// <summary>
        /// Command to switch a view's visual state.
        /// </summary>
        private static readonly RoutedCommand CmdGoToState = new RoutedCommand("Go To State", typeof(ShellCommands));

        /// <summary>
        /// used to switch to more details in a particular chart
        /// </summary>
        private static readonly RoutedCommand CmdDrillDown = new RoutedCommand("Drill Down", typeof(ShellCommands));

        /// <summary>
        /// Command to switch to multiple visual states.
        /// Note * visual state groups. We switch all states within the groups passed at once.
        /// </summary>
        private static readonly RoutedCommand CmdSwitchTo = new RoutedCommand("Switch To...", typeof(ShellCommands));

        /// <summary>
        /// Gets the Go To State command.
        /// </summary>
        public static RoutedCommand GoToState
        {
            // Each command is a single static instance so routed bindings in any view refer to the
            // same object.
            get { return CmdGoToState; }
        }

        /// <summary>
        /// Gets the drill Down command.
        /// </summary>
        public static RoutedCommand DrillDown
        {
            // Owner type is ShellCommands, so the command is identified by this class plus its
            // name.
            get { return CmdDrillDown; }
        }

        /// <summary>
        /// Gets the Switch To command.
        /// </summary>
        public static RoutedCommand SwitchTo
        {
            // Per the field's note, all states in the groups passed are switched together rather
            // than one at a time.
            get { return CmdSwitchTo; }
        }
    }
}
