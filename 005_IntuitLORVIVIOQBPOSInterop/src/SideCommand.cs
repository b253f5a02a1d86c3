/*
 * Wraps an ICommand as a designable command whose parameter, caption and visibility can be fixed
 * values or delegates.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    //Helper class to make IDesignableCommands (for Sidekick)
    //Also raises IPropertyChanged because a button may retrieve
    //its Caption from the command (because a command may change
    //its caption based on some flag in the viewmodel)
    public class SideCommand : IDesignableCommand
    {
        private string _caption;

        public ICommand Command { get; set; }
        public object Parameter { get; set; }

        public Func<bool> GetVisibility { get; set; }
        public Func<string> GetCaption { get; set; }

        public void Execute(object parameter)
        {
            // A fixed Parameter overrides the caller's value, which is used only when Parameter is
            // null.
            Command.Execute(Parameter ?? parameter);
        }

        public bool CanExecute(object parameter)
        {
            return Command.CanExecute(Parameter ?? parameter);
        }

        public string Caption
        {
            get
            {
                // A stored caption wins; if it is empty or null, GetCaption supplies one, and with
                // no delegate the caption is null.
                if (string.IsNullOrEmpty(_caption))
                    return GetCaption != null ? GetCaption() : null;
                return _caption;
            }
            set
            {
                _caption = value;
                RaisePropertyChanged("Caption");
            }
        }

        public string Group { get; set; }

        public Defaultness Defaultness { get; set; }

        public string ID { get; set; }

        /// <summary>
        /// With no GetVisibility the command is visible; IsVisible has no setter, so owners such as
        /// POSCommands call RaisePropertyChanged("IsVisible") to refresh it.
        /// </summary>
        public bool IsVisible { get { return (GetVisibility == null || GetVisibility() == true); } }

        public event EventHandler CanExecuteChanged
        {
            // Handlers go straight to the wrapped command, so Command must be set before anything
            // subscribes.
            add { Command.CanExecuteChanged += value; }
            remove { Command.CanExecuteChanged -= value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
