/*
 * Drives the vendor edit form for a new vendor record, looking up business suggestions as the
 * company name is typed. A change of Company with at least three characters clears VendorsList and
 * runs VendorLookup off the UI thread. The results are posted back to the dispatcher and applied
 * only if the text has not changed since. Choosing a merchant stores it in CachedMerchant and
 * copies its address and phone into the record. RefreshDropDown then uses that cached merchant
 * once to confirm the choice against fresh results. A separate part tracks which of the seven
 * vendor user-defined fields are visible and lets the user toggle them in edit mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Threading;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.ACL;
using ZenvoVel.Logging;
using QBPOSShell.Utils;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;

namespace QBPOSShell.ViewModel.Vendors
{
    public class EditVendorVM : EntityVM
    {
        /// <summary>
        /// Minimum Company length that starts a lookup: "Ac" does not search, while "Acm" does.
        /// </summary>
        private const int SearchLength = 3;
        private const byte TotalVendorUDF = 7;
        private readonly IComponentContext _context;
        private Logger _logger;
        /// <summary>
        /// Position 0 holds VndrUDF1, up to position 6 for VndrUDF7.
        /// </summary>
        private List<bool> _vndrUDFList;
        private bool _requestFocusCompany;
        private bool _editMode;

        public Preferences prefs { get; set; }
        public AccessControlList Acl { get; private set; }
        public FieldControlList FCL { get; private set; }
        public POSService POSService { get; private set; }

        public IComponentContext Factory
        {
            get
            {
                return _context;
            }
        }
        public DelegatingCommand DefineFields { get; private set; }
        public DelegatingCommand UpdateDefineFields { get; private set; }

        public int SelectedIndex { get; set; }
        public bool IsOpenDropDown { get; set; }
        public Merchant SelectedItem { get; set; }
        public ObservableCollection<Merchant> VendorsList { get; set; }
        /// <summary>
        /// The merchant most recently chosen, kept until the next RefreshDropDown checks it against
        /// new results and then clears it.
        /// </summary>
        public Merchant CachedMerchant { get; set; }
        private Sangria sangria { get;  set; }

        /// <summary>
        /// The base gets a fresh ServiceData built from the vendor schema with no existing record,
        /// so the form edits a new vendor.
        /// </summary>
        public EditVendorVM(POSService service, AccessControlList acl, IComponentContext context)
            : base(
            service, "QBPOS\\Vendor",
            new ServiceData(null, SchemaHelper.GetVendorSchema(service), service))
        {
            _context = context;
            this.Acl = acl;
            EntityName = "Vendor";
            prefs = Autofac.ResolutionExtensions.Resolve<Preferences>(Intuit.LORVIVIO.Common.ComponentContextProvider.Context);
            VendorHistory = new EntityHistoryHelper(service, (long)this.Data.GetFieldValue("VndrSID"), 3, false).Report;

            // FCL
            this.FCL = new FieldControlList(this.Data);

            this.POSService = service;

            this.GetVendorDefineFields();
            this.Data.PropertyChanged += PropertyChangedEventHandler;

            this.VendorsList = new ObservableCollection<Merchant>();

            this.IsOpenDropDown = false;

            _logger = new Logger(this.GetType());

            this.SelectedIndex = -1;

            sangria = Sangria.GetSangriaInstance();

            DefineFields = new DelegatingCommand { ExecuteRequested = this.ExecuteDefineFieldsCommand };
            UpdateDefineFields = new DelegatingCommand { ExecuteRequested = this.ExecuteUpdateDefineFieldsCommand };

            // The flag is flipped rather than set to true, so each focus request changes the value
            // and raises PropertyChanged even when requests repeat.
            service.EventSub.Where(evt => evt == "SYS:Focus Company").Subscribe(_ =>
            {
                this.RequestFocusCompany = !this.RequestFocusCompany;
            }).AddToDisposer(this);

            Messenger.WhenMessage<ComboboxSelectedItem>().Subscribe(x =>
            {
                SetSelectedItem(x.SelectedItem);
            }).AddToDisposer(this);

            // Subscriptions are added to the disposer so they end with this view model.
            Messenger.WhenMessage<ClearComboboxSelectedItem>().Subscribe(x =>
            {
                ClearDataFields();
            }).AddToDisposer(this);
        }

        /// <summary>
        /// Searches only when Company changes, is at least SearchLength long, and differs from the
        /// cached merchant's name. The list is cleared first because RefreshDropDown fills it only
        /// while it is empty.
        /// </summary>
        private void PropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName == "Company" &&
                this.Data.GetFieldValue("Company") != null)
            {
                var companyName = this.Data.GetFieldValue("Company").ToString();
                if (companyName.Length >= SearchLength)
                {
                    //do not search if name is present in the searched textbox
                    if (this.CachedMerchant == null || (this.CachedMerchant != null && !this.CachedMerchant.name.Equals(companyName)))
                    {
                        if (!VendorsList.IsEmpty())
                        {
                            this.VendorsList.Clear();
                        }
                        Func<IObservable<Unit>> queryVendorList = () => VendorLookup();
                        // Invoking the ToAsync wrapper starts VendorLookup on a background
                        // scheduler right away; the returned observable is not observed.
                        queryVendorList.ToAsync()();
                    }
                }
            }
        }

        /// <summary>
        /// Runs off the UI thread and makes a blocking lookup using the current store's city, state
        /// and ZIP. Results are applied on the dispatcher only if Company still equals the searched
        /// text. For example, a reply for "Acm" that arrives after the user typed "Acme" is
        /// dropped.
        /// </summary>
        private IObservable<Unit> VendorLookup()
        {
             var searchedText = this.Data.GetFieldValue("Company").ToString();
             Vendor vendorList = null;
             DateTime startTime = DateTime.Now;

             vendorList = sangria.GetBusinessesFromSangria(searchedText, prefs.Stores.CurrentStore.City, prefs.Stores.CurrentStore.State, prefs.Stores.CurrentStore.ZIP);
             var ts = DateTime.Now - startTime;
             var time = (int)ts.TotalMilliseconds;
             _logger.Debug("Time taken to query the text:" + searchedText + " is " + time);

             Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                 (Action)(() =>
                 {
                     var currentText = this.Data.GetFieldValue("Company");
                     if (currentText != null && currentText.ToString() == searchedText)
                     {
                         RefreshDropDown(vendorList);
                     }
                 }));
             // The null result is what ToAsync passes on; nothing uses it.
             return null;
        }

        /// <summary>
        /// Changes the dropdown UI.
        /// </summary>
        /// <param name="vendorsList"></param>
        private void RefreshDropDown(Vendor vendorsList)
        {
            try
            {
                DateTime startTime = DateTime.Now;
                bool isDropDownOpen = true;
                // A null lookup result skips filling the list and the cached-merchant check, but
                // still sends the open message.
                if (vendorsList != null)
                {
                    //if the search string is blank don't show the dropdown and set its count to 0
                    if (this.Data.GetFieldValue("Company") != null && vendorsList.searchString != null && this.VendorsList.Count == 0)
                    {
                        foreach (var companyNameItem in vendorsList.merchants)
                        {
                            this.VendorsList.Add(companyNameItem);
                        }
                        //send the message that the data has been changed
                        Messenger.SendMessage(new ComboboxDataBinded());
                    }
                    // When the chosen merchant appears in the new results, its fields are applied,
                    // Company takes its name and the dropdown stays closed. The cache is cleared
                    // either way, so it is used for only one refresh.
                    if (CachedMerchant != null)
                    {
                        if (VendorsList.Any(t => t.id == CachedMerchant.id))
                        {
                            AddDataFields(CachedMerchant);
                            this.Data.SetFieldValue("Company", CachedMerchant.name);
                            isDropDownOpen = false;
                        }
                        CachedMerchant = null;
                    }
                }

                DateTime endTime = DateTime.Now;
                var timeTaken = (int)(endTime - startTime).TotalMilliseconds;
                _logger.Debug("Time taken to refresh the UI is " + timeTaken);
                //Need to open the dropdown so that the AutoCompleteHighlighter will work
                Messenger.SendMessage(new OpenDropDownInVendorComboBox(isDropDownOpen));
            }
            catch (Exception ex)
            {
                // Errors are logged at debug level and swallowed, and the open-dropdown message is
                // then not sent.
                _logger.Debug(ex.Message);
            }
        }

        private void SetSelectedItem()
        {
            // Only positions 0 through 19 are accepted, so the default of -1 does nothing.
            if (SelectedIndex >= 0 && SelectedIndex < 20)
            {
                CachedMerchant = VendorsList[SelectedIndex];
                AddDataFields(VendorsList[SelectedIndex]);
                // When the chosen name differs from the typed text, a new lookup runs so
                // RefreshDropDown can match the cached merchant and write its name into Company.
                if (this.Data.GetFieldValue("Company") != null && !CachedMerchant.name.Equals(this.Data.GetFieldValue("Company").ToString()))
                {
                    Func<IObservable<Unit>> queryVendorList = () => VendorLookup();
                    queryVendorList.ToAsync()();
                }
            }
        }

        private void SetSelectedItem(object merchant)
        {
            // A null or non-Merchant selection clears the address fields instead.
            if (merchant != null && merchant is Merchant)
            {
                var selectedMerchant = (Merchant)merchant;
                CachedMerchant = selectedMerchant;
                AddDataFields(selectedMerchant);
                if (this.Data.GetFieldValue("Company") != null && !CachedMerchant.name.Equals(this.Data.GetFieldValue("Company").ToString()))
                {
                    Func<IObservable<Unit>> queryVendorList = () => VendorLookup();
                    queryVendorList.ToAsync()();
                }
            }
            else
            {
                ClearDataFields();
            }
        }

        /// <summary>
        /// Company itself is left untouched; only address, ZIP and phone are emptied.
        /// </summary>
        private void ClearDataFields()
        {
            this.Data.SetFieldValue("Addr1", "");
            this.Data.SetFieldValue("Addr2", "");
            this.Data.SetFieldValue("Addr3", "");
            this.Data.SetFieldValue("ZIP", "");
            this.Data.SetFieldValue("Phone1","");
        }

        private void AddDataFields(Merchant merchant)
        {
            // Clearing first means a field that fails to set does not keep the previous merchant's
            // value.
            ClearDataFields();
            this.Data.SetFieldValue("Addr1", merchant.street);
            this.Data.SetFieldValue("Addr2", merchant.city);
            this.Data.SetFieldValue("Addr3", merchant.state);
            this.Data.SetFieldValue("ZIP", merchant.zip.ToString());
            this.Data.SetFieldValue("Phone1", merchant.phoneNumber.ToString());
        }

        public List<bool> VndrUDFList { get; set; }
        /// <summary>
        /// Get Vendor Define Field
        /// Get Vendor UDF1 to UDF7 for Edit Mode Behavior
        /// </summary>
        private void GetVendorDefineFields()
        {
            _vndrUDFList = new List<bool>();
            if (_vndrUDFList != null)
            {
                for (byte i = 1; i <= TotalVendorUDF; i++)
                {
                    // Each entry is true when the field's IsHidden attribute is false. For
                    // example, i = 3 reads the attribute of "VndrUDF3" into position 2.
                    _vndrUDFList.Add(!this.Data.Attributes["VndrUDF" + i.ToString(), "IsHidden"]);
                }

                VndrUDFList = _vndrUDFList;
                RaisePropertyChanged("VndrUDFList");
            }
        }

        public ObservableWrapper VendorHistory { get; set; }

        public bool RequestFocusCompany
        {
            get { return _requestFocusCompany; }
            set
            {
                _requestFocusCompany = value;
                RaisePropertyChanged("RequestFocusCompany");
            }
        }
        public bool EditMode
        {
            get { return _editMode; }
            set
            {
                _editMode = value;
                RaisePropertyChanged("EditMode");
                // Every assignment, whether entering or leaving edit mode, also pushes false to
                // WhenBackToMainView.
                this.WhenBackToMainView.OnNext(false);
            }
        }

        #region Commands
        private void ExecuteDefineFieldsCommand(object arg)
        {
            EditMode = true;
        }

        /// <summary>
        /// The argument is the 1-based field number in string form. For example, "3" sends "set
        /// VndrUDF3 datafields True" or "False" from position 2 of VndrUDFList. A non-numeric
        /// argument makes int.Parse throw.
        /// </summary>
        private void ExecuteUpdateDefineFieldsCommand(object arg)
        {
            if (arg != null)
            {
                var index = int.Parse("" + arg);
                this.POSService.REPLCommand(new RootCommand("set VndrUDF" + index + " datafields " + this.VndrUDFList[index - 1]));
            }
        }
        /// <summary>
        /// Leaving edit mode goes through the EditMode setter, so the property change and the
        /// WhenBackToMainView notification both fire.
        /// </summary>
        public override void BackToMainView()
        {
            EditMode = false;
        }
        private bool CanExecuteDefineFieldsCommand(object arg)
        {
            return true;
        }
        #endregion
    }
}
