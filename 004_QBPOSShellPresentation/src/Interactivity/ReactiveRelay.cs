/*
 * Connects a FrameworkElement's routed commands to a ReactiveVM. CanExecute queries and executions
 * that reach the element are answered by the view model, except for a few framework commands that
 * are let through untouched. When a view model is assigned, it supplies two streams: one asks for
 * the focused TextBox's binding to be flushed, and one switches commands on or off, with the
 * disabled ones kept in _disabledCommands. Command and input handlers are attached on Loaded and
 * removed on Unloaded, and the logger is created in OnAttached.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interactivity;
using Intuit.LORVIVIO.Common;
using ZenvoVel.Logging;

namespace QBPOSShell.Presentation.Interactivity
{
    public class ReactiveRelay : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Commands that the view model reported as disabled; GetCanExecute answers false for these
        /// without asking the view model.
        /// </summary>
        private HashSet<RoutedCommand> _disabledCommands = new HashSet<RoutedCommand>();
        private Logger _logger;
        /// <summary>
        /// Held in a field so that RemoveHandler gets the same delegate that AddHandler registered.
        /// </summary>
        private readonly TextCompositionEventHandler _textInputHandler;

        public ReactiveRelay()
        {
            _textInputHandler = TbTextInput;
        }

        public ReactiveVM ReactiveVM
        {
            get { return (ReactiveVM)GetValue(ReactiveVMProperty); }
            set { SetValue(ReactiveVMProperty, value); }
        }

        private static void OnReactiveVMChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Subscriptions are made each time a non-null view model is set; setting null
            // subscribes to nothing.
            var rvm = (ReactiveVM)e.NewValue;

            if (rvm == null)
                return;

            // The binding-update stream is handled by a static method that acts on whichever
            // TextBox has keyboard focus, not on this element.
            rvm.WhenBindingNeedsUpdate.Subscribe(unit => DoUpdateBinding(unit));

            // commands that are disabled need to intercept
            // keyboard and mouse events when attempted
            rvm.WhenCommandEnabledOrDisabled
               .Subscribe(((ReactiveRelay)d).DoUpdateCommandEnableStatus);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            _logger = new Logger(GetType());

            this.AssociatedObject.Loaded += AssociatedObjectLoaded;
            this.AssociatedObject.Unloaded += AssociatedObjectUnloaded;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.Loaded -= AssociatedObjectLoaded;
            this.AssociatedObject.Unloaded -= AssociatedObjectUnloaded;
        }

        private void AssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            CommandManager.AddExecutedHandler(this.AssociatedObject, DoExecute);
            CommandManager.AddCanExecuteHandler(this.AssociatedObject, GetCanExecute);
            this.AssociatedObject.IsEnabledChanged += IsEnabledChanged;
            // handledEventsToo is true, so typing clears the Save block even when the TextBox has
            // already handled the text input.
            this.AssociatedObject.AddHandler(UIElement.TextInputEvent, _textInputHandler, true);
        }

        private void AssociatedObjectUnloaded(object sender, RoutedEventArgs e)
        {
            CommandManager.RemoveExecutedHandler(this.AssociatedObject, DoExecute);
            CommandManager.RemoveCanExecuteHandler(this.AssociatedObject, GetCanExecute);
            this.AssociatedObject.IsEnabledChanged -= IsEnabledChanged;
            this.AssociatedObject.RemoveHandler(UIElement.TextInputEvent, _textInputHandler);
        }

        private void GetCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Any other command is answered here: false when its last status update disabled it,
            // otherwise whatever CheckCanExecute decides. For example, after (Save, false) Save
            // stays false until text input or (Save, true) arrives.
            var command = e.Command as RoutedCommand;
            // These commands are left unhandled so they keep routing to their usual bindings; for
            // example, ScrollBar's line commands keep scrolling.
            if (command != null)
                if (command == InputScopeBehavior.RequestKeyboard ||
                    command.OwnerType == typeof(ScrollBar) ||
                    command.OwnerType == typeof(EditingCommands))
                    return; // allow required commands through to vm
            
            // some of these don't work so well, lots of exceptions, so
            // we'll just handle it
            e.Handled = true;

            // override can execute
            e.CanExecute = !_disabledCommands.Contains((RoutedCommand)e.Command);

            // we should question the view model
            if (e.CanExecute && ReactiveVM != null)
                ReactiveVM.CheckCanExecute(e);
        }

        private void DoExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // ignore keyboard request
            if (e.Command == InputScopeBehavior.RequestKeyboard)
                return;

            // The message is built only when the delegate runs, and it names the command, whether
            // it was handled, and the type of the nearest UserControl ancestor.
            _logger.Debug(() => string.Format("{0}{1} seen by {2}",
                ((RoutedCommand)e.Command).Name,
                e.Handled ? "(handled)" : "",
                XamlHelper.ParentOfType<UserControl>(AssociatedObject).GetType()));

            // Commands already handled elsewhere are logged but not passed to the view model.
            if (ReactiveVM != null && !e.Handled)
                ReactiveVM.CommandExecute(e);
        }

        private void IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ReactiveVM == null)
                return;
            // Forwards the element's new IsEnabled value to the view model.
            ReactiveVM.EnabledChanged((bool)e.NewValue);
        }

        private void TbTextInput(object sender, TextCompositionEventArgs e)
        {
            // Any text input re-enables Save, whatever the view model last reported for it.
            _disabledCommands.Remove(ApplicationCommands.Save);
        }

        private void DoUpdateCommandEnableStatus(Tuple<RoutedCommand, bool> commandEnableChange)
        {
            // Item2 true removes the command from the disabled set and false adds it; repeated
            // updates have no further effect on the set.
            if (commandEnableChange.Item2)
                _disabledCommands.Remove(commandEnableChange.Item1);
            else
                _disabledCommands.Add(commandEnableChange.Item1);
        }

        private static void DoUpdateBinding(Unit unit)
        {
            // Uses global keyboard focus, so the flush applies to the focused TextBox even when it
            // lies outside this element.
            var tb = Keyboard.FocusedElement as TextBox;
            if (tb == null)
                return;

            BindingExpression be = tb.GetBindingExpression(TextBox.TextProperty);

            if (be == null)
                return;

            // Writes the current Text to the binding source at once, whatever the binding's
            // UpdateSourceTrigger is.
            be.UpdateSource();
        }

        public static readonly DependencyProperty ReactiveVMProperty =
            DependencyProperty.Register("ReactiveVM", typeof(ReactiveVM), typeof(ReactiveRelay), 
                new FrameworkPropertyMetadata(OnReactiveVMChanged));
    }
}
