/*
 * Backs the customer search box on a sale. Both a typed string and a picked entry end up as a
 * "BillToLookup" field set on the current REPL state. Picking an entry sends its SID and also
 * counts a usage event. The single "Add New Customer" command needs the base permission plus an
 * ACL flag, and it sends the typed text with a "newcustomer" command.
 */
using System.Collections.Generic;
using System.Linq;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop.ACL;
using Intuit.LORVIVIO.QBPOSInterop;
using QBPOSShell.Utils;

namespace QBPOSShell.ViewModel.Sale
{
    public class FindCustomerVM : FindEntryVM<Lookup.CustomerLookupEntry>
    {
        private bool _requestFocus = false;

        public FindCustomerVM(AccessControlList acl, Lookup.LookupBase<Lookup.CustomerLookupEntry> lookup, POSService posService, ViewModelBase documentVM)
            : base(acl, lookup, posService, documentVM)
        {
            LookupHeader = "Search by Name";

            CommandElements = new List<CommandElement>
                {
                    new CommandElement 
                    {
                        Caption="Add New Customer",
                        Command = AddEntry,
                    },
                };
        }

        protected override void DoSelectString(string lookupString)
        {
            // Free text is sent unchanged for the service to resolve.
            POSService.REPLCommand(new FldSetCommand(REPLState, "BillToLookup", lookupString));
        }

        protected override void DoSelectEntry(Lookup.CustomerLookupEntry entry)
        {
            FeatureTrackingDataForSplunk.Instance.IncrementCounterToAnalyticsDictionary("CustomerManagementCount", FeatureName.CustomerManagement);
            POSService.REPLCommand(new FldSetCommand(REPLState, "BillToLookup", entry.SID));
        }

        public override bool CanAddEntry(object arg)
        {
            // Both the base rule and the ACL entry must allow it.
            return base.CanAddEntry(arg) && Acl.Scl[84];

        }

        protected override void DoAddEntry(object obj)
        {
            // The drop-down is closed and the parent pinned before the command is sent. The lookup
            // text is cleared only after its value has been used in the command string.
            IsDropDownOpen = false;
            ParentVM.IsPinned = true;
            POSService.REPLCommand(REPLState, "newcustomer " + LookupValue);
            LookupValue = string.Empty;
        }

        /// <summary>
        /// Each set raises a change notice, even when the value is the same, so setting true again
        /// can re-request focus.
        /// </summary>
        public bool RequestFocus
        {
            get { return _requestFocus; }
            set { this._requestFocus = value; this.RaisePropertyChanged("RequestFocus"); }
        }

    }
}
