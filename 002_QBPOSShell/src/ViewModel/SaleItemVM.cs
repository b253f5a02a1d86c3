/*
 * Exposes a sale line to the view and drives its editing. SaleItemVM reads and writes item fields
 * in Data by name. Its EditField command either opens the overlay for in-place editing of a text
 * field or, for quantity and price fields, wraps the item in an EditItemPriceVM and opens that
 * instead. EditItemPriceVM and EditItemUOMVM act as edit sessions through BeginEdit, EndEdit and
 * CancelEdit. The price editor sends start, post and cancel commands to the service, while the UOM
 * editor copies the chosen unit back to the item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel
{
    public class SaleItemVM : DocItemVM
    {
        private readonly OverlayManager _overlay;
        private readonly string _replState;
        private readonly Preferences _preferences;
        private readonly POSService _service;
        private bool _isTaxCodeEditing;
        private bool _isClerkEditing;

        /// <summary>
        /// Takes the bound field path, such as Data.Desc1, as its parameter, and can always
        /// execute.
        /// </summary>
        public DelegatingCommand EditField { get; private set; }

        public SaleItemVM(IComponentContext context, string replState, ServiceDataScope data, OverlayManager overlay)
            : base(context, replState, data)
        {
            _overlay = overlay;
            _replState = replState;
            _preferences = context.Resolve<Preferences>();
            _service = context.Resolve<POSService>();

            EditField = new DelegatingCommand
                            {
                                ExecuteRequested = ExecuteEditField,
                                CanExecuteRequested = o => true
                            };
        }

        /// <summary>
        /// Clears every inline editing flag first, so at most one field is flagged at a time. Known
        /// text fields get a setter for their own flag, and that flag is turned on only after the
        /// overlay has been asked to edit this item. Any other value, including Data.Qty, the price
        /// fields, an unknown name or null, goes to the price editor.
        /// </summary>
        private void ExecuteEditField(object obj)
        {
            IsDescEditing = false;
            IsSizeEditing = false;
            IsAttrEditing = false;
            IsTaxCodeEditing = false;
            IsClerkEditing = false;
            Action<bool> settor = null;
            switch ((string)obj)
            {
                case "Data.Desc1":
                    settor = x => IsDescEditing = x;
                    break;
                case "Data.Attr":
                    settor = x => IsAttrEditing = x;
                    break;
                case "Data.Size":
                    settor = x => IsSizeEditing = x;
                    break;
                case "Data.TaxCd":
                    settor = x => IsTaxCodeEditing = x;
                    break;
                case "Data.ItemClerk":
                    settor = x => IsClerkEditing = x;
                    break;
            }
            if (settor != null)
            {
                settor(false);
                _overlay.EditDocItem(_replState, this);
                settor(true);
            }
            else
            {
                EditQtyPrice((string)obj);
            }
        }

        public bool UseSecurity
        {
            get { return _preferences.General.UseSecurity; }
        }

        /// <summary>
        /// Each read sends a new query and parses the XML reply, returning the text of every User
        /// child of the root in document order. A malformed reply throws from XElement.Parse.
        /// </summary>
        public List<string> UserList
        {
            get
            {
                string result = _service.RESTQuery("security/userlist");
                var xmlresult = XElement.Parse(result);
                return new List<string>(xmlresult.Elements("User").Select(el1 => el1.Value));
            }
        }

        /// <summary>
        /// Opens a proxy editor under the fixed QBPOS\\Sale state rather than this item's state.
        /// The flag for Qty, InvcItemPrc or ExtPrc is set after the overlay is open, and any other
        /// target opens it with no field flagged. Parent is assigned last and must be in place
        /// before QuickDiscount runs, because that command executes Parent.OK.
        /// </summary>
        private void EditQtyPrice(string target)
        {
            var vm = new EditItemPriceVM(this);
            var result = _overlay.EditDocItem("QBPOS\\Sale", vm);
            result.Caption = "Price & Discount";
            switch (target)
            {
                case "Data.Qty":
                    vm.IsQtyEditing = true;
                    break;
                case "Data.InvcItemPrc":
                    vm.IsPriceEditing = true;
                    break;
                case "Data.ExtPrc":
                    vm.IsExtPriceEditing = true;
                    break;
                default:
                    break;
            }
            vm.Parent = result;
        }

        public string Clerk
        {
            get { return (string)Data.GetFieldValue("ItemClerk"); }
            set { Data.SetFieldValue("ItemClerk", value); }
        }

        /// <summary>
        /// Returns 0 when Data or the field is null. Otherwise the value is turned into text and
        /// parsed, so a stored string or number both work, but text that double.Parse rejects
        /// throws.
        /// </summary>
        public double CommissionPercent
        {
            get {
                if (Data == null)
                    return 0.0; 
                var v = Data.GetFieldValue("CommissionPrc");
                if (v != null)
                    return double.Parse(v.ToString());
                return 0.0;
            }
            set { Data.SetFieldValue("CommissionPrc", value); }
        }

        public double CommissionAmount
        {
            get {
                if (Data == null)
                    return 0.0; 
                var v = Data.GetFieldValue("SPIF");
                if (v != null)
                    return double.Parse(v.ToString());
                return 0.0;
            }
            set { Data.SetFieldValue("SPIF", value); }
        }

        /// <summary>
        /// Unlike the commission properties, this casts directly, so the stored value must be a
        /// boxed double or null, which reads as 0.
        /// </summary>
        public double Price
        {
            get { return (double)(Data.GetFieldValue("InvcItemPrc") ?? 0.0); }
            set { Data.SetFieldValue("InvcItemPrc", value); }
        }

        public bool IsPriceEditable
        {
            // Read-only status comes from the field's attribute, and items matched by
            // IsGiftOrPOAItem are never price-editable.
            get { return !Data.Attributes["InvcItemPrc", "IsReadOnly"] && !IsGiftOrPOAItem; }
        }

        public double ExtPrice
        {
            get { return (double)(Data.GetFieldValue("ExtPrc") ?? 0.0); }
            set { Data.SetFieldValue("ExtPrc", value); }
        }

        public string TaxCode
        {
            get { return (string)(Data.GetFieldValue("TaxCd") ?? ""); }
            set { Data.SetFieldValue("TaxCd", value); }
        }

        public double OriginalPrice
        {
            get { return (double)(Data.GetFieldValue("DocItemOrigPrc") ?? 0.0); }
        }

        public string DiscountReason
        {
            get { return (string)Data.GetFieldValue("DocItemDiscLvl"); }
            set { Data.SetFieldValue("DocItemDiscLvl", value); }
        }

        public bool IsDiscountReasonVisible
        {
            get { return !Data.Attributes["DocItemDiscLvl", "IsHidden"]; }
        }

        public IEnumerable<string> DiscountReasons
        {
            get
            {
                // Returns null when the schema has no such field, otherwise the field's lookup
                // values.
                ServiceField serviceField = Data.ScopeSchema["DocItemDiscLvl"];
                if (serviceField == null) return null; // just to be safe.
                return serviceField.LookupValues;
            }
        }

        /// <summary>
        /// Values that round to zero at five decimals read as null; e.g. 0.000001 becomes null
        /// while 0.25 stays. Writing null stores 0.0, so null and zero round-trip as the same
        /// state.
        /// </summary>
        public double? DiscountAmount
        {
            get { 
                double? value = (double?)Data.GetFieldValue("DocItemDiscAmt");
                if(value.HasValue && Math.Round(value.Value, 5) == 0)
                     value = null;
                return value;
            }
            set { Data.SetFieldValue("DocItemDiscAmt", value ?? 0.0); }
        }

        /// <summary>
        /// Uses the same null-for-zero rule as DiscountAmount, applied to the user discount
        /// percent.
        /// </summary>
        public double? DiscountPercent
        {
            get {
                double? value = (double?)Data.GetFieldValue("DocItmUsrDisc");
                if (value.HasValue && Math.Round(value.Value, 5) == 0)
                    value = null;
                return value;
            }
            set { Data.SetFieldValue("DocItmUsrDisc", value ?? 0.0); }
        }

        /// <summary>
        /// Only the sign matters: any negative quantity marks a return, and zero does not.
        /// </summary>
        public bool IsReturn
        {
            get { return Math.Sign(Qty) < 0; }
        }

        /// <summary>
        /// Compares the item's ItemSID with one fixed identifier.
        /// </summary>
        public bool IsMiscItem
        {
            get { return ItemSID == 1000000009; }
        }

        /// <summary>
        /// Matches any of three fixed ItemSID values.
        /// </summary>
        public bool IsGiftOrPOAItem
        {
            get { return ItemSID == 1000000003 || ItemSID == 1000000004 || ItemSID == 1000000005; }
        }

        public bool IsTaxCodeEditing
        {
            get { return _isTaxCodeEditing; }
            set
            {
                _isTaxCodeEditing = value;
                RaisePropertyChanged("IsTaxCodeEditing");
            }
        }

        public bool IsClerkEditing
        {
            get { return _isClerkEditing; }
            set
            {
                _isClerkEditing = value;
                RaisePropertyChanged("IsClerkEditing");
            }
        }
    }

    /// <summary>
    /// Edit session for the price and discount overlay, forwarding to the wrapped SaleItemVM
    /// through Instance.
    /// </summary>
    public class EditItemPriceVM : ProxyVM<SaleItemVM>, IEditableObject, IDocItem
    {
        private bool _isPriceEditing;
        private bool _isExtPriceEditing;
        private bool _isQtyEditing;
        public DocItemEditVM Parent { get; set; }
        public DelegatingCommand QuickDiscount { get; private set; }

        public bool IsQtyEditing
        {
            get { return _isQtyEditing; }
            set { _isQtyEditing = value; RaisePropertyChanged("IsQtyEditing"); }
        }

        public bool IsPriceEditing
        {
            get { return _isPriceEditing; }
            set { _isPriceEditing = value; RaisePropertyChanged("IsPriceEditing"); }
        }

        public bool IsExtPriceEditing
        {
            get { return _isExtPriceEditing; }
            set { _isExtPriceEditing = value; RaisePropertyChanged("IsExtPriceEditing"); }
        }

        public EditItemPriceVM(SaleItemVM saleVM) : base(saleVM)
        {
            QuickDiscount = new DelegatingCommand
                                {
                                    ExecuteRequested = DoQuickDiscount
                                };
        }

        /// <summary>
        /// Any IConvertible parameter, such as an int or the string "12.5", becomes the discount
        /// percent through invariant-culture conversion, so "12.5" gives 12.5 in every locale. The
        /// overlay then closes through Parent.OK. A null or non-convertible parameter does nothing.
        /// </summary>
        private void DoQuickDiscount(object obj)
        {
            if (obj != null && obj is IConvertible)
            {
                Instance.DiscountPercent = (obj as IConvertible).ToDouble(System.Globalization.CultureInfo.InvariantCulture);
                Parent.OK.Execute(null);
            }
        }

        #region Implementation of IEditableObject

        /// <summary>
        /// Sends the item's position with the start command. The post and cancel commands below
        /// carry no position, so they rely on this call having come first.
        /// </summary>
        public void BeginEdit()
        {
            Instance.Service.REPLCommand("StartEditDocItem " + NaturalPos);
        }

        public void EndEdit()
        {
            Instance.Service.REPLCommand("PostEditDocItem");
        }

        public void CancelEdit()
        {
            Instance.Service.REPLCommand("CancelEditDocItem");
        }

        #endregion

        #region Implementation of IDocItem

        public int NaturalPos
        {
            get { return Instance.NaturalPos; }
        }

        #endregion  
    }

    /// <summary>
    /// Lets the user pick a unit of measure for a document item, and the choice is applied only on
    /// EndEdit.
    /// </summary>
    public class EditItemUOMVM : ViewModelBase, IEditableObject, IDocItem
    {
        private readonly DocItemVM _itemVm;
        private readonly List<string> _uoms;
        public string SelectedUOM { get; set; }

        public EditItemUOMVM(DocItemVM itemVm, POSService service)
        {
            _itemVm = itemVm;
            SelectedUOM = itemVm.UOM;
            _uoms = new List<string>();

            // ItemSID must be stored as a boxed long for this cast. The inventory record is read
            // once here, so the list is not refreshed while the editor is open.
            var itemSid = (long)_itemVm.Data.GetFieldValue("ItemSID");
            var invnData = new ServiceData(itemSid, SchemaHelper.GetInventorySchema(service), service);
            ServiceHelper.ReadServiceData(service, invnData);
            // Collects the four unit fields in this order, skipping null or empty ones; repeated
            // values are kept.
            new[] { "UnitOfMeasure", "UOM1", "UOM2", "UOM3" }.ForEach(x =>
                                                         {
                                                             var uom = (string)invnData.GetFieldValue(x);
                                                             if (string.IsNullOrEmpty(uom))
                                                                 return;
                                                             _uoms.Add(uom);
                                                         });
        }

        public IList<string> UOMs
        {
            get { return _uoms; }
        }

        #region Implementation of IEditableObject

        public void BeginEdit()
        {
        }

        /// <summary>
        /// Copies the selection back to the item. BeginEdit and CancelEdit do nothing, so
        /// cancelling leaves the item's UOM as it was.
        /// </summary>
        public void EndEdit()
        {
            _itemVm.UOM = SelectedUOM;
        }

        public void CancelEdit()
        {
        }

        #endregion

        #region Implementation of IDocItem

        public int NaturalPos
        {
            get { return _itemVm.NaturalPos; }
        }

        #endregion
    }
}
