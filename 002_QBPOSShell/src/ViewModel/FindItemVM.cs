/*
 * Drives the inventory search box of a document screen. The base lookup class supplies the entry
 * list, and this class turns a typed string or a picked entry into REPL commands sent through
 * POSService in REPLState. A typed string is sent as "scanorenter". If that fails with
 * "not_found_add_new", the new-item flow waits until the service state is back in REPLState, then
 * pins the document and opens a new-inventory form. Buttons are chosen in the constructor from
 * preferences. The price level and vendor setters push one value onto every loaded lookup entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.ACL;
using QBPOSShell.Lookup;
using System.Reactive.Linq;

namespace QBPOSShell.ViewModel
{
    public class FindItemVM : FindEntryVM<InventoryLookupEntry>
    {
        /// <summary>
        /// Read in the constructor to pick buttons, and later for price levels and the HQ check in
        /// CanAddEntry.
        /// </summary>
        private readonly Preferences _preferences;
        private readonly ViewModelBase _documentVM;
        private readonly DelegatingCommand _inventorySelectCommand;

        /// <summary>
        /// Command behind the Sell Misc Item button, which is listed only when preferences allow
        /// misc sales.
        /// </summary>
        private readonly DelegatingCommand _sellMiscItem;

        /// <summary>
        /// Last price level name handled, so repeat calls with the same name return early; it
        /// starts null, so the first non-null name passes the check.
        /// </summary>
        private string _priceLevel;
        /// <summary>
        /// Last vendor SID pushed to the entries, with null stored as 0; it starts at 0, so a first
        /// call with null or 0 changes nothing.
        /// </summary>
        private long _selectedVendorSID;

        public FindItemVM(Preferences preferences, AccessControlList acl, LookupBase<InventoryLookupEntry> lookup,
            POSService posService,
            ViewModelBase documentVM, DelegatingCommand inventorySelectCommand
            )
            : base(acl, lookup, posService, documentVM)
        {
            _preferences = preferences;
            _documentVM = documentVM;
            _inventorySelectCommand = inventorySelectCommand;

            LookupHeader = "Search by Name";
            LookupFilteredHeader = "Multiple items found";

            _sellMiscItem = new DelegatingCommand() { ExecuteRequested = DoSellMiscItem };

            // The order of the checks below sets the button order: Sell Misc Item, Add New Item,
            // List Select, each added only when its condition holds.
            CommandElements = new List<CommandElement>();

            if (preferences.General.CanSellMiscItem)
            {
                CommandElements.Add(new CommandElement
                {
                    Caption = "Sell Misc Item",
                    Command = _sellMiscItem
                });
            }

            if (preferences.Stores.IsCurrentStoreHq)
            {
                CommandElements.Add(new CommandElement()
                {
                    Caption = "Add New Item",
                    Command = AddEntry
                });
            }

            if (inventorySelectCommand != null)
            {
                CommandElements.Add(new CommandElement()
                {
                    Caption = "List Select",
                    Command = _inventorySelectCommand
                });
            }
        }

        /// <summary>
        /// Linear search of the currently loaded lookup list; an SID not in the list gives 0 rather
        /// than an error.
        /// </summary>
        public double PriceForItem(long sid)
        {
            var inven = LookupList.FirstOrDefault(x => x.SID == sid);
            if (inven != null)
                return inven.Price;

            return 0;
        }
        /// <summary>
        /// Same lookup as PriceForItem, returning Cost, with 0 for an SID not in the list.
        /// </summary>
        public double CostForItem(long sid)
        {
            var invItem = LookupList.FirstOrDefault(x => x.SID == sid);
            if (invItem != null)
                return invItem.Cost;

            return 0;
        }
        public void SetCurrentPriceLevel(string priceLevel)
        {
            if (priceLevel == _priceLevel)
                return;

            _priceLevel = priceLevel;

            // The name match is exact; when no preference level has the name, the entries keep
            // their old level while _priceLevel still records the new name, so a repeat call won't
            // retry.
            var currentPriceLevelInPref = _preferences.PriceLevels.FirstOrDefault(x => x.PriceLevelName == priceLevel);
            if (currentPriceLevelInPref != null)
            {
                // Entries get the level's Index, not its name.
                LookupList.ForEach(x => x.PriceLevel = currentPriceLevelInPref.Index);
            }
        }

        public void SetCurrentVendorSID(long? selectedVendorSID)
        {
            long sid = selectedVendorSID.HasValue ? selectedVendorSID.Value : 0;

            if (_selectedVendorSID == sid)
                return;

            _selectedVendorSID = sid;

            LookupList.ForEach((x) => x.SelectedVendorSID = _selectedVendorSID);

        }

        protected override void DoSelectString(string lookupString)
        {
                // Only failures whose ResultInfo is "not_found_add_new" go on; successes and other
                // failures end here. Step waits for the next StateSub value equal to REPLState, so
                // newinventory is sent only once the service is back in this lookup's state.
                POSService.REPLCommand(new REPLCommand(REPLState, "scanorenter " + lookupString))
                    .OnFailure()
                    .Where(x => x.ResultInfo == "not_found_add_new")
                    .Step(POSService.StateSub.Where(x => x == REPLState), (_, state) => state)
                    .Subscribe(x =>
                    {
                        _documentVM.IsPinned = true;
                        POSService.REPLCommand(REPLState, "newinventory");

                        ulong barcodeInput;
                        // Only text that parses as ulong, e.g. "012345678905", is copied into UPC;
                        // text such as "blue shirt" or "-5" opens a form with UPC left unset.
                        var isNumeric = ulong.TryParse(lookupString, out barcodeInput);
                        if(isNumeric)
                            POSService.REPLCommand(new FldSetCommand(@"QBPOS\InventoryItem", "UPC", lookupString));

                    }
                    );
        }

        protected override void DoSelectEntry(InventoryLookupEntry entry)
        {
            // The SID is appended to the command text, e.g. SID 1234 sends "additem 1234".
            POSService.REPLCommand(REPLState, "additem " + entry.SID);
        }
        protected override void DoAddEntry(object obj)
        {
            // Closes the dropdown first, then pins the parent and opens the new-inventory form,
            // matching the not-found flow in DoSelectString.
            IsDropDownOpen = false;

            ParentVM.IsPinned = true;
            POSService.REPLCommand(REPLState, "newinventory");
        }

        public override bool CanAddEntry(object arg)
        {
            // Adds two checks to the base rule: an ACL flag and the HQ store flag, which also
            // decides whether the Add New Item button is listed at all.
            return base.CanAddEntry(arg) && Acl.Scl[42] && _preferences.Stores.IsCurrentStoreHq;
        }

        private void DoSellMiscItem(object obj)
        {
            // Adds a fixed item number through AddItemCommand, then closes the dropdown.
            POSService.REPLCommand(new AddItemCommand(REPLState, "1000000009"));
            IsDropDownOpen = false;
        }

        private bool _requestFocus;
        /// <summary>
        /// The setter raises a change on every assignment, even when the value is the same, so
        /// setting true again signals a new focus request.
        /// </summary>
        public bool RequestFocus { get { return _requestFocus; } set { _requestFocus = value; RaisePropertyChanged("RequestFocus"); } }
    }
}
