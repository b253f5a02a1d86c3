/*
 * Builds the in-memory inventory lookup. LoadData pulls every item and its vendor costs through
 * the inventory business logic on the task pool, turns each into an InventoryLookupEntry with
 * CreateEntry, and hands the entries to the dispatcher in chunks that fill the lookup list and the
 * SID-keyed Entries. A separate subscription passes change notifications for the item entity type
 * to LoadChange. Each preference load adds or removes two placeholder entries according to which
 * gift tenders the merchant accepts. ResponceElementToEntry builds the same entry shape from an
 * XML element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Threading;
using System.Xml.Linq;
using Autofac;
using Intuit.LORVIVIO.BusinessLogic;
using Intuit.LORVIVIO.BusinessLogic.Invntory;
using Intuit.LORVIVIO.BusinessLogic.Model;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using Preferences = Intuit.LORVIVIO.QBPOSInterop.Preferences;

namespace QBPOSShell.Lookup
{
    public class InventoryLookup : LookupBase<InventoryLookupEntry>
    {
        private readonly Preferences _prefs;

        public InventoryLookup(POSService posService, Preferences prefs) : base(posService)
        {
            _prefs = prefs;
            SchemaType = SchemaType.Items;
            EntryName = "InventoryLookup";
            OrderSelector = (i) => MiscUtils.StringsToKey(i.Desc1, i.Desc2);
            // Placeholders are recomputed each time WhenLoaded emits, so a change in tender
            // availability shows up without a full reload.
            _prefs.WhenLoaded.Subscribe(_ => UpdateFakeEntries());
        }

        /// <summary>
        /// Null strings become empty strings and null numbers become 0. Vendor costs are keyed by
        /// vendor SID: a vendor without a SID goes under key 0, and for a repeated SID only the
        /// first cost is kept. A null vendorList leaves Costs empty.
        /// </summary>
        public InventoryLookupEntry CreateEntry(Inventory el, IList<InventoryVendor> vendorList)
        {
            // DefaultCost comes before SelectedVendorSID in this initializer, so the setter copies
            // it into Cost; with the order swapped, Cost would stay 0.
            var entry = new InventoryLookupEntry
            {
                SID = el.ItemSID,
                Desc1 = el.Desc1 ?? string.Empty,
                Desc2 = el.Desc2 ?? string.Empty,
                Dept = el.DeptName ?? string.Empty,
                Attr = el.Attr ?? string.Empty,
                Size = el.Size ?? string.Empty,
                ALU = el.ALU ?? string.Empty,
                DefaultCost = el.LastCost.HasValue ? Convert.ToDouble(el.LastCost) : 0.0,
                Qty = el.CompanyOHQty.HasValue ? Convert.ToDouble(el.CompanyOHQty) : 0.0,
                SelectedVendorSID = 0L
            };
            if (vendorList != null)
            {
                foreach (var iv in vendorList)
                {
                    long vendSID = iv.VendSID ?? 0;
                    if (!entry.Costs.ContainsKey(vendSID))
                    {
                        entry.Costs.Add(vendSID, iv.OrderCost.HasValue ? Convert.ToDouble(iv.OrderCost) : 0.0);
                    }
                }
            }
            // Price1 to Price5 fill price levels 0 to 4, which PriceLevel indexes.
            entry.Prices[0] = el.Price1.HasValue ? Convert.ToDouble(el.Price1) : 0.0;
            entry.Prices[1] = el.Price2.HasValue ? Convert.ToDouble(el.Price2) : 0.0;
            entry.Prices[2] = el.Price3.HasValue ? Convert.ToDouble(el.Price3) : 0.0;
            entry.Prices[3] = el.Price4.HasValue ? Convert.ToDouble(el.Price4) : 0.0;
            entry.Prices[4] = el.Price5.HasValue ? Convert.ToDouble(el.Price5) : 0.0;

            return entry;
        }

        /// <summary>
        /// Both earlier subscriptions are disposed first, so calling LoadData again restarts
        /// loading instead of running two loads side by side.
        /// </summary>
        public override void LoadData()
        {
            if (_currentSub != null)
            {
                _currentSub.Dispose();
            }
            _changes?.Dispose();

            // Only changes for this lookup's entity type reach LoadChange, and they are handled on
            // the dispatcher, like the chunks.
            var et = SchemaHelper.GetEntityType(this._schema.Entity);
            _changes = _posService.ChangeSub
                .Where(ch => ch.EntityType == et)
                .ObserveOn(_posService.MainDispatcher, DispatcherPriority.Background)
                .Subscribe(LoadChange);

            // Both collections are emptied before the first chunk arrives, so readers see a
            // growing list while loading runs.
            Entries.Clear();
            _lookupList.Clear();

            _logger.Debug(string.Format("{0} loading started", EntryName));
            IInventoryBusinessLogic itemloader = ComponentContextProvider.Context.Resolve<BusinessLogicProvider>().InventoryLogic;
            // At 10000 per chunk, 25000 items arrive as chunks of 10000, 10000 and 5000.
            int chunkSize = 10000;
            // Fetching runs on the task pool, and each chunk is applied on the main dispatcher at
            // background priority, so this method touches Entries and the list only from the
            // dispatcher thread.
            _currentSub = InventoryLoaderObservable(itemloader, chunkSize).SubscribeOn(System.Reactive.Concurrency.Scheduler.TaskPool)
                .ObserveOn(_posService.MainDispatcher, DispatcherPriority.Background)
                .Subscribe(
                    x =>
                    {
                        this._lookupList.AddRange(x);
                        foreach (var e in x)
                        {
                            // In Entries the first entry for a SID wins, while the list keeps
                            // every entry.
                            if (!Entries.ContainsKey(e.SID))
                                Entries.Add(e.SID, e);
                        }
                        // A signal goes out once per chunk, so listeners can refresh before
                        // loading ends.
                        _whenChunkLoaded.OnNext(new Unit());
                        _logger.Debug(string.Format("{0} {1} entries loaded", Entries.Count, EntryName));
                    },
                    ex =>
                    {
                        _logger.Error(ex);
                        throw ex;
                    },
                    () =>
                    {
                        // Chunks are appended unsorted. The list is sorted once after all have
                        // arrived, and then a final signal is sent.
                        _lookupList.Sort(_entrySortComparision);
                        _whenChunkLoaded.OnNext(new Unit());
                        _logger.Debug(string.Format("{0} loading complete", EntryName));
                    });
        }

        /// <summary>
        /// The whole item list and the vendor table are fetched before the first chunk is built. A
        /// chunk is emitted each time count reaches a multiple of chunkSize, and the remainder is
        /// sent at the end. That last chunk is empty when the count divides evenly (20000 items
        /// give 10000, 10000, then 0) or when there are no items. A failure while fetching or
        /// mapping goes to OnError, and completion is then not signalled.
        /// </summary>
        public IObservable<List<InventoryLookupEntry>> InventoryLoaderObservable(
            IInventoryBusinessLogic itemloader, int chunkSize)
        {
            return Observable.Create<List<InventoryLookupEntry>>(o =>
            {
                try
                {
                    IList<Inventory> items = itemloader.GetAllItems(0);
                    Dictionary<long, List<InventoryVendor>> vendorListForItems = itemloader.FetchVendorDetailsForAllItems();
                    var entriesChunk = new List<InventoryLookupEntry>();
                    long count = 0;
                    foreach (var v in items)
                    {
                        // Items with no vendor rows get a null list and so no vendor costs.
                        IList<InventoryVendor> vendorList = null;
                        if (vendorListForItems.ContainsKey(v.ItemSID))
                        {
                            vendorList = vendorListForItems[v.ItemSID];
                        }
                        var entry = this.CreateEntry(v, vendorList);
                        entriesChunk.Add(entry);
                        count++;
                        if (count % chunkSize == 0)
                        {
                            o.OnNext(entriesChunk);
                            // A new list is started instead of clearing this one, because
                            // ObserveOn queues the emitted list for the dispatcher, and clearing
                            // it would empty it before it is read.
                            entriesChunk = new List<InventoryLookupEntry>();
                        }
                    }
                    o.OnNext(entriesChunk);
                }
                catch (Exception e)
                {
                    o.OnError(e);
                    return () => { };
                }
                o.OnCompleted();
                return () => { };
            });

        }

        /// <summary>
        /// Each placeholder carries only a SID and Desc1. It is present exactly while the merchant
        /// accepts the matching tender.
        /// </summary>
        private void UpdateFakeEntries()
        {
            if (_prefs.Merchant.IsTenderAvailabe(TenderInfoType.GiftCard))
            {
                AddFakeEntry(1000000003L, "Gift Card");
            }
            else
            {
                RemoveFakeEntry(1000000003L);
            }
            if (_prefs.Merchant.IsTenderAvailabe(TenderInfoType.GiftCertificate))
            {
                AddFakeEntry(1000000004L, "Gift Certificate");
            }
            else
            {
                RemoveFakeEntry(1000000004L);
            }
        }

        /// <summary>
        /// Nothing happens when the SID is already present, so repeated preference loads never
        /// create duplicates. The entry is appended to LookupList without re-sorting.
        /// </summary>
        private void AddFakeEntry(long sid, string desc1)
        {
            if (Entries.ContainsKey(sid))
            {
                return;
            }

            var gc = new InventoryLookupEntry
            {
                SID = sid,
                Desc1 = desc1
            };
            this.Entries.Add(gc.SID, gc);
            LookupList.Add(gc);
        }

        /// <summary>
        /// RemoveAll drops every list entry with this SID, not only the first.
        /// </summary>
        private void RemoveFakeEntry(long sid)
        {
            this.Entries.Remove(sid);
            LookupList.RemoveAll(x => x.SID == sid);
        }

        /// <summary>
        /// OrdCost1 to OrdCost5 are optional, and each one gives a vendor cost keyed by its
        /// VendorSID attribute, with the first value winning. QBPrc1 to QBPrc5 fill price levels 0
        /// to 4. Numeric text that long.Parse or double.Parse cannot read throws.
        /// </summary>
        protected override InventoryLookupEntry ResponceElementToEntry(XElement el)
        {
            var ret = new InventoryLookupEntry
            {
                SID = long.Parse(el.ElementString("ItemSID")),
                Desc1 = el.ElementString("Desc1"),
                Desc2 = el.ElementString("Desc2"),
                Dept = el.ElementString("Dept"),
                Attr = el.ElementString("Attr"),
                Size = el.ElementString("Size"),
                ALU = el.ElementString("ALU"),
                DefaultCost = double.Parse(el.ElementString("OrdCost"))
            };
            for (int i = 1; i <= 5; ++i)
            {
                string ordCostName = "OrdCost" + i;
                var ordCost = el.Element(ordCostName);
                if (ordCost != null)
                {
                    long vendSID = long.Parse(ordCost.AttributeString("VendorSID"));
                    double val = double.Parse(el.ElementString(ordCostName));
                    if (!ret.Costs.ContainsKey(vendSID))
                    {
                        ret.Costs.Add(vendSID, val);
                    }
                }
                // Prices are read on every pass, so all five QBPrc values must parse even when the
                // OrdCost element for that index is absent.
                ret.Prices[i - 1] = double.Parse(el.ElementString("QBPrc" + i));
            }
            ret.Qty = double.Parse(el.ElementString("Qty"));
            // This is set after DefaultCost, so Cost starts out equal to DefaultCost.
            ret.SelectedVendorSID = 0L;
            return ret;
        }
    }
}
