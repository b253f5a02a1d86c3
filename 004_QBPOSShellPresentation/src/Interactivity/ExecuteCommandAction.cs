/*
 * A trigger action that runs TargetCommand with CommandParameter when its trigger fires. The
 * parameter passed in by the trigger is not used. With no command bound, the action does nothing,
 * and the command runs only if CanExecute returns true for the same parameter.
 */
namespace QBPOSShell.Presentation.Interactivity
{
    using System.Windows;
    using System.Windows.Input;
    using WpfInteractivity = System.Windows.Interactivity;

    public class ExecuteCommandAction : WpfInteractivity.TriggerAction<FrameworkElement>
    {
        /// <summary>
        /// Both properties are registered without metadata and default to null.
        /// </summary>
        public static readonly DependencyProperty TargetCommandProperty =
            DependencyProperty.Register("TargetCommand", typeof(ICommand), typeof(ExecuteCommandAction));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(ExecuteCommandAction));

        public ICommand TargetCommand
        {
            get { return (ICommand)GetValue(TargetCommandProperty); }
            set { SetValue(TargetCommandProperty, value); }
        }
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        protected override void Invoke(object parameter)
        {
            if (this.TargetCommand != null)
            {
                if (this.TargetCommand.CanExecute(this.CommandParameter))
                {
                    this.TargetCommand.Execute(this.CommandParameter);
                }
            }
        }
    }
}
