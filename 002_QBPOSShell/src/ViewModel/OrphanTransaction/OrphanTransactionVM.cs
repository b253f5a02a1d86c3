/*
 * Loads orphan receipts that carry credit or gift card EFT records, shows them as grouped rows,
 * and sends a per-receipt REPL command for each row the user ticks. BindData groups receipt rows
 * by SID into OrphanTransactions with EftRecordInfo children, then drops any transaction with no
 * unvoided credit or gift record. PerformAction hands the ticked rows to a thread-pool worker that
 * runs them one at a time. Before each next row, the worker blocks on a shared AutoResetEvent
 * until that command's completion callback fires on the UI dispatcher. Progress, failure and
 * success callbacks update each row's Status and Message, while _isActionInProgres and IsHitTest
 * keep the screen locked until the batch ends.
 */
using Autofac;
using Intuit.LORVIVIO.BusinessLogic;
using Intuit.LORVIVIO.BusinessLogic.Receipt;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using ZenvoVel.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace QBPOSShell.ViewModel.OrphanTransaction
{
    /// <summary>
    /// View model for the orphan transaction dialog. The constructor loads the grid at once, so the
    /// container must be able to supply the receipt business logic when this is built.
    /// </summary>
    public class OrphanTransactionVM : ViewModelDlgBase, INotifyPropertyChanged
    {
        private IComponentContext _context;
        private readonly POSService _posService;
        private Logger _logger;
        /// <summary>
        /// Set from the moment a batch starts until the worker's final dispatcher callback. While
        /// set, it disables ExecuteCommand and makes CloseExecuted ignore clicks.
        /// </summary>
        private bool _isActionInProgres;

        public DelegatingCommand ExecuteCommand { get; private set; }
        public DelegatingCommand CloseCommand { get; private set; }
        public DelegatingCommand ExpandCollapseCommand { get; private set; }

        private ObservableCollection<OrphanTransactions> _orphanTransactionsCollection;

        public ObservableCollection<OrphanTransactions> OrphanTransactionsCollection
        {
            get { return _orphanTransactionsCollection; }
            private set
            {
                _orphanTransactionsCollection = value;
                RaisePropertyChanged("OrphanTransactionsCollection");
            }
        }

        /// <summary>
        /// Shared between the worker and the UI dispatcher. Each command's completion callback sets
        /// it, which releases the worker's single wait. Because it resets itself, the next
        /// transaction waits afresh.
        /// </summary>
        private AutoResetEvent _waitHandle = new AutoResetEvent(false);
        public OrphanTransactionVM(IComponentContext context)
        {
            this._context = context;
            _posService = _context.Resolve<POSService>();
            _logger = new Logger(GetType());

            OrphanTransactionsCollection = new ObservableCollection<OrphanTransactions>();
            // With the Custom trigger, the Execute button re-queries CanExecuteRequested only when
            // RasiseCanExecuteChanged is called, which EnableDisableOtherItems does after each
            // change to _isActionInProgres.
            ExecuteCommand = new DelegatingCommand(CanExecuteChangeTrigger.Custom)
            {
                ExecuteRequested = x => PerformAction(Convert.ToString(x)),
                CanExecuteRequested = x => !_isActionInProgres
            };
            CloseCommand = new DelegatingCommand { ExecuteRequested = CloseExecuted };
            ExpandCollapseCommand = new DelegatingCommand { ExecuteRequested = ExpandCollapseCommandExecuted };
            BindData();
        }

        /// <summary>
        /// To get the transaction orphans and set that to the grid
        /// </summary>
        private void BindData()
        {
            _logger.Debug("Retrieve Orphan Transactions");
            // Clearing first lets GetOrphanTxnCount call this again without duplicating rows.
            OrphanTransactionsCollection.Clear();
            IReceiptBusinessLogic _receipt = _context.Resolve<BusinessLogicProvider>().Receipt;
            List<Intuit.LORVIVIO.BusinessLogic.Model.OrphanReceipt> _orphans = _receipt.GetOrphanReceipts();
            // Rows that share a SID become one transaction. The first qualifying row creates it,
            // and every later row with that SID is appended to its EftCollection without the EFT
            // field check.
            _orphans.ForEach(rpt =>
            {
                string lsdid = rpt.SID;
                OrphanTransactions ot = OrphanTransactionsCollection.Where(s => s.SID == lsdid).FirstOrDefault();
                if (ot != null)
                {
                    ot.EftCollection.Add(new EftRecordInfo
                    {
                        EftCardNumber = rpt.EftCardNumber,
                        EftCrdType = rpt.EftCrdType,
                        EftStatus = rpt.EftStatus,
                        EftSID = rpt.EftSID,
                        EftAuth = rpt.EftAuth,
                        EftMisc = rpt.EftMisc,
                        EftAmount = rpt.EftAmount.ToString("0.00")
                    });
                }
                else
                {
                    // Eft related fields
                    if (!string.IsNullOrEmpty(rpt.EftSID) && !string.IsNullOrEmpty(rpt.EftAuth) && !string.IsNullOrEmpty(rpt.EftMisc))
                    {
                        // A transaction is created only when the row has EftSID, EftAuth and
                        // EftMisc set. A row that fails is dropped, but a later row for the same
                        // SID can still create it: rows (A, empty auth) then (A, all fields) give
                        // one transaction holding only the second record. TransactionTime is
                        // assigned before TransactionDate because the date setter appends the
                        // time.
                        OrphanTransactionsCollection.Add(new OrphanTransactions
                        {
                            SID = rpt.SID,
                            CustomerName = rpt.CustomerName,
                            Cashier = rpt.Cashier,
                            TotalAmount = rpt.Total.ToString("0.00"),
                            Tax = rpt.TaxAmount,
                            ReceiptNumber = rpt.ReceiptNum,
                            TransactionTime = rpt.RecptTime,
                            TransactionDate = rpt.RecptDate,
                            WorkstationNumber = rpt.Workstation,
                            TransactionType = rpt.Tendertype.ToString(),
                            Store = rpt.Store.ToString(),
                            IsOpen = true,
                            Status = "Unsaved",
                            EftCollection = new ObservableCollection<EftRecordInfo>(new List<EftRecordInfo> { new EftRecordInfo
                            {
                        EftCardNumber = rpt.EftCardNumber,
                        EftCrdType = rpt.EftCrdType,
                        EftStatus = rpt.EftStatus,
                        EftSID = rpt.EftSID,
                        EftAuth = rpt.EftAuth,
                        EftMisc = rpt.EftMisc,
                        EftAmount = rpt.EftAmount.ToString("0.00")
                    } }),
                        });
                    }
                }
            }
            );
            _logger.Debug("Retrieve Orphan Transactions count-" + OrphanTransactionsCollection.Count().ToString());

            //Filter transactions only which having EFT ids
            foreach (OrphanTransactions orphantxn in OrphanTransactionsCollection.ToList())
            {
                // Iterates a ToList copy because removing items from the ObservableCollection
                // while enumerating it directly would throw. Every kept row starts with its
                // details collapsed.
                orphantxn.RowDetailsVisible = System.Windows.Visibility.Collapsed;
                bool isEFTAvail = false;
                foreach (EftRecordInfo efttxn in orphantxn.EftCollection)
                {
                    // For Debit card we should not show this files
                    if (efttxn.EftCrdType == 0 || efttxn.EftCrdType == 2) // Credit or Gift type
                    {
                        // If EFT_STATUS is EFT_VOIDED then no need to void. Because it is voided already
                        if (efttxn.EftStatus != 2)
                        {
                            isEFTAvail = true;
                            break;
                        }

                    }
                }
                // A transaction is kept only if at least one record is credit (0) or gift (2) and
                // not voided (status 2). For example, a transaction holding only a debit record,
                // or only a voided gift record, is removed.
                if (!isEFTAvail)
                {
                    OrphanTransactionsCollection.Remove(orphantxn);
                }
            }
            _logger.Debug("Retrieve only GC and CC Orphan Transactions count-" + OrphanTransactionsCollection.Count().ToString());
        }

        /// <summary>
        /// Refreshes the Execute button's enabled state. It then runs an empty delegate at
        /// Background priority, so queued dispatcher work above that priority, such as rendering,
        /// is processed before it returns. It is called on the UI thread.
        /// </summary>
        private void EnableDisableOtherItems()
        {
            ExecuteCommand.RasiseCanExecuteChanged();
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
        }

        private void PerformAction(string Command)
        {
            // Ignores re-entry while a batch is running, and a press with no row ticked.
            if (_isActionInProgres || !OrphanTransactionsCollection.Any(x => x.IsSelected))
                return;
            // The wait cursor stays until the worker's final callback, or the timeout branch,
            // resets it to null.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                _isActionInProgres = true;
                EnableDisableOtherItems();
                // Every row is made non-interactive for the whole batch, not only the ticked ones.
                OrphanTransactionsCollection.ForEach(z => z.IsHitTest = false);
                // This snapshot is taken on the UI thread, so the worker iterates a fixed list
                // even if the selection changes later.
                List<OrphanTransactions> selectedTransactions = OrphanTransactionsCollection.Where(x => x.IsSelected).ToList();
                selectedTransactions.ForEach(x => x.Message = string.Empty);
                // QueueUserWorkItem returns true when queued, which keeps the in-progress flag set
                // until the worker clears it after the last transaction.
                _isActionInProgres = ThreadPool.QueueUserWorkItem(new WaitCallback(waitHandle =>
                {

                    // Transactions run strictly one after another: each waits for its completion
                    // callback before the next command is sent.
                    foreach (OrphanTransactions trans in selectedTransactions)
                    {
                        try
                        {
                            int intEftCount = trans.EftCollection.Count();
                            // The command text is the command parameter, SID and workstation
                            // joined by commas. For example, parameter "X", SID "A1" and
                            // workstation 3 give "X,A1,3".
                            string strCommand = string.Format("{0},{1},{2}", Command, trans.SID, trans.WorkstationNumber.ToString());
                            var rspObservabale = _posService.REPLCommand(new REPLCommand("QBPOS", strCommand));
                            // Each callback is marshalled to the UI dispatcher because the rows
                            // are bound to the view. A progress report re-asserts the busy state
                            // and marks the row "In Progress".
                            rspObservabale.OnProgress().Subscribe(y =>
                            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                _isActionInProgres = true;
                                EnableDisableOtherItems();
                                OrphanTransactionsCollection.ForEach(z => z.IsHitTest = false);
                                trans.Status = "In Progress";
                                trans.Message = y.ResultInfo;
                                trans.IsHitTest = false;
                            })));

                            rspObservabale.OnFailure().Subscribe(y =>
                            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                // A failure leaves the row "Unsaved", open and clickable again.
                                // Setting IsOpen also clears IsSelected, so the row must be ticked
                                // again to retry.
                                trans.Status = "Unsaved";
                                trans.Message = y.ResultInfo;
                                trans.IsOpen = true;
                                trans.IsHitTest = true;
                            })));

                            rspObservabale.OnSuccess().Subscribe(y =>
                            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                // Success marks the row "Saved" and closes it. IsOpen clears
                                // IsSelected, and GetOrphanTxnCount leaves "Saved" rows out of its
                                // count.
                                trans.Status = "Saved";
                                trans.Message = y.ResultInfo;
                                trans.IsOpen = false;
                                trans.IsHitTest = false;
                            })));

                            rspObservabale.OnComplete().Subscribe(y =>
                            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                // The event is set on the UI thread, so the worker's wait depends
                                // on the dispatcher being free. The worker itself never blocks the
                                // UI thread.
                                _waitHandle.Set();
                            })
                            ));


                            // WaitOne without a timeout waits until the completion callback sets
                            // the event.
                            bool isTimeOut = !_waitHandle.WaitOne();
                            if (isTimeOut)
                            {
                                _logger.Debug("OrphanTransactionVM : Error occured  timeout exception " + Command + " " + trans.SID);
                                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    trans.Status = "Unsaved";
                                    trans.Message = "OrphanTransactionVM : Error occured  timeout exception";
                                    trans.IsOpen = true;
                                    _isActionInProgres = false;
                                    EnableDisableOtherItems();
                                    Mouse.OverrideCursor = null;
                                }));
                                break;
                            }

                        }
                        catch (Exception e)
                        {
                            // An exception for one transaction marks only that row "Unsaved" and
                            // open, and the loop moves on. If the exception came before the wait,
                            // no wait happens, and the next command starts at once.
                            _logger.Debug("OrphanTransactionVM : Error occured during revesal/confirm " + e.Message);
                            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                trans.Status = "Unsaved";
                                trans.Message = e.Message;
                                trans.IsOpen = true;
                            }));
                        }
                    }
                    // Runs once the loop ends. It clears the busy flag, makes every row clickable
                    // again, refreshes the button and restores the cursor.
                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        _isActionInProgres = false;
                        OrphanTransactionsCollection.ForEach(z => z.IsHitTest = true);
                        EnableDisableOtherItems();
                        Mouse.OverrideCursor = null;
                    }));
                }));
            }
            catch (Exception e)
            {
                // Catches failures while preparing or queuing the batch; these are only logged.
                _logger.Debug("OrphanTransactionVM : " + e.Message);
            }

        }

        /// <summary>
        /// Ignored while a batch runs. When the shell overlay holds a dialog with a view model, the
        /// shell's dialog overlay is cleared; otherwise the overlay itself is cleared.
        /// </summary>
        private void CloseExecuted(object sender)
        {
            if (_isActionInProgres)
                return;
            if (_context.Resolve<ShellVM>().Overlay.DlgOverlay != null && _context.Resolve<ShellVM>().Overlay.DlgOverlay.ViewModel != null)
            {
                _context.Resolve<ShellVM>().DlgOverlay.ClearViewModel();
            }
            else
            {
                _context.Resolve<ShellVM>().Overlay.ClearViewModel();
            }
        }

        private void ExpandCollapseCommandExecuted(object sender)
        {
            // The command parameter must be the row's OrphanTransactions item; any other type
            // throws InvalidCastException.
            var viewModel = (OrphanTransactions)sender;
            // ToList forces the lazy Select so its side effect runs, collapsing every other row
            // (matched by SID). With the toggle below, at most one row shows its details.
            OrphanTransactionsCollection.Where(m => m.SID != viewModel.SID).Select(m =>
                              {
                                  m.RowDetailsVisible = System.Windows.Visibility.Collapsed;
                                  return m;
                              }).ToList();
            if (viewModel.RowDetailsVisible == System.Windows.Visibility.Collapsed)
            {
                viewModel.RowDetailsVisible = System.Windows.Visibility.Visible;
            }
            else
            {
                viewModel.RowDetailsVisible = System.Windows.Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Rebinds from the business logic and counts rows not marked "Saved". BindData builds
        /// every row as "Unsaved", so the result equals the number of transactions left after the
        /// credit/gift filter.
        /// </summary>
        public int GetOrphanTxnCount()
        {
            BindData();
            return OrphanTransactionsCollection.Where(x => x.Status != "Saved").Count();
        }
    }

    public class OrphanTransactions : INotifyPropertyChanged
    {
        public string SID { get; set; }
        private string _customerName;
        public string CustomerName
        {
            get { return _customerName; }
            // Null or empty names display as "NA", as Cashier does.
            set { _customerName = string.IsNullOrEmpty(value) ? "NA" : value; }
        }
        public string Item { get; set; }
        public string Store { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        private string _status;
        public string Status
        {
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }
        /// <summary>
        /// Starts true so rows are interactive until a batch runs. The setter notifies only on a
        /// real change.
        /// </summary>
        private bool _isHitTest = true;
        /// <summary>
        /// To ensure that at one time only one transaction will be in processing state.
        /// Till first transaction process will be completed, remaining transaction actions will be disabled
        /// 
        /// </summary>
        public bool IsHitTest
        {
            get { return _isHitTest; }
            set
            {
                if (_isHitTest != value)
                {
                    _isHitTest = value;
                    RaisePropertyChanged("IsHitTest");
                }
            }
        }
        private bool _open;
        public bool IsOpen
        {
            get { return _open; }
            // Any assignment to IsOpen, even of the same value, also unticks the row and notifies
            // IsSelected.
            set { _open = value; IsSelected = false; RaisePropertyChanged("IsOpen"); }
        }
        public string TransactionType { get; set; }
        public string TotalAmount { get; set; }
        private string _tax;
        public string Tax
        {
            get { return _tax; }
            set { _tax = Convert.ToDouble(value).ToString("0.00"); }
        }
        public int WorkstationNumber
        {
            get { return _workstationNumber; }
            set
            {
                _workstationNumber = value;
            }
        }
        private int _workstationNumber;
        private string _cashiername;
        public string Cashier
        {
            get { return _cashiername; }
            set { _cashiername = string.IsNullOrEmpty(value) ? "NA" : value; }
        }

        public string _txnDate;
        public string TransactionDate
        {
            get { return _txnDate; }
            set
            {
                string _date = string.IsNullOrEmpty(value) ? "" : value.Replace('-', '/');
                // Dashes become slashes, and the current TransactionTime is appended after a
                // space. TransactionTime must therefore be assigned first, as BindData's
                // initializer does. An empty date yields just a space and the time.
                _txnDate = _date + " " + TransactionTime;
            }
        }
        public string TransactionTime { get; set; }
        bool _isSelected { get; set; }
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }
        public string ReceiptNumber { get; set; }
        public string CardNumber { get; set; }
        private string _message;
        public string Message
        {
            get { return _message; }
            set { _message = value; RaisePropertyChanged("Message"); }
        }
        private System.Windows.Visibility _rowDetailsVisible;
        public System.Windows.Visibility RowDetailsVisible
        {
            get { return _rowDetailsVisible; }
            set { _rowDetailsVisible = value; if (this.PropertyChanged != null) { RaisePropertyChanged("RowDetailsVisible"); } }
        }
        public ObservableCollection<EftRecordInfo> EftCollection { get; set; }

    }

    /// <summary>
    /// One EFT record under an orphan transaction. Its integer codes drive both the credit/gift
    /// filter in BindData and the text of the two description properties.
    /// </summary>
    public class EftRecordInfo  //Secondary Transaction 
    {
        public string EftCardNumber { get; set; }
        public int EftCrdType { get; set; }
        public int EftStatus { get; set; }
        public string EftSID { get; set; }
        public string EftAuth { get; set; }
        public string EftMisc { get; set; }
        public string EftAmount { get; set; }
        public string EftCrdTypeDesc
        {
            get
            {
                // For gift cards (type 2), reading this property also rewrites EftCardNumber as
                // twelve X characters plus its last four characters. A ten-character number
                // becomes sixteen characters; a second read keeps the same last four, so the value
                // stays stable.
                if (EftCrdType == 2 && EftCardNumber.Length > 4)
                {
                    EftCardNumber = "".PadLeft(12, 'X') + EftCardNumber.Substring((EftCardNumber.Length - 4));
                }
                // Every code other than 0 and 1 reads as "Gift".
                switch (EftCrdType)
                {
                    case 0:
                        return "Credit";
                    case 1:
                        return "Debit";
                    default:
                        return "Gift";
                }
            }
        }
        public string EftStatusDesc
        {
            get
            {
                // Every code other than 0 and 1 reads as "Voided", which matches BindData's
                // treatment of status 2 as voided.
                switch (EftStatus)
                {
                    case 0:
                        return "None";
                    case 1:
                        return "Authorized";
                    default:
                        return "Voided";
                }
            }
        }

    }
}
