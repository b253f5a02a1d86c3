/*
 * Wraps one line item of a document held in a ServiceDataScope and exposes its fields as bindable
 * properties that read and write the scope by field name. The Data setter subscribes to the
 * scope's NotifyFieldModify stream. Each modification becomes an ItemFldSetCommand, addressed by
 * the repl state and the item's NaturalPos, and is sent through POSService.REPLCommand. The UOM
 * setter skips the scope and sends that command itself. The earlier receipt number and the item
 * thumbnail come from REST queries, and only the thumbnail is cached, keyed by ItemSID. Dispose
 * releases the current subscription.
 */
using System;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using System.Reactive.Linq;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using Intuit.LORVIVIO.QBPOSInterop.ACL;
using System.Xml.Linq;
using QBPOSShell.ViewModel.Inventory;
using InvnItemType = QBPOSShell.ViewModel.Inventory.InvnItemType;
using System.Linq.Expressions;

namespace QBPOSShell.ViewModel {
    public class DocItemVM : ViewModelBase, IDocItem {
        /// <summary>
        /// Resolved from the component context in the constructor and used for both REPL commands
        /// and REST queries.
        /// </summary>
        public readonly POSService Service;
        readonly IComponentContext _context;

        /// <summary>
        /// _replState is the repl state whose present scope is the item that 
        /// this DocItemVM represents.
        /// </summary>
        readonly string _replState;
        /// <summary>
        /// Field name that Qty and IsQtyEditable use; the constructor sets it to "Qty", while
        /// IsReturnItem reads the literal "Qty" field whatever this holds.
        /// </summary>
        protected string QtyFldName;
        /// <summary>
        /// Cached image paired with the ItemSID it was fetched for, so ItemPicture fetches again
        /// only when the item's ItemSID changes.
        /// </summary>
        Tuple<long, BitmapSource> _thumbnail;
        bool _isSelected;
        bool _isDescEditing;
        bool _isAttrEditing;
        bool _isSizeEditing;

        public FieldControlList FCL { get; private set; }

        ServiceDataScope _data;
        /// <summary>
        /// Subscription to the current scope's field modifications; replaced whenever Data is set
        /// and released in Dispose.
        /// </summary>
        IDisposable _modifySub;

        public bool IsInvalid { get; set; }

