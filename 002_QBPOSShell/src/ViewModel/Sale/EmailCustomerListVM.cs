/*
 * Lets the user pick one customer from a supplied list and returns that customer's SID and Email
 * to the owner through Result and CloseAction. CheckBoxCommand unticks every other customer, so at
 * most one stays selected. SaveEmailCommand reads the single ticked customer, showing an Error
 * when none is ticked. CloseCommand closes with Result set to false.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Intuit.LORVIVIO.Common;
using System;
using Autofac;
using Intuit.LORVIVIO.BusinessLogic.Model;

namespace QBPOSShell.ViewModel.Sale
{
    public class EmailCustomerListVM : Intuit.LORVIVIO.Common.ViewModelDlgBase, INotifyPropertyChanged
    {

        #region Private Members
        private IComponentContext _context;
        private IList<Customer> _Customerlist;
        private string _Error;
        #endregion

        #region Public Members
        public Action CloseAction { get; set; }
        public bool Result { get; set; }
        public long SID { get; set; }
        public string Email { get; set; }
        #endregion

        #region Public Property Notification


        public IList<Customer> Customerlist
        {
            get { return _Customerlist; }
            private set
            {
                _Customerlist = value;
                this.RaisePropertyChanged("Customerlist");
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

        public DelegatingCommand SaveEmailCommand { get; private set; }
        public DelegatingCommand CloseCommand { get; private set; }
        public DelegatingCommand CheckBoxCommand { get; private set; }
        #endregion
        /// <summary>
        /// The list is kept by reference, so ticking customers changes the caller's Customer
        /// objects.
        /// </summary>
        public EmailCustomerListVM(IComponentContext context, IList<Customer> customerlist)
        {
            this._context = context;
            this.Customerlist = customerlist;

            this.SaveEmailCommand = new DelegatingCommand
            {
                ExecuteRequested = x => this.PerformAction(x)
            };
            this.CloseCommand = new DelegatingCommand { ExecuteRequested = this.CloseExecuted };
            this.CheckBoxCommand = new DelegatingCommand { ExecuteRequested = this.CheckBoxCommandExecuted };
            this.Result = false;
        }

        private void CheckBoxCommandExecuted(object sender)
        {
            var viewModel = (Customer)sender;
            // ToList forces the lazy Select so its side effect runs. Customers sharing the clicked
            // customer's SID keep their state.
            Customerlist.Where(m => m.SID != viewModel.SID).Select(m => { m.IsSelected = false; return m; }).ToList();
        }

        private void PerformAction(object obj)
        {
            EmailCustomerListVM viewmodel = (EmailCustomerListVM)obj;
            // SingleOrDefault returns 0 when nothing is ticked, which triggers the error. It
            // relies on CheckBoxCommand keeping at most one tick, since two ticked customers would
            // make it throw. A ticked customer whose SID is 0 is also treated as no selection.
            this.SID = viewmodel.Customerlist.Where(m => m.IsSelected == true).Select(m => m.SID).SingleOrDefault();
            if (this.SID == 0)
            {
                this.Error = "Please select customer";
                return;
            }
            // Email comes from the same ticked customer. Result is set only after both values are
            // stored, so the owner should read them only when Result is true.
            this.Email = viewmodel.Customerlist.Where(m => m.IsSelected == true).Select(m => m.Email).SingleOrDefault();
            this.Result = true;
            this.CloseAction.Invoke();

        }
        /// <summary>
        /// Closes without a selection. SID and Email keep whatever a previous save stored.
        /// </summary>
        private void CloseExecuted(object sender)
        {
            this.Result = false;
            this.CloseAction.Invoke();

        }
    }
}
