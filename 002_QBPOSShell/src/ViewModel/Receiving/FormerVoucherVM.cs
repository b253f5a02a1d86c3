/*
 * Backs the display of a recorded receiving voucher. It wraps the voucher's service data and
 * derives display flags and labels from its fields. It also exposes column and detail
 * customization commands, gated by the access control list. DataIsRead must run after the fields
 * are loaded, because it sets VoucherType and IsHeld, which ItemSelectionMode reads.
 * VoucherViewWrapper pairs one of these models with a reprint command object for binding.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.ACL;
using QBPOSShell.Presentation.ItemListCustomizer;
using QBPOSShell.ViewModel.Shared;

namespace QBPOSShell.ViewModel.Receiving
{
    public class FormerVoucherVM : ServiceData
    {
        private bool _customizingColumns;
        public FieldControlList FCL { get; private set; }
        public MultiSelectReceiver SelectionReceiver { get; private set; }

        public FormerVoucherVM(long? id, ServiceSchema schema, IServiceStorage storage, AccessControlList acl)
            : base(id, schema, storage)
        {
            FCL = new FieldControlList(this);
            Acl = acl;
            // Reactive is created before Customizer because the customizer constructor receives
            // it.
            Reactive = new ReactiveVM(GetType().ToString());

            CustomizeColumns = new DelegatingCommand
            {
                ExecuteRequested = _ => CustomizingColumns = true,
                CanExecuteRequested = b => CanCustomizeColumns()
            };

            CustomizeDetails = new DelegatingCommand { ExecuteRequested = ExecuteCustomizeDetails };

            // Requires storage to be a POSService; any other implementation makes this cast throw
            // InvalidCastException.
            Customizer = new ListCustomizer((POSService)storage, SchemaType, Reactive, "VoucherItem", null) { StarColumnID = 5 };

            SelectionReceiver = new MultiSelectReceiver();
        }

        public DataGridSelectionMode ItemSelectionMode
        {
            // Held (pending) vouchers allow only one selected row; all others allow extended
            // multi-row selection.
            get { return IsHeld ? DataGridSelectionMode.Single : DataGridSelectionMode.Extended; }
        }

        public ReactiveVM Reactive { get; set; }
        public ListCustomizer Customizer { get; private set; }
        public IEnumerable<QBPOSShell.Utils.ColumnDefinition> ColumnDefinitions { get { return Customizer.Columns; } }
        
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

        private bool CanCustomizeColumns()
        {
            // Read on each CanExecute query, so the command follows the current Acl value rather
            // than the one given to the constructor.
            return Acl.Scl[AclSclFields.ItemCustomization];
        }

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Windows.Interactivity.TriggerCollection.Add(System.Windows.Interactivity.TriggerBase)", Justification = "Not sure why we need the trigger")]
        private void ExecuteCustomizeDetails(object obj)
        {
            IListCustomizer itemsCustomizer = new ItemListCustomizer();
            // Opens a new customizer over the current detail settings and hands it a callback that
            // reapplies them through Customizer.UpdateDetails.
            itemsCustomizer.Show(Customizer.Details, () => Customizer.UpdateDetails());
        }

        public bool IsHeld { get; set; }

        public bool IsNeedSubtotal
        {
            get
            {
                // Both values are nullable, so two missing fields compare equal and yield false; a
                // Subtotal of 100 against a Total of 108 yields true.
                var prchsSubtotal = (double?) GetFieldValue("Subtotal");
                var prchtotal = (double?) GetFieldValue("Total");

                return prchsSubtotal != prchtotal;
            }
        }

        public object SelectedItem { get; set; }

        public bool HasBillingInfo
        {
            get
            {
                var preview = GetFieldValue("VouInvcNumber");
                var vendor = (string)GetFieldValue("Vendor");
                var voucherPayee = (string)GetFieldValue("VouPayeeName");
                var date = GetFieldValue("VouInvcDate");
                var dueDate = GetFieldValue("VouInvcDueDate");

                // True when any invoice number, invoice date or due date is set, or when the payee
                // name differs from the vendor ignoring case; two null names count as equal.
                return preview != null || !string.Equals(voucherPayee, vendor, StringComparison.OrdinalIgnoreCase) || date != null || dueDate != null;
            }
        }

        public object Data { get { return this; } }

        public DelegatingCommand BillingInfo { get; set; }

        // Called on read to handle Held vouchers or Reversed vouchers
        public override void DataIsRead()
        {
            // Resets both values first so a voucher read earlier cannot leave a stale label or
            // held flag; with no DataState the method returns before raising any notification.
            VoucherType = "";
            IsHeld = false;

            int? dataState = (int?)GetFieldValue("DataState");
            if (dataState == null) return;

            switch (dataState.Value)
            {
                case (int)VchStatus.Open:
                    var type = (string)GetFieldValue("VouType");
                    VoucherType = type;
                    // A Receiving type, matched case-insensitively, is shown with no label.
                    if (0 == string.Compare("Receiving", VoucherType, true))
                    {
                        VoucherType = "";
                    }

                    var status = (string)GetFieldValue("VouStatus");
                    // This comparison is case-sensitive. Traced: type Return with status Reversed
                    // gives Reversed Return; type Receiving with status Reversed gives just
                    // Reversed.
                    if (0 == string.Compare(status, "Reversed"))
                    {
                        VoucherType = string.IsNullOrEmpty(VoucherType) ? status : ("Reversed" + " " + VoucherType);
                    }
                    break;
                case (int)VchStatus.Pending:
                    VoucherType = "Held";
                    // IsHeld switches ItemSelectionMode to single-row selection. Any other
                    // DataState leaves VoucherType empty.
                    IsHeld = true;
                    break;
            }

            // Only the IsInvalidated notification is raised here; VoucherType and IsHeld are set
            // without their own notifications.
            RaisePropertyChanged("IsInvalidated");
        }

        public bool IsInvalidated { get; set; }

        public string VoucherType { get; set; }

        public bool Modified { get { return true; } }

        public double InverseDiscount
        {
            get
            {
                var prchsDiscount = (double?)GetFieldValue("PrchsDiscount");
                // Negates the purchase discount for display, e.g. a PrchsDiscount of 5 gives -5; a
                // missing discount gives 0.
                var result = (!prchsDiscount.HasValue ? (double?)null : -prchsDiscount.Value);
                return (result == null) ? 0.0 : result.Value;
            }
        }
    }

    public class VoucherViewWrapper : ViewModelBase
    {
        public FormerVoucherVM DetailEntry { get; set; }
        public object IWTReprintCmd { get; set; }
    }
}
