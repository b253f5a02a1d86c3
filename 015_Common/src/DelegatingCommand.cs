using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Intuit.LORVIVIO.Common {
    /// <summary>
    /// When a command's CanExecuteChanged is raised.
    /// </summary>
    public enum CanExecuteChangeTrigger {
        /// <summary>WPF's CommandManager.RequerySuggested (input and focus changes).</summary>
        RequerySuggested,
        /// <summary>Only when the owner calls RasiseCanExecuteChanged.</summary>
        Custom,
        /// <summary>When the owner calls RasiseCanExecuteChanged and when any TabControl changes its selected tab.</summary>
        SelectedTabChanged,
    }

    /// <summary>
    /// Allows you to wire Execute and CanExecute up to simple 
    /// methods (delegate), so your don't need to write a custom
    /// ICommand for every Command you want to bind.
    /// (A copy of QBPOSShell.Presentation.Controls.DelegatingCommand, with the change triggers and
    /// the minimum interval between executions.)
    /// </summary>
    public class DelegatingCommand : ICommand {
        private readonly CanExecuteChangeTrigger _trigger;
        private readonly TimeSpan _minInterval;
        private DateTime _lastExecuted = DateTime.MinValue;
        private EventHandler _canExecuteChanged;

        public DelegatingCommand() : this(CanExecuteChangeTrigger.RequerySuggested) {
        }

        /// <summary>
        /// A second Execute within this many milliseconds of the last one is ignored, so a double
        /// click runs the command once.
        /// </summary>
        public DelegatingCommand(int minIntervalMs) : this(CanExecuteChangeTrigger.RequerySuggested) {
            _minInterval = TimeSpan.FromMilliseconds(minIntervalMs);
        }

        public DelegatingCommand(CanExecuteChangeTrigger trigger) {
            _trigger = trigger;
            if (trigger == CanExecuteChangeTrigger.SelectedTabChanged)
                TabWatcher.Add(this);
        }

        //###############################################################################
        //## PROPERTIES #################################################################
        //###############################################################################
        public Action<object> ExecuteRequested { get; set; }
        /// <summary>
        /// When this is null, CanExecute returns true, so an unset predicate means always enabled.
        /// </summary>
        public Func<object, bool> CanExecuteRequested { get; set; }

        /// <summary>
        /// Has CanExecute asked again: through the CommandManager for RequerySuggested, directly
        /// to the handlers otherwise.
        /// </summary>
        public void RasiseCanExecuteChanged() {
            if (_trigger == CanExecuteChangeTrigger.RequerySuggested) {
                InvalidateRequerySuggested();
                return;
            }
            var handler = _canExecuteChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

#region ICommand
        public bool CanExecute( object parameter ) {
            if( CanExecuteRequested != null )
                return CanExecuteRequested( parameter );
            else
                return true;
        }

        public void Execute( object parameter ) {
            if (_minInterval > TimeSpan.Zero) {
                var now = DateTime.UtcNow;
                if (now - _lastExecuted < _minInterval)
                    return;
                _lastExecuted = now;
            }
            if( ExecuteRequested != null )
                ExecuteRequested( parameter );
        }

        public event EventHandler CanExecuteChanged {
            add {
                if (_trigger == CanExecuteChangeTrigger.RequerySuggested)
                    AddRequerySuggested(value);
                else
                    _canExecuteChanged += value;
            }
            remove {
                if (_trigger == CanExecuteChangeTrigger.RequerySuggested)
                    RemoveRequerySuggested(value);
                else
                    _canExecuteChanged -= value;
            }
        }

        // CommandManager is only touched here, so the other triggers work without it.
        private static void AddRequerySuggested(EventHandler handler) {
            CommandManager.RequerySuggested += handler;
        }

        private static void RemoveRequerySuggested(EventHandler handler) {
            CommandManager.RequerySuggested -= handler;
        }

        private static void InvalidateRequerySuggested() {
            CommandManager.InvalidateRequerySuggested();
        }
#endregion

        /// <summary>
        /// Raises CanExecuteChanged on the SelectedTabChanged commands still alive when a
        /// TabControl changes its selected tab.
        /// </summary>
        private static class TabWatcher {
            private static readonly List<WeakReference> _commands = new List<WeakReference>();

            static TabWatcher() {
                EventManager.RegisterClassHandler(typeof(TabControl), Selector.SelectionChangedEvent,
                    new SelectionChangedEventHandler(OnSelectionChanged));
            }

            public static void Add(DelegatingCommand command) {
                lock (_commands)
                    _commands.Add(new WeakReference(command));
            }

            private static void OnSelectionChanged(object sender, SelectionChangedEventArgs e) {
                // Selection changes of the items inside a tab bubble up too; only the tab
                // control's own change counts.
                if (e.OriginalSource != sender)
                    return;
                List<DelegatingCommand> alive = new List<DelegatingCommand>();
                lock (_commands) {
                    _commands.RemoveAll(x => !x.IsAlive);
                    foreach (var x in _commands) {
                        var command = x.Target as DelegatingCommand;
                        if (command != null)
                            alive.Add(command);
                    }
                }
                alive.ForEach(x => x.RasiseCanExecuteChanged());
            }
        }
    }
}