        public bool IsSelected {
            get {
                return this._isSelected;
            }
            set {
                this._isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        /// <Note>
        /// The repl state contained within is that of what the DocItemVM is 
        /// displaying
        /// </Note>
        /// <param name="context"></param>
        /// <param name="replState"></param>
        /// <param name="data"></param>
        public DocItemVM(IComponentContext context, string replState, ServiceDataScope data) {
            _replState = replState;
            _context = context;
            this.Service = _context.Resolve<POSService>();
            // Assigning through the Data property subscribes ServiceDataFieldModify, and that
            // handler uses the _replState and Service set just above.
            this.Data = data;
            this.QtyFldName = "Qty";

            // Initialize the field control list
            this.FCL = new FieldControlList(data);
        }

        public override void Dispose() {
            if (this._modifySub != null)
                _modifySub.Dispose();

            base.Dispose();
        }

        public bool IsBothAttributeSizePresent {
            get {
                return !string.IsNullOrEmpty(this.Attribute) && !string.IsNullOrEmpty(this.Size);
            }
        }

        /// <summary>
        /// The item is addressed by NaturalPos read when the event arrives, and the value is sent
        /// as its ToString form.
        /// </summary>
        void ServiceDataFieldModify(FieldModifyEventArgs args) {
            ItemFldSetCommand cmd = new ItemFldSetCommand(_replState,
                this.NaturalPos, args.FieldName, args.Value.ToString());
            this.Service.REPLCommand(cmd);
        }

        public bool IsReturnItem {
            get {
                // A quantity below zero marks a return, so -1 gives true while 0 or 2 gives false.
                if (!(Convert.ToDouble(this.Data.GetFieldValue("Qty")) < 0)) {
                    return false;
                } else {
                    return true;
                }
            }
        }

        public string OldReceiptNumText {
            get {
                string oldReceiptNumText = "";
                object oldDocSid = this.Data.GetFieldValue("DocRefSID");
                // A return with no DocRefSID shows the parent document's InvcNum. A blank
                // DocRefSID yields empty text. Otherwise the linked receipt is queried by SID for
                // its InvcNum alone.
                if (oldDocSid == null && this.IsReturnItem == true) {
                    object invobj = this.Data.Parent.GetFieldValue("InvcNum");
                    oldReceiptNumText = string.Format("- Receipt# {0}",invobj);
                    return oldReceiptNumText;
                }
                else if (string.IsNullOrWhiteSpace((string)oldDocSid)) {
                    return oldReceiptNumText;
                }
                // Runs a query on every read, because unlike the thumbnail this text is not
                // cached.
                string queriedXML = this.Service.RESTQuery("receipt/" + oldDocSid + "?fields=InvcNum");
                if (string.IsNullOrEmpty(queriedXML)) {
                    return oldReceiptNumText;
                }
                // Malformed XML or a missing InvcNum element leaves the text empty.
                try {
                    XElement docs = XElement.Parse(queriedXML);
                    string result = docs.Element("InvcNum").Value;
                    oldReceiptNumText = string.Format("- Receipt# {0}", result);
                }
                catch (Exception) {
                    //This comment is added to suppress the exception
                }
                return oldReceiptNumText;
            }
        }

        public int NaturalPos {
            get { return (int)this.Data.GetFieldValue("NaturalPos"); }
        }

        public long ItemSID {
            get { return (long)this.Data.GetFieldValue("ItemSID"); }
        }

        public BitmapSource ItemPicture {
            get {
                // A cache hit needs the stored SID to equal the current ItemSID, so a changed item
                // never shows the old picture.
                if (this._thumbnail != null && this._thumbnail.Item1 == this.ItemSID) {
                    return this._thumbnail.Item2;
                }
                var bits = Service.RESTQuery("image/" + this.ItemSID + "/0");
                _thumbnail = Tuple.Create(this.ItemSID, (BitmapSource)MiscUtils.MimeToBitmap(bits));
                return this._thumbnail.Item2;
            }
        }

        /// <summary>
        /// The QBItemType string is mapped by InventoryItemVM's converter.
        /// </summary>
        public InvnItemType InvnItemType { get { return InventoryItemVM.QBItemType2InvnItemType((string)this.Data.GetFieldValue("QBItemType")); } }

        /// <summary>
        /// DocItmKitFlg is "Group" on a group header and "Group Item" on its members; any other
        /// value makes both properties false.
        /// </summary>
        public bool IsGroup { get { return (string)this.Data.GetFieldValue("DocItmKitFlg") == "Group"; } }
        public bool IsGroupItem { get { return (string)this.Data.GetFieldValue("DocItmKitFlg") == "Group Item"; } }
        public int GroupItemParentItemNo { get; set; }

        public double Qty {
            get {
                if (this.Data == null) {
                    return 0;
                }
                // A null Data or a missing field reads as 0; otherwise the value is parsed from
                // its string form, for example a stored 3 gives 3.0.
                object qtyObj = this.Data.GetFieldValue(this.QtyFldName);
                if (qtyObj == null) {
                    return 0;
                }
                return Double.Parse(qtyObj.ToString());
            }
            set {
                this.Data.SetFieldValue(this.QtyFldName, value);
            }
        }

        public bool IsQtyEditable { get { return !this.Data.Attributes[QtyFldName, "IsReadOnly"]; } }
        /// <summary>
        /// A null ItemNum reads as 0.
        /// </summary>
        public int ItemNo { get { return (int?)this.Data.GetFieldValue("ItemNum") ?? 0; } }

        public string Name {
            get { return (string)this.Data.GetFieldValue("Desc1"); }
            set { this.Data.SetFieldValue("Desc1", value); }
        }

        public string Description {
            get { return (string)this.Data.GetFieldValue("Desc2"); }
            set { this.Data.SetFieldValue("Desc2", value); }
        }

        public string Attribute {
            get { return (string)this.Data.GetFieldValue("Attr"); }
            set { this.Data.SetFieldValue("Attr", value); }
        }

        public string Size {
            get { return (string)this.Data.GetFieldValue("Size"); }
            set { this.Data.SetFieldValue("Size", value); }
        }

        public string UPC {
            get { return (string)this.Data.GetFieldValue("UPC"); }
            set { this.Data.SetFieldValue("UPC", value); }
        }

        public string ALU {
            get { return (string)this.Data.GetFieldValue("ALU"); }
            set { this.Data.SetFieldValue("ALU", value); }
        }

        public string SerialNumber {
            get { return (string)this.Data.GetFieldValue("SerialNum"); }
            set { this.Data.SetFieldValue("SerialNum", value); }
        }

        public string UOM {
            get { return (string)this.Data.GetFieldValue("UnitOfMeasure"); }
            set {
                // Unlike the other setters, this sends the field-set command for this item at once
                // instead of writing to the scope.
                ItemFldSetCommand cmd = new ItemFldSetCommand(_replState, this.NaturalPos, "UnitOfMeasure", value);
                this.Service.REPLCommand(cmd);
            }
        }

        public bool IsUOMEditable { get { return !this.Data.Attributes["UnitOfMeasure", "IsReadOnly"]; } }

        public bool IsDescEditing {
            get {
                return _isDescEditing;
            }
            set {
                _isDescEditing = value;
                RaisePropertyChanged("IsDescEditing");
            }
        }

        public bool IsAttrEditing {
            get {
                return _isAttrEditing;
            }
            set {
                this._isAttrEditing = value;
                RaisePropertyChanged("IsAttrEditing");
            }
        }

        public bool IsSizeEditing {
            get {
                return _isSizeEditing;
            }
            set {
                this._isSizeEditing = value;
                RaisePropertyChanged("IsSizeEditing");
            }
        }

        public ServiceDataScope Data {
            get {
                return this._data;
            }
            set {
                this._data = value;
                // The old subscription is disposed first, so only the current scope's
                // modifications reach the handler.
                if (this._modifySub != null) {
                    this._modifySub.Dispose();
                }
                this._modifySub = this.Data.NotifyFieldModify.Subscribe(ServiceDataFieldModify);

                // An empty property name tells bindings that every property may have changed,
                // since almost all of them read from Data.
                this.RaisePropertyChanged(string.Empty);
            }
        }
    }
}
