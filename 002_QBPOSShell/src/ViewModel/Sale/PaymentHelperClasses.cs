/*
 * View-model classes used to show past receipts and to edit parts of a receipt. AvailableTenders
 * wraps a parsed array of tender flags. Each time its data is read, FormerReceiptVM derives a
 * display receipt type from the data state, item quantities and status, fetches and caches the
 * receipt numbers of referenced documents through REST queries, and sorts the tenders into cash
 * totals and per-card lists, which it then announces as fully reset. ReceiptCashierVM fetches the
 * user list over REST on every read, and ReceiptEditCustomerVM shows, views or clears the
 * receipt's customer by sending REPL commands to the POS service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Autofac;
using Intuit.LORVIVIO.AddonContracts;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.ACL;
using QBPOSShell.Presentation.ItemListCustomizer;
using QBPOSShell.ViewModel.Shared;
using QBPOSShell.Utils;

namespace QBPOSShell.ViewModel.Sale
{
    /// <summary>
    /// Contains a read-only wrapper around the available tenders string
    /// </summary>
    public class AvailableTenders
    {
        /// <summary>
        /// Holds one flag per tender index, produced by PaymentVM.ParseAvailableTenders. The array
        /// itself is never exposed; it is only read through the indexer.
        /// </summary>
        private readonly bool[] _availableTenders;

        public AvailableTenders(string tenderList)
        {
			_availableTenders = PaymentVM.ParseAvailableTenders(tenderList);
		}

        /// <summary>
        /// Indexes the array directly, so an index beyond the parsed length throws
        /// IndexOutOfRangeException instead of returning false.
        /// </summary>
        public bool this[int tender] { get { return _availableTenders[tender]; } }
    }

    /// <summary>
    /// View model for a former (completed or held) receipt
    /// </summary>
    public class FormerReceiptVM : ServiceData
    {
        #region Fields

        private readonly Preferences _preferences;
        /// <summary>
        /// Backs CustomizingColumns. The CustomizeColumns command only ever sets it to true.
        /// </summary>
        private bool _customizingColumns;
        /// <summary>
        /// _tenders holds every shown tender plus any tip-only copies, while the three card lists
        /// hold subsets of the same TenderInfo objects by kind. Each list is wrapped once in a
        /// Tenders instance in the constructor, so DataIsRead clears and refills these lists in
        /// place rather than replacing them.
        /// </summary>
        private readonly List<TenderInfo> _tenders;
        private readonly List<TenderInfo> _creditCardPayments;
        private readonly List<TenderInfo> _debitCardPayments;
        private readonly List<TenderInfo> _giftPayments;

        #endregion
        #region Properties

        public MultiSelectReceiver SelectionReceiver { get; set; }

        /// <summary>
        /// Maps a referenced document SID to its receipt number
        /// </summary>
        public System.Collections.Concurrent.ConcurrentDictionary<string, string> DocRefReceiptNumbers { get; set; }

        #endregion

        /// <summary>
        /// Wraps each backing list in its Tenders view before any read happens, then creates the
        /// customise commands and a ListCustomizer over the ReceiptItem layout. The explicit cast
        /// means storage must be a POSService, otherwise construction throws InvalidCastException.
        /// The dictionary handed to ListCustomizer pairs DocItemOrigPrc with DocItmUsrDisc.
        /// </summary>
        public FormerReceiptVM(long? id, ServiceSchema schema, IServiceStorage storage, Preferences preferences, AccessControlList acl)
            : base(id, schema, storage)
        {
            _preferences = preferences;
            Acl = acl;
            Reactive = new ReactiveVM(GetType().ToString());
            _tenders = new List<TenderInfo>();
            Tenders = new Tenders(_tenders);
            _creditCardPayments = new List<TenderInfo>();
            CreditCardPayments = new Tenders(_creditCardPayments);
            _debitCardPayments = new List<TenderInfo>();
            DebitCardPayments = new Tenders(_debitCardPayments);
            _giftPayments = new List<TenderInfo>();
            GiftPayments = new Tenders(_giftPayments);
            CustomizeColumns = new DelegatingCommand
            {
                ExecuteRequested = obj => CustomizingColumns = true,
                CanExecuteRequested = b => CanCustomizeColumns()
            };
            CustomizeDetails = new DelegatingCommand
            {
                ExecuteRequested = ExecuteCustomizeDetails
            };
            Customizer = new ListCustomizer((POSService)storage, SchemaType, Reactive, "ReceiptItem", new Dictionary<string, string>{ {"DocItemOrigPrc", "DocItmUsrDisc"}});
            Customizer.StarColumnID = 5;
            // The receipt-number cache starts empty for each instance. DataIsRead only adds to it,
            // so numbers fetched on an earlier read are reused on later reads of the same view
            // model.
            DocRefReceiptNumbers = new System.Collections.Concurrent.ConcurrentDictionary<string, string>();
        }

        public ReactiveVM Reactive { get; set; }

        /// <summary>
        /// The ListCustomizer instance used to get information about the available columns and to customize the layout
        /// </summary>
        public ListCustomizer Customizer {get; private set;}

        public IEnumerable<ColumnDefinition> ColumnDefinitions
        {
            get
            {
                return Customizer.Columns;
            }
        }

        public AccessControlList Acl { get; set; }

        public DelegatingCommand CustomizeColumns { get; private set; }

        public DelegatingCommand CustomizeDetails { get; private set; }

        public bool CustomizingColumns
        {
            get { return _customizingColumns; }

            set
            {
                _customizingColumns = value;
                RaisePropertyChanged("CustomizingColumns");
            }
        }

        /// <summary>
        /// Column customising is enabled only when the access list's Scl flag at that index is set.
        /// It relies on Acl having been assigned, which the constructor does.
        /// </summary>
        private bool CanCustomizeColumns()
        {
            return Acl.Scl[100];
        }

        /// <summary>
        /// Opens the item list customizer on the current detail settings and passes
        /// Customizer.UpdateDetails as the callback, so applying the details is left to when the
        /// customizer invokes it.
        /// </summary>
        private void ExecuteCustomizeDetails(object obj)
        {
            var itemListCustomizer = new ItemListCustomizer() as IListCustomizer;
            itemListCustomizer.Show(
                 Customizer.Details,
                 () => Customizer.UpdateDetails());
        }

        /// <summary>
        /// Indicates whether the receipt is held
        /// </summary>
        public bool IsHeld { get; set; }

        /// <summary>
        /// Indicates whether the receipt is invalidated
        /// </summary>
        public bool IsInvalidated { get; set; }

        /// <summary>
        /// Rebuilds all derived state after a read. ReceiptType and IsHeld come from DataState: 0
        /// means a completed receipt, 1 means a held one, and a missing or other value leaves the
        /// type empty. The tender lists and cash totals are rebuilt next. ReceiptType, IsHeld, the
        /// lists and the cash totals are reset first, so nothing from a previous read carries into
        /// the next.
        /// </summary>
        public override void DataIsRead()
        {
            ReceiptType = "";
            IsHeld = false;
            int? dataState = (int?)GetFieldValue("DataState");
            if (dataState.HasValue)
            {
                switch (dataState.Value)
                {
                    case 0:
                        // A completed receipt starts from the header's receipt type. Only the
                        // Sales and Return types, compared case-insensitively, may then be
                        // recalculated from their items.
                        ReceiptType = (string)GetFieldValue("InvcHdrRcptType");

                        if (string.Compare("Sales", ReceiptType, true) == 0 ||
                            string.Compare("Return", ReceiptType, true) == 0)
                        {
                            // Each item's DocRefSID is first looked up in DocRefReceiptNumbers,
                            // and only a miss or an empty cached value triggers a REST query for
                            // that receipt's InvcNum. TryGetValue resets docRefReceiptNumber to
                            // null on a miss, so a value from the previous item never leaks into
                            // the next one.
                            var items = GetScopeValue("ItemList");
                            string docRefReceiptNumber = string.Empty;
                            if (items != null)
                            foreach (var docRef in items.Select(item => item.GetFieldValue("DocRefSID")))
                            {
                                // The lookup is skipped for items with no reference and whenever
                                // no component context is available.
                                if (ComponentContextProvider.Context != null && docRef != null)
                                {
                                    DocRefReceiptNumbers.TryGetValue(docRef.ToString(), out docRefReceiptNumber);
                                    if (string.IsNullOrEmpty(docRefReceiptNumber))
                                    {
                                        docRefReceiptNumber = ComponentContextProvider.Context.Resolve<POSService>().RESTQuery("receipt/" + docRef + "?fields=InvcNum");
                                        if (!string.IsNullOrEmpty(docRefReceiptNumber))
                                        {
                                            try
                                            {
                                                // The reply is parsed as XML with an InvcNum child.
                                                // A parse error or a missing element throws, the
                                                // exception is swallowed, and the reference stays
                                                // uncached, so a later read queries it again.
                                                var element = XElement.Parse(docRefReceiptNumber);
                                                docRefReceiptNumber = element.Element("InvcNum").Value;
                                                DocRefReceiptNumbers.TryAdd(docRef.ToString(), docRefReceiptNumber);
                                            }
                                            catch (Exception)
                                            {
                                                // XML parsing failed, so we skip this value
                                            }
                                        }
                                    }
                                }
                            }
                            
                            if (items != null)
                            {
                                // Check for at least one sale item
                                bool anySale = false;
                                // Check for at least one return item
                                bool anyReturn = false;
                                // Gathers the quantities of items whose ItemSID is not one of the
                                // four listed SIDs; an item with no SID still counts. Items with
                                // no quantity are dropped. A quantity above 0.001 marks a sale
                                // line and one below -0.001 marks a return line, so a value inside
                                // that band, such as 0.0005, counts as neither.
                                foreach (double? qty in from i in items
                                                        let a = new
                                                                {
                                                                    i,
                                                                    sid = (long?) i.GetFieldValue("ItemSID")
                                                                }
                                                        where
                                                            a.sid != 1000000003L &&
                                                            a.sid != 1000000004L &&
                                                            a.sid != 1000000005L &&
                                                            a.sid != 1000000006L
                                                        select a into a
                                                        select (double?) a.i.GetFieldValue("Qty")
                                                        into q
                                                        where q.HasValue
                                                        select q)
                                {
                                    if (qty > 0.001)
                                    {
                                        anySale = true;
                                    }
                                    else if (qty < -0.001)
                                    {
                                        anyReturn = true;
                                    }
                                }
                                // Lines of both signs give Exchange. Return lines alone swap the
                                // header type: a Sales header becomes Return, and a Return header
                                // becomes Sales, so a Return receipt whose counted lines are all
                                // negative shows as Sales. Sale lines alone, or no counted lines,
                                // keep the header type.
                                if (anySale && anyReturn)
                                {
                                    ReceiptType = "Exchange";
                                }
                                else if (anyReturn)
                                {
                                    ReceiptType = string.Compare("Sales", ReceiptType, true) == 0
                                            ? "Return"
                                            : "Sales";
                                }
                            }
                        }
                        // Sales is shown as an empty type, and this also catches a Sales result
                        // produced by the swap above.
                        if (string.Compare("Sales", ReceiptType, true) == 0)
                        {
                            ReceiptType = ""; // empty is the same as sales
                        }
                        // Unlike the type checks above, the Reversed status is compared
                        // case-sensitively. It is prefixed to whatever type remains: an empty or
                        // null type becomes "Reversed", and Return becomes "Reversed Return".
                        var status = (string)GetFieldValue("InvcHdrRcptStatus");
                        if (string.Compare(status, "Reversed") == 0)
                        {
                            ReceiptType = string.IsNullOrEmpty(ReceiptType) ? status : "Reversed" + " " + ReceiptType;
                        }
                        break;
                    case 1:
                        // Held data gets the fixed type Held and sets IsHeld, and no item or
                        // reference lookups are done for it.
                        ReceiptType = "Held";
                        IsHeld = true;
                        break;
                    default:
                        break; // only update ReceiptType for receipt- and held data
                }
            }

            // Clearing in place keeps the Tenders wrappers created in the constructor pointing at
            // the refilled lists.
            _tenders.Clear();
            _creditCardPayments.Clear();
            _debitCardPayments.Clear();
            _giftPayments.Clear();
            CashTaken = CashGiven = 0;

            var tenderList = GetScopeValue("TenderList");
            if (tenderList != null)
            {
                // tenderSequence is passed by reference, so any change PaymentVM.MakeNewTenderInfo
                // makes to it carries over to the next tender in the list.
                int tenderSequence = 0;
                foreach (var tenderData in tenderList)
                {
                    // The numeric tender code is mapped to a TenderInfoType, and any code outside
                    // 2 to 8 falls back to Cash.
                    var tenderType = (int)tenderData.GetFieldValue("TenderType");
                    TenderInfoType type = TenderInfoType.Cash;
                    switch (tenderType)
                    {
                        case 2:
                            type = TenderInfoType.Check;
                            break;
                        case 3:
                            type = TenderInfoType.CreditCard;
                            break;
                        case 4:
                            type = TenderInfoType.DebitCard;
                            break;
                        case 5:
                            type = TenderInfoType.GiftCertificate;
                            break;
                        case 6:
                            type = TenderInfoType.Account;
                            break;
                        case 7:
                            type = TenderInfoType.GiftCard;
                            break;
                        case 8:
                            type = TenderInfoType.Deposit;
                            break;
                        default:
                            break;
                    }
                    TenderInfo info = PaymentVM.MakeNewTenderInfo(this, type, tenderData, ref tenderSequence);

                    // Tenders that are inactive or not meant for totals are left out of every list
                    // and every total.
                    if (!info.TenderInactive && info.ShowInTotal)
                    {
                        switch (type)
                        {
                            case TenderInfoType.Cash:
                                if (!info.TenderInactive)
                                {
                                    // Cash at or above 0.005 is added to CashTaken, and cash at or
                                    // below -0.005 is added to CashGiven as a positive amount;
                                    // anything in between is ignored. For example, cash tenders of
                                    // 20.00 and -3.50 give CashTaken 20, CashGiven 3.5 and CashNet
                                    // 16.5.
                                    if (info.TenderAmount >= 0.005)
                                    {
                                        CashTaken += info.TenderAmount;
                                    }
                                    else if (info.TenderAmount <= -0.005)
                                    {
                                        CashGiven -= info.TenderAmount;
                                    }
                                }
                                break;
                            case TenderInfoType.CreditCard:
                                _creditCardPayments.Add(info);
                                break;
                            case TenderInfoType.DebitCard:
                                _debitCardPayments.Add(info);
                                break;
                            case TenderInfoType.GiftCard:
                            case TenderInfoType.GiftCertificate:
                                _giftPayments.Add(info);
                                break;
                            default:
                                break;
                        }
                        // A tender with a positive tip gets an extra copy marked TipOnly, placed
                        // just before the original in _tenders. AccountTenderInfo skips such
                        // copies explicitly.
                        if (info.TipAmount > 0)
                        {
                            _tenders.Add(new TenderInfo(info) { TipOnly = true });
                        }
                        _tenders.Add(info);
                    }
                }
                // The IsInvalidated change notice is raised only when the data has a tender list.
                RaisePropertyChanged("IsInvalidated");
            }
            // Each wrapper announces that all of its properties changed and that its collection
            // was reset, because its list was cleared and refilled without per-item events. This
            // runs even when there is no tender list, so bound views also empty out.
            Tenders.RaisePropertyChanged(new PropertyChangedEventArgs(string.Empty));
            Tenders.RaiseCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            CreditCardPayments.RaisePropertyChanged(new PropertyChangedEventArgs(string.Empty));
            CreditCardPayments.RaiseCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            DebitCardPayments.RaisePropertyChanged(new PropertyChangedEventArgs(string.Empty));
            DebitCardPayments.RaiseCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            GiftPayments.RaisePropertyChanged(new PropertyChangedEventArgs(string.Empty));
            GiftPayments.RaiseCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Gets the type of receipt formatted for display
        /// </summary>
        public string ReceiptType { get; set; }

        public Tenders Tenders { get; private set; }

        public Tenders CreditCardPayments { get; private set; }

        public Tenders DebitCardPayments { get; private set; }

        public Tenders GiftPayments { get; private set; }

        public double CashTaken { get; private set; }

        public double CashGiven { get; private set; }

        /// <summary>
        /// Computed on every read from the two totals; it raises no change notice of its own.
        /// </summary>
        public double CashNet {
            get { return CashTaken - CashGiven; }
        }

        /// <summary>
        /// The Has flags read the lists and totals as DataIsRead last left them. HasCash is true
        /// for cash in either direction, even when the net is zero.
        /// </summary>
        public bool HasCredit
        {
            get { return _creditCardPayments.Count > 0; }
        }

        public bool HasDebit
        {
            get { return _debitCardPayments.Count > 0; }
        }


        public bool HasGift
        {
            get { return _giftPayments.Count > 0; }
        }

        public bool HasCash { get { return CashTaken != 0 || CashGiven != 0; } }

        public bool HasCheck { get { return CheckTenderInfo != null; } }

        public bool HasAccount { get { return AccountTenderInfo != null; } }

        public bool HasDeposit { get { return DepositTenderInfo != null; } }

        public bool Modified { get {return true;} }

        /// <summary>
        /// CheckTenderInfo, AccountTenderInfo and DepositTenderInfo each return the first matching
        /// entry in _tenders, or null when there is none. The matching Has flag is true exactly
        /// when that result is non-null.
        /// </summary>
        public TenderInfo CheckTenderInfo
        {
            get { return _tenders.FirstOrDefault(tender => tender.TenderInfoType == TenderInfoType.Check); }
        }

        public TenderInfo AccountTenderInfo
        {
            get { return _tenders.FirstOrDefault(tender => tender.TenderInfoType == TenderInfoType.Account && !tender.TipOnly); }
        }

        public TenderInfo DepositTenderInfo
        {
            get { return _tenders.FirstOrDefault(tender => tender.TenderInfoType == TenderInfoType.Deposit); }
        }

        /// <summary>
        /// Returns an empty string when no price level is stored or when it matches the default
        /// price level's name (case-sensitive). Otherwise it returns the name with a prefix; for
        /// example, a non-default level named Wholesale gives "Price: Wholesale".
        /// </summary>
        public string PriceLevelText
        {
            get
            {
                object priceLevelValue = GetFieldValue("PrcLvlFormOnly");
                if (priceLevelValue == null)
                {
                    return "";
                }
                string priceLevelName = (string) priceLevelValue;
                if (string.IsNullOrEmpty(priceLevelName) ||
                    priceLevelName.Equals(_preferences.DefaultPriceLevel.PriceLevelName))
                {
                    return ""; // optimization: if sales priceLevelName is empty or same as default, display nothing
                }
                return string.Format("Price: {0}", priceLevelName);
            }
        }

        /// <summary>
        /// Follows the same rule as PriceLevelText, but compares the stored TaxArea with the
        /// default tax location's name and uses the "Tax Location: " prefix.
        /// </summary>
        public string TaxLocationText
        {
            get
            {
                object value = GetFieldValue("TaxArea");
                if (value == null)
                {
                    return "";
                }
                var taxLocationName = (string)value;
                if (string.IsNullOrEmpty(taxLocationName) ||
                    taxLocationName.Equals(_preferences.Taxes.DefaultTaxLocation.Name))
                {
                    return ""; // optimization: if sales tax-area is empty or same as default, display nothing
                }
                return string.Format("Tax Location: {0}", taxLocationName);
            }
        }

        /// <summary>
        /// Gets the inverse (negative) value of the checkout discount percent
        /// </summary>
        public double InverseDiscount
        {
            get
            {
                // A stored discount of 10 gives -10, and a missing discount gives 0.
                var discount = (double?)GetFieldValue("Discount");
                return (discount.HasValue ? -(double)discount : (double?)null) ?? 0;
            }
        }
    }

    /// <summary>
    /// Receipt part that provides the list of users
    /// </summary>
    public class ReceiptCashierVM : EntityPartVM
    {
        readonly POSService _service;

        public ReceiptCashierVM(POSService service, ServiceData data)
            : base(data)
        {
            _service = service;
        }

        /// <summary>
        /// Every get sends a new security/userlist REST query and parses the reply, so each read by
        /// a binding costs a query. The result is the text of every User child of the root, and a
        /// reply that is not valid XML throws from XElement.Parse.
        /// </summary>
        public List<string> UserList
        {
            get
            {
                var xml = _service.RESTQuery("security/userlist");
                XElement element = XElement.Parse(xml);
                return new List<string>(from el1 in element.Elements("User") select el1.Value);
            }
        }
    }

    /// <summary>
    /// Receipt part for viewing, choosing or removing the customer
    /// </summary>
    public class ReceiptEditCustomerVM : EntityPartVM
    {
        protected readonly IComponentContext Context;
        readonly OverlayManager _overlay;
        readonly POSService _service;

        public FindCustomerVM FindCustomer { get; private set; }
        /// <summary>
        /// Builds a new CustomerVM over the receipt data on every get while BillToLookup is
        /// non-empty, and returns null otherwise, so successive reads return different instances.
        /// </summary>
        public ViewModel.Customers.CustomerVM Customer
        {
            get
            {
                if (!string.IsNullOrEmpty((string)Data.GetFieldValue("BillToLookup")))
                {
                    return new ViewModel.Customers.CustomerVM(Data, null);
                }
                return null;
            }
        }
        public DelegatingCommand RemoveCustomer { get; private set; }
        public DelegatingCommand ViewCustomer { get; private set; }

        /// <summary>
        /// Adding entries is turned off in the find-customer part before this view uses it.
        /// </summary>
        public ReceiptEditCustomerVM(POSService service, ServiceData data, FindCustomerVM findCustomer, IComponentContext context, OverlayManager overlay)
            : base(data)
        {
            FindCustomer = findCustomer;
            FindCustomer.AddEntryAvailabel = false;
            _service = service;
            _overlay = overlay;
            RemoveCustomer = new DelegatingCommand { ExecuteRequested = ExecuteRemoveCustomer };
            ViewCustomer = new DelegatingCommand { ExecuteRequested = ExecuteViewCustomer };

            Context = context;
        }

        /// <summary>
        /// Reads the current customer's full record by SID through ServiceHelper.ReadServiceData
        /// and shows it in an overlay. Customer must be non-null here because its CustomerSID is
        /// read. When the view is confirmed, the part is pinned and an "edit &lt;SID&gt; customer"
        /// REPL command is sent, reading Customer again at that moment.
        /// </summary>
        void ExecuteViewCustomer(object obj)
        {
            var acl = Context.Resolve<AccessControlList>();

            var customerData = new ViewModel.Customers.CustomerServiceData
                            (acl,
                            SchemaHelper.GetCustomerSchema(_service),
                            _service,
                            Context.Resolve<Preferences>())
            {
                Id = Customer.CustomerSID
            };

            ServiceHelper.ReadServiceData(_service, customerData);

            var editCustVM = new EntityViewVM(_service,
                new ViewModel.Customers.ViewCustomerVM(acl, _service, customerData, Context))
            {
                Caption = "Customer",
            };

            editCustVM.RequestOK += (s, args) =>
            {
                IsPinned = true;
                var xReq = new RootCommand(string.Format("edit {0} customer", Customer.CustomerSID));
                _service.REPLCommand(xReq);
            };

            _overlay.ShowViewModel("", editCustVM);
        }

        /// <summary>
        /// After the base update, a set customer is told that all of its properties changed.
        /// </summary>
        public override void UpdateEntityParts()
        {
            base.UpdateEntityParts();
            if ((Customer != null))
            {
                Customer.RaisePropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// Sends a field-set REPL command that blanks BillToLookup on the EditReceipt entity.
        /// Because Customer depends on that field, it returns null once the change is read back.
        /// </summary>
        void ExecuteRemoveCustomer(object obj)
        {
            var xReq = new FldSetCommand("EditReceipt", "BillToLookup", "");
            _service.REPLCommand(xReq);
        }
    }
}
