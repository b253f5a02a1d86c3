/*
 * Item lookup that, when an entry is selected, broadcasts ItemSelectedForQuickPickGroupMessage
 * with that entry through Messenger. It sets the two header texts that FirstSearchHeader returns,
 * leaves adding entries as a no-op, and exposes a RequestFocus flag that raises a change
 * notification on every set.
 */
using QBPOSShell.Lookup;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.ACL;
using Intuit.LORVIVIO.Common;
using QBPOSShell.Utils;

namespace QBPOSShell.ViewModel.Shared
{
    public class GeneralFindItemVM : FindEntryVM<InventoryLookupEntry>
    {
        /// <summary>
        /// general find item VM
        /// </summary>
        /// <param name="acl"></param>
        /// <param name="lookup"></param>
        /// <param name="posService"></param>
        /// <param name="parentVM"></param>
        public GeneralFindItemVM(AccessControlList acl, LookupBase<InventoryLookupEntry> lookup,
            POSService posService, ViewModelBase parentVM = null)
            : base(acl, lookup, posService, parentVM)
        {
            // Set after the base constructor has run; FirstSearchHeader reads these texts only
            // when it is asked for them, so setting them here is enough.
            LookupHeader = "Search by Name";
            LookupFilteredHeader = "Multiple items found";
        }

        protected override void DoSelectEntry(InventoryLookupEntry entry)
        {
            Messenger.SendMessage(new ItemSelectedForQuickPickGroupMessage(entry));
        }

        protected override void DoAddEntry(object obj)
        {
            // No action for this instance.
        }
        bool _requestFocus;

        /// <summary>
        /// Raises a change notification on every set, even when the value is the same.
        /// </summary>
        public bool RequestFocus
        {
            get { return _requestFocus; }
            set
            {
                _requestFocus = value;
                RaisePropertyChanged("RequestFocus");
            }
        }
    }
}
