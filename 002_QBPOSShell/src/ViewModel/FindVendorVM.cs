/*
 * Backs the vendor search dropdown of a document: picking a match sends a REPL command that sets
 * the document's "Vendor" field to that vendor's SID, and the single "Add New Vendor" command
 * element starts the new-vendor flow. Adding is offered only when the base allows it, the ACL
 * grants vendor add rights and the current store is HQ.
 */
using System.Collections.Generic;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.ACL;
using QBPOSShell.Lookup;

namespace QBPOSShell.ViewModel
{
    public class FindVendorVM : FindEntryVM<VendorLookupEntry>
    {
        private readonly Preferences _preferences;
        private bool _requestFocus;

        public FindVendorVM(Preferences preferences, AccessControlList acl, LookupBase<VendorLookupEntry> lookup, POSService posService,
            ViewModelBase documentVM)
            : base(acl, lookup, posService, documentVM)
        {
            _preferences = preferences;
            LookupHeader = "Search by Name";
            CommandElements = new List<CommandElement>
                {
                    new CommandElement {Caption = "Add New Vendor", Command = AddEntry},
                };
        }

        protected override void DoSelectEntry(VendorLookupEntry entry)
        {
            // The vendor is stored on the document by its SID, not its display name, and the
            // command runs in the REPL state this view model shares with its base.
            POSService.REPLCommand(new FldSetCommand(REPLState, "Vendor", entry.SID));
        }

        public override bool CanAddEntry(object arg)
        {
            // Checks short-circuit left to right, so the ACL and store checks run only once the
            // base check passes.
            return base.CanAddEntry(arg)
                   && Acl.Scl[(int) VendorListId.Add]
                   // Creating vendors from client is not allowed.
                   && _preferences.Stores.IsCurrentStoreHq; 
        }


        protected override void DoAddEntry(object obj)
        {
            // The dropdown is closed and the parent pinned before the command is sent, so the add
            // dialog does not race a closing popup.
            IsDropDownOpen = false;
            ParentVM.IsPinned = true; // Prevent parent popup from closing when this add new popup is raised.

            POSService.REPLCommand(REPLState, "newvendor");
            // Clearing the search text after the command leaves the box empty when the user
            // returns from adding.
            LookupValue = string.Empty;
        }


        /// <summary>
        /// Raises a change notification on every set, even when the value is unchanged.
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
