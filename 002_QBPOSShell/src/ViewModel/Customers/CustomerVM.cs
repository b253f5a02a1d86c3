/*
 * Supplies customer data for display. CustomerServiceData wraps a customer record read through the
 * base ServiceData. It parses a Stats element from an XML addendum into nine totals that raise
 * change notifications, and it gates statistics, rating, history and accounting views on
 * access-list entries, the brand-new flag and preferences. Each time the record is read, it keeps
 * its shipping-address editor in step with the current customer SID. CustomerVM is a read-only
 * summary built from a ServiceData and an optional RewardsVM: credit figures are copied once in
 * its constructors, while name, phone, address, e-mail, rating, notes and latest history are read
 * from the data on every get.
 */
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using QBPOSShell.Utils;
using QBPOSShell.ViewModel.Sale;
using System;
using System.Xml.Linq;

namespace QBPOSShell.ViewModel.Customers
{
    public class RewardInfo
    {
        public int Index
        {
            get;
            set;
        }
        public string Title
        {
            get;
            set;
        }
        public string Active
        {
            get;
            set;
        }
        public string Expires
        {
            get;
            set;
        }
        /// <summary>
        /// Two RewardInfo values are equal when Index matches and Title, Active and Expires match
        /// by ordinal string comparison, where two nulls count as equal; Expired takes no part in
        /// the comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is RewardInfo))
            {
                return false;
            }

            return (this.Index == ((RewardInfo)obj).Index &&
                    string.Equals(this.Title, ((RewardInfo)obj).Title) &&
                    string.Equals(this.Active, ((RewardInfo)obj).Active) &&
                     string.Equals(this.Expires, ((RewardInfo)obj).Expires));
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public bool Expired
        {
            get;
            set;
        }
    }
    public class CustomerServiceData : ServiceData
    {
        /// <summary>
        /// Raw XML whose Stats child is the only source of the nine totals below; the totals are
        /// recomputed only when this is assigned through Addendum.
        /// </summary>
        private XElement _addendum;
        private double _balanceDue;
        private double _totalDeposits;
        private double _totalOnOrder;
        private double _totalDiscounts;
        private double _averageReceipt;
        private double _totalReturns;
        private double _totalPurchases;
        private int _totalUnitReturned;
        private int _totalUnitPurchased;
        private readonly Preferences _preferences;

        public XElement Addendum
        {
            get
            {
                return _addendum;
            }
            // Every total is zeroed before parsing, so a null addendum, or one without a Stats
            // child, leaves all nine at zero rather than keeping the figures of a previously shown
            // customer.
            set
            {
                _addendum = value;

                ResetStatistics();

                if (_addendum == null)
                {
                    return;
                }

                var sts = _addendum.Element("Stats");

                if (sts == null)
                {
                    return;
                }

                // TryParse writes zero to its out argument when parsing fails, so text that does
                // not parse gives 0 and reusing num and money carries nothing over. For example,
                // fidHistPrchsUnitCnt="12" gives TotalUnitPurchased 12. The double parses use the
                // current culture, so decimal and group separators must match it.
                int num;
                int.TryParse(XdomHelper.AttributeString(sts, "fidHistPrchsUnitCnt"), out num);
                this.TotalUnitPurchased = num;
                int.TryParse(XdomHelper.AttributeString(sts, "fidHistRetUnitCnt"), out num);
                this.TotalUnitReturned = num;

                double money;
                double.TryParse(XdomHelper.AttributeString(sts, "fidHistPrchsAmt"), out money);
                this.TotalPurchases = money;
                double.TryParse(XdomHelper.AttributeString(sts, "fidHistRetAmt"), out money);
                this.TotalReturns = money;
                double.TryParse(XdomHelper.AttributeString(sts, "fidHistAvgTrnsAmt"), out money);
                this.AverageReceipt = money;
                double.TryParse(XdomHelper.AttributeString(sts, "fidHistDiscAmt"), out money);
                this.TotalDiscounts = money;
                double.TryParse(XdomHelper.AttributeString(sts, "fidHistOrdrAmt"), out money);
                this.TotalOnOrder = money;
                double.TryParse(XdomHelper.AttributeString(sts, "fidHistSOrdDepoBal"), out money);
                this.TotalDeposits = money;
                double.TryParse(XdomHelper.AttributeString(sts, "fidHistSOrdBalDue"), out money);
                this.BalanceDue = money;
            }
        }

