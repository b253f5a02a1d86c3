/*
 * View model that holds a navigator and a command for opening a sync widget. Both command
 * delegates resolve ShellVM from the main menu's Autofac context on every call and defer to the
 * shell's own OpenSyncWidget command.
 */
using Autofac;
using Intuit.LORVIVIO.Common;
using QBPOSShell.ViewModel;

namespace QBPOSShell.View.HomePage.Navigator {
    public class POSNavigatorVM {
        /// <summary>
        ///     Creates a new instance of Navigator
        /// </summary>
        public POSNavigatorVM(NavigatorVM navigator) {
            Navigator = navigator;
            OpenSyncWidgetCommand = new DelegatingCommand {
                ExecuteRequested = ExecuteOpenSyncWidget,
                CanExecuteRequested = CanExecuteExecuteOpenSyncWidget,
            };
        }

        public NavigatorVM Navigator { get; private set; }

        public DelegatingCommand OpenSyncWidgetCommand { get; private set; }

        private void ExecuteOpenSyncWidget(object obj) {
            var shell = Navigator.MainMenu.Context.Resolve<ShellVM>();
            // Passes null, so any parameter given to this command is ignored.
            shell.OpenSyncWidget.Execute(null);
        }

        /// <summary>
        /// Enabled only when the shell's command can run and CanSyncToCloud is true.
        /// </summary>
        private bool CanExecuteExecuteOpenSyncWidget(object arg) {
            var shell = Navigator.MainMenu.Context.Resolve<ShellVM>();
            return shell.OpenSyncWidget.CanExecute(null) && shell.CanSyncToCloud;
        }
    }
}
