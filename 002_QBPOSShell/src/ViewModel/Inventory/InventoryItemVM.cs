using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Autofac;
using Intuit.LORVIVIO.BusinessLogic;
using Intuit.LORVIVIO.BusinessLogic.Model;
using Intuit.LORVIVIO.QBPOSInterop;
using Preferences = Intuit.LORVIVIO.QBPOSInterop.Preferences;

namespace QBPOSShell.ViewModel.Inventory
{
    /// <summary>
    /// The item list's detail entry: the current item's fields and, while the details show, its history
    /// (the first page the inventory logic gives, for all stores, as the history loader pages it).
    /// </summary>
    public class InventoryItemVM : ServiceData
    {
        private readonly IComponentContext _context;
        private long _historySid;

        public InventoryItemVM(object parent, ServiceSchema schema, POSService service, Preferences preferences, IComponentContext context)
            : base(null, schema, service)
        {
            _context = context;
            ItemHistory = new ObservableList<InventoryHistory>(new List<InventoryHistory>());
        }

        public object AddonPanels { get; set; }

        public ObservableList<InventoryHistory> ItemHistory { get; private set; }

        public InvnItemType InvnItemType { get { return QBItemType2InvnItemType(GetFieldValue("QBItemType") as string); } }

        /// <summary>The engine's item type ("Non-Inventory", "Special Order", … or its code 0-5) as an InvnItemType.</summary>
        public static InvnItemType QBItemType2InvnItemType(string qbItemType)
        {
            InvnItemType type;
            return Enum.TryParse((qbItemType ?? "").Replace("-", "").Replace(" ", ""), true, out type) && Enum.IsDefined(typeof(InvnItemType), type)
                ? type : InvnItemType.Unknown;
        }

        public void DetailsVisibilityChanged(bool visible)
        {
            if (visible) PingReports(Id ?? 0);
        }

        public void RefreshReports()
        {
            _historySid = 0;
            PingReports(Id ?? 0);
        }

        /// <summary>Reads the history of the item <paramref name="sid"/> unless it is the one shown; 0 or less clears it.</summary>
        public void PingReports(long sid)
        {
            if (sid == _historySid) return;
            _historySid = sid;
            ItemHistory.Clear();
            if (sid > 0)
                ItemHistory.AddRange(_context.Resolve<BusinessLogicProvider>().InventoryLogic.GetItemHistoryPage(sid, 255, 100, DateTime.Now));
            ItemHistory.RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