        /// <summary>
        /// Each setter raises PropertyChanged, so a reset sends nine notifications even when the
        /// values were already zero.
        /// </summary>
        private void ResetStatistics()
        {
            TotalUnitPurchased = 0;
            TotalUnitReturned = 0;
            TotalPurchases = 0;
            TotalReturns = 0;
            AverageReceipt = 0;
            TotalDiscounts = 0;
            TotalOnOrder = 0;
            TotalDeposits = 0;
            BalanceDue = 0;
        }

        /// <summary>
        /// Each of the nine totals stores its value and raises PropertyChanged under its own name
        /// on every set, with no check for an unchanged value.
        /// </summary>
        public double BalanceDue
        {
            get
            {
                return _balanceDue;
            }
            set
            {
                _balanceDue = value;
                RaisePropertyChanged("BalanceDue");
            }
        }
        public double TotalDeposits
        {
            get
            {
                return _totalDeposits;
            }
            set
            {
                _totalDeposits = value;
                RaisePropertyChanged("TotalDeposits");
            }
        }
        public double TotalOnOrder
        {
            get
            {
                return _totalOnOrder;
            }
            set
            {
                _totalOnOrder = value;
                RaisePropertyChanged("TotalOnOrder");
            }
        }
        public double TotalDiscounts
        {
            get
            {
                return _totalDiscounts;
            }
            set
            {
                _totalDiscounts = value;
                RaisePropertyChanged("TotalDiscounts");
            }
        }
        public double AverageReceipt
        {
            get
            {
                return _averageReceipt;
            }
            set
            {
                _averageReceipt = value;
                RaisePropertyChanged("AverageReceipt");
            }
        }
        public double TotalReturns
        {
            get
            {
                return _totalReturns;
            }
            set
            {
                _totalReturns = value;
                RaisePropertyChanged("TotalReturns");
            }
        }
        public double TotalPurchases
        {
            get
            {
                return _totalPurchases;
            }
            set
            {
                _totalPurchases = value;
                RaisePropertyChanged("TotalPurchases");
            }
        }
        public int TotalUnitReturned
        {
            get
            {
                return _totalUnitReturned;
            }
            set
            {
                _totalUnitReturned = value;
                RaisePropertyChanged("TotalUnitReturned");
            }
        }
        public int TotalUnitPurchased
        {
            get
            {
                return _totalUnitPurchased;
            }
            set
            {
                _totalUnitPurchased = value;
                RaisePropertyChanged("TotalUnitPurchased");
            }
        }
        public Intuit.LORVIVIO.QBPOSInterop.ACL.AccessControlList Acl
        {
            get;
            private set;
        }
        public Intuit.LORVIVIO.QBPOSInterop.ACL.FieldControlList FCL
        {
            get;
            private set;
        }
        /// <summary>
        /// Requires entry 159 of Acl.Scl to be set, a record that is not brand new, and a license
        /// other than BASIC; all three must hold.
        /// </summary>
        public bool IsStatisticAvailable
        {
            get
            {
                return Acl.Scl[159] && (!IsBrandNew) && (!_preferences.LicenseIs(QBPOSEdition.BASIC));
            }
        }
        /// <summary>
        /// True only when accounting integration is switched on in preferences and the license is
        /// not BASIC; it does not depend on the access list or on the record.
        /// </summary>
        public bool IsQuickBooksAvailable
        {
            get
            {
                return _preferences.Accounting.UseQBAccounting && (!_preferences.LicenseIs(QBPOSEdition.BASIC));
            }   
        }
        /// <summary>
        /// Shares the Scl entry 159 and brand-new checks with IsStatisticAvailable, then also needs
        /// customer statistics and pro features on in preferences, and the "Rating" entry of
        /// FCL.MCL to be false.
        /// </summary>
        public bool IsRatingAvailable
        {
            get
            {
                return this.Acl.Scl[159] && !IsBrandNew && this._preferences.Statistics.IsCustOn && this._preferences.IsProFeatured && !this.FCL.MCL["Rating"];
            }
        }
        public POSService POSService
        {
            get;
            private set;
        }
        /// <summary>
        /// The base is given null as its first argument. FCL and InfoEditVM are both built with a
        /// reference back to this instance, and the editor's CustomerData points here so that it
        /// can read the current record.
        /// </summary>
        public CustomerServiceData(Intuit.LORVIVIO.QBPOSInterop.ACL.AccessControlList acl, ServiceSchema schema, POSService service, Preferences preferences)
            : base(null, schema, service)
        {
            this.Acl = acl;
            this.FCL = new Intuit.LORVIVIO.QBPOSInterop.ACL.FieldControlList(this);
            this.POSService = service;
            this.InfoEditVM = new ShippingInfoEditVM(service, null){CustomerData = this};

            this._preferences = preferences;
        }

