using Intuit.LORVIVIO.QBPOSInterop;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace QBPOSShell.Utils
{
    //Helper class to make IDesignableCommands (for Sidekick)
    //Also raises IPropertyChanged because a button may retrieve
    //its Caption from the command (because a command may change
    //its caption based on some flag in the viewmodel)
    public class SideCommand : IDesignableCommand, ICommand, INotifyPropertyChanged
    {
        private string _caption;

        public ICommand Command { get; set; }
        public object Parameter { get; set; }

        public Func<bool> GetVisibility { get; set; }
        public Func<string> GetCaption { get; set; }

        public void Execute(object parameter)
        {
            // A preset Parameter takes precedence over the one the caller passes, so a button's
            // own CommandParameter is ignored whenever Parameter is set.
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
                // A caption set explicitly wins. An empty or null one falls back to GetCaption,
                // and with no GetCaption either the result is null.
                if (string.IsNullOrEmpty(_caption))
                    return GetCaption != null ? GetCaption() : null;
                return _caption;
            }
            set
            {
                _caption = value;
                // Only assigning Caption raises the change. When GetCaption's result changes,
                // RaisePropertyChanged("Caption") must be called from outside.
                RaisePropertyChanged("Caption");
            }
        }

        public string Group { get; set; }

        // do not initialize, default is false
        public bool IsDefault { get; set; }

        public string ID { get; set; }

        /// <summary>
        /// No GetVisibility delegate means the command is always visible.
        /// </summary>
        public bool IsVisible { get { return (GetVisibility == null || GetVisibility() == true); } }

        public event EventHandler CanExecuteChanged
        {
            // Subscriptions are forwarded to the inner command, so requery notifications come from
            // it directly.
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
