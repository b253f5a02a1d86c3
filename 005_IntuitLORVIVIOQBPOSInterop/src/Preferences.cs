/*
 * Collects point-of-sale settings from several REST queries to a POS service, each of which
 * returns XML, and copies them into typed groups such as sales, merchant, taxes, license and
 * hardware, which are exposed as properties of this one object. LoadData runs the company,
 * workstation and local loads in that order and then notifies WhenLoaded subscribers. The company
 * and workstation loads first clear their groups, so a reload replaces list entries instead of
 * adding to them. Each private Load helper reads one part of a parsed XML element and fills one
 * group. After a company load, the object registers itself on the service as PosPreferences. A
 * workstation load can also start a one-time background analytics report of the hardware settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Subjects;
using System.Xml.Linq;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.Common.AnalyticsLogging;
using Intuit.LORVIVIO.BusinessLogic;
using Intuit.LORVIVIO.BusinessLogic.Model;
using ZenvoVel.Logging;
using CommonXdomHelper=Intuit.LORVIVIO.Common.XdomHelper;

namespace Intuit.LORVIVIO.QBPOSInterop {


    /// <summary>
    /// Manages POS preferences from multiple sources, presenting it as a single object
    /// </summary>
    public class Preferences
    {
        /// <summary>
        /// Source for every REST query in this class except the one GetRestQueryResult makes. A
        /// successful company load also stores this object back on it as PosPreferences.
        /// </summary>
        private readonly POSService _service;
        private readonly Logger _logger;

        /// <summary>
        /// Exposes the subject only as an observable, so outside code can subscribe but cannot
        /// raise the signal. A plain Subject does not replay, so a subscriber that attaches after a
        /// load has finished does not see that load.
        /// </summary>
        public IObservable<Unit> WhenLoaded { get { return _whenLoaded; } }
        /// <summary>
        /// Signalled only by LoadData, and only after all three loads return without throwing.
        /// Calling the individual Load methods directly never raises it.
        /// </summary>
        private readonly Subject<Unit> _whenLoaded = new Subject<Unit>(); 

        /// <summary>
        /// While true, the next LoadHardwarePrefs queues a background analytics report.
        /// WriteHardwareSplunkLog resets the flag to false in its finally block, so each time it is
        /// set to true, at most one report results.
        /// </summary>
        public bool EnableHardwareSplunkLogs { get; set; }
        
        /// <summary>
        /// Builds every preference group empty. The only query made here reads the application
        /// path. Nothing else is filled until LoadData or the individual Load methods run.
        /// </summary>
        public Preferences(POSService service)
        {
            _service = service;
            _logger = new Logger(GetType());

            Sales = new SalesPrefs();
            ReceiptEmail = new ReceiptEmailPrefs();
            Taxes = new TaxesPrefs();
            General = new GeneralPrefs();
            Merchant = new MerchantPrefs();
            Accounting = new AccountingPrefs();
            Inventory = new InventoryPrefs();
            PosSdk = new PosSdkPrefs();
            CloudSync = new CloudSyncPrefs();
            License = new LicensePrefs();
            Statistics = new StatisticsPrefs();
            RewardManager = new RewardManagerPrefs();
            Hardware = new HardwarePrefs();
            WSGeneral = new WSGeneralPrefs();
            Stores = new StoresPrefs();
            // The application path is read only once, here. LoadLocalPreferences sets the backup
            // fields of LocalPrefs but never refreshes this path.
            LocalPrefs = new LocalPrefs {ApplicationPath = service.SimpleRESTQuery("installation/applicationpath")};

            // These collections are created once and are cleared in place by
            // ClearCompanyPreferences. Lists handed out by PriceLevels and Scales therefore stay
            // the same objects across reloads.
            _customeLabels = new Dictionary<int, CustomLabel>();
            _priceLevels = new List<PriceLevel>();
            _defaultPriceLevel = null;
            _scales = new List<Scale>();
            this.EnableHardwareSplunkLogs = false;
        }

        /// <summary>
        /// Fixed display strings held in a public array. No query fills or changes them.
        /// </summary>
        public string[] QBItemTypes = new[]
        {
            "Inventory",
            "Non-Inventory",
            "Service",
            "Assembly",
            "Group",
            "Special Order"
        };

        public string[] QBFSStatus = new[]
        {
            "Not Posted",
            "Completed",
            "Completed",
            "Unbilled Purchases"
        };

        public string[] CustomerDiscountType = new[]
        {
            "None",
            "Price Level",
            "Percentage"
        };

        /// <summary>
        /// Not reset by ClearCompanyPreferences. LoadCloudSyncPrefs overwrites both of its fields
        /// on every company load.
        /// </summary>
        public CloudSyncPrefs CloudSync { get; private set; }

        public LocalPrefs LocalPrefs { get; set; }

        /// <summary>
        /// Raw result of the installation/type query, set at the start of each company load and
        /// kept as text.
        /// </summary>
        public string InstallType { get; private set; }

        /// <summary>
        /// The order is fixed: company, then workstation, then local. If any step throws, the later
        /// steps are skipped and WhenLoaded is not signalled.
        /// </summary>
        public void LoadData()
        {
            LoadCompanyPreferences();
            LoadWorkStationPreferences();
            LoadLocalPreferences();

            _whenLoaded.OnNext(new Unit());
        }

        /// <summary>
        /// Reads backup settings from the setup/localactivity XML. The two flags are stored as
        /// integers: a missing attribute or 0 gives false, and any other integer such as 2 gives
        /// true. A value that is not an integer makes the explicit int conversion throw a
        /// FormatException.
        /// </summary>
        public void LoadLocalPreferences()
        {
            string localActivity = _service.RESTQuery("setup/localactivity");
            XElement root = XElement.Parse(localActivity);
            XAttribute a = root.Attribute("IncludePicturesInBackup");
            LocalPrefs.IncludeImagesIntoBackup = a != null && (int)a != 0;
            a = root.Attribute("UseAltBackupLocation");
            LocalPrefs.UseAltBackupLocation = a != null && (int)a != 0;
            // The explicit string conversion of a missing attribute yields null, so
            // AltBackupLocation becomes null rather than an empty string.
            LocalPrefs.AltBackupLocation = (string)root.Attribute("AltBackupLocation");

        }

        /// <summary>
        /// Resets every company-level group and collection before a reload. Without it, the Add and
        /// AddRange calls in the loaders would pile up duplicates. CloudSync, Hardware, WSGeneral
        /// and LocalPrefs are not touched here.
        /// </summary>
        public void ClearCompanyPreferences()
        {
            Sales.Clear();
            General.Clear();
            Merchant.Clear();
            Accounting.Clear();
            Inventory.Clear();
            Taxes.Clear();
            PosSdk.Clear();
            License.Clear();
            Statistics.Clear();
            RewardManager.Clear();
            ReceiptEmail.Clear();
            Stores.Clear();

            _customeLabels.Clear();
            _priceLevels.Clear();
            // The default level is reset along with the list so it can never point at a PriceLevel
            // that is no longer in _priceLevels.
            _defaultPriceLevel = null;
            _scales.Clear();
        }
        /// <summary>
        /// Clears the groups, then fills them from four queries: installation/type, setup/company,
        /// setup/taxes and setup/accounting. LoadLicense and LoadMerchantPrefs make further queries
        /// of their own. A parse failure partway through leaves the groups partly filled.
        /// </summary>
        public void LoadCompanyPreferences()
        {
            ClearCompanyPreferences();
            InstallType = _service.SimpleRESTQuery("installation/type");

            string companyPrefsString = _service.RESTQuery("setup/company");

            var prefs = XElement.Parse(companyPrefsString);
            // The helpers below all read from the same setup/company element. Each one writes only
            // to its own group, so their relative order matters only where a helper makes its own
            // query.
            LoadGeneralPrefs(prefs);
            LoadMerchantPrefs(prefs);
            LoadReceiptEmailInfo(prefs);
            LoadStoreInfo(prefs);
            LoadCustomLabels(prefs);
            LoadPriceLevels(prefs);
            LoadSalesPrefs(prefs);
            LoadInventoryPrefs(prefs);
            LoadScalesPrefs(prefs);
            LoadPosSDK(prefs);
            LoadCloudSyncPrefs(prefs);
            // Unlike its neighbours, LoadLicense ignores the company XML and parses the
            // setup/license document.
            LoadLicense();
            LoadStatisticsPrefs(prefs);
            LoadRewardManagerPrefs(prefs);



            // Taxes and accounting come from separate documents. Each document's root element is
            // passed straight to its loader.
            var taxesString = _service.RESTQuery("setup/taxes");
            XElement taxes = XElement.Parse(taxesString);
            LoadTaxes(taxes);

            var accountingString = _service.RESTQuery("setup/accounting");
            XElement accounting = XElement.Parse(accountingString);
            LoadAccountingPrefs(accounting);

            // The service receives this object only after every section has been parsed. If
            // anything above throws, the service keeps whatever it held before.
            _service.PosPreferences = this;


            _logger.Debug("Company Preferences loaded");
        }

        /// <summary>
        /// Both values are always overwritten, which is why CloudSync does not need clearing
        /// beforehand.
        /// </summary>
        private void LoadCloudSyncPrefs(XElement prefs)
        {
            CloudSync.IsSyncEnabled = prefs.AttributeBool("CloudSyncEnabled");
            CloudSync.SyncFrequency = prefs.AttributeInt("CloudSyncFrequency");
        }

        /// <summary>
        /// Clears only the two workstation-level groups. The company groups stay as they are.
        /// </summary>
        public void ClearWorkStationPreferences()
        {
            Hardware.Clear();
            WSGeneral.Clear();
        }
        /// <summary>
        /// Parses the setup/workstation XML and fills Hardware and WSGeneral. Both helpers look for
        /// a WS child element and leave their group cleared if it is missing.
        /// </summary>
        public void LoadWorkStationPreferences()
        {
            ClearWorkStationPreferences();
            string companyPrefsString = _service.RESTQuery("setup/workstation");
            var prefs = XElement.Parse(companyPrefsString);
            
            LoadHardwarePrefs(prefs);
            LoadWSGeneralPrefs(prefs);
            _logger.Debug("Workstation Preferences loaded");
        }

        #region Preference settings

        /// <summary>
        /// Copies flat attributes of the company element into General. ShareData is kept as the raw
        /// ShareInfo string, not converted to a bool.
        /// </summary>
        private void LoadGeneralPrefs(XElement prefs)
        {
            General.UseSecurity = prefs.AttributeBool("UseSecurity");
            General.UseInventoryStyles = prefs.AttributeBool("UseInventoryStyles");
            General.PromoCodeRequired = prefs.AttributeBool("ReqPromoCode");
            General.CanSellMiscItem = prefs.AttributeBool("SellMiscItem");
            General.AllowMultipleRet = prefs.AttributeBool("AllowMulRet");
            General.ShareData = prefs.AttributeString("ShareInfo");
            General.ShowEmvData = prefs.AttributeBool("ShowEmvRep");
            General.ShowAllPaymentLinkedAccount = prefs.AttributeBool("ShowAllLinkedPaymentsAccounts");
        }
        /// <summary>
        /// Fills License from its own setup/license query.
        /// </summary>
        private void LoadLicense()
        {
            string licensesString = _service.RESTQuery("setup/license");
            var prefs = XElement.Parse(licensesString);

            XAttribute a = prefs.Attribute("Edition");
            // The attribute text goes through a 16-bit integer conversion and is then cast to the
            // edition enum. A missing attribute gives 0, and non-numeric text throws.
            License.Edition = a == null ? 0 : (QBPOSEdition)Convert.ToInt16(a.Value);
            License.EditionLabel = prefs.AttributeString("EditionLabel");
            License.RegistrationStatus = prefs.AttributeString("Status");
            License.IsTrial = prefs.AttributeBool("IsTrial");
            License.IsRealTrial = prefs.AttributeBool("IsRealTrial");
            a = prefs.Attribute("InstallDate");
            // A missing InstallDate falls back to the current local time at load. A present but
            // unparseable value throws from DateTime.Parse.
            License.InstallDate = a!=null ? DateTime.Parse(a.Value) : DateTime.Now;
            License.TrialDaysLeft = prefs.AttributeInt("TrialDaysLeft");
            a = prefs.Attribute("practice");
            // Only the exact lowercase text "true" counts. "True" or "1" leave Practice false.
            License.Practice = a != null && string.Equals(a.Value,"true");
            Guid dataBaseId;
            // DatabaseID is assigned only when the text parses as a Guid. When it is missing or
            // malformed, the property keeps whatever value it already had.
            if (Guid.TryParse(prefs.AttributeString("DatabaseID"), out dataBaseId))
                License.DatabaseID = dataBaseId;
        }
        /// <summary>
        /// Fills the merchant group from the company XML, then adds the MAS status fields from a
        /// separate setup/MAS query.
        /// </summary>
        private void LoadMerchantPrefs(XElement prefs)
        {
            // Both numbers are reset first, so a company document without these attributes leaves
            // them empty instead of keeping values from an earlier load.
            Merchant.MerchantNumber = "";
            Merchant.GCMerchantNumber = "";
            XAttribute attr = prefs.Attribute(MerchantKey);
            if (attr != null)
            {
                string merchantNumber = attr.Value;
                // Splits the merchant number into groups of four joined by dashes. For
                // "1234567890" (length 10), nChunks is 3 and the result is "1234-5678-90". For
                // length 8, nChunks is also 3, but the third start of 8 fails the start check,
                // giving "1234-5678". An empty value leaves "".
                int nChunks = merchantNumber.Length / 4 + 1;
                for (int iChunk = 0; iChunk < nChunks; iChunk++)
                {
                    int start = iChunk * 4;
                    if (start < merchantNumber.Length)
                    {
                        // The dash goes before every chunk except the first, so the result never
                        // starts or ends with a dash.
                        if (iChunk > 0)
                            Merchant.MerchantNumber += "-";
                        int end = Math.Min(merchantNumber.Length, start + 4);
                        Merchant.MerchantNumber += merchantNumber.Substring(start, end - start);
                    }
                }
            }
            attr = prefs.Attribute("GCMerchant");
            if (attr != null)
            {
                Merchant.GCMerchantNumber = attr.Value;
            }

            Merchant.AttachedToCloud = prefs.AttributeBool(AttachedToCloudKey);
            Merchant.UseGiftCards = prefs.AttributeBool(UseGiftCardsKey);
            // AcceptCreditCards and AvailableTenders come from child element text, not attributes.
            // When an element is missing, the property is left unchanged.
            var ccElement = prefs.Element("AcceptCreditCards");
            if (ccElement != null)
                Merchant.AcceptCreditCards = ccElement.Value;

            ccElement = prefs.Element("AvailableTenders");
            if (ccElement != null)
                Merchant.AvailableTenders = ccElement.Value;

            // DefaultTender uses the qtt_ codes. A missing or unrecognised value becomes Cash.
            Merchant.DefaultTender = PosDefualtTenderTextToTenderInfoType(prefs.AttributeString("DefaultTender"));

            Merchant.AcceptDebit = prefs.AttributeBool(AcceptDebitKey);
            Merchant.AllowCashBack = prefs.AttributeBool(AllowCashBackKey);

            attr = prefs.Attribute(MaxATMCashBackKey);
            // A missing attribute gives 0. A value outside the 16-bit range or non-numeric text
            // throws.
            Merchant.MaxATMCashBack = attr == null ? 0 : Convert.ToInt16(attr.Value);

            Merchant.PrintOnApproval = prefs.AttributeBool(PrintOnApprovalKey);
            Merchant.RequireCardVerification = prefs.AttributeBool(RequireCardVerificationKey);

            string avsResponse = prefs.AttributeString(RequireAddressVerificationKey);
            // Only the two listed codes turn address verification off. Any other value, including
            // a missing attribute, turns it on.
            switch (avsResponse)
            {
                case "avsAlwaysAccept":
                    Merchant.RequireAddressVerification = false;
                    break;
                case "avsPrompt":
                    Merchant.RequireAddressVerification = false;
                    break;
                default:
                    Merchant.RequireAddressVerification = true;
                    break;
            }

            // A null result returns early and leaves the three MAS flags and MASStatus untouched.
            // Everything earlier in the method has already been assigned by then.
            string masString = _service.RESTQuery("setup/MAS");
            if (masString == null)
                return;

            XElement masNode = XElement.Parse(masString);
            Merchant.DebitEnabled = masNode.AttributeBool("DebitEnabled");
            Merchant.MASEnabled = masNode.AttributeBool("MASEnabled");
            Merchant.PPadDebitEnabled = masNode.AttributeBool("CanUseDebit");

            var masStatus = masNode.AttributeString("MASStatus");

            // Only "Declined" and "Trial" are matched. Any other status, including a missing one,
            // is treated as Active.
            switch (masStatus)
            {
                case "Declined":
                    Merchant.MASStatus = MASStatus.Declined;
                    break;
                case "Trial":
                    Merchant.MASStatus = MASStatus.Trial;
                    break;
                default:
                    Merchant.MASStatus = MASStatus.Active;
                    break;
            }
        }
        /// <summary>
        /// Reads only the first QBEMailDesc element and its first edt_Receipts child. Each of the
        /// five attributes is copied only when present, so an absent one leaves the value set by
        /// ReceiptEmail.Clear.
        /// </summary>
        private void LoadReceiptEmailInfo(XElement prefs)
        {
            XElement emailInfo = prefs.Elements("QBEMailDesc").FirstOrDefault();

            if(emailInfo != null)
            {
                XElement mail = emailInfo.Elements("edt_Receipts").FirstOrDefault();
                if(mail!=null)
                {
                    string body = (string)mail.Attributes("Body").FirstOrDefault();
                    if(body!=null)
                        ReceiptEmail.Body = body;
                    string contact = (string)mail.Attributes("Contact").FirstOrDefault();
                    if(contact!=null)
                        ReceiptEmail.Contact = contact;
                    string export = (string)mail.Attributes("Export").FirstOrDefault();
                    if(export!=null)
                        ReceiptEmail.Export = export;
                    string subject = (string)mail.Attributes("Subject").FirstOrDefault();
                    if(subject!=null)
                        ReceiptEmail.Subject = subject;
                    string to = (string)mail.Attributes("To").FirstOrDefault();
                    if(to!=null)
                        ReceiptEmail.To = to;
                }
            }
        }
        /// <summary>
        /// Builds the store list from QBStores and picks the current store by its number.
        /// </summary>
        private void LoadStoreInfo(XElement prefs)
        {
            XElement storeInfo = prefs.Elements("QBStores").FirstOrDefault();
            if (storeInfo != null)
            {
                // Defaults to 0 when StoreNum is missing, so a store whose Number parses to 0
                // would then be taken as current.
                int storeID = 0;
                var attr = storeInfo.Attributes("StoreNum").FirstOrDefault();
                if(attr!=null)
                    storeID = ServiceHelper.AsInt32(attr.Value);

                attr = storeInfo.Attribute("LiveStoreCount");
                // A missing LiveStoreCount counts as one store.
                Stores.StoreCount = attr == null ? 1 : Convert.ToInt16(attr.Value);

                IEnumerable<XElement> stores = storeInfo.Elements("QBStore");


                foreach (XElement store in stores)
                {
                    StoreInfo currentStoreInfo = new StoreInfo();
                    // Attributes are matched by local name. Attributes with other names are
                    // ignored, so a store element may carry extra data without error.
                    foreach (XAttribute atr in store.Attributes())
                    {
                        switch (atr.Name.LocalName)
                        {
                            // The City value is copied into both CityStateZip and Line2.
                            case "City":
                                currentStoreInfo.CityStateZip = atr.Value;
                                currentStoreInfo.Line2 = atr.Value;
                                break;
                            case "Street":
                                currentStoreInfo.Street = atr.Value;
                                break;
                            case "Code":
                                currentStoreInfo.StoreCode = atr.Value;
                                break;
                            case "Misc1":
                                currentStoreInfo.Misc1 = atr.Value;
                                break;
                            case "Misc2":
                                currentStoreInfo.Misc2 = atr.Value;
                                break;
                            case "Misc3":
                                currentStoreInfo.Misc3 = atr.Value;
                                break;
                            case "Name":
                                currentStoreInfo.Name = atr.Value;
                                break;
                            case "Number":
                                currentStoreInfo.StoreNo = ServiceHelper.AsInt32(atr.Value);
                                break;
                            case "ExchMeth":
                                currentStoreInfo.ExchMethod = atr.Value;
                                break;
                        }
                    }

                    // When several stores share the current number, the last one wins. When none
                    // matches, CurrentStore keeps the value left by Stores.Clear. The current
                    // store is also added to StoreList like every other store.
                    if (currentStoreInfo.StoreNo == storeID)
                        Stores.CurrentStore = currentStoreInfo;

                    Stores.StoreList.Add(currentStoreInfo);
                }
            }
        }
        /// <summary>
        /// Keys each custom label by the number after the first two characters of its element name;
        /// for example, an element named ab12 gets FieldID 12. A name whose remainder is not
        /// numeric throws a FormatException. A repeated FieldID makes Dictionary.Add throw an
        /// ArgumentException.
        /// </summary>
        private void LoadCustomLabels(XElement prefs)
        {
            XElement customLabels = prefs.Element("CustomrLabels");
            if (customLabels == null)
                return;

            customLabels.Elements().
                Select(el => new CustomLabel
                                 {
                                     FieldID = int.Parse(el.Name.ToString().Substring(2)),
                                     IsInUse = el.AttributeBool("InUse"),
                                     Label = el.AttributeString("Label")
                                 }).
                ForEach(cl => _customeLabels.Add(cl.FieldID, cl));
        }
        /// <summary>
        /// Fills _priceLevels in document order. Index and MarkdownPercent are parsed with
        /// Convert.ToInt32.
        /// </summary>
        private void LoadPriceLevels(XElement prefs)
        {
            XElement priceLevels = prefs.Element("PriceLevels");
            if (priceLevels == null)
                return;

            priceLevels.Elements().
                Select(el => new PriceLevel
                                 {
                                     Index = Convert.ToInt32(el.AttributeString("Index")),
                                     PriceLevelName = el.AttributeString("LevelName"),
                                     MarkdownPercent = Convert.ToInt32(el.AttributeString("MarkdownPercent")),
                                     IsDefault = el.AttributeString("Def") == "1"
                                 }).
                ForEach(el => _priceLevels.Add(el));

            // The default is the first level marked Def="1". If none is marked, the first level is
            // used, and with no levels it becomes null.
            _defaultPriceLevel =
                _priceLevels.Where(price => price.IsDefault).FirstOrDefault()
                ?? _priceLevels.FirstOrDefault();
        }
        /// <summary>
        /// Fills the sales group: shipping providers with their default, the receipt message, and a
        /// few flat attributes.
        /// </summary>
        private void LoadSalesPrefs(XElement prefs)
        {
            string defaultValue;

            // When the ShipBy list is missing or empty, nothing is added and the default provider
            // becomes "".
            var shippingProviders = LoadTStringsWithDefaultOnePref(prefs, "ShipBy", out defaultValue);
            if (shippingProviders != null)
                Sales.ShippingProviders.AddRange(shippingProviders);
            Sales.DefaultShippingProvider = defaultValue;

            Sales.UseShipManager = prefs.AttributeBool("ShipMngr");

            // Starts empty and joins the delimited parts with "\n". The check on the accumulated
            // text means leading empty parts add no blank lines: ["", "A", "B"] gives "A\nB".
            Sales.ReceiptCustMessage = "";
            var rccElement = prefs.Element("ReceiptCustMsg");
            var rccValue = LoadDelimitedTextFromXmlElement(rccElement, null);
            if (rccValue != null)
            {
                foreach (string s in rccValue)
                {
                    if (!String.IsNullOrEmpty(Sales.ReceiptCustMessage))
                        Sales.ReceiptCustMessage += "\n";
                    Sales.ReceiptCustMessage += s;
                }
            }

            Sales.CollectTips = prefs.AttributeBool(CollectTipsKey);
            Sales.NameOrder = prefs.AttributeString("FullNameOrder");
            Sales.PastDueDays = prefs.AttributeString("PastDueDays");
        }

        /// <summary>
        /// Returns null when the element is missing or the chosen text is empty, so callers test
        /// for null rather than for an empty sequence. With no attribute name, the element's own
        /// text is split. Otherwise the named attribute's text is split, using
        /// ParseUtils.DelimitedText.
        /// </summary>
        private static IEnumerable<string> LoadDelimitedTextFromXmlElement(XElement element, string attribute)
        {
            if (element == null)
                return null;

            string value;
            if (String.IsNullOrEmpty(attribute))
                value = element.Value;
            else
                value = element.AttributeString(attribute);
            if (String.IsNullOrEmpty(value))
                return null;
            return ParseUtils.DelimitedText(value);
        }
        /// <summary>
        /// Convenience overload for callers that need the list but not its default entry.
        /// </summary>
        private static IEnumerable<string> LoadTStringsWithDefaultOnePref(XElement prefs, string name)
        {
            string defaultValue;
            return LoadTStringsWithDefaultOnePref(prefs, name, out defaultValue);
        }
        /// <summary>
        /// Returns the delimited Text list of the named element and picks its default entry.
        /// </summary>
        private static IEnumerable<string> LoadTStringsWithDefaultOnePref(XElement prefs, string name, out string defaultValue)
        {
            var element = prefs.Element(name);
            var result = LoadDelimitedTextFromXmlElement(element, "Text");
            if (result == null)
            {
                defaultValue = "";
                return result;
            }
            List<string> list = result.ToList();
            // The Def attribute is kept only if it exactly matches an entry. Otherwise the first
            // entry is used, or "" for an empty list. For example, list ["A","B"] with Def="C"
            // gives "A".
            defaultValue = element != null ? element.AttributeString("Def") : "";
            if (list.IndexOf(defaultValue) == -1)
                defaultValue = list.Count > 0 ? list[0] : "";
            // Returns the sequence from the helper, not the list copy. The copy is used only to
            // check the default.
            return result;
        }

        /// <summary>
        /// Measure units use the list-with-default format, but their default is discarded.
        /// Inventory tags are a plain delimited list read from the Text attribute.
        /// </summary>
        private void LoadInventoryPrefs(XElement prefs)
        {
            Inventory.AssignImagesToItems = prefs.AttributeBool("AssignImagesToItems");
            Inventory.MiltipleMeasureUnits = prefs.AttributeBool("MiltipleMeasureUnits");

            var measureUnits = LoadTStringsWithDefaultOnePref(prefs, "MeasureUnits");
            if (measureUnits != null)
                Inventory.MeasureUnits.AddRange(measureUnits);

            var inventoryTagsValue = LoadDelimitedTextFromXmlElement(prefs.Element("InventoryItemTags"), "Text");
            if (inventoryTagsValue != null)
                Inventory.InventoryItemTags.AddRange(inventoryTagsValue);
        }
        /// <summary>
        /// Reads the Preferences and TaxRecords sections of the taxes document.
        /// </summary>
        private void LoadTaxes(XElement taxesRoot)
        {
            XElement taxes = taxesRoot.Element("Preferences");
            if (taxes != null)
            {
                Taxes.CollectTax = taxes.AttributeBool(CollectTaxKey);
                XElement locationList = taxes.Element("TaxLocationList");
                // This return, like the one below, leaves the whole method. A missing
                // TaxLocationList therefore also skips the tax codes, the default location and the
                // TaxRecords defaults.
                if (locationList == null)
                    return;
                // Every location is added, active or not. An Id that is not numeric makes
                // Convert.ToInt32 throw partway through, leaving the earlier locations already
                // added.
                locationList.Elements().
                    Select(el => new TaxLocation
                                     {
                                         Active = el.AttributeBool("Active"),
                                         ID = Convert.ToInt32(el.AttributeString("Id")),
                                         IsDefault = el.AttributeString("IsDefault") == "1",
                                         Name = el.AttributeString("Name"),
                                         ShippingTaxable = el.AttributeBool("ShippingTaxable"),
                                         Source = el.AttributeString("Source")
                                     }).
                    ForEach(loc => Taxes.TaxLocations.Add(loc));

                XElement taxCodeList = taxes.Element("TaxCodeList");
                if (taxCodeList == null)
                    return;

                // Only active tax codes are kept. Each one's text is its Name when that is
                // non-empty, otherwise its Code attribute. Id goes through int.Parse, so a missing
                // or non-numeric Id throws.
                taxCodeList.Elements().Where(x=>x.AttributeBool("Active")).
                    Select(x =>
                               {
                                   string name = x.AttributeString("Name");
                                   string id = x.AttributeString("Id");
                                   return string.IsNullOrEmpty(name) ? new TaxCode { Id = int.Parse(id), Code = x.AttributeString("Code") } : new TaxCode { Id = int.Parse(id), Code = name };
                               })
                    .ForEach(x => Taxes.TaxCodes.Add(x));
                // The default location must be both active and flagged IsDefault="1". If no
                // location qualifies, it is null.
                Taxes.DefaultTaxLocation = Taxes.TaxLocations.Where(area => area.Active && area.IsDefault).FirstOrDefault();
            }

            XElement rootRecords = taxesRoot.Element("TaxRecords");
            if (rootRecords != null)
            {
                XElement defaultTax = rootRecords.Element("DefaultTax");
                if (defaultTax != null)
                {
                    Taxes.DefaultTaxPercent = Convert.ToDouble(defaultTax.AttributeString("Percent"));
                    Taxes.DefaultTaxAgency = defaultTax.AttributeString("Agency");
                }
            }
        }
        /// <summary>
        /// Reads two flags and the QBAccounts list from the accounting document. Each account's
        /// type text is mapped by Accounting.StringToQBFSType.
        /// </summary>
        private void LoadAccountingPrefs(XElement accounting)
        {
            Accounting.UseVendorBilling = accounting.AttributeBool("UseVendorBilling");

            Accounting.UseQBAccounting = accounting.AttributeBool("UseQBAccounting");

            XElement qbAccounts = accounting.Element("QBAccounts");
            if (qbAccounts != null)
            {
                IEnumerable<XElement> qbAccountsList = qbAccounts.Elements();
                // The Select is lazy and runs only in the ForEach below. By then the type mapping
                // sees the Accounting object as it is at that moment.
                IEnumerable<QBFSAccountItem> qbAccountsVector = qbAccountsList.Select(el => new QBFSAccountItem
                                                                                       {
                                                                                           Name = el.AttributeString("Name"),
                                                                                           Active = el.AttributeBool("Active"),
                                                                                           ListID = el.AttributeString("ListID"),
                                                                                           FullName = el.AttributeString("FullName"),
                                                                                           AccountNumber = el.AttributeString("AccNumber"),
                                                                                           QBFSType = Accounting.StringToQBFSType(el.AttributeString("QBType"))
                                                                                       });
                qbAccountsVector.ForEach(item => Accounting.QBFSAccounts.Add(item));
            }
        }
        /// <summary>
        /// Leaves RewardManager as cleared when RewardMngr is missing. A present element with a
        /// non-numeric PurchaseThreshold throws.
        /// </summary>
        private void LoadRewardManagerPrefs(XElement prefs)
        {
            var el = prefs.Element("RewardMngr");
            if (el == null)
                return;
            RewardManager.RewardTrackingON = el.AttributeBool("TrackingON");
            RewardManager.PurchaseThreshold = Convert.ToDouble(el.AttributeString("PurchaseThreshold"));
        }
        /// <summary>
        /// Adds through the Scales property, which returns the same _scales list that
        /// ClearCompanyPreferences empties.
        /// </summary>
        private void LoadScalesPrefs(XElement prefs)
        {
            XElement qbScales = prefs.Element("QBScales");
            if (qbScales == null)
                return;

            qbScales.Elements().
                Select(el => new Scale
                                 {
                                     ID = Convert.ToInt32(el.AttributeString("ID")),
                                     Name = el.AttributeString("Name")
                                 }).
                ForEach(el => Scales.Add(el));
        }
        /// <summary>
        /// The two counts are kept as raw strings. The six maxima are read only when a
        /// StatisticsData child exists; otherwise Statistics.Data keeps its values after Clear.
        /// </summary>
        private void LoadStatisticsPrefs(XElement prefs)
        {
            Statistics.IsInvnOn = prefs.AttributeBool("StatisticsInvnON");
            Statistics.IsCustOn = prefs.AttributeBool("StatisticsCustON");
            Statistics.StatInvnCount = prefs.AttributeString("StatInvnCount");
            Statistics.StatCustCount = prefs.AttributeString("StatCustCount");

            if (prefs.Element("StatisticsData") != null)
            {
                Statistics.Data.ThisInvnMaxProfit = prefs.Element("StatisticsData").AttributeDouble("ThisInvnMaxProfit");
                Statistics.Data.ThisInvnMaxSale = prefs.Element("StatisticsData").AttributeDouble("ThisInvnMaxSale");
                Statistics.Data.ThisInvnMaxQty = prefs.Element("StatisticsData").AttributeDouble("ThisInvnMaxQty");
                Statistics.Data.ThisInvnMaxTurn = prefs.Element("StatisticsData").AttributeDouble("ThisInvnMaxTurn");
                Statistics.Data.ThisCustMaxProfit = prefs.Element("StatisticsData").AttributeDouble("ThisCustMaxProfit");
                Statistics.Data.ThisCustMaxSale = prefs.Element("StatisticsData").AttributeDouble("ThisCustMaxSale");
            }
        }
        /// <summary>
        /// Hands the whole company element to PosSdk, which parses its add-ons itself.
        /// </summary>
        private void LoadPosSDK(XElement prefs)
        {
            PosSdk.LoadAddonsFromXml(prefs);
        }
        /// <summary>
        /// Copies device models, descriptions and printer names from the WS element of the
        /// workstation XML.
        /// </summary>
        private void LoadHardwarePrefs(XElement wsPrefs)
        {
            XElement all = wsPrefs.Element("WS");
            if (all == null)
                return;

            Hardware.BarCodeScannerInUse = all.AttributeBool("BCScanner");
            Hardware.PINPadRebootTime = all.AttributeString("PPRebootTime");
            Hardware.CashDrawerModelStr = all.AttributeString("CashDrawer");
            Hardware.CashDrawerDesc = all.AttributeString("CashDrawerDesc");
            Hardware.MSRModelStr = all.AttributeString("MSRType");
            Hardware.MSRModelDesc = all.AttributeString("MSRTypeDesc");
            Hardware.PDTModelStr = all.AttributeString("PDTType");
            Hardware.PDTModelDesc = all.AttributeString("PDTTypeDesc");
            Hardware.PinPadModelStr = all.AttributeString("PINPadType");
            Hardware.PinPadModelDesc = all.AttributeString("PINPadTypeDesc");
            Hardware.PoleDisplayModelStr = all.AttributeString("PoleDisplay");
            Hardware.PoleDisplayModelDesc = all.AttributeString("PoleDisplayDesc");

            // Printer names come from named children of QBDocPrint. When QBDocPrint is missing,
            // the three printer fields keep their values after Hardware.Clear.
            var printElement = all.Element("QBDocPrint");
            if (printElement != null)
            {
                Hardware.ReceiptPrinter = printElement.ElementAttributeString("pdt_Receipts", "PrinterName");
                Hardware.ReportsPrinter = printElement.ElementAttributeString("pdt_ReportsTool", "PrinterName");
                Hardware.TagPrinter = printElement.ElementAttributeString("pdt_InventoryTags", "PrinterName");
            }
            // The report task is started only after every hardware field is set. It is not
            // awaited, so it runs alongside the rest of the workstation and local loads.
            if (this.EnableHardwareSplunkLogs)
                System.Threading.Tasks.Task.Run(() => this.WriteHardwareSplunkLog());
        }

        /// <summary>
        /// Collects hardware, workstation and account details and sends them as one analytics
        /// event. The logger, key-value storage and business-logic provider are resolved from the
        /// Autofac container.
        /// </summary>
        private void WriteHardwareSplunkLog()
        {
            try
            {
                var logger = ComponentContextProvider.Context.Resolve<IAnalyticsLogger>();
                var preferenceProvider = ComponentContextProvider.Context.Resolve<KeyValueStorage>();
                var dbInstance = _service.SimpleRESTQueryStrict("get setup/DBInstance");
                WorkstationInfo workstationInfo =
                    ComponentContextProvider.Context.Resolve<BusinessLogicProvider>().Workstation.GetWorkstationInfo();
                // The empty string is replaced right away by the query result, which is null when
                // the query fails.
                string rbaVersion = "";
              
                rbaVersion = this.GetRestQueryResult("RBAVersionFull");
                // Several fields have spaces replaced by underscores. Calling Replace on a null
                // field throws, and the catch below absorbs it, so no event is sent in that case.
                if(logger != null)
                  logger.LogInfoAsync((args2, result) => _logger.Error(string.Format("Sent:{0}", result)),
                      NameValuePair.NewPair("appcontext", "HardWareConfigInfo"),
                      NameValuePair.NewPair("MerchantAccountNumber", preferenceProvider["MerchantAccountNumber"]),
                      NameValuePair.NewPair("DatabaseId", dbInstance),
                      NameValuePair.NewPair("WorkStationNo", workstationInfo.WSNo),
                      NameValuePair.NewPair("RBAVersionFull", rbaVersion),
                      NameValuePair.NewPair("PINPad", Hardware.PinPadModelStr.Replace(" ", "_")),
                      NameValuePair.NewPair("PINPadTypeyDesc", Hardware.PinPadModelDesc.Replace(" ", "_")),
                      NameValuePair.NewPair("PINPadRebootTime",Hardware.PINPadRebootTime),
                      NameValuePair.NewPair("ReceiptPrinter", Hardware.ReceiptPrinter.Replace(" ", "_")),
                      NameValuePair.NewPair("ReportPrinter", Hardware.ReportsPrinter.Replace(" ", "_")),
                      NameValuePair.NewPair("TagPrinter", Hardware.TagPrinter.Replace(" ", "_")),
                      NameValuePair.NewPair("CashDrawer", Hardware.CashDrawerModelStr.Replace(" ", "_")),
                      NameValuePair.NewPair("CashDrawerDesc", Hardware.CashDrawerDesc.Replace(" ", "_")),
                      NameValuePair.NewPair("MSRType", Hardware.MSRModelStr),
                      NameValuePair.NewPair("MSRTypeDesc",Hardware.MSRModelDesc),
                      NameValuePair.NewPair("PDTType", Hardware.PDTModelStr),
                      NameValuePair.NewPair("PDTTypeDesc", Hardware.PDTModelDesc),
                      NameValuePair.NewPair("BarcodeScanner",Hardware.BarCodeScannerInUse)
                      );
            }
            catch(Exception e)
            {
                // Every failure, whether in resolving a service, making a query or building the
                // event, is only logged at debug level and never reaches the caller.
                _logger.Debug("Exception during CheckPinPadConnection : "+e.ToString());
                
            }
            finally
            {
                // Resetting the flag in finally means a failed attempt is not retried on the next
                // workstation load unless the flag is set to true again.
                this.EnableHardwareSplunkLogs = false;
            }
           
        }
        /// <summary>
        /// Runs setup/{query} against a POSService resolved from the container, not against
        /// _service. It returns the Response attribute only when Result equals "success", ignoring
        /// case. A null reply, a failed result, a missing Response or any exception all give null.
        /// </summary>
        private string GetRestQueryResult(string query)
        {
            try
            {
                var service = ComponentContextProvider.Context.Resolve<POSService>();
                var restQueryResult = service.RESTQuery(string.Format("setup/{0}", query));
               
                if(restQueryResult==null)
                {
                    return null;
                }
                var root = XElement.Parse(restQueryResult);
                var result = root.Attribute("Result");
                var response = root.Attribute("Response");
                if (result!=null && result.Value.Equals("success", StringComparison.OrdinalIgnoreCase) && response!=null)
                    return response.Value;
                else
                    return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// A missing WS element leaves WSGeneral as cleared. AutoLogoffTime is 0 when its attribute
        /// is missing, and non-numeric text throws.
        /// </summary>
        private void LoadWSGeneralPrefs(XElement wsPrefs)
        {
            XElement all = wsPrefs.Element("WS");
            if (all == null)
                return;

            WSGeneral.AutoLogoff = all.AttributeBool("WSAutoLogoff");
            var attr = all.Attribute("WSAutoLogoffTime");
            WSGeneral.AutoLogoffTime = attr == null ? 0 : Convert.ToInt16(attr.Value);
            // TouchScreenEnabled is taken from the ShowNavBar attribute.
            WSGeneral.TouchScreenEnabled = all.AttributeBool("ShowNavBar");
            WSGeneral.DefaultEMVDebit = all.AttributeBool("ShowEMVDebitCard");
        }

        #endregion

        #region Company preferences

        /// <summary>
        /// Delegates to the store group, so it reflects CurrentStore as chosen by LoadStoreInfo.
        /// </summary>
        public bool IsMain { get { return Stores.IsCurrentStoreHq; } }

        public GeneralPrefs General { get; private set; }
        public ReceiptEmailPrefs ReceiptEmail { get; private set; }
        public MerchantPrefs Merchant { get; private set; }
        public AccountingPrefs Accounting { get; private set; }
        public InventoryPrefs Inventory { get; private set; }
        public SalesPrefs Sales { get; private set; }
        public TaxesPrefs Taxes { get; private set; }
        public PosSdkPrefs PosSdk { get; private set; }
        public LicensePrefs License { get; private set; }
        public StatisticsPrefs Statistics { get; private set; }
        public RewardManagerPrefs RewardManager { get; private set; }

        /// <summary>
        /// Looks the label up directly in the dictionary. An id that was not loaded throws
        /// KeyNotFoundException, and before the first company load every id does.
        /// </summary>
        public CustomLabel CustomFieldLabelByID(int fieldID)
        {
            return _customeLabels[fieldID];
        }
        /// <summary>
        /// Returns the live list, not a copy. Changes made by callers affect this object, and a
        /// reload empties and refills the same list.
        /// </summary>
        public List<PriceLevel> PriceLevels { get { return _priceLevels; } }
        /// <summary>
        /// Null before the first company load and when the company XML has no price levels.
        /// </summary>
        public PriceLevel DefaultPriceLevel { get { return _defaultPriceLevel; } }
        public List<Scale> Scales { get { return _scales; } }
        /// <summary>
        /// True for the Pro and Multistore editions only.
        /// </summary>
        public bool IsProFeatured
        {
            get { return License != null && (this.License.Edition == QBPOSEdition.Pro || this.License.Edition == QBPOSEdition.Multistore); }
        }
        public bool LicenseIs(QBPOSEdition edition)
        {
            return (License != null && License.Edition == edition);
        }
        /// <summary>
        /// Maps the tk codes used in tender lists to TenderInfoType. Any unknown or null text
        /// becomes Cash, the same fallback as for real cash.
        /// </summary>
        public static TenderInfoType PosTenderTextToTenderInfoType(string tender)
        {
            switch (tender)
            {
                case "tkCash":
                    return TenderInfoType.Cash;
                case "tkCheck":
                    return TenderInfoType.Check;
                case "tkCreditCard":
                    return TenderInfoType.Credit;
                case "tkDebitCard":
                    return TenderInfoType.Debit;
                case "tkGiftCard":
                    return TenderInfoType.GiftCard;
                case "tkAccount":
                    return TenderInfoType.Account;
                case "tkGift":
                    return TenderInfoType.Gift;
                case "tkDeposit":
                    return TenderInfoType.Deposit;
                default:
                    return TenderInfoType.Cash;
            }
        }
        /// <summary>
        /// Turns the tender into its tk code and checks for it in a comma-separated list. Matching
        /// is exact, with no trimming: "tkCash,tkCheck" contains Check, but "tkCash, tkCheck" does
        /// not.
        /// </summary>
        public static bool IsTenderCanBeFoundInPosText(TenderInfoType tender, string availableTenders)
        {
            string strPosTender = null;

            switch (tender)
            {
                case TenderInfoType.Cash:
                    strPosTender = "tkCash";
                    break;
                case TenderInfoType.Check:
                    strPosTender = "tkCheck";
                    break;
                case TenderInfoType.Credit:
                    strPosTender = "tkCreditCard";
                    break;
                case TenderInfoType.Debit:
                    strPosTender = "tkDebitCard";
                    break;
                case TenderInfoType.GiftCard:
                    strPosTender = "tkGiftCard";
                    break;
                case TenderInfoType.Gift:
                    strPosTender = "tkGift";
                    break;
                case TenderInfoType.Account:
                    strPosTender = "tkAccount";
                    break;
                case TenderInfoType.Deposit:
                    strPosTender = "tkDeposit";
                    break;
            }
            // A tender type with no mapping in the switch always returns false. For mapped types,
            // a null list throws on Split.
            if (!string.IsNullOrEmpty(strPosTender))
                return availableTenders.Split(',').Contains(strPosTender);
            return false;
        }
        /// <summary>
        /// Maps the qtt_ codes used for the default tender, where qtt_Charge means Account. No code
        /// here maps to Deposit. Unknown, missing or null text becomes Cash.
        /// </summary>
        public static TenderInfoType PosDefualtTenderTextToTenderInfoType(string tender)
        {
            switch (tender)
            {
                case "qtt_Cash":
                    return TenderInfoType.Cash;
                case "qtt_Check":
                    return TenderInfoType.Check;
                case "qtt_CreditCard":
                    return TenderInfoType.Credit;
                case "qtt_Debit":
                    return TenderInfoType.Debit;
                case "qtt_GiftCard":
                    return TenderInfoType.GiftCard;
                case "qtt_Charge":
                    return TenderInfoType.Account;
                case "qtt_Gift":
                    return TenderInfoType.Gift;
                default:
                    return TenderInfoType.Cash;
            }
        }
        #endregion

        #region private fields

        /// <summary>
        /// Attribute names read from the company XML, shared between the loaders and outside code
        /// through these public constants.
        /// </summary>
        public const string MerchantKey = "Merchant";
        public const string AttachedToCloudKey = "AttachedToCloud";
        public const string UseGiftCardsKey = "UseGiftCards";
        public const string PrintOnApprovalKey = "PrintOnApproval";
        public const string AcceptDebitKey = "AcceptDebit";
        public const string AllowCashBackKey = "AllowCashBack";
        public const string MaxATMCashBackKey = "MaxATMCashBack";
        public const string RequireCardVerificationKey = "ReqCardVerification";
        public const string RequireAddressVerificationKey = "AVSResponse";
        public const string ShareInfo = "ShareInfo";
        public const string ParticipateInUsageStudy = "-1";
        public const string DontParticipateInUsageStudy = "0";
        public const string CollectTipsKey = "CollectTips";
        public const string CollectTaxKey = "CollectTax";

        /// <summary>
        /// Keyed by each label's FieldID, so every id maps to exactly one label.
        /// </summary>
        private readonly Dictionary<int, CustomLabel> _customeLabels;
        private readonly List<PriceLevel> _priceLevels;
        /// <summary>
        /// Points into _priceLevels, or is null. It is reset together with the list.
        /// </summary>
        private PriceLevel _defaultPriceLevel;
        private readonly List<Scale> _scales;

        #endregion

        #region Hardware preferences

        public HardwarePrefs Hardware { get; private set; }

        #endregion

        #region Workstation General Preferences

        public WSGeneralPrefs WSGeneral { get; private set; }

        #endregion

        #region Store Preferences

        public StoresPrefs Stores { get; private set; }

        #endregion
        /// <summary>
        /// Gets the code text of the tax code with the given id
        /// </summary>
        public string GetPreferenceByCode(int taxCd)
        {
            // A null group or null list gives an empty string rather than throwing.
            if (Taxes == null)
            {
                return string.Empty;
            }

            if (Taxes.TaxCodes == null)
                return string.Empty;
            // Uses the first tax code with a matching id. Only active codes were loaded, so an
            // inactive or unknown id gives an empty string.
            var taxCode = Taxes.TaxCodes.Where(x => x.Id == taxCd).FirstOrDefault();
            return taxCode != null ? taxCode.Code : string.Empty;
        } 
    }
}