        /// <summary>
        /// Hands the chosen address name to the editor, which rebuilds its shipping list around it.
        /// </summary>
        public void RefreshShippingList(string currentAddressName)
        {
            InfoEditVM.InitShippingAddressList(currentAddressName);
        }

        /// <summary>
        /// Runs after each read. An empty CustSID clears the editor's address list. A SID equal to
        /// the editor's, ignoring case, keeps the list as it is. Any other SID is stored and the
        /// list reloads: rereading "b2" while the editor holds "B2" does nothing, while switching
        /// to "C3" reloads.
        /// </summary>
        public override void DataIsRead()
        {
            base.DataIsRead();

            var custSid = Convert.ToString(GetFieldValue("CustSID"));
            if (string.IsNullOrEmpty(custSid) || string.Equals(custSid, this.InfoEditVM.CustomerSID, StringComparison.CurrentCultureIgnoreCase))
            {
                if (string.IsNullOrEmpty(custSid))
                {
                    InfoEditVM.ClearShippingAddressList();
                }

                return;
            }

            InfoEditVM.CustomerSID = custSid;
            InfoEditVM.InitShippingAddressList();
        }

        /// <summary>
        /// Checks entry 103 of Acl.Scl and the brand-new flag only; CustomerVM.IsHistoryAccessible
        /// is a separate check that also needs non-empty history rows.
        /// </summary>
        public bool IsHistoryAccessible
        {
            get
            {
                return (Acl.Scl[103] && !IsBrandNew);
            }
        }

        public ShippingInfoEditVM InfoEditVM
        {
            get;
            private set;
        }

        /// <summary>
        /// "Price Level" returns the PrcLvlFormOnly field as it stands, which may be null, and a
        /// null discount type or any other type gives "None". For "Percentage", the pattern 0,0.00
        /// groups thousands and keeps at least two integer digits in the current culture: 12.5
        /// gives "12.50 %", 5 gives "05.00 %" and 1234.5 gives "1,234.50 %".
        /// </summary>
        public string DiscountValue
        {
            get
            {
                string discountType = (string)GetFieldValue("CustDiscType");
                if(discountType == null)
                {
                    return "None";
                }

                if (discountType.Equals("Price Level", StringComparison.CurrentCultureIgnoreCase))
                {
                    return (string)GetFieldValue("PrcLvlFormOnly");
                }
                else
                    if (discountType.Equals("Percentage", StringComparison.CurrentCultureIgnoreCase))
                    {
                        return string.Format("{0:0,0.00} %", (object)GetFieldValue("CustDiscPercentAlwd"));
                    }
                return "None";
            }
        }
    }
    public class CustomerVM:ViewModelBase
    {
        /// <summary>
        /// Permission passed in by the caller; it alone does not open history, since
        /// IsHistoryAccessible also needs at least one row.
        /// </summary>
        private bool historyAccessPermission;
        readonly ServiceData _data;
        private ObservableWrapper History;

