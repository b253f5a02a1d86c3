/*
 * Validates an email address typed into a dialog and reports the outcome through Result and
 * CloseAction. SaveEmailCommand checks the address; only when it passes does it trim it, set
 * Result to true and call CloseAction. CloseCommand sets Result to false and calls CloseAction.
 * Error carries the message shown after a failed check.
 */
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace QBPOSShell.ViewModel.Sale
{
    /// <summary>
    /// The owner must assign CloseAction before either command can run. It reads Result and Email
    /// after CloseAction is called.
    /// </summary>
    public class CustomerEmailDlgVM : ViewModelDlgBase, INotifyPropertyChanged
    {
        #region Private Members
        private IComponentContext _context;
        private string _Email;
        private string _Error;
        private bool _IsNewCustomer;
        #endregion

        #region Public Property Notification

        public Action CloseAction { get; set; }
        public bool Result { get; set; }

        public DelegatingCommand SaveEmailCommand { get; private set; }
        public DelegatingCommand CloseCommand { get; private set; }
        /// <summary>
        /// The setter raises no change notification, so the trimmed value written by PerformAction
        /// is not pushed back to the view.
        /// </summary>
        public string Email
        {
            get { return _Email; }
            set
            {
                _Email = value;
            }
        }
        public string Error
        {
            get { return this._Error; }
            set
            {
                this._Error = value;
                this.RaisePropertyChanged("Error");
            }
        }
        public bool IsNewCustomer
        {
            get { return _IsNewCustomer; }
            set
            {
                _IsNewCustomer = value;
            }
        }
        #endregion
        public CustomerEmailDlgVM(IComponentContext context)
        {
            this._context = context;

            this.SaveEmailCommand = new DelegatingCommand
            {
                ExecuteRequested = x => this.PerformAction(x)
            };
            this.CloseCommand = new DelegatingCommand { ExecuteRequested = this.CloseExecuted };
            this.Result = false;
        }

        /// <summary>
        /// The command parameter must be this dialog's view model. Null, blank and malformed input
        /// all produce the same Error and leave the dialog open.
        /// </summary>
        private void PerformAction(object obj)
        {

            CustomerEmailDlgVM viewmodel = (CustomerEmailDlgVM)obj;
            if (viewmodel.Email == null)
            {
                this.Error = "Please enter a valid email address";
                return;
            }

            if (viewmodel.Email.Trim() == "")
            {
                this.Error = "Please enter a valid email address";
                return;
            }

            if (!IsValidEmailAddress(viewmodel.Email.Trim()))
            {
                this.Error = "Please enter a valid email address";
                return;
            }
            viewmodel.Email = viewmodel.Email.Trim();
            this.Result = true;  
            this.CloseAction.Invoke();

        }

        private bool IsValidEmailAddress(string s)
        {
            Regex regex = new Regex(@"^[\w-\.]+@([\w-]+\.)+[\w-]{2,4}$");
            return regex.IsMatch(s);
        }
        private void CloseExecuted(object sender)
        {
            this.Result = false;
            this.CloseAction.Invoke();
        }
    }
}
