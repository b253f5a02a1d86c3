/*
 * Reads inventory items, their on-hand history and summary statistics through a PetaPoco Database
 * that callers supply and may later swap with SetDBConnection. History is paged newest first. The
 * first page uses a TOP query and later pages use a ROW_NUMBER window. A running on-hand quantity
 * is rebuilt backwards, starting from the item's current quantity or from the last row of the
 * previous page. A store id of 255 drops the store filter, so results cover every store. Other
 * methods count images, load items with statistics, long descriptions and optional store rows for
 * a comma-separated SID list, and group vendor rows by item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Intuit.LORVIVIO.BusinessLogic.Invntory.ModelRelators;
using Intuit.LORVIVIO.BusinessLogic.Model;
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;
using Intuit.LORVIVIO.Common;
using ZenvoVel.Logging;

namespace Intuit.LORVIVIO.BusinessLogic.Invntory
{
    public class InventoryBusinessLogic : IInventoryBusinessLogic
    {
        /// <summary>
        /// TOP takes the page size as its parameter. This query selects no rownum column, so its
        /// rows come back with rownum 0.
        /// </summary>
        const string HistorySql = "select TOP ? * from InventoryHistory {0} order by DocDate desc";

        /// <summary>
        /// The window is exclusive at the start and inclusive at the end: parameters 25 and 50
        /// return rows 26 through 50 of the newest-first order, each carrying its rownum.
        /// </summary>
        const string HistorySqlPaged =
            "Select q.* from (SELECT *, ROW_NUMBER() OVER (ORDER BY DocDate DESC) AS 'rownum' " +
            "FROM QBPOS.InventoryHistory {0}) q where q.rownum > ? and q.rownum <= ?";

        const string HistoryCountSql = "select COUNT(*) from InventoryHistory {0}";

        const string ItemSql = "select * from Inventory where ItemSID=?";
        const string ItemImageCountSql = "select COUNT(*) from Inventory where DataState=0 and HasImages=1";
        const string ImageCountSql = "select COUNT(*) from InventoryPictures where DataState=0";

        const string allItemSql = @"select * from Inventory {0}";
        const string allItemSIDsSql = @"select ItemSID from Inventory";

        const string fetchVendorsSql = @"select * from InventoryVendor";

        const string storeByItemSidSql = @"select * from InventoryStore {0}";

        /// <summary>
        /// Store id meaning every store. Methods below drop the store condition, or use
        /// company-wide quantities, when they are given it.
        /// </summary>
        const int allStores = 255;

        /// <summary>
        /// Not readonly because SetDBConnection replaces it; every query uses whichever connection
        /// is set at call time.
        /// </summary>
        private Database _db;
        private readonly Logger _logger;

        public InventoryBusinessLogic(Database db)
        {
            _db = db;
            _logger = new Logger(GetType());
        }

        public void SetDBConnection(Database db)
        {
            this._db = db;
        }

        /// <summary>
        /// Counts history rows for one item, optionally only those dated before beforeThisTime, and
        /// only in storeId unless it equals allStores.
        /// </summary>
        public int ItemHistoryCount(long itemSid, long storeId, DateTime? beforeThisTime = null)
        {
            var sqlWhere = new SqlWhereClause();
            sqlWhere.AddWhereField("ItemSID", "=", itemSid);
            if (beforeThisTime.HasValue)
            {
                sqlWhere.And().AddWhereField("DocDate", "<", beforeThisTime);
            }
            if (storeId != allStores)
            {
                sqlWhere.And().AddWhereField("store", "=", storeId);
            }

            // The where clause object is formatted into the {0} slot of the count query.
            return _db.ExecuteScalar<int>(string.Format(HistoryCountSql, sqlWhere));
        }

        /// <summary>
        /// Returns one page of an item's history, with QtyNew filled as a running on-hand figure,
        /// or null when the item does not exist. Pass afterThis as null for the first page. For
        /// each later page pass the last row of the previous page, so the row window and the
        /// running quantity both continue from it.
        /// </summary>
        public IList<InventoryHistory> GetItemHistoryPage(
            long itemSid, 
            long storeId,
            long numItemsInPage, 
            DateTime beforeThisTime, 
            InventoryHistory afterThis = null)
        {
            var item = this.GetItem(itemSid);

            if (item == null)
            {
                return null;
            }

            var sqlWhere = new SqlWhereClause();
            sqlWhere.AddWhereField("DocDate", "<", beforeThisTime);
            sqlWhere.And().AddWhereField("ItemSID", "=", itemSid);
            if (storeId != allStores)
            {
                sqlWhere.And().AddWhereField("store", "=", storeId);
            }

            // The starting quantity is the company on-hand total for allStores, otherwise the
            // matching per-store quantity.
            var curOnH = storeId == allStores ? item.CompanyOHQty : GetStoreQty(item, storeId);
            long rowStart = 0;
            long rowEnd = 0;

            if (afterThis != null)
            {
                // afterThis.rownum is the count of rows already shown, so the next window starts
                // after it: rownum 25 with page size 25 asks for rows 26 to 50.
                rowStart = afterThis.rownum;
                rowEnd = rowStart + numItemsInPage;
                // Undoing the last shown row's change gives the quantity before it, which is the
                // quantity after the next older row: QtyNew 12 with QtyDiff 5 gives 7.
                curOnH = afterThis.QtyNew - afterThis.QtyDiff;
            }
            else
            {
                rowStart = 0;
                rowEnd = rowStart + numItemsInPage;
            }

            // The item type decides below whether running quantities are computed or forced to 0.
            var itemType = (InvnItemType)item.QBItemType.Value;
            return GetInventoryHistory(rowStart, rowEnd, sqlWhere, itemType, curOnH);
        }

        /// <summary>
        /// Runs the TOP query when rowStart is 0 and the paged query otherwise, then walks the rows
        /// newest first to fill QtyNew and HistoryType.
        /// </summary>
        private IList<InventoryHistory> GetInventoryHistory(long rowStart, long rowEnd, SqlWhereClause sqlWhere, InvnItemType itemType, decimal? curOnH)
        {
            IEnumerable<InventoryHistory> itemHistoryQuery = null;
            
            if (rowStart == 0)
            {
                itemHistoryQuery = _db.Query<InventoryHistory>(
                    string.Format(HistorySql, sqlWhere), (rowEnd - rowStart));
            }
            else
            {
                itemHistoryQuery = _db.Query<InventoryHistory>(
                    string.Format(HistorySqlPaged, sqlWhere), rowStart, rowEnd);
            }

            List<InventoryHistory> hist = itemHistoryQuery.ToList();

            // special handling for services and non-stock items - set onhand qty to 0 since Quantity and OnHand fields
            // in database are incorrect/invalid for services and non-stock items
            foreach (var h in hist)
            {
                if (itemType == InvnItemType.Services || itemType == InvnItemType.OtherCharge || itemType == InvnItemType.Discount)
                {
                    h.QtyNew = 0;
                }
                else
                {
                    // Each row shows the quantity after its own change, and that change is then
                    // removed for the next older row. Starting at 10 with QtyDiff -2 then +5, the
                    // rows get 10 and 12, and curOnH ends at 7.
                    h.QtyNew = curOnH;
                    curOnH = curOnH - h.QtyDiff;
                }

                // DocType is shifted up by one before it is mapped to an ExtendedDocType name.
                var doctype = (ExtendedDocType)(h.DocType + 1);
                h.HistoryType = DocTypeHelper.GetDocTypeName(doctype);
            }

            // Rows from the TOP query have rownum 0. Giving the last one the page's row count lets
            // it serve as afterThis: a 25-row first page ends with rownum 25, and the next call
            // starts at row 26.
            if (hist.Any() && hist[hist.Count - 1].rownum == 0)
            {
                hist[hist.Count - 1].rownum = hist.Count;
            }

            return hist;
        }

        /// <summary>
        /// Reads the per-store property named after the id, e.g. store 3 reads QtyStore3. Ids
        /// outside 1 to 20 return -1 without a lookup.
        /// </summary>
        private decimal? GetStoreQty(Inventory item, long storeId)
        {
            if (storeId < 1 || storeId > 20)
            {
                return -1;
            }
            return MiscUtils.GetProperty<decimal?>(item, string.Format("QtyStore{0}", storeId));
        }

        /// <summary>
        /// Builds the totals with one scalar query per figure, using the item-only SQL for
        /// allStores and the store-filtered SQL otherwise.
        /// </summary>
        public ItemHistoryAddendum GetItemHistoryAddendum(long itemSid, long storeId)
        {
            if (storeId == allStores)
            {
                return new ItemHistoryAddendum
                {
                    AdjustmentIn = _db.ExecuteScalar<double>(ItemStatsSql.AdjustmentIn, 0d, itemSid),
                    AdjustmentOut = _db.ExecuteScalar<double>(ItemStatsSql.AdjustmentOut, 0d, itemSid),
                    CostOfGoods = _db.ExecuteScalar<double>(ItemStatsSql.CostOfGoods, 0d, itemSid),
                    NetSales = _db.ExecuteScalar<double>(ItemStatsSql.NetSales, 0d, itemSid, itemSid),
                    Received = _db.ExecuteScalar<double>(ItemStatsSql.Received, 0d, itemSid),
                    SalesReturns = _db.ExecuteScalar<double>(ItemStatsSql.SalesReturn, 0d, itemSid),
                    Sold = _db.ExecuteScalar<double>(ItemStatsSql.Sold, 0d, itemSid),
                    VendorReturns = _db.ExecuteScalar<double>(ItemStatsSql.VendorReturns, 0d, itemSid),
                    TransfersIn = _db.ExecuteScalar<double>(ItemStatsSql.TransferIn, 0d, itemSid),
                    TransfersOut = _db.ExecuteScalar<double>(ItemStatsSql.TransferOut, 0d, itemSid)
                };
            }

            // The same figures restricted to one store. Each query takes the item and then the
            // store; NetSalesInStore takes that pair twice, once for each of its subqueries.
            return new ItemHistoryAddendum
            {
                AdjustmentIn = _db.ExecuteScalar<double>(ItemStatsSql.AdjustmentInStore, 0d, itemSid, storeId),
                AdjustmentOut = _db.ExecuteScalar<double>(ItemStatsSql.AdjustmentOutInStore, 0d, itemSid, storeId),
                CostOfGoods = _db.ExecuteScalar<double>(ItemStatsSql.CostOfGoodsInStore, 0d, itemSid, storeId),
                NetSales = _db.ExecuteScalar<double>(ItemStatsSql.NetSalesInStore, 0d, itemSid, storeId, itemSid, storeId),
                Received = _db.ExecuteScalar<double>(ItemStatsSql.ReceivedInStore, 0d, itemSid, storeId),
                SalesReturns = _db.ExecuteScalar<double>(ItemStatsSql.SalesReturnInStore, 0d, itemSid, storeId),
                Sold = _db.ExecuteScalar<double>(ItemStatsSql.SoldInStore, 0d, itemSid, storeId),
                VendorReturns = _db.ExecuteScalar<double>(ItemStatsSql.VendorReturnsInStore, 0d, itemSid, storeId),
                TransfersIn = _db.ExecuteScalar<double>(ItemStatsSql.TransferInStore, 0d, itemSid, storeId),
                TransfersOut = _db.ExecuteScalar<double>(ItemStatsSql.TransferOutInStore, 0d, itemSid, storeId)
            };
        }
            
        /// <summary>
        /// Returns the first Inventory row with the given ItemSID, or null when none matches.
        /// </summary>
        public Inventory GetItem(long itemSid)
        {
            if (_db == null)
            {
                _logger.Debug("Database connection is NULL in InventoryBusinessLogic.GetItem() ...can't query for itemSid:" + itemSid);
            }

            List<Inventory> item = _db.Query<Inventory>(ItemSql, itemSid).ToList();
            if (!item.Any())
            {
                return null;
            }
            return item.First();
        }

        /// <summary>
        /// Loads items for a comma-separated SID list together with their statistics columns and
        /// their long description as LongDesc. itemSids is first reduced to numeric ids by
        /// ToSafeSidList.
        /// </summary>
        public List<Inventory> GetMultipleItemsWithItemStores(string itemSids, bool isMultiStore)
        {
            string itemQuery = String.Empty;
            if (isMultiStore)
            {
                // The multi-store form also joins InventoryStore and orders by ItemSID, so one
                // item's store rows arrive one after another. Fetch passes each Inventory and
                // InventoryStore row pair to the relator's MapIt to build the result list.
                itemQuery = string.Format("select invoverall.*,invstr.* from (select invDataWithStats.*,invdesc.Desc2 as LongDesc from " +
                                                   " (select inv.*,invStats.Last_AvgCost_Value, invStats.Last_AvgQty_Value,invStats.Last_Profit_Value,invStats.Last_Qty_Value,invStats.Last_Sales_Value, invStats.Last_Turn_Value, invStats.This_AvgCost_Value, invStats.This_AvgQty_Value,invStats.This_Profit_Value,invStats.This_Qty_Value,invStats.This_Sales_Value, invStats.This_Turn_Value " +
                                                   " from Inventory as inv LEFT JOIN InventoryStatistics  as invStats " +
                                                   " ON inv.ItemSID = invStats.ItemSID) as invDataWithStats " +
                                                   " LEFT JOIN InventoryLongDesc as invdesc" +
                                                   " ON invDataWithStats.ItemSID = invdesc.ItemSID) as invoverall  LEFT JOIN InventoryStore as invstr ON invoverall.ItemSID = invstr.ItemSID " +
                                                   " where (invoverall.ItemSID IN( {0} )) order by invoverall.ItemSID", ToSafeSidList(itemSids));
                List<Inventory> itemMultiStore = _db.Fetch<Inventory, InventoryStore, Inventory>(new InventoryAndStoreRelator().MapIt, itemQuery);
                return itemMultiStore;
            }

                // The single-store form returns one Inventory per matching row, with no store rows
                // attached.
                itemQuery = string.Format("select invDataWithStats.*,invdesc.Desc2 as LongDesc from " +
                                                   " (select inv.*,invStats.Last_AvgCost_Value, invStats.Last_AvgQty_Value,invStats.Last_Profit_Value,invStats.Last_Qty_Value,invStats.Last_Sales_Value, invStats.Last_Turn_Value, invStats.This_AvgCost_Value, invStats.This_AvgQty_Value,invStats.This_Profit_Value,invStats.This_Qty_Value,invStats.This_Sales_Value, invStats.This_Turn_Value " +
                                                   " from Inventory as inv LEFT JOIN InventoryStatistics  as invStats " +
                                                   " ON inv.ItemSID = invStats.ItemSID) as invDataWithStats " +
                                                   " LEFT JOIN InventoryLongDesc as invdesc" +
                                                   " ON invDataWithStats.ItemSID = invdesc.ItemSID where (invDataWithStats.ItemSID IN( {0} ))", ToSafeSidList(itemSids));
                List<Inventory> itemStore = _db.Query<Inventory>(itemQuery).ToList();
                return itemStore;
        }

        /// <summary>
        /// Keeps only the parts that parse as integers after trimming spaces and single or double
        /// quotes, written back in invariant form: "'12', 7,abc" becomes "12,7". Null or empty
        /// input is returned unchanged.
        /// </summary>
        private static string ToSafeSidList(string itemSids)
        {
            if (string.IsNullOrEmpty(itemSids))
            {
                return itemSids;
            }

            var safeSids = new List<string>();
            foreach (var part in itemSids.Split(','))
            {
                long sid;
                if (long.TryParse(part.Trim(' ', '\'', '"'), NumberStyles.Integer, CultureInfo.InvariantCulture, out sid))
                {
                    safeSids.Add(sid.ToString(CultureInfo.InvariantCulture));
                }
            }
            return string.Join(",", safeSids);
        }

        /// <summary>
        /// Returns every item whose DataState equals the given value.
        /// </summary>
        public IList<Inventory> GetAllItems(int DataState)
        {
            var sqlWhere = new SqlWhereClause();
            sqlWhere.AddWhereField("DataState", "=", DataState);

            try
            {
                return _db.Query<Inventory>(string.Format(allItemSql, sqlWhere)).ToList();
            }
            catch (System.Exception e)
            {
               throw e;
            }
        }

        /// <summary>
        /// Item statistics SQL. Each query takes the item id first and, in the InStore forms, the
        /// store id next. In and out pairs split the same DocType group by the sign of QtyDiff. The
        /// out queries negate the sum so they report positive amounts: changes of -3 and -2 give 5.
        /// </summary>
        public static class ItemStatsSql
        {
            public const string SalesReturn       = "select SUM(QtyDiff) as SALES_RETURN from InventoryHistory where ItemSID=? and DocType in (0,1) and QtyDiff > 0";
            public const string Sold              = "select  -SUM(QtyDiff) as SOLD from InventoryHistory where ItemSID=? and DocType in (0,1) and QtyDiff < 0";
            /// <summary>
            /// The sum of ExtPrice for DocType 0 minus the sum for DocType 1. IsNull turns a side
            /// with no rows into 0.
            /// </summary>
            public const string NetSales          = "select (IsNull(a.NETSALES1,0) - IsNull(b.NETSALES2,0)) as NETSALES from (select  SUM(ExtPrice) as NETSALES1 from InventoryHistory where ItemSID=? and DocType=0) a ,(select  SUM(ExtPrice) as NETSALES2 from InventoryHistory where ItemSID=? and DocType=1) b";
            /// <summary>
            /// The negated sum of CostDiff over DocType 0 and 1 rows, so cost decreases recorded as
            /// negative CostDiff add up to a positive cost of goods.
            /// </summary>
            public const string CostOfGoods       = "select -SUM(CostDiff) as COGS from InventoryHistory where ItemSID=? and DocType in (0,1)";
            public const string Received          = "select SUM(QtyDiff) as RECEIVED from InventoryHistory where ItemSID=? and DocType in (2,3) and QtyDiff > 0";
            public const string VendorReturns     = "select -SUM(QtyDiff) as VENDOR_RETURN from InventoryHistory where ItemSID=? and DocType in (2,3) and QtyDiff < 0";
            public const string AdjustmentIn      = "select SUM(QtyDiff) as ADJUSTMENT_IN from InventoryHistory where ItemSID=? and DocType=4 and QtyDiff > 0";
            public const string AdjustmentOut     = "select -SUM(QtyDiff) as ADJUSTMENT_OUT from InventoryHistory where ItemSID=? and DocType=4 and QtyDiff < 0";
            public const string TransferIn        = "select SUM(QtyDiff) as TRANSFER_IN from InventoryHistory where ItemSID=? and DocType in (6,7) and QtyDiff > 0";
            public const string TransferOut       = "select -SUM(QtyDiff) as TRANSFER_OUT from InventoryHistory where ItemSID=? and DocType in (6,7) and QtyDiff < 0";

            public const string SalesReturnInStore  = "select SUM(QtyDiff) as SALES_RETURN from InventoryHistory where ItemSID=? and DocType in (0,1) and QtyDiff > 0 and (Store = ?)";
            public const string SoldInStore         = "select  -SUM(QtyDiff) as SOLD from InventoryHistory where ItemSID=? and DocType in (0,1) and QtyDiff < 0 and (Store = ?)";
            public const string NetSalesInStore     = "select (IsNull(a.NS1, 0) - IsNull(b.NS2, 0)) as NETSALES from (select SUM(ExtPrice) as NS1 from InventoryHistory where ItemSID=? and DocType=0 and Store = ?) a,(select SUM(ExtPrice) as NS2 from InventoryHistory where ItemSID=? and DocType=1 and Store = ?) b";
            public const string CostOfGoodsInStore  = "select -SUM(CostDiff) as COGS from InventoryHistory where ItemSID=? and DocType in (0,1) and (Store = ?)";
            public const string ReceivedInStore     = "select SUM(QtyDiff) as RECEIVED from InventoryHistory where ItemSID=? and DocType in (2,3) and QtyDiff > 0 and (Store = ?)";
            public const string VendorReturnsInStore= "select -SUM(QtyDiff) as VENDOR_RETURN from InventoryHistory where ItemSID=? and DocType in (2,3) and QtyDiff < 0 and (Store = ?)";
            public const string AdjustmentInStore   = "select SUM(QtyDiff) as ADJUSTMENT_IN from InventoryHistory where ItemSID=? and DocType=4 and QtyDiff > 0 and (Store = ?)";
            public const string AdjustmentOutInStore= "select -SUM(QtyDiff) as ADJUSTMENT_OUT from InventoryHistory where ItemSID=? and DocType=4 and QtyDiff < 0 and (Store = ?)";
            public const string TransferInStore     = "select SUM(QtyDiff) as TRANSFER_IN from InventoryHistory where ItemSID=? and DocType in (6,7) and QtyDiff > 0 and (Store = ?)";
            public const string TransferOutInStore  = "select -SUM(QtyDiff) as TRANSFER_OUT from InventoryHistory where ItemSID=? and DocType in (6,7) and QtyDiff < 0 and (Store = ?)";
        }

        /// <summary>
        /// Counts items with DataState 0 that are flagged HasImages.
        /// </summary>
        public int ItemImageCount()
        {
            return _db.ExecuteScalar<int>(ItemImageCountSql);
        }

        /// <summary>
        /// Counts picture rows with DataState 0.
        /// </summary>
        public int TotalImageCount()
        {
            return _db.ExecuteScalar<int>(ImageCountSql);
        }

        /// <summary>
        /// Groups every InventoryVendor row by ItemSID, keeping the query's row order within each
        /// list. Items with no vendor rows get no key.
        /// </summary>
        public Dictionary<long, List<InventoryVendor>> FetchVendorDetailsForAllItems()
        {
            try
            {
                List<InventoryVendor> invVendList = _db.Query<InventoryVendor>(fetchVendorsSql).ToList();
                Dictionary<long, List<InventoryVendor>> iDictionary = new Dictionary<long, List<InventoryVendor>>();
                foreach (InventoryVendor invVend in invVendList)
                {
                    if (!iDictionary.ContainsKey(invVend.ItemSID))
                        iDictionary.Add(invVend.ItemSID,new List<InventoryVendor>());
                    iDictionary[invVend.ItemSID].Add(invVend);
                }
                return iDictionary;
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }
    }
}
