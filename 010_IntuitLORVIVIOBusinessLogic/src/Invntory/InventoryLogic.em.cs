using System;
using System.Collections.Generic;

using Intuit.LORVIVIO.BusinessLogic.Model;
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;

namespace Intuit.LORVIVIO.BusinessLogic.Invntory
{
    /// <summary>
    /// Contract for inventory items, their per-store history, vendors and image counts.
    /// </summary>
    public interface IInventoryBusinessLogic
    {
        /// <summary>
        /// ItemHistoryCount
        /// </summary>
        /// <param name="itemSid"></param>
        /// <param name="storeId"></param>
        /// <param name="beforeThistime"></param>
        /// <returns></returns>
        int ItemHistoryCount(long itemSid, long storeId, DateTime? beforeThistime = null);

        /// <summary>
        /// GetItemHistory
        /// </summary>
        /// <param name="itemSid"></param>
        /// <param name="storeId"></param>
        /// <param name="numItemsInPage"></param>
        /// <param name="beforeThisTime"></param>
        /// <param name="afterThis"></param>
        /// <returns></returns>
        IList<InventoryHistory> GetItemHistoryPage(long itemSid, long storeId, long numItemsInPage, DateTime beforeThisTime, InventoryHistory afterThis = null);

        /// <summary>
        /// This function gets Item History Addendm
        /// </summary>
        /// <returns>Item Addendum with the item sid and store id</returns>
        ItemHistoryAddendum GetItemHistoryAddendum(long itemSid, long storeId);


        /// <summary>
        /// This function gets an item with the Inventory Item SID
        /// </summary>
        /// <returns>Item with the Inventory Item SID</returns>
        Inventory GetItem(long itemSid);

        /// <summary>
        /// This function returns all rows of type Inventory from the table Inventory
        /// </summary>
        /// <returns>List of all the entities of 'Inventory' Class</returns>
        IList<Inventory> GetAllItems(int DataState);
        /// <summary>
        /// Gets all the vendor details for the items
        /// </summary>
        /// <returns>List of all the vendor details for each items</returns>
        Dictionary<long, List<InventoryVendor>> FetchVendorDetailsForAllItems();


        /// <summary>
        /// GetMultipleItemsWithItemStores
        /// </summary>
        /// <param name="itemSids"></param>
        /// <param name="isMultiStore"></param>
        /// <returns></returns>
        List<Inventory> GetMultipleItemsWithItemStores(string itemSids, bool isMultiStore);

        /// <summary>
        /// SetDBConnection
        /// </summary>
        /// <param name="db"></param>
        void SetDBConnection(Database db);

        /// <summary>
        /// ItemImageCount
        /// </summary>
        /// <returns></returns>
        int ItemImageCount();
        /// <summary>
        /// TotalImageCount
        /// </summary>
        /// <returns></returns>
        int TotalImageCount();
    }
}
