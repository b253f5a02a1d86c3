/*
 * Models one received-goods line whose quantity is the "ItmRcvd" field, exposing cost, extended
 * cost, price, margin and markup as typed reads and writes over the line's ServiceData. The
 * EditField command routes a bound field path to an overlay editor. Description, attribute and
 * size paths open a generic editor and set their editing flag. Every other path opens the
 * "VoucherItem_QtyCost" editor and marks which of quantity, cost or extended cost should take
 * focus.
 */
using System;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel
{
    public class ReceiveItemVM : DocItemVM
    {
        private readonly OverlayManager _overlay;
        private readonly String _replState;

        public DelegatingCommand EditField { get; private set; }

        public ReceiveItemVM(IComponentContext context, String replState, ServiceDataScope data, OverlayManager overlay)
            : base(context, replState, data)
        {
            // Tells the base class which field holds this line's quantity, which IsReturn reads
            // through Qty.
            QtyFldName = "ItmRcvd";

            _replState = replState;
            _overlay = overlay;
            EditField = new DelegatingCommand
            {
                ExecuteRequested = ExecuteEditField,
                CanExecuteRequested = CanExecuteEditField
            };
        }

        private static Boolean CanExecuteEditField(object arg)
        {
            return true;
        }

        private void ExecuteEditField(object obj)
        {
            // A non-string parameter throws InvalidCastException at the switch. A null or unknown
            // path leaves f null and falls through to the quantity and cost editor.
            Action<Boolean> f = null;

            IsDescEditing = false;
            IsAttrEditing = false;
            IsSizeEditing = false;

            switch ((String) obj)
            {
                case "Data.Desc1":
                    f = x => IsDescEditing = x;
                    break;
                case "Data.Attr":
                    f = x => IsAttrEditing = x;
                    break;
                case "Data.Size":
                    f = x => IsSizeEditing = x;
                    break;
            }

            if (f != null)
            {
                // The chosen flag is set false again and becomes true only after the overlay has
                // been opened.
                f(false);
                _overlay.EditDocItem(_replState, this, "");
                f(true);
            }
            else
            {
                EditQtyCost((String) obj);
            }
        }

        private Boolean _isQtyEditing;

        public Boolean IsQtyEditing
        {
            get { return _isQtyEditing; }
            set
            {
                _isQtyEditing = value;
                RaisePropertyChanged("IsQtyEditing");
            }
        }

        private Boolean _isCostEditing;

        public Boolean IsCostEditing
        {
            get { return _isCostEditing; }
            set
            {
                _isCostEditing = value;
                RaisePropertyChanged("IsCostEditing");
            }
        }

        private Boolean _isExtCostEditing;

        public Boolean IsExtCostEditing
        {
            get { return _isExtCostEditing; }
            set
            {
                _isExtCostEditing = value;
                RaisePropertyChanged("IsExtCostEditing");
            }
        }

        private void EditQtyCost(String target)
        {
            // Resets go to the backing fields, so no change notification is raised for them; only
            // the flag set through its property below notifies.
            _isQtyEditing = false;
            _isCostEditing = false;
            _isExtCostEditing = false;

            var vm = _overlay.EditDocItem(_replState, this, "VoucherItem_QtyCost");
            vm.Caption = "Qty & Cost";

            // An unmatched target still opens the editor, but with no field flagged.
            switch (target)
            {
                case "Data.ItmRcvd":
                    IsQtyEditing = true;
                    break;
                case "Data.VouItmCost":
                    IsCostEditing = true;
                    break;
                case "Data.ExtCost":
                    IsExtCostEditing = true;
                    break;
            }
        }

        public bool IsReturn
        {
            get
            {
                // Only a negative quantity counts as a return: -3 gives a sign of -1 and true,
                // while 0 gives false.
                return Math.Sign(Qty) < 0;
            }
        }

        public Double Cost
        {
            get
            {
                // The field must hold a boxed double or null; null reads as 0.
                return (Double?) Data.GetFieldValue("VouItmCost") ?? 0;
            }
            set
            {
                Data.SetFieldValue("VouItmCost", value);
            }
        }

        public Double ExtCost
        {
            get
            {
                return (Double?) Data.GetFieldValue("ExtCost") ?? 0;
            }
            set
            {
                Data.SetFieldValue("ExtCost", value);
            }
        }

        public Boolean IsCostEditable
        {
            get
            {
                // Editability is the inverse of the field's "IsReadOnly" attribute in the service
                // data.
                return !Data.Attributes["VouItmCost", "IsReadOnly"];
            }
        }

        public double Price
        {
            get
            {
                return (double?) Data.GetFieldValue("QBPrc1") ?? 0;
            }
            set
            {
                Data.SetFieldValue("QBPrc1", value);
            }
        }

        public Int32 Margin
        {
            get
            {
                // The field must hold a boxed Int32 or null; null reads as 0, and the same holds
                // for Markup.
                return (Int32?) Data.GetFieldValue("MgnPrc") ?? 0;
            }
            set
            {
                Data.SetFieldValue("MgnPrc", value);
            }
        }

        public Int32 Markup
        {
            get
            {
                return (Int32?) Data.GetFieldValue("MupPrc") ?? 0;
            }
            set
            {
                Data.SetFieldValue("MupPrc", value);
            }
        }
    }
}
