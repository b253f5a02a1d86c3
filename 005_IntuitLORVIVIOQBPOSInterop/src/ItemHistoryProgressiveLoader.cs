/*
 * Pages item history into a shared observable list: each FetchNextPage call asks the inventory
 * business logic for up to Pagesize records of the item in LastHistoryItem. It appends them and
 * moves LastHistoryItem to the last appended entry, so the next call continues from there. Callers
 * must set LastHistoryItem before fetching, and may set FetchHistoryBeforeThisTime and
 * TotalHistoryRecordsForItem.
 */
using System.Collections.Generic;
using Intuit.LORVIVIO.BusinessLogic.Invntory;
using Intuit.LORVIVIO.BusinessLogic.Model;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class ItemHistoryProgressiveLoader : ProgressiveLoader<InventoryHistory>
    {
        #region Properties

        public ObservableList<InventoryHistory> ItemHistoryList { get; set; }

        public InventoryHistory LastHistoryItem { get; set; }

        /// <summary>
        /// -1 means the total is unknown, so fetching goes on until a page comes back empty or
        /// belongs to another item.
        /// </summary>
        public long TotalHistoryRecordsForItem { get; set; }

        public int StoreId { get; set; }

        public int Pagesize { get; set; }

        public System.DateTime FetchHistoryBeforeThisTime { get; set; }

        #endregion Properties

        #region Members

        private readonly IInventoryBusinessLogic _inventoryBizLogic;

        #endregion Members

        #region Constructor

        public ItemHistoryProgressiveLoader(ObservableList<InventoryHistory> itemHistoryList, IInventoryBusinessLogic bizLogicProvider)
            : base(itemHistoryList)
        {
            ItemHistoryList = itemHistoryList;
            _inventoryBizLogic = bizLogicProvider;
            Pagesize = 100;
            StoreId = 255;

            // Initialize Item History Count 
            TotalHistoryRecordsForItem = -1;
        }

        #endregion Constructor

        #region Methods

        public override bool FetchNextPage()
        {
            if (_inventoryBizLogic == null)
            {
                return false;
            }

            // With a known total of 250, fetching stops once the list holds 250 or more records;
            // with 200 it fetches again.
            if (TotalHistoryRecordsForItem == -1 || 
                ItemHistoryList.Count < TotalHistoryRecordsForItem)
            {
                var newItemHistoryList = _inventoryBizLogic.GetItemHistoryPage(
                    LastHistoryItem.ItemSID, StoreId, Pagesize, FetchHistoryBeforeThisTime, LastHistoryItem);
                // If the first record is for a different ItemSID, paging ends without appending
                // anything.
                if ((newItemHistoryList.Count == 0) || (newItemHistoryList[0].ItemSID != LastHistoryItem.ItemSID))
                {
                    return false;
                }
                ItemHistoryList.AddRange(newItemHistoryList);
                LastHistoryItem = ItemHistoryList[ItemHistoryList.Count - 1];
                return true;
            }

            return false;
        }

        #endregion Methods
    }
}