        /// <summary>
        /// Only the history-details constructor creates this command; the credit-info constructor
        /// leaves it null.
        /// </summary>
        public DelegatingCommand NotesClickCount { get; private set; }
        
        /// <summary>
        /// Constructor for Existing Customer Credit Info
        /// </summary>
        public CustomerVM(ServiceData data, RewardsVM revardsVM)
        {
            // Credit figures are copied once here, so later changes to RewardsVM.Data do not show.
            // A null field leaves its property at 0. Each non-null value must be a boxed double,
            // because unboxing any other type to double throws.
            _data = data;
            this.RewardsVM = revardsVM;

            if (this.RewardsVM != null && this.RewardsVM.Data != null)
            {
                object value = this.RewardsVM.Data.GetFieldValue("CredLim");
                if (value != null)
                {
                    this.CreditLimit = (double)value;
                }
                value = this.RewardsVM.Data.GetFieldValue("CredUsed");
                if (value != null)
                {
                    this.CreditUsed = (double)value;
                }
                value = this.RewardsVM.Data.GetFieldValue("CreditAvail");
                if (value != null)
                {
                    this.AvailableCredit = (double)value;
                }
                value = this.RewardsVM.Data.GetFieldValue("CustCredOverdue");
                if (value != null)
                {
                    this.PastDue = (double)value;
                }
                object iscomp = this.RewardsVM.Data.GetFieldValue("IsCompany");
                // A missing IsCompany field counts as not a company; a non-null value must be a
                // boxed bool.
                this.IsCompany = iscomp != null && (bool)iscomp;

            }
        }

        /// <summary>
        /// Constructor for History Details
        /// </summary>
        public CustomerVM(ObservableWrapper CustomerHistory, ServiceData data, RewardsVM revardsVM, bool historyAccessible)
        {
            // The same credit copying follows the history setup below; this constructor differs
            // only in also wiring the notes command and keeping the history rows and permission.
            NotesClickCount = new DelegatingCommand() { ExecuteRequested = updatecount };
            History = CustomerHistory;
            historyAccessPermission = historyAccessible;
            _data = data;
            this.RewardsVM = revardsVM;

            if (this.RewardsVM != null && this.RewardsVM.Data != null)
            {
                object value = this.RewardsVM.Data.GetFieldValue("CredLim");
                if (value != null)
                {
                    this.CreditLimit = (double)value;
                }
                value = this.RewardsVM.Data.GetFieldValue("CredUsed");
                if (value != null)
                {
                    this.CreditUsed = (double)value;
                }
                value = this.RewardsVM.Data.GetFieldValue("CreditAvail");
                if (value != null)
                {
                    this.AvailableCredit = (double)value;
                }
                value = this.RewardsVM.Data.GetFieldValue("CustCredOverdue");
                if (value != null)
                {
                    this.PastDue = (double)value;
                }
                object iscomp = this.RewardsVM.Data.GetFieldValue("IsCompany");
                this.IsCompany = iscomp != null && (bool)iscomp;

            }
        }

        public RewardsVM RewardsVM { get; private set; }

        public bool IsPhoneorEmail
        {
            get
            {
                // An empty string counts as present here, because only nulls are tested; only
                // BillToPhone1 is checked, not BillToPhone2.
                string email = (string)_data.GetFieldValue("EMail");
                string phone1 = (string)_data.GetFieldValue("BillToPhone1");
                return !(email == null && phone1 == null);
            }
        }

        /// <summary>
        /// Increments the NotesHoverCount analytics counter under customer management; the command
        /// parameter is ignored.
        /// </summary>
        public void updatecount(object obj)
        {
            FeatureTrackingDataForSplunk.Instance.IncrementCounterToAnalyticsDictionary("NotesHoverCount", FeatureName.CustomerManagement);
        }

        /// <summary>
        /// Determines if the History is Accessible or Not
        /// </summary>
        public bool IsHistoryAccessible
        {
            get
            {
                // All three must hold: a history list exists, the caller granted permission, and
                // the list has at least one row.
                return (History != null) && historyAccessPermission && History.Count != 0;
            }
        }

