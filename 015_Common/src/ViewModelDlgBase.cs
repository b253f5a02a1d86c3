using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Intuit.LORVIVIO.Common
{
    /// <summary>
    /// Base of the modal dialogs: the OK and Cancel commands, the buttons the view shows
    /// (CommandElements), and the RequestOK/RequestCancel events on which the overlay closes the
    /// dialog.
    /// </summary>
    public class ViewModelDlgBase : ViewModelBase
    {
        protected readonly ICommand _ok;
        protected readonly ICommand _cancel;
        private string _okText = "OK";
        private string _cancelText = "Cancel";

        public event EventHandler RequestOK;
        public event EventHandler RequestCancel;

        public ViewModelDlgBase()
        {
            _ok = new DelegatingCommand { ExecuteRequested = OKExecute, CanExecuteRequested = OkExecuteEnabled };
            _cancel = new DelegatingCommand { ExecuteRequested = CancelExecute, CanExecuteRequested = CancelExecuteEnabled };
        }

        public ICommand OK
        {
            get { return _ok; }
        }

        protected ICommand Ok
        {
            get { return _ok; }
        }

        public ICommand Cancel
        {
            get { return _cancel; }
        }

        /// <summary>
        /// The caption of the OK button; the buttons are rebuilt when it changes.
        /// </summary>
        public string OKText
        {
            get { return _okText; }
            set
            {
                _okText = value;
                RaisePropertyChanged("OKText");
                RaisePropertyChanged("CommandElements");
            }
        }

        public string CancelText
        {
            get { return _cancelText; }
            set
            {
                _cancelText = value;
                RaisePropertyChanged("CancelText");
                RaisePropertyChanged("CommandElements");
            }
        }

        /// <summary>
        /// True once Cancel has run, so work still under way can tell it was abandoned.
        /// </summary>
        public bool CancelExecuted { get; private set; }

        /// <summary>
        /// Built anew on each read; raise "CommandElements" to have the view read them again.
        /// </summary>
        public IEnumerable<CommandElement> CommandElements
        {
            get { return GetCommandElements(); }
        }

        public IEnumerable<CommandElement> ExtraCommandElements
        {
            get { return GetExtraCommandElements(); }
        }

        /// <summary>
        /// OK (the default button) and Cancel (the cancel button).
        /// </summary>
        protected virtual IEnumerable<CommandElement> GetCommandElements()
        {
            return new List<CommandElement>
            {
                new CommandElement { Caption = OKText, Command = OK, IsDefault = true },
                new CommandElement { Caption = CancelText, Command = Cancel, IsCancel = true },
            };
        }

        /// <summary>
        /// None by default.
        /// </summary>
        protected virtual IEnumerable<CommandElement> GetExtraCommandElements()
        {
            return null;
        }

        public virtual void OKExecute(object obj)
        {
            var handler = RequestOK;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public virtual void CancelExecute(object obj)
        {
            CancelExecuted = true;
            var handler = RequestCancel;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public virtual bool OkExecuteEnabled(object arg)
        {
            return true;
        }

        public virtual bool CancelExecuteEnabled(object arg)
        {
            return true;
        }

        /// <summary>
        /// Drops the RequestOK/RequestCancel handlers along with what the base releases.
        /// </summary>
        public override void Dispose()
        {
            RequestOK = null;
            RequestCancel = null;
            base.Dispose();
        }
    }
}
