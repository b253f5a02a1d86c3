/*
 * View model for choosing a former receipt and marking which of its lines to return. After
 * construction, a one-shot idle timer calls FormLoaded. FormLoaded either opens the receipt given
 * by its SID or seeds QuickFindText with the customer, which starts a background search. Search
 * results fill FoundReceipts. Picking one through FormerReceiptSelected reads the receipt, decides
 * whether its lines may be returned and rebuilds Items as ReturnItemVM rows. OkEnabled checks the
 * chosen quantities, GetItemPositionList encodes the selection, and IsClosing tells a search that
 * is still running to discard its result.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using Autofac;

using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel
{
    public class LookupReturnItemVM : ViewModelBase
    {
        /// <summary>
        /// Maximum hits per quick-find search; reaching it turns on the status line saying more
        /// receipts may exist.
        /// </summary>
        private const int SearchLimit = 20;
        private readonly IComponentContext _context;
        private readonly POSService _posService;
        /// <summary>
        /// Fires once, 100 ms after construction at SystemIdle priority, then stops itself and is
        /// released, so FormLoaded runs outside the constructor.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _startProcessTimer;
        private string _returnReceiptSIDValue;
        private string _customer;
        private readonly OverlayManager _overlay;
        private bool _requestFocus;

        public DelegatingCommand FormerReceiptSelected { get; private set; }
        public ObservableCollection<ServiceData> FoundReceipts { get; private set; }
        public ServiceData FormerReceipt { get; private set; }
        public bool IsSearchingForReceipt { get; private set;}
        public ObservableCollection<ReturnItemVM> Items { get; private set;}
        public ReturnItemVM CurrentReceiptItem { get; set; }
        public bool IsClosing { get; set; }

        private string _quickFindText;

        public LookupReturnItemVM(IComponentContext context, string returnReceiptSIDValue, string customer, OverlayManager overlay)
        {
            _context = context;
            _posService = _context.Resolve<POSService>();
            _overlay = overlay;
            _returnReceiptSIDValue = returnReceiptSIDValue;
            _customer = customer;

            // The view starts in search mode; ReadFormerReceipt later switches it off.
            IsFoundReceiptStatusLine = false;
            IsSearchingForReceipt = true;
            FormerReceiptSelected = new DelegatingCommand {ExecuteRequested = ExecuteFormerReceiptSelected};
            ChangeItemReturnStatus = new DelegatingCommand {ExecuteRequested = ExecuteChangeItemReturnStatus};

            FoundReceipts = new ObservableCollection<ServiceData>();
            Items = new ObservableCollection<ReturnItemVM>();

            _startProcessTimer = new System.Windows.Threading.DispatcherTimer(TimeSpan.FromMilliseconds(100), System.Windows.Threading.DispatcherPriority.SystemIdle,
                delegate
                {
                    _startProcessTimer.Stop();
                    _startProcessTimer = null;
                    FormLoaded();
                },
                System.Windows.Threading.Dispatcher.CurrentDispatcher);
            _startProcessTimer.Start();
      }

      public bool RequestFocus
      {
         get { return _requestFocus; }
         set { _requestFocus = value; RaisePropertyChanged("RequestFocus"); }
      }

      private void FormLoaded()
        {
            // If a SID is given and the receipt reads successfully, it is shown directly and no
            // search starts; if the read fails, the code falls through to a search.
            if (!string.IsNullOrEmpty(_returnReceiptSIDValue) )
            {
                FormerReceipt = new ServiceData(Convert.ToInt64(_returnReceiptSIDValue), SchemaHelper.GetReceiptSchema(_posService), _posService);
                if (ServiceHelper.ReadServiceData(_posService, FormerReceipt))
                {
                    RaisePropertyChanged("FormerReceipt");
                    ReadFormerReceipt();
                    return;
                }
            }
            // Setting QuickFindText always starts a search here because an empty value also
            // triggers one, so a missing customer searches all receipts.
            QuickFindText = string.IsNullOrEmpty(_customer) ? "" : _customer;
        }

        private void ExecuteChangeItemReturnStatus(object obj)
        {
            // The toggle is ignored when no row is current or the current row cannot be returned.
            if (CurrentReceiptItem != null && CurrentReceiptItem.CanReturn)
            {
                CurrentReceiptItem.WillReturn = !CurrentReceiptItem.WillReturn;
            }
        }

        public DelegatingCommand ChangeItemReturnStatus { get; private set; }

        private bool _canReturnItems;

        /// <summary>
        /// True when at least one row is marked for return, the receipt allows returns and no
        /// returnable row with a non-negative ReturnQty asks for more than its limit. Without
        /// AllowMultipleRet, the limit is |OriginalReturnQty| + PrevreturnQty, rounded to 5 places
        /// and floored at 0; for example, original 3 and PrevreturnQty -1 give a limit of 2, so a
        /// ReturnQty of 3 is invalid. With AllowMultipleRet, the limit is OriginalReturnQty alone.
        /// </summary>
        public bool OkEnabled()
        {
            bool bInvalid;
            bool bAllowMultipleRet = _context.Resolve<Preferences>().General.AllowMultipleRet;            
            if (!bAllowMultipleRet)
            {
                bInvalid = Items.Any(x =>
                        {
                            Double dRetQty = Math.Round((Math.Abs(x.OriginalReturnQty) + x.PrevreturnQty), 5);
                            if (dRetQty < 0)
                                dRetQty = 0;
                            return ((x.ReturnQty >= 0) && (dRetQty < x.ReturnQty ) && x.CanReturn);
                        });
            }
            else
            {
                bInvalid = Items.Any(x => ((x.ReturnQty >= 0) && (x.OriginalReturnQty < x.ReturnQty) && x.CanReturn));
            }  
            
            return (Items.Any(it => it.WillReturn) && _canReturnItems && !bInvalid);
        }

        private void ExecuteFormerReceiptSelected(object obj)
        {
            // Anything that is not a ServiceData, including null when the selection clears, is
            // ignored.
            if(obj == null || !(obj is ServiceData))
                return;

            FormerReceipt = (ServiceData)obj;
            RaisePropertyChanged("FormerReceipt");
            ReadFormerReceipt();
        }

        public string QuickFindText {
            get { return _quickFindText; }
            set
            {
                // Only a changed value restarts the search, except that an empty value always
                // does, so clearing the box lists all receipts again.
                bool restartSearch = ( _quickFindText != value || string.IsNullOrEmpty(value)); //empty back to search all is OK!
                _quickFindText = value;
                if(restartSearch)
                    StartNewSearch();
                RaisePropertyChanged("QuickFindText");
            }
        }

        private void StartNewSearch()
        {
            // Each call starts its own worker and none is cancelled, so the results shown are
            // those of whichever worker completes last.
            var workerSearch = new BackgroundWorker { WorkerSupportsCancellation = true };

            workerSearch.DoWork += WorkerDoFormerReceiptSearch;
            workerSearch.RunWorkerCompleted += WorkerFormerReceiptSearchCompleted;
            workerSearch.RunWorkerAsync(_quickFindText);
        }

        private void WorkerDoFormerReceiptSearch(object sender, DoWorkEventArgs e)
        {
            e.Result = null;
            // IsClosing is checked both before and after the search, so a close during a long
            // search still marks the result as cancelled.
            if (IsClosing)
            {
                e.Cancel = true;
                return;
            }
            string quickIt = e.Argument as string;
            if (string.IsNullOrEmpty(quickIt))
                quickIt = "";
            // Searches the cached receipt list, capped at SearchLimit hits; if Search returns
            // false, Result stays null, and the completion handler treats that like a cancel.
            var quickFind = new QuickFindCached(ListDataCache.GetEntityCache(_posService, SchemaType.Receipt)) { SearchLimit = SearchLimit };
            if (quickFind.Search(quickIt))
            {
                e.Result = quickFind.Results;
            }
            e.Cancel = IsClosing;
        }

        public bool IsFoundReceiptStatusLine { get; private set;}

        private void WorkerFormerReceiptSearchCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // BackgroundWorker raises completion on the context that started it, here the UI
            // thread, so the observable collection can be changed directly.
            FoundReceipts.Clear();
            if (IsClosing || e.Cancelled || e.Result == null)
            {
                RaisePropertyChanged("ResultsAreHidden");
                IsFoundReceiptStatusLine = false;
            }
            else
            {
                        var resSearch = (System.Collections.Generic.List<ServiceData>)e.Result;
                        foreach (var serviceData in resSearch)
                            FoundReceipts.Add(serviceData);
                        // Exactly SearchLimit hits or more turns on the status line that the list
                        // may be cut short.
                        IsFoundReceiptStatusLine = resSearch.Count >= SearchLimit;
                        RaisePropertyChanged("ResultsAreReady");
            }
            RaisePropertyChanged("FoundReceipts");
            RaisePropertyChanged("IsFoundReceiptStatusLine");
        }

        /// <summary>
        /// Re-reads the chosen receipt into a fresh ServiceData instead of reusing FormerReceipt,
        /// then derives the label, whether returns are allowed, and the rows.
        /// </summary>
        private void ReadFormerReceipt()
        {
            IsSearchingForReceipt = false;
            RaisePropertyChanged("IsSearchingForReceipt");
            RaisePropertyChanged("ResultsAreHidden");
            var rwFields = new ServiceData(FormerReceipt.Id, SchemaHelper.GetReceiptSchema(_posService), _posService);
            ServiceHelper.ReadServiceData(_posService, rwFields);
            var receiptStatus = rwFields.GetFieldValue("InvcHdrRcptStatus") as string;
            var receiptType = rwFields.GetFieldValue("InvcHdrRcptType") as string;

            // receipt type
            ReceiptTypeLabel = receiptType + " Receipt";
            RaisePropertyChanged("ReceiptTypeLabel");

            // calculate validity based upon type and status
            _canReturnItems = receiptStatus.Equals("Regular", StringComparison.OrdinalIgnoreCase) &&
                              (receiptType.Equals("Sales", StringComparison.OrdinalIgnoreCase) ||
                               receiptType.Equals("Return", StringComparison.OrdinalIgnoreCase));

            // receipt note, if it cannot return item, a message will appear
            ReceiptTypeNote = _canReturnItems
                                 ? ""
                                 : string.Format("Note: You cannot return items from {0} receipt!", receiptType);

            RaisePropertyChanged("ReceiptTypeNote");

            // On a Return receipt each row negates its quantity, so a line stored as -2 becomes
            // returnable as 2; this is applied only when returns are allowed.
            var reverseQty = receiptType.Equals("Return", StringComparison.OrdinalIgnoreCase);

            // The lines shown are those of the receipt picked last.
            Items.Clear();
            var itemList = rwFields.GetScopeValue("ItemList");
            foreach(ServiceDataScope serviceData in itemList)
            {

                //ITEM GROUP
                if (!serviceData.GetFieldValue("DocItmKitFlg").Equals("Group") )
                { 
                    Items.Add(new ReturnItemVM(_context, "QBPOS\\Sale", serviceData, _canReturnItems, !_canReturnItems ? false : reverseQty, _overlay));
                }
                else
                {
                    Items.Add(new ReturnItemVM(_context, "QBPOS\\Sale", serviceData, false, !_canReturnItems ? false : reverseQty, _overlay));
                }
            }

            RaisePropertyChanged("Items");
        }

        public string ReceiptTypeLabel { get; private set; }

        public string ReceiptTypeNote { get; private set; }

        /// <summary>
        /// Joins "NaturalPos:ReturnQty" for rows marked for return with a positive quantity; rows 1
        /// with 2 and 4 with 1 give "1:2,4:1". The result is empty when nothing qualifies.
        /// </summary>
        public string GetItemPositionList()
        {
            string posList = "";
            foreach (ReturnItemVM itemRow in Items)
            {
                if ( itemRow.WillReturn && itemRow.ReturnQty > 0 )
                {
                    if(!string.IsNullOrEmpty(posList))
                        posList += ",";
                    posList += $"{itemRow.NaturalPos}:{itemRow.ReturnQty}";
                }
            }
            return posList;
        }
    }
}