        public string history
        {
            get
            {
                if (History != null && History.Count != 0)
                {
                    // The first row is taken as the latest entry. An empty list returns null, the
                    // same as a missing one.
                    var row = (ReportDataRow)History[0];
                    // The date is written as month/day/two-digit year, with the date separator
                    // taken from the current culture, then a space and the document type from the
                    // same row.
                    string historytype = string.Format("{0:MM/dd/yy}", row["fldDocDate"])
                        + " " + row["fldCustHistDocType"].ToString();

                    return historytype;
                }
                return null;
            }
        }

        /// <summary>
        /// Determines if the Notes is Available or Not
        /// </summary>
        public bool IsNotesAvailable
        {
            get
            {
                // Reads RewardsVM.Data without the null guard used in the constructors, so it
                // requires RewardsVM and its Data to be set; an empty note still counts as
                // available.
                return (string)RewardsVM.Data.GetFieldValue("CustNotes") != null;
            }
        }

        public bool IsCreditApplicable
        {
            get
            {
                // For example, a limit of 500 with PastDue 0 shows credit, PastDue 20 shows past
                // due instead, and a limit of 0 shows neither; the two flags never hold at once.
                return CreditLimit > 0 && PastDue == 0;
            }
        }

        public bool IsPastDueApplicable
        {
            get
            {
                return CreditLimit > 0 && PastDue > 0;
            }
        }

        public bool IsCompany
        {
            get;
            private set;
        }

        public double CreditLimit
        {
            get;
            private set;
        }

        public double CreditUsed
        {
            get;
            private set;
        }

        public double AvailableCredit
        {
            get;
            private set;
        }

        public double PastDue
        {
            get;
            private set;
        }

        public string Comments
        {
            get
            {
                return (string)RewardsVM.Data.GetFieldValue("CustNotes");
            }
        }

        public string CustomerName
        {
            get
            {
                return (string)_data.GetFieldValue("BillToLookup");
            }
        }

        public string Phone
        {
            get
            {
                // A whitespace-only BillToPhone1 is not empty, so it returns "" after trimming
                // instead of falling back to BillToPhone2; null is returned only when both are
                // null or empty.
                string phone = (string)_data.GetFieldValue("BillToPhone1");
                if (!string.IsNullOrEmpty(phone))
                {
                    return phone.Trim();
                }
                phone = (string)_data.GetFieldValue("BillToPhone2");
                if (string.IsNullOrEmpty(phone))
                {
                    return null;
                }
                return phone.Trim();
            }
        }

        public string Address
        {
            get
            {
                string addr1 = (string)_data.GetFieldValue("BillToAddr1");
                string addr2 = (string)_data.GetFieldValue("BillToAddr2");
                string addr3 = (string)_data.GetFieldValue("BillToAddr3");
                string zip = (string)_data.GetFieldValue("BillToZip");
                // Null parts format as empty text, and the trim removes commas and spaces only at
                // the ends. For example, "A", null, "C" and zip "Z" give "A, , C Z", and all four
                // null gives "".
                string address = string.Format("{0}, {1}, {2} {3}", addr1, addr2, addr3, zip);
                string billToAddress = address.Trim(new char[] { ',', ' ' });

                return billToAddress;
            }
        }
        public string EMail
        {
            get
            {
                // Only trims; a null e-mail stays null rather than becoming an empty string.
                string email = (string)_data.GetFieldValue("EMail");
                if (email != null)
                {
                    email = email.Trim();
                }
                return email;
            }
        }

        public long CustomerSID
        {
            get
            {
                // The field must hold a boxed long; a null value or any other boxed type throws on
                // unboxing.
                return (long)_data.GetFieldValue("BillToCustSID");
            }
        }

        public int CustomerRating
        {
            get
            {
                // A missing rating reads as 0; a non-null value must be a boxed int.
                object value = _data.GetFieldValue("Rating");
                if (value != null)
                {
                    return (int)value;
                }
                return 0;
            }
        }
    }
}
