/*
 * Defines the preference sections and small record types that a point-of-sale settings cache is
 * built from. Most sections have a Clear method that puts their fields back to defaults, and some
 * constructors call it so a new instance starts in that state. Lists are held in readonly fields
 * and exposed through getters, so Clear empties the same list instance that callers already hold.
 * PosSdkPrefs reads its add-on list from a preferences XElement and writes it back as XML text in
 * a matching shape. StoreInfo builds display text from its code, number and address parts, and can
 * split an address line back into those parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Intuit.LORVIVIO.Common;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    #region Settings
    public class ReceiptEmailPrefs
    {
        /// <summary>
        /// There is no constructor, so these strings stay null until Clear is called; Clear sets
        /// all five to empty.
        /// </summary>
        public void Clear()
        {
            Body = "";
            Subject = "";
            To = "";
            Contact = "";
            Export = "";
        }
        /// <summary>
        /// The text to include within the email body
        /// </summary>
        public string Body;
        /// <summary>
        /// The text for the email subject
        /// </summary>
        public string Subject;
        public string To;
        /// <summary>
        /// Whether to pre-populate the email message from field
        /// with the current store contact.
        /// </summary>
        public string Contact;
        /// <summary>
        /// Whether or not to automatically export the sales reciept
        /// upon completion.
        /// </summary>
        public string Export;
    }

    /// <summary>
    /// Has no Clear method or constructor, so its fields keep their default null or false until
    /// assigned.
    /// </summary>
    public class LocalPrefs
    {
        public string ApplicationPath;                 // application path

        // Backup location
        public bool IncludeImagesIntoBackup;           // include images to backup
        public bool UseAltBackupLocation;              // use alternat backup loaction option
        public string AltBackupLocation;               // alternate backup loaction
    }

    public class GeneralPrefs
    {

        public bool UseSecurity { get; set; }  // use user and password security
        public bool UseInventoryStyles { get; set; } // use inventory item styles
        public bool PromoCodeRequired { get; set; } // is promo code required

        /// <summary>
        /// Resets only these four properties; AllowMultipleRet, ShareData, ShowEmvData and
        /// ShowAllPaymentLinkedAccount keep their values. UseInventoryStyles and CanSellMiscItem
        /// are false before the first Clear and true after it.
        /// </summary>
        public void Clear()
        {
            UseSecurity = false;
            UseInventoryStyles = true;
            PromoCodeRequired = false;
            CanSellMiscItem = true;
        }
        public bool CanSellMiscItem { get; set; }
        public bool AllowMultipleRet { get; set; }  // can accept multiple item returns on refund

        public string ShareData { get; set; }

        public bool ShowEmvData { get; set; }
        public bool ShowAllPaymentLinkedAccount { get; set; }
    }

    public class StoresPrefs
    {
        /// <summary>
        /// StoreCount is not set here, so it starts at 0; only Clear sets it to 1.
        /// </summary>
        public StoresPrefs()
        {
            CurrentStore = null;
            StoreList = new List<StoreInfo>();
        }

        /// <summary>
        /// Clear() is occasionally called to ensure that the Settings 'cache' doesn't hold stores from the 
        /// previous BE connection. This can happen when BE password changes trigger a re-connect.
        /// </summary>
        public void Clear()
        {
            CurrentStore = null;
            // Empties the existing list in place, because StoreList has a private setter and
            // callers may hold that same instance.
            StoreList.Clear();
            StoreCount = 1;
        }

        public int StoreCount { get; set; }

        public StoreInfo CurrentStore { get; set; }

        public List<StoreInfo> StoreList { get; private set; }
        
        public bool IsCurrentStoreHq
        {
            // A missing current store counts as HQ, and so does store number 1; any other StoreNo
            // gives false.
            get { return CurrentStore == null || CurrentStore.StoreNo == 1; }
        }
    }

    public class MerchantPrefs
    {
        public string MerchantNumber { get; set; }
        public string GCMerchantNumber { get; set; }

        public bool AttachedToCloud { get; set; } // User chose to attach synch to cloud data

        public bool UseGiftCards { get; set; } //Gift Card use is enabled
        public string AcceptCreditCards { get; set; }
        public string AvailableTenders { get; set; }
        public TenderInfoType DefaultTender { get; set; }

        /// <summary>
        /// Delegates to Preferences.IsTenderCanBeFoundInPosText, passing the AvailableTenders text
        /// to search for this tender.
        /// </summary>
        public bool IsTenderAvailabe(TenderInfoType tender)
        {
            return Preferences.IsTenderCanBeFoundInPosText(tender, AvailableTenders);
        }

        public bool AcceptDebit { get; set; }    // option in Preferences - Accept Debit Cards
        public bool AllowCashBack { get; set; }  // use cash backs
        public int MaxATMCashBack { get; set; }  // maximum cash back amount

        public bool RequireCardVerification { get; set; }  // require credit card verification (SAFE_CHECK)
        public bool RequireAddressVerification { get; set; }

        public bool PrintOnApproval { get; set; } //print authorization slip after deduction

        public bool DebitEnabled { get; set; }
        public bool MASEnabled { get; set; }

        public bool PPadDebitEnabled { get; set; }

        public MASStatus MASStatus { get; set; }

        /// <summary>
        /// Turns cloud attach and debit acceptance on, makes cash the default tender, and sets
        /// everything else off or empty. RequireCardVerification, RequireAddressVerification and
        /// MASStatus keep their values.
        /// </summary>
        public void Clear()
        {
            MerchantNumber = "";
            GCMerchantNumber = "";
            AttachedToCloud = true;
            UseGiftCards = false;
            AcceptCreditCards = "";
            AvailableTenders = "";
            DefaultTender = TenderInfoType.Cash;
            AcceptDebit = true;
            AllowCashBack = false;
            MaxATMCashBack = 0;
            PrintOnApproval = false;
            DebitEnabled = false;
            MASEnabled = false;
            PPadDebitEnabled = false;
        }
    }

    /// <summary>
    /// Base record for QBFS list entries. QBFSAccountItem adds account data, and its two subclasses
    /// add the POS account type or the POS inventory account type the entry is mapped to.
    /// </summary>
    public class QBFSBaseItemInfo
    {
        public string Name { get; set; }
        public string ListID { get; set; } //This is for QBFS
        public bool Active { get; set; } //This is for QBFS
    }

    //This is a sub class of the preferences which contains additional QBFS related fields.
    public class QBFSAccountItem : QBFSBaseItemInfo
    {
        public string FullName { get; set; }
        public QBFSAccountType QBFSType { get; set; }
        public string AccountNumber { get; set; }
    }

    public class QBFSAccountItemMap : QBFSAccountItem
    {
        public POSAcctountType POSType { get; set; }
    }

    public class QBFSInvetoryAccountItemMap : QBFSAccountItem
    {
        public POSInventoryAccountType POSInventoryType { get; set; }
    }

    public class AccountingPrefs
    {
        /// <summary>
        /// Readonly, so the list handed out by QBFSAccounts stays the same instance across Clear.
        /// </summary>
        private readonly List<QBFSAccountItem> _qbfsAccounts;

        public AccountingPrefs()
        {
            _qbfsAccounts = new List<QBFSAccountItem>();
        }

        public bool UseVendorBilling { get; set; }
        public bool UseQBAccounting { get; set; }

        /// <summary>
        /// UseQBAccounting is not reset here.
        /// </summary>
        public void Clear()
        {
            UseVendorBilling = false;
            _qbfsAccounts.Clear();
        }

        public List<QBFSAccountItem> QBFSAccounts    // QBFS accounts mapped to POS types: to AddAccount in BE context
        {
            get { return _qbfsAccounts; }
        }

        //This function will convert the string given by QBFS to an actual type that we know about
        public QBFSAccountType StringToQBFSType(string attributeString)
        {
            // Matches the QBFS type text exactly and case-sensitively. Anything not listed,
            // including null, falls through to NonPosting, so lower-case "qbtbank" gives
            // NonPosting rather than Bank.
            switch (attributeString)
            {
                case "qbtAccountsPayable":
                    return QBFSAccountType.AccountsPayable;
                case "qbtAccountsReceivable":
                    return QBFSAccountType.AccountsReceivable;
                case "qbtBank":
                    return QBFSAccountType.Bank;
                case "qbtCostOfGoodsSold":
                    return QBFSAccountType.CostOfGoodsSold;
                case "qbtCreditCard":
                    return QBFSAccountType.CreditCard;
                case "qbtEquity":
                    return QBFSAccountType.Equity;
                case "qbtExpense":
                    return QBFSAccountType.Expense;
                case "qbtFixedAsset":
                    return QBFSAccountType.FixedAsset;
                case "qbtIncome":
                    return QBFSAccountType.Income;
                case "qbtLongTermLiability":
                    return QBFSAccountType.LongTermLiability;
                case "qbtOtherAsset":
                    return QBFSAccountType.OtherAsset;
                case "qbtOtherCurrentAsset":
                    return QBFSAccountType.OtherCurrentAsset;
                case "qbtOtherCurrentLiability":
                    return QBFSAccountType.OtherCurrentLiability;
                case "qbtOtherExpense":
                    return QBFSAccountType.OtherExpense;
                case "qbtOtherIncome":
                    return QBFSAccountType.OtherIncome;
                case "qbtNonPosting":
                    return QBFSAccountType.NonPosting;
                default:
                    return QBFSAccountType.NonPosting;
            }
        }
    }
    #endregion

    #region Currency settings
    public class Scale
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }
    #endregion

    /// <summary>
    /// The address fields have internal setters, so only this assembly fills them; StoreNo and
    /// StoreCode have public setters.
    /// </summary>
    public class StoreInfo
    {
        public string Name { get; internal set; }
        public string Street { get; internal set; }
        public string CityStateZip { get; internal set; }
        public string City { get; internal set; }
        public string State { get; internal set; }
        public string ZIP { get; internal set; }
        public string Misc1 { get; internal set; }
        public string Misc2 { get; internal set; }
        public string Misc3 { get; internal set; }
        public string ExchMethod { get; internal set; }

        public int StoreNo { get; set; }
        public string StoreCode { get; set; }

        //Display name based on provided code and name;
        public string CodeName
        {
            get
            {
                // An empty StoreCode falls back to the number: StoreNo 3 with StoreCode "" and
                // Name "Main" gives "3 - Main", and with Name "" gives just "3".
                string code = StoreCode == "" ? StoreNo.ToString() : StoreCode;
                return Name != "" ? String.Format("{0} - {1}", code, Name) : code;
            }
        }

        public string Line2
        {
            get
            {
                // Builds "City, State ZIP" and drops the comma or the city when a part is empty.
                // City "A", State "B" and ZIP "C" give "A, B C"; no city gives "B C"; no state or
                // ZIP gives "A".
                string city = City;
                string stateZip = (State + " " + ZIP).Trim();
                return string.IsNullOrEmpty(city)
                           ? stateZip
                           : (string.IsNullOrEmpty(stateZip)
                                  ? city
                                  : city + ", " + stateZip);
            }
            set
            {
                // Clears all three parts first, so an empty or null value leaves them null instead
                // of keeping old data.
                City = null; State = null; ZIP = null;
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                // Text before the first comma becomes the city; the next one or two comma parts
                // are joined into the state and ZIP text, and any later parts are ignored.
                var parts = value.Trim().Split(',');

                if (parts.Length == 0)
                {
                    return;
                }

                City = parts[0].Trim();

                if (parts.Length == 1)
                {
                    return;
                }

                // With three parts, "A, B, C" joins to " B  C", which trims to "B  C", so the
                // state and ZIP may also be separated by a comma.
                string stateZip = parts.Length == 2 ? parts[1] : parts[1] + " " + parts[2]; //re-embody state and ZIP
                stateZip = stateZip.Trim();

                // The last space splits state from ZIP, so "A, New B 123" gives State "New B" and
                // ZIP "123". With no space the whole text becomes State and ZIP stays null. The
                // text was trimmed, so the index can't be 0.
                int last = stateZip.LastIndexOf(' ');
                if (last > 0)
                {
                    State = stateZip.Substring(0, last).Trim();
                    ZIP = stateZip.Substring(last + 1, stateZip.Length - last - 1).Trim();
                }
                else
                {
                    State = stateZip;
                }
            }
        }
        public override string ToString()
        {
            // Store number 255 shows only its StoreCode; every other store shows CodeName.
            if (StoreNo == 255)
            {
                return StoreCode;
            }

            return CodeName;
        }
    }

    public class CustomLabel
    {
        public int FieldID { get; internal set; }
        public string Label { get; internal set; }
        public bool IsInUse { get; internal set; }
    }

    public class TaxLocation
    {
        public bool Active { get; set; }
        public int ID { get; set; }
        public bool IsDefault { get; set; }
        public string Name { get; set; }
        public bool ShippingTaxable { get; set; }
        public string Source { get; set; }
    }

    public class PriceLevel
    {
        public int Index { get; set; }
        public string PriceLevelName { get; set; }
        public int MarkdownPercent { get; set; }
        public bool IsDefault { get; set; }
    }

    public class SdkAddonEntry
    {
        public SdkAddonEntry()
        {
        }

        /// <summary>
        /// Only this constructor marks the entry active; the parameterless one leaves Active false.
        /// </summary>
        public SdkAddonEntry(int id)
        {
            Active = true;
            ID = id;
        }

        public bool Active { get; set; }
        public int ID { get; set; }
        public string AddonID { get; set; }
        public bool Enabled { get; set; }
        public bool Trusted { get; set; }
    }

    public class SalesPrefs
    {
        private readonly List<string> _shippingProviders;

        /// <summary>
        /// Does not call Clear, so the string properties stay null until Clear runs.
        /// </summary>
        public SalesPrefs()
        {
            _shippingProviders = new List<string>();
        }

        public void Clear()
        {
            _shippingProviders.Clear();
            DefaultShippingProvider = "";
            UseShipManager = false;
            ReceiptCustMessage = "";
            CollectTips = false;
            NameOrder = string.Empty;
            PastDueDays = string.Empty;
        }

        public List<string> ShippingProviders
        {
            get { return _shippingProviders; }
        }

        public string DefaultShippingProvider { get; set; }

        public bool UseShipManager { get; set; }
        public string ReceiptCustMessage { get; set; }
        public bool CollectTips { get; set; }
        public string NameOrder { get; set; }
        public string PastDueDays { get; set; }
    }

    public class StatisticsPrefs
    {
        /// <summary>
        /// Clear runs before Data is created, and Clear never replaces or resets Data or the count
        /// strings.
        /// </summary>
        public StatisticsPrefs()
        {
            Clear();
            Data = new StatisticsData();
        }

        public void Clear()
        {
            IsInvnOn = true;
            IsCustOn = true;
        }

        public bool IsInvnOn { get; set; }
        public bool IsCustOn { get; set; }
        public string StatInvnCount { get; set; }
        public string StatCustCount { get; set; }
        public StatisticsData Data { get; set; }
    }

    /// <summary>
    /// Holds Last, This and Total figures for the statistics periods; nothing in this type computes
    /// or checks them.
    /// </summary>
    public class StatisticsData
    {
        public double LastCustMaxProfit { get; set; }
        public double LastInvnMaxAvgCost { get; set; }
        public double LastInvnMaxAvgQty { get; set; }
        public double LastInvnMaxProfit { get; set; }
        public double LastInvnMaxQty { get; set; }
        public double LastInvnMaxSale { get; set; }
        public double LastInvnMaxTurn { get; set; }
        public DateTime LastPeriodEnd { get; set; }
        public DateTime LastPeriodStart { get; set; }
        public DateTime LastRun { get; set; }
        public double ThisCustMaxProfit { get; set; }
        public double ThisCustMaxSale { get; set; }
        public double ThisInvnMaxAvgCost { get; set; }
        public double ThisInvnMaxAvgQty { get; set; }
        public double ThisInvnMaxProfit { get; set; }
        public double ThisInvnMaxQty { get; set; }
        public double ThisInvnMaxSale { get; set; }
        public double ThisInvnMaxTurn { get; set; }
        public double TotalCustMaxProfit { get; set; }
        public DateTime ThisPeriodEnd { get; set; }
        public double TotalCustMaxSale { get; set; }
        public double ThisPeriodStart { get; set; }
    }

    public class RewardManagerPrefs
    {
        public RewardManagerPrefs()
        {
            Clear();
        }

        public void Clear()
        {
            RewardTrackingON = false;
            PurchaseThreshold = 0;
        }

        public bool RewardTrackingON { get; set; }
        public double PurchaseThreshold { get; set; }
    }

    public class TaxesPrefs
    {
        private readonly List<TaxLocation> _taxLocations;
        private readonly List<TaxCode> _taxCodes = new List<TaxCode>();

        /// <summary>
        /// Unlike Clear, the constructor leaves CollectTax, DefaultTaxPercent and DefaultTaxAgency
        /// at false, 0 and null.
        /// </summary>
        public TaxesPrefs()
        {
            _taxLocations = new List<TaxLocation>();
            DefaultTaxLocation = null;
        }

        /// <summary>
        /// Empties both lists in place and drops DefaultTaxLocation, which only this assembly can
        /// set again.
        /// </summary>
        public void Clear()
        {
            CollectTax = false;
            _taxLocations.Clear();
            _taxCodes.Clear();
            DefaultTaxLocation = null;
            DefaultTaxPercent = 0;
            DefaultTaxAgency = "";
        }
        public bool CollectTax { get; set; }
        public double DefaultTaxPercent { get; set; }
        public string DefaultTaxAgency { get; set; }
        public List<TaxLocation> TaxLocations
        {
            get { return _taxLocations; }
        }

        public List<TaxCode> TaxCodes
        {
            get { return _taxCodes; }
        }

        public TaxLocation DefaultTaxLocation { get; internal set; }
    }

    public class InventoryPrefs
    {
        private readonly List<string> _measureUnits;
        private readonly List<string> _inventoryItemTags;

        public InventoryPrefs()
        {
            _inventoryItemTags = new List<string>();
            _measureUnits = new List<string>();
        }

        public bool AssignImagesToItems { get; set; }
        public bool MiltipleMeasureUnits { get; set; }

        public List<string> MeasureUnits
        {
            get { return _measureUnits; }
        }

        public List<string> InventoryItemTags
        {
            get { return _inventoryItemTags; }
        }

        public void Clear()
        {
            _inventoryItemTags.Clear();
            AssignImagesToItems = false;
            MiltipleMeasureUnits = false;
            _measureUnits.Clear();
        }
    }

    public class PosSdkPrefs
    {
        private readonly List<SdkAddonEntry> _addonsList;

        public PosSdkPrefs()
        {
            _addonsList = new List<SdkAddonEntry>();
        }

        public void Clear()
        {
            _addonsList.Clear();
        }

        public List<SdkAddonEntry> AddonsList
        {
            get { return _addonsList; }
        }

        /// <summary>
        /// Appends to the existing list without clearing it, so call Clear first to avoid
        /// duplicates. A null prefs or a missing SDK_AddonList element leaves the list unchanged.
        /// Every child element is read, whatever its name. Enabled and Trusted are true only when
        /// their attribute text is exactly "1", and Convert.ToInt32 throws FormatException if the
        /// Id text is not a number.
        /// </summary>
        public void LoadAddonsFromXml(XElement prefs)
        {
            if (prefs == null)
            {
                return;
            }

            XElement addonsRootPrefs = prefs.Element("SDK_AddonList");

            if (addonsRootPrefs == null)
            {
                return;
            }

            addonsRootPrefs.Elements().Select(el => new SdkAddonEntry
                {
                    Active = XdomHelper.AttributeBool(el, "Active"),
                    ID = Convert.ToInt32(XdomHelper.AttributeString(el, "Id")),
                    AddonID = XdomHelper.AttributeString(el, "AddonID"),
                    Enabled = XdomHelper.AttributeString(el, "Enabled") == "1",
                    Trusted = XdomHelper.AttributeString(el, "Trusted") == "1"
                }).ForEach(item => _addonsList.Add(item));
        }

        public string SaveAddonsToXmlText()
        {
            // The output is always wrapped in a Preferences root, so an empty list gives
            // "<Preferences></Preferences>".
            var strXml = new StringBuilder("<Preferences>");
            
            if (_addonsList.Count > 0)
            {
                // Writes the shape LoadAddonsFromXml reads: Active as the XAttribute text of a
                // bool, and Enabled and Trusted as "1" or "0". An entry with a null AddonID makes
                // the XAttribute constructor throw ArgumentNullException.
                var addList = new XElement("SDK_AddonList",
                    from entry in _addonsList
                    select new XElement("AddonItem",
                        new XAttribute("Active", entry.Active),
                        new XAttribute("Id", entry.ID),
                        new XAttribute("AddonID", entry.AddonID),
                        new XAttribute("Enabled", entry.Enabled ? "1" : "0"),
                        new XAttribute("Trusted", entry.Trusted ? "1" : "0")
                        ));

                strXml.Append(addList);
            }
            strXml.Append("</Preferences>");
            
            return strXml.ToString();
        }

        public SdkAddonEntry GetAddonEntry(string addonId)
        {
            // Returns the first entry whose AddonID matches case-sensitively, or null when none
            // matches. Every stored entry needs a non-null AddonID, or the Equals call throws.
            var entry = _addonsList
                .Where(e => e.AddonID.Equals(addonId))
                .FirstOrDefault();

            return entry;
        }

        public SdkAddonEntry AddAddonEntry(string addonId)
        {
            // The new ID is one above the highest existing ID, not the count: IDs 2, 5 and 3 give
            // 6, and an empty list gives 1. Nothing checks whether an entry already holds addonId.
            int lastId = _addonsList.Count > 0 ? _addonsList.OrderBy(e => e.ID).Last().ID + 1 : 1;
            var entry = new SdkAddonEntry(lastId)
            {
                AddonID = addonId
            };

            _addonsList.Add(entry);

            return entry;
        }
    }

    /// <summary>
    /// Has no Clear method or constructor, so both values start at false and 0.
    /// </summary>
    public class CloudSyncPrefs
    {
        public bool IsSyncEnabled { get; set; }
        public int SyncFrequency { get; set; }
    }
}
