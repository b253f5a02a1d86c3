using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using ZenvoVel.Logging;

namespace Intuit.LORVIVIO.Common
{
    /// <summary>
    /// Bridges WPF routed commands to Rx. The view's ReactiveRelay forwards Executed and
    /// CanExecute here; the view model sends back which commands to enable or disable, and
    /// requests to push the focused TextBox's text into its binding.
    /// </summary>
    public class ReactiveVM
    {
        private readonly Logger _logger;
        private readonly Subject<ExecutedRoutedEventArgs> _commands = new Subject<ExecutedRoutedEventArgs>();
        private readonly Subject<Unit> _whenBindingNeedsUpdate = new Subject<Unit>();
        private readonly Subject<Tuple<RoutedCommand, bool>> _whenCommandEnabledOrDisabled = new Subject<Tuple<RoutedCommand, bool>>();

        public ReactiveVM(string name)
        {
            _logger = new Logger(name);
        }

        /// <summary>
        /// The commands executed in the view. A subscriber may mark one handled (MarkHandled) to
        /// stop its routing.
        /// </summary>
        public IObservable<ExecutedRoutedEventArgs> Commands
        {
            get { return _commands; }
        }

        /// <summary>
        /// The view answers each value by pushing the focused TextBox's text to its source.
        /// </summary>
        public IObservable<Unit> WhenBindingNeedsUpdate
        {
            get { return _whenBindingNeedsUpdate; }
        }

        /// <summary>
        /// Item2 false disables the command in the view, true enables it again.
        /// </summary>
        public IObservable<Tuple<RoutedCommand, bool>> WhenCommandEnabledOrDisabled
        {
            get { return _whenCommandEnabledOrDisabled; }
        }

        public IObserver<Tuple<RoutedCommand, bool>> CanExecuteObserver
        {
            get { return _whenCommandEnabledOrDisabled; }
        }

        /// <summary>
        /// Asked for the commands the view has not disabled; a handler may set CanExecute false.
        /// </summary>
        public event CanExecuteRoutedEventHandler CanExecute;

        /// <summary>
        /// On subscription the view pushes pending text into the bindings, then one Unit
        /// follows, so what comes after reads the typed values.
        /// </summary>
        public IObservable<Unit> UpdateBinding()
        {
            return Observable.Defer(() =>
            {
                _whenBindingNeedsUpdate.OnNext(Unit.Default);
                return Observable.Return(Unit.Default);
            });
        }

        public void CheckCanExecute(CanExecuteRoutedEventArgs e)
        {
            var handler = CanExecute;
            if (handler != null)
                handler(this, e);
        }

        public void CommandExecute(ExecutedRoutedEventArgs e)
        {
            _logger.Debug(() => "Command " + ((RoutedCommand)e.Command).Name);
            _commands.OnNext(e);
        }

        /// <summary>
        /// When the view is enabled again, WPF is asked to query CanExecute anew.
        /// </summary>
        public void EnabledChanged(bool isEnabled)
        {
            if (isEnabled)
                CommandManager.InvalidateRequerySuggested();
        }
    }
}
