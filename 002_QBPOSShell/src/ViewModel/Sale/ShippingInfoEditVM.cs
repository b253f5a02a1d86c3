/*
 * Backs a shipping-address editor that works against a sales receipt or, when no receipt is given,
 * a customer record. It loads the customer's saved ship-to addresses into ShippingAddressList,
 * tracks one selected ShippingAddress, and copies that address into the receipt or customer fields
 * through the Data* properties. Two flags, IsSelectingAddress and IsEditingAddress, switch the
 * view between picking a saved address and editing one; CallForEdit enters edit mode, and cancel
 * or a completed save leave it. Saving sends a CustomerShipping command to the POS service, then
 * reloads the list and reselects the saved name. The list stays empty until
 * InitShippingAddressList runs with a customer SID or a customer record available.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel.Sale
{
    public class ShippingInfoEditVM : ViewModelBase
    {
        private readonly POSService _posService;
        public ObservableCollection<ShipToAddress> ShippingAddressList { get; private set; }
        /// <summary>
        /// True only when a receipt is given and reports IsBrandNew; InitShippingAddressSelection
        /// then preselects the default address for an empty ship-to.
        /// </summary>
        private bool _newSale;
        /// <summary>
        /// True when constructed without a receipt, so field reads and writes go to _customerData
        /// instead.
        /// </summary>
        private bool _isCustomer;
        private readonly ServiceData _receiptData;
        /// <summary>
        /// Optional customer record; when it has a nonzero Id, LoadShippingAddressList reads
        /// addresses from it. While it is set, the Add New entry is left out of the list.
        /// </summary>
        private ServiceData _customerData;
        public ShippingInfoEditVM(POSService posService, ServiceData receiptData)
        {
            _posService = posService;
            _receiptData = receiptData;
            _newSale = _receiptData != null ? _receiptData.IsBrandNew : false;
            _isCustomer = _receiptData == null;
            EditShipAddress = new DelegatingCommand
                           {
                               ExecuteRequested = ExecuteEditShipAddress,
                               CanExecuteRequested = CanExecuteEditShipAddress
                           };
            CancelEditShipAddress = new DelegatingCommand
                           {
                               ExecuteRequested = ExecuteCancelEditShipAddress
                           };
            SaveEditShipAddress = new DelegatingCommand
                           {
                               ExecuteRequested = ExecuteSaveEditShipAddress
                           };
                
            // Customer name and SID come from the receipt's bill-to fields; with no receipt both
            // are empty, so CustomerSID stays empty unless assigned through its setter.
            CustomerName = _receiptData != null ? Convert.ToString(_receiptData.GetFieldValue("BillToLookup")) : "";
            CustomerSID = _receiptData != null ? Convert.ToString(_receiptData.GetFieldValue("BillToCustSID")) : "";
            CanModify = true;
            // With a customer SID there is a list to pick from, so the view starts in selection
            // mode; without one it starts in editing mode.
            IsSelectingAddress = !String.IsNullOrEmpty(CustomerSID);
            IsEditingAddress = !IsSelectingAddress;
            ShippingAddressList = new ObservableCollection<ShipToAddress>();
            // Going through the setter raises change notification for every property; the field
            // copy is skipped because nothing is selected.
            ShippingAddress = null;
        }
        public ServiceData ReceiptData { get { return _receiptData; } }
        public ServiceData CustomerData { get { return _customerData; } set { _customerData = value; } }
        public DelegatingCommand EditShipAddress { get; private set; }
        public DelegatingCommand CancelEditShipAddress { get; private set; }
        public DelegatingCommand SaveEditShipAddress { get; private set; }
        /// <summary>
        /// Empty when there is no customer SID or the Add New entry is selected; otherwise the
        /// selected address's name, or, with nothing selected, the name being edited.
        /// </summary>
        public string SelectedShippingAddressName
        {
            get
            {
                if (String.IsNullOrEmpty(CustomerSID))
                {
                    return "";
                }
                if (_shippingAddress != null)
                {
                    if (_shippingAddress.IsAddNewCommand)
                    {
                        return "";
                    }
                    else
                    {
                        return _shippingAddress.AddrName;
                    }
                }
                return EditAddressName;
            }
        }

        #region Edit
        /// <summary>
        /// Edit is offered only for a real saved address, not for the Add New entry or an empty
        /// selection.
        /// </summary>
        private bool CanExecuteEditShipAddress(object arg)
        {
            return _shippingAddress != null && !_shippingAddress.IsAddNewCommand;
        }
        private void ExecuteEditShipAddress(object obj)
        {
            CallForEdit(true);
        }
        /// <summary>
        /// Switches to edit mode and seeds the receipt's ship-to fields: with editMode true and an
        /// address selected they take that address's values, otherwise they are cleared for a new
        /// address. It also records _currentAddressName, the address that cancel returns to.
        /// </summary>
        private void CallForEdit(bool editMode)
        {
            IsEditingAddress = true;
            IsSelectingAddress = false;
            // Add New calls this with editMode false, so the fields are cleared even though the
            // placeholder is selected.
            bool editDefAddress = editMode && _shippingAddress != null;
            if (_receiptData != null)
            {
                _receiptData.SetFieldValue("ShipToFullName", editDefAddress ? _shippingAddress.FullName : "");
                _receiptData.SetFieldValue("ShipToCustCompany", editDefAddress ? _shippingAddress.Company : "");
                _receiptData.SetFieldValue("ShipToAddr1", editDefAddress ? _shippingAddress.Address1 : "");
                _receiptData.SetFieldValue("ShipToStreet2", editDefAddress ? _shippingAddress.Address2 : "");
                _receiptData.SetFieldValue("ShipToAddr2", editDefAddress ? _shippingAddress.City : "");
                _receiptData.SetFieldValue("ShipToAddr3", editDefAddress ? _shippingAddress.State : "");
                _receiptData.SetFieldValue("ShipToZip", editDefAddress ? _shippingAddress.ZIP : "");
                DefaultShipAddress = editDefAddress ? _shippingAddress.ShipToIsDefault : false;
            }
            // A new address gets a generated name that is not in the list yet, such as "Shipping
            // Address 3".
            EditAddressName = editMode && _shippingAddress != null ? _shippingAddress.AddrName : GetNewShippingAddressName();
            // With the placeholder or nothing selected, cancel falls back to the customer's
            // default address, or to no selection when none is marked default.
            if (_shippingAddress != null && !_shippingAddress.IsAddNewCommand)
            {
                _currentAddressName = _shippingAddress.AddrName;
            }
            else
            {
                ShipToAddress defAddress = ShippingAddressList.FirstOrDefault(addr => addr.ShipToIsDefault);
                _currentAddressName = defAddress != null ? defAddress.AddrName : "";
            }
        }
        /// <summary>
        /// Reselecting through the setter copies the saved address back into the data fields,
        /// replacing what was typed; when the name is empty or no longer listed, ShippingAddress
        /// becomes null and the typed values remain.
        /// </summary>
        private void ExecuteCancelEditShipAddress(object obj)
        {
            IsEditingAddress = false;
            IsSelectingAddress = true;
            ShippingAddress = FindAddressByName(_currentAddressName);
        }
        #endregion

        /// <summary>
        /// Name to reselect after a cancel or after a save completes; null until CallForEdit or a
        /// save sets it.
        /// </summary>
        private string _currentAddressName = null;
        /// <summary>
        /// Does nothing without a receipt. Builds one CustomerShipping command from the customer
        /// SID, the edit name and the receipt's ship-to fields, each as a quoted Name=value pair
        /// joined by %01. Edit is "yes" when the name already matches a listed address ignoring
        /// case, so an existing entry is targeted; otherwise "no".
        /// </summary>
        private void ExecuteSaveEditShipAddress(object obj)
        {
            if (_receiptData == null)
            {
                return;
            }
            // Stored before sending so the completion handler can reselect the saved address by
            // name.
            _currentAddressName = EditAddressName;
            string saveCommand =
                "CustomerShipping \"SID=" + CustomerSID + "\"" +
                "%01\"ShippingName=" + EditAddressName + "\"" +
                "%01\"Edit=" + (FindAddressByName(EditAddressName) != null ? "yes" : "no") + "\"" +
                "%01\"Company=" + Convert.ToString(_receiptData.GetFieldValue("ShipToCustCompany")) + "\"" +
                "%01\"FullName=" + Convert.ToString(_receiptData.GetFieldValue("ShipToFullName")) + "\"" +
                "%01\"Street=" + Convert.ToString(_receiptData.GetFieldValue("ShipToAddr1")) + "\"" +
                "%01\"Street2=" + Convert.ToString(_receiptData.GetFieldValue("ShipToStreet2")) + "\"" +
                "%01\"City=" + Convert.ToString(_receiptData.GetFieldValue("ShipToAddr2")) + "\"" +
                "%01\"State=" + Convert.ToString(_receiptData.GetFieldValue("ShipToAddr3")) + "\"" +
                "%01\"ZIP=" + Convert.ToString(_receiptData.GetFieldValue("ShipToZip")) + "\"" +
                "%01\"IsDefault=" + (DefaultShipAddress ? "yes" : "no") + "\"";
            // The command runs asynchronously; ObserveOnDispatcher moves the notification onto the
            // dispatcher thread, where the handler changes the bound collection and properties.
            _posService
                .REPLCommand(new RootCommand(saveCommand))
                .OnSuccess()
                .ObserveOnDispatcher()
                .Subscribe(CmdCustomerShippingCommandNotify);
        }
        /// <summary>
        /// Reloads the list from the customer record so the new or changed address appears, then
        /// selects it by the name stored at save time.
        /// </summary>
        private void CmdCustomerShippingCommandNotify(REPLCommandProgress cmd)
        {
            IsEditingAddress = false;
            IsSelectingAddress = true;
            LoadShippingAddressList();
            ShippingAddress = FindAddressByName(_currentAddressName);
        }

        #region Helpers
        /// <summary>
        /// Passing null means no address is preselected by name; only the receipt-matching rules
        /// apply.
        /// </summary>
        public void InitShippingAddressList()
        {
            InitShippingAddressList(null);
        }
        /// <summary>
        /// A name match is applied first, but InitShippingAddressSelection can replace it when the
        /// receipt's ship-to fields match another listed address.
        /// </summary>
        public void InitShippingAddressList(string currentAddressName)
        {
            LoadShippingAddressList();
            ShipToAddress shippingAddress = FindAddressByName(currentAddressName);
            if (shippingAddress != null)
            {
                ShippingAddress = shippingAddress;
            }
            InitShippingAddressSelection();
        }
        /// <summary>
        /// Clearing the selection through the setter refreshes all bindings.
        /// </summary>
        public void ClearShippingAddressList()
        {
            ShippingAddressList.Clear();
            ShippingAddress = null;
        }
        /// <summary>
        /// Rebuilds the list from a customer record: _customerData when its Id has a nonzero value,
        /// otherwise a record opened from CustomerSID. With neither the list is left empty. The
        /// record is reread first so addresses saved since it was loaded are included.
        /// </summary>
        private void LoadShippingAddressList()
        {
            ClearShippingAddressList();
            ServiceData customerData;
            // A _customerData whose Id is null or 0 is passed over in favour of the SID.
            if (_customerData != null && _customerData.Id.HasValue && (_customerData.Id.Value != 0 || !_customerData.Id.HasValue))
            {
                customerData = _customerData;
            }
            else if(!String.IsNullOrEmpty(CustomerSID))
            {
                customerData = new ServiceData(ServiceData.ToSid(CustomerSID), SchemaHelper.GetCustomerSchema(_posService), _posService);
            }
            else
            {
                return;
            }
            customerData.ReRead();
            var addressList = customerData.GetScopeValue("ShipToAddressList");
            var addrList = new List<ShipToAddress>();
            foreach (ServiceDataScope addressData in addressList)
            {
                ShipToAddress address = new ShipToAddress
                {
                    AddrName = Convert.ToString(addressData.GetFieldValue("AddrName")),
                    Company = Convert.ToString(addressData.GetFieldValue("Company")),
                    FullName = Convert.ToString(addressData.GetFieldValue("FullName")),
                    Address1 = Convert.ToString(addressData.GetFieldValue("Address1")),
                    Address2 = Convert.ToString(addressData.GetFieldValue("Address2")),
                    City = Convert.ToString(addressData.GetFieldValue("City")),
                    State = Convert.ToString(addressData.GetFieldValue("State")),
                    ZIP = Convert.ToString(addressData.GetFieldValue("ZIP")),
                    ShipToIsDefault = Boolean.Parse(Convert.ToString(addressData.GetFieldValue("ShipToIsDefault"))),
                };
                addrList.Add(address);
            }
            // The Add New entry appears only when modifying is allowed and there is no customer
            // record, and it is added before the sorted addresses so it stays first.
            if (CanModify && _customerData == null)
            {
                ShippingAddressList.Add(new ShipToAddress { AddrName = "< Add New > ", IsAddNewCommand = true });
            }
            // Saved addresses are appended in name order after the optional Add New entry.
            addrList.OrderBy(addr => addr.AddrName).ForEach(addr => ShippingAddressList.Add(addr));
        }
        /// <summary>
        /// Chooses selection or editing mode from the receipt's ship-to fields. If all seven are
        /// empty, the receipt has no ship-to yet and selection mode is used; on a new sale the
        /// default address is picked. If any field is filled, a listed address whose seven fields
        /// are all equal is selected; with no match the receipt holds its own address and editing
        /// mode is used. Without a receipt, selection mode is always used.
        /// </summary>
        private void InitShippingAddressSelection()
        {
            if (String.IsNullOrEmpty(CustomerSID))
            {
                return;
            }
            bool customerSelected = false;
            if (_receiptData != null)
            {
                string shipToFullName = Convert.ToString(_receiptData.GetFieldValue("ShipToFullName"));
                string shipToCustCompany = Convert.ToString(_receiptData.GetFieldValue("ShipToCustCompany"));
                string shipAddr1 = Convert.ToString(_receiptData.GetFieldValue("ShipToAddr1"));
                string shipToStreet2 = Convert.ToString(_receiptData.GetFieldValue("ShipToStreet2"));
                string shipAddr2 = Convert.ToString(_receiptData.GetFieldValue("ShipToAddr2"));
                string shipAddr3 = Convert.ToString(_receiptData.GetFieldValue("ShipToAddr3"));
                string shipZip = Convert.ToString(_receiptData.GetFieldValue("ShipToZip"));
                bool newAddress = 
                    String.IsNullOrEmpty(shipToFullName) && String.IsNullOrEmpty(shipToCustCompany) &&
                    String.IsNullOrEmpty(shipAddr1) && String.IsNullOrEmpty(shipToStreet2) &&
                    String.IsNullOrEmpty(shipAddr2) && String.IsNullOrEmpty(shipAddr3) && String.IsNullOrEmpty(shipZip);
                if (!newAddress)
                {
                    foreach (ShipToAddress addr in ShippingAddressList)
                    {
                        // Comparison is exact and case-sensitive: a receipt city "Austin" does not
                        // match a saved city "austin", which leaves the view in editing mode.
                        customerSelected =
                            String.Equals(addr.FullName, shipToFullName) &&
                            String.Equals(addr.Company, shipToCustCompany) &&
                            String.Equals(addr.Address1, shipAddr1) &&
                            String.Equals(addr.Address2, shipToStreet2) &&
                            String.Equals(addr.City, shipAddr2) &&
                            String.Equals(addr.State, shipAddr3) &&
                            String.Equals(addr.ZIP, shipZip);
                        if (customerSelected)
                        {
                            ShippingAddress = addr;
                            break;
                        }
                    }
                } else if (_newSale)
                {
                    ShippingAddress = ShippingAddressList.FirstOrDefault(addr => addr.ShipToIsDefault);
                }
                // customerSelected holds the last comparison, which is true only if the loop broke
                // on a match.
                IsSelectingAddress = customerSelected || newAddress;
            }
            else
            {
                IsSelectingAddress = true;
            }
            IsEditingAddress = !IsSelectingAddress;

            // For a new sale or a customer editor in selection mode with nothing chosen, fall back
            // to the default address, then to the first real address.
            if ((_newSale || _isCustomer) && IsSelectingAddress && ShippingAddress == null)
            {
                if (ShippingAddress == null)
                {
                    ShippingAddress = ShippingAddressList.FirstOrDefault(addr => addr.ShipToIsDefault);
                }
                if (ShippingAddress == null)
                {
                    ShippingAddress = ShippingAddressList.FirstOrDefault(addr => !addr.IsAddNewCommand);
                }
            }
        }
        /// <summary>
        /// Returns the first address whose name matches ignoring case, or null for an empty name or
        /// no match.
        /// </summary>
        public ShipToAddress FindAddressByName(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                return null;
            }
            return ShippingAddressList.FirstOrDefault(el => el.AddrName.Equals(name, StringComparison.OrdinalIgnoreCase));
        }
        /// <summary>
        /// Tries "Shipping Address 1", "Shipping Address 2" and so on until a name is not in the
        /// list; with 1 and 2 taken it returns 3, and with only 2 taken it returns 1.
        /// </summary>
        public string GetNewShippingAddressName()
        {
            int count = 1;
            string res;
            do
            {
                res = String.Format("Shipping Address {0}", count++);
            } while (FindAddressByName(res) != null);
            return res;
        }
        #endregion

        /// <summary>
        /// Plain property without change notification; an empty value disables selection, name
        /// display and field copying.
        /// </summary>
        public string CustomerSID
        {
            get { return _customerSID; }
            set { _customerSID = value; }
        }
        private string _customerSID;

        /// <summary>
        /// Sent as IsDefault in the save command and cleared or seeded by CallForEdit.
        /// </summary>
        public bool DefaultShipAddress
        {
            get { return _defaultShipAddress; }
            set
            {
                _defaultShipAddress = value;
                RaisePropertyChanged("DefaultShipAddress");
            }
        }
        
        public bool IsSelectingAddress
        {
            get { return _isSelectingAddress; }
            set { _isSelectingAddress = value; RaisePropertyChanged("IsSelectingAddress"); }
        }
        private bool _defaultShipAddress;
        private bool _isSelectingAddress;
        /// <summary>
        /// The setter also notifies IsEdditingCustomerAddress because that property is computed
        /// from this flag.
        /// </summary>
        public bool IsEditingAddress
        {
            get { return _isEditingAddress; }
            set { _isEditingAddress = value; RaisePropertyChanged("IsEditingAddress"); RaisePropertyChanged("IsEdditingCustomerAddress"); }
        }
        /// <summary>
        /// Phone is shown only when there is no customer record.
        /// </summary>
        public bool IsPhoneVisible { get { return _customerData == null; } }
        public bool IsEdditingCustomerAddress { get { return IsEditingAddress && IsSelectingAddress; } }
        /// <summary>
        /// False while the edit name or the selected address is the bill-to entry, compared
        /// ignoring case.
        /// </summary>
        public bool CanModifyShippingAddress
        {
            get { return CanChangeAddressName && !String.Equals(EditAddressName, DefaultAddrName, StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// True with nothing selected or when the selected address is not the bill-to entry.
        /// </summary>
        public bool CanChangeAddressName
        {
            get { return _shippingAddress == null || !_shippingAddress.AddrName.Equals(DefaultAddrName, StringComparison.OrdinalIgnoreCase); }
        }
        private bool _isEditingAddress;
        public string CustomerName { get; private set; }
        /// <summary>
        /// The setter stores the value, copies its fields into the data, and then notifies with an
        /// empty name so every bound property re-reads. The copy comes first so bound Data* fields
        /// show the new address.
        /// </summary>
        public ShipToAddress ShippingAddress
        {
            get
            {
                return _shippingAddress;
            }
            set
            {
                _shippingAddress = value;
                SetFieldValuesFromCustomerSelectedShippingAddress();
                RaisePropertyChanged(String.Empty);
                // Picking the Add New entry opens the editor with cleared fields for a new
                // address.
                if (value != null && value.IsAddNewCommand)
                {
                    CallForEdit(false);
                }
            }
        }
        /// <summary>
        /// Reads the selected address's default flag; assignments have no effect.
        /// </summary>
        public bool ShippingAddressIsDefault
        {
            get { return ShippingAddress != null ? ShippingAddress.ShipToIsDefault : false; }
            set { }
        }
        /// <summary>
        /// Builds a multi-line summary of company, full name, street lines, "City, State ZIP" and
        /// the receipt's phone, skipping empty parts and putting newlines only between non-empty
        /// ones. With only Address1 "1 Main St", Address2 "Apt 4", City "Austin", State "TX" and
        /// ZIP "78701" it gives "1 Main St Apt 4\nAustin, TX 78701".
        /// </summary>
        public string ShippingAddressInfo
        {
            get
            {
                if (ShippingAddress == null)
                {
                    return "";
                }
                string addr = ShippingAddress.Company;
                string sstr = ShippingAddress.FullName;
                if (!String.IsNullOrEmpty(sstr))
                {
                    if (!String.IsNullOrEmpty(addr))
                    {
                        addr += "\n";
                    }
                    addr += sstr;
                }
                // The joining space is added only when Address1 is non-empty.
                sstr = ShippingAddress.Address1 + (String.IsNullOrEmpty(ShippingAddress.Address1) ? "" : " ") + ShippingAddress.Address2;
                if (!String.IsNullOrEmpty(sstr))
                {
                    if (!String.IsNullOrEmpty(addr))
                    {
                        addr += "\n";
                    }
                    addr += sstr;
                }
                sstr =
                    ShippingAddress.City + (String.IsNullOrEmpty(ShippingAddress.City) ? "" : ", ") +
                    ShippingAddress.State + (String.IsNullOrEmpty(ShippingAddress.State) ? "" : " ") +
                    ShippingAddress.ZIP;
                if (!String.IsNullOrEmpty(sstr))
                {
                    if (!String.IsNullOrEmpty(addr))
                    {
                        addr += "\n";
                    }
                    addr += sstr;
                }
                // The phone comes from the receipt because ShipToAddress carries no phone.
                if (_receiptData != null)
                {
                    sstr = Convert.ToString(_receiptData.GetFieldValue("ShipToPhone1"));
                    if (!String.IsNullOrEmpty(sstr))
                    {
                        if (!String.IsNullOrEmpty(addr))
                        {
                            addr += "\n";
                        }
                        addr += sstr;
                    }
                }
                return addr;
            }
        }

        private ShipToAddress _shippingAddress;
        private string _editAddressName = null;
        /// <summary>
        /// The setter also notifies the button text and the two can-change flags, which all depend
        /// on the edit name.
        /// </summary>
        public string EditAddressName
        {
            get { return _editAddressName; }
            set
            {
                _editAddressName = value;
                RaisePropertyChanged("EditAddressName");
                RaisePropertyChanged("EditSaveButtonText");
                RaisePropertyChanged("CanChangeAddressName");
                RaisePropertyChanged("CanModifyShippingAddress");
            }
        }
        /// <summary>
        /// Copies the selected address into the receipt or customer through the Data* properties;
        /// skipped without a customer SID, without a selection, or when CanModify is false. With a
        /// customer record it also stores the chosen address name in CurrentShipToAddrNameNoModify.
        /// </summary>
        private void SetFieldValuesFromCustomerSelectedShippingAddress()
        {
            if (String.IsNullOrEmpty(CustomerSID) || _shippingAddress == null || !CanModify)
            {
                return;
            }
            if (_customerData != null)
            {
                _customerData.SetFieldValue("CurrentShipToAddrNameNoModify", _shippingAddress.AddrName);
            }
            DataShipToFullName = _shippingAddress.FullName;
            DataShipToCustCompany = _shippingAddress.Company;
            DataShipToAddr1 = _shippingAddress.Address1;
            DataShipToStreet2 = _shippingAddress.Address2;
            DataShipToAddr2 = _shippingAddress.City;
            DataShipToAddr3 = _shippingAddress.State;
            DataShipToZip = _shippingAddress.ZIP;
        }
        /// <summary>
        /// "Update address" when the edit name matches a listed address ignoring case, else "Save
        /// new address".
        /// </summary>
        public string EditSaveButtonText
        {
            get
            {
                return FindAddressByName(EditAddressName) != null? "Update address" : "Save new address";
            }
        }
        public string AddressListLabel { get; set; }
        /// <summary>
        /// Set true by the constructor; when false the Add New entry and field copying are skipped.
        /// </summary>
        public bool CanModify { get; set; }

        #region Data dictionary
        /// <summary>
        /// The receipt takes precedence over the customer record; with neither the result is empty.
        /// </summary>
        private string GetDataFieldValue(string receiptFieldName, string customerFieldName)
        {
            if (_receiptData != null)
            {
                return Convert.ToString(_receiptData.GetFieldValue(receiptFieldName));
            }
            else if (_customerData != null)
            {
                return Convert.ToString(_customerData.GetFieldValue(customerFieldName));
            }
            return "";
        }
        /// <summary>
        /// Writes to the receipt when present, otherwise to the customer record only when a
        /// customer field name is given; with neither nothing is written.
        /// </summary>
        private void SetDataFieldValue(string receiptFieldName, string customerFieldName, string value)
        {
            if (_receiptData != null)
            {
                _receiptData.SetFieldValue(receiptFieldName, value);
            }
            else if (_customerData != null && !(String.IsNullOrEmpty(customerFieldName)))
            {
                _customerData.SetFieldValue(customerFieldName, value);
            }
        }
        /// <summary>
        /// Name of the bill-to entry, which cannot be renamed or modified.
        /// </summary>
        private static string DefaultAddrName { get { return "Bill To Address"; } }
        /// <summary>
        /// Returns the schema length of the field in whichever record is used, or 0 when there is
        /// none or the needed field name is empty.
        /// </summary>
        private int GetFieldMaxLength(string receiptFieldName, string customerFieldName)
        {
            if (_receiptData != null && !(String.IsNullOrEmpty(receiptFieldName)))
            {
                return _receiptData.ScopeSchema[receiptFieldName].FieldLength;
            }
            else if (_customerData != null && !(String.IsNullOrEmpty(customerFieldName)))
            {
                return _customerData.ScopeSchema[customerFieldName].FieldLength;
            }
            return 0;
        }
        public int MaxLengthShipToFullName { get { return GetFieldMaxLength("ShipToFullName", "CustShipFullName"); } }
        public string DataShipToFullName
        {
            get { return GetDataFieldValue("ShipToFullName", "CustShipFullName"); }
            set { SetDataFieldValue("ShipToFullName", "CustShipFullName", value); }
        }
        public int MaxLengthShipToCustCompany { get { return GetFieldMaxLength("ShipToCustCompany", "CustShipCompany"); } }
        public string DataShipToCustCompany
        {
            get { return GetDataFieldValue("ShipToCustCompany", "CustShipCompany"); }
            set { SetDataFieldValue("ShipToCustCompany", "CustShipCompany", value); }
        }
        public int MaxLengthShipToAddr1 { get { return GetFieldMaxLength("ShipToAddr1", "ShipAddr1"); } }
        public string DataShipToAddr1
        {
            get { return GetDataFieldValue("ShipToAddr1", "ShipAddr1"); }
            set { SetDataFieldValue("ShipToAddr1", "ShipAddr1", value); }
        }
        public int MaxLengthShipToStreet2 { get { return GetFieldMaxLength("ShipToStreet2", "CustShipAddr2"); } }
        public string DataShipToStreet2
        {
            get { return GetDataFieldValue("ShipToStreet2", "CustShipAddr2"); }
            set { SetDataFieldValue("ShipToStreet2", "CustShipAddr2", value); }
        }
        public int MaxLengthShipToAddr2 { get { return GetFieldMaxLength("ShipToAddr2", "ShipAddr2"); } }
        public string DataShipToAddr2
        {
            get { return GetDataFieldValue("ShipToAddr2", "ShipAddr2"); }
            set { SetDataFieldValue("ShipToAddr2", "ShipAddr2", value); }
        }
        public int MaxLengthShipToAddr3 { get { return GetFieldMaxLength("ShipToAddr3", "ShipAddr3"); } }
        public string DataShipToAddr3
        {
            get { return GetDataFieldValue("ShipToAddr3", "ShipAddr3"); }
            set { SetDataFieldValue("ShipToAddr3", "ShipAddr3", value); }
        }
        public int MaxLengthShipToZip { get { return GetFieldMaxLength("ShipToZip", "ShipZIP"); } }
        public string DataShipToZip
        {
            get { return GetDataFieldValue("ShipToZip", "ShipZIP"); }
            set { SetDataFieldValue("ShipToZip", "ShipZIP", value); }
        }
        /// <summary>
        /// The phone has no customer field, so without a receipt it reads empty, writes nothing and
        /// reports a length of 0.
        /// </summary>
        public int MaxLengthShipToPhone1 { get { return GetFieldMaxLength("ShipToPhone1", ""); } }
        public string DataShipToPhone1
        {
            get { return GetDataFieldValue("ShipToPhone1", ""); }
            set { SetDataFieldValue("ShipToPhone1", "", value); }
        }
        #endregion
    }

    /// <summary>
    /// Holds one saved ship-to address; IsAddNewCommand marks the list entry that starts creating a
    /// new address.
    /// </summary>
    public class ShipToAddress
    {
        public string AddrName { get; set; }
        public string Company { get; set; }
        public string FullName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZIP { get; set; }
        public bool ShipToIsDefault { get; set; }

        public bool IsAddNewCommand { get; set; }
        public ShipToAddress()
        {
            IsAddNewCommand = false;
        }
    }
}
