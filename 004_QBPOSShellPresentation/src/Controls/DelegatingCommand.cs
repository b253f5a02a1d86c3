using System;
using System.Windows.Input;

namespace QBPOSShell.Presentation.Controls  {
    /// <summary>
    /// Allows you to wire Execute and CanExecute up to simple 
    /// methods (delegate), so your don't need to write a custom
    /// ICommand for every Command you want to bind.
    /// </summary>
    public class DelegatingCommand : ICommand {

        //###############################################################################
        //## PROPERTIES #################################################################
        //###############################################################################
        public Action<object> ExecuteRequested { get; set; }
        /// <summary>
        /// When this is null, CanExecute returns true, so an unset predicate means always enabled.
        /// </summary>
        public Func<object, bool> CanExecuteRequested { get; set; }


#region ICommand
        public bool CanExecute( object parameter ) {
            if( CanExecuteRequested != null )
                return CanExecuteRequested( parameter );
            else
                return true;
        }

        public void Execute( object parameter ) {
            if( ExecuteRequested != null )
                ExecuteRequested( parameter );
        }

        /// <summary>
        /// CanExecuteChanged is wired to CommandManager.RequerySuggested, so WPF re-queries
        /// CanExecute on input and focus changes; raising a requery by hand goes through
        /// CommandManager.
        /// </summary>
        public event EventHandler CanExecuteChanged {
            add {
                CommandManager.RequerySuggested += value;
            }
            remove {
                CommandManager.RequerySuggested -= value;
            }
        }
#endregion
    }
}
