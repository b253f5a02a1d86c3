/*
 * Returns inventory item SIDs for one data state, optionally narrowed to a SID list, in the order
 * of a UI column. For "Trend" and "Rating" the order is computed in memory. The statistic chosen
 * by the Statistics preference is read from Inventory left-joined to InventoryStatistics, each
 * item's value is turned into a string by RatingTrendHelper.GetHexString, and the SIDs are sorted
 * by that string. Any other column is mapped to a database column and sorted in SQL, with Desc1 as
 * a tie-breaker. Items with QBItemType 4 get an empty string, so they sort ahead of every item
 * with a non-empty string.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Intuit.LORVIVIO.BusinessLogic;
using Intuit.LORVIVIO.BusinessLogic.Invntory;
using Intuit.LORVIVIO.BusinessLogic.Model.Extended;
using Autofac;
using Intuit.LORVIVIO.Common;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public static class InventoryBusinessLogicExtensions
    {
        private const string allItemSIDsSql = "select ItemSID from Inventory";
        /// <summary>
        /// {0} is the statistic column and {1} the where clause; the left outer join keeps items
        /// that have no statistics row, with their statistic read as null.
        /// </summary>
        private const string ItemRatingSQL = "select inv.ItemSID, invst.{0}, inv.QBItemType from Inventory as inv left outer join InventoryStatistics as invst on inv.ItemSID = invst.ItemSID {1}";
        /// <summary>
        /// {0} is the last-period column, {1} the this-period column and {2} the where clause.
        /// </summary>
        private const string ItemTrendSQL = "select inv.ItemSID, invst.{0}, invst.{1}, inv.QBItemType from Inventory as inv left outer join InventoryStatistics as invst on inv.ItemSID = invst.ItemSID {2}";
        /// <summary>
        /// Appended as a second ORDER BY key so rows that tie on the chosen column still come back
        /// in a fixed order.
        /// </summary>
        private const string SortingSecondaryColumnName = "Desc1";
        /// <summary>
        /// To get all itemSIDs.
        /// </summary>
        public static List<long> GetAllItemSIDs(this IInventoryBusinessLogic customerBizLogic, int DataState, string UIColumnName, string sidsList = "")
        {
            // The DataState filter is always present, so the optional SID filter below can be
            // chained with And().
            var whereClause = new SqlWhereClause();
            whereClause.AddWhereField("DataState", "=", DataState);

            if (!string.IsNullOrEmpty(sidsList))
            {
                // The whole sidsList string is passed as a single element of the IN array, not
                // split here.
                whereClause.And().AddWhereIn("itemsid", new string[] { sidsList });
            }

            try
            {
                string sql;
                List<long> sqlResult;

                // The comparison is case-sensitive, so "trend" falls through to the column-mapping
                // branch.
                if (UIColumnName.Equals("Trend"))
                {
                    sqlResult = SortItemSidsByTrend(whereClause);
                }
                else if (UIColumnName.Equals("Rating"))
                {
                    sqlResult = SortItemSidsByRating(whereClause);
                }
                else
                {
                    // An unmapped column name yields an empty sortField, and the SQL then has no
                    // ORDER BY.
                    var sortField = DBColumnNameMapperExtension.InventoryUIColumnToDBColumn(UIColumnName);
                    if (string.IsNullOrEmpty(sortField))
                    {
                        sql = string.Format("{0}{1}", allItemSIDsSql, whereClause);
                    }
                    else
                    {
                        // For example, a column that maps to Price produces "... order by Price,
                        // Desc1", while one that maps to Desc1 produces just "... order by Desc1".
                        var secondaryCol = sortField != SortingSecondaryColumnName ? string.Format(", {0}", SortingSecondaryColumnName) : string.Empty;
                        sql = string.Format("{0}{1}{2}{3}{4}", allItemSIDsSql, whereClause, " order by ", sortField, secondaryCol);
                    }

                    sqlResult = DbConnectionManager.Instance.DbConnection.Query<long>(sql).ToList();
                }

                return sqlResult;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Get rating for all items.
        /// </summary>
        private static Dictionary<long, string> GetRatingForAllItems(List<InventoryRatingTrend> itemList, string statField, double maxValue)
        {
            string rating;
            int ratingValue;
            decimal? thisValue;
            double FThisValue;

            var dict = new Dictionary<long, string>();

            foreach (InventoryRatingTrend item in itemList)
            {
                // Items of QBItemType 4 get an empty rating and skip the statistic lookup.
                if (item.QBItemType == 4)
                {
                    rating = string.Empty;
                }
                else
                {
                    // statField is the column name chosen by SortItemSidsByRating; any other name
                    // leaves the value null and lands in the sentinel branch.
                    switch (statField)
                    {
                        case "This_Profit_Value":
                            thisValue = item.This_Profit_Value;
                            break;

                        case "This_Sales_Value":
                            thisValue = item.This_Sales_Value;
                            break;

                        case "This_Turn_Value":
                            thisValue = item.This_Turn_Value;
                            break;

                        case "This_Qty_Value":
                            thisValue = item.This_Qty_Value;
                            break;

                        default:
                            thisValue = null;
                            break;
                    }

                    if (thisValue.HasValue)
                    {
                        // The value is rounded down to 2 places and scaled against maxValue by one
                        // million; for example, 50 against a max of 200 gives 0.25, which becomes
                        // 250000. A max of 0 gives 0.
                        FThisValue = RatingTrendHelper.DecimalRoundDown(Convert.ToDouble(thisValue), 2);
                        ratingValue = maxValue == 0 ? 0 : (int)Math.Round((FThisValue / maxValue) * 1000000);
                    }
                    else
                    {
                        // Items with no statistics row receive this fixed value instead of a
                        // ratio.
                        ratingValue = -100000000;
                    }

                    rating = RatingTrendHelper.GetHexString(ratingValue);
                }

                // The result is uppercased before it is stored; Add throws if the join returns the
                // same ItemSID twice.
                dict.Add(item.ItemSID, rating.ToUpper());
            }

            return dict;
        }

        /// <summary>
        /// Sort item sids by rating.
        /// </summary>
        private static List<long> SortItemSidsByRating(SqlWhereClause whereClause)
        {
            var statField = string.Empty;

            var preferences = ComponentContextProvider.Context.Resolve<Preferences>();
            var statPrefs = preferences.Statistics;
            string statInvnCount = statPrefs.StatInvnCount;
            double maxValue = 0;

            // Maps the preference to a statistic column and its stored maximum; an unmatched
            // preference leaves statField empty and maxValue 0.
            switch (statInvnCount)
            {
                case "scSalesProfit":
                    statField = "This_Profit_Value";
                    maxValue = statPrefs.Data.ThisInvnMaxProfit;
                    break;

                case "scSalesTotal":
                    statField = "This_Sales_Value";
                    maxValue = statPrefs.Data.ThisInvnMaxSale;
                    break;

                case "scTurn":
                    statField = "This_Turn_Value";
                    maxValue = statPrefs.Data.ThisInvnMaxTurn;
                    break;

                case "scSalesQty":
                    statField = "This_Qty_Value";
                    maxValue = statPrefs.Data.ThisInvnMaxQty;
                    break;
            }

            // The maximum is rounded down to a whole number before the ratios are computed.
            maxValue = RatingTrendHelper.DecimalRoundDown(maxValue, 0);

            var sql = string.Format(ItemRatingSQL, statField, whereClause);

            var itemList = DbConnectionManager.Instance.DbConnection.Query<InventoryRatingTrend>(sql).ToList();
            var dict = GetRatingForAllItems(itemList, statField, maxValue);
            // Keys are ordered by the rating string with the default string comparer, so the order
            // follows the text produced by GetHexString.
            var sqlResult = dict.OrderBy(i => i.Value).Select(i => i.Key).ToList();

            return sqlResult;
        }

        /// <summary>
        /// Get trend for all itmes.
        /// </summary>
        private static Dictionary<long, string> GetTrendForAllItems(List<InventoryRatingTrend> itemList, string statField1, string statField2)
        {
            int trendValue;
            double last1 = 0, this1 = 0;
            double f_Last, f_This;
            string trend;

            var dict = new Dictionary<long, string>();

            foreach (InventoryRatingTrend item in itemList)
            {
                if (item.QBItemType == 4)
                {
                    trend = string.Empty;
                }
                else
                {
                    switch (statField1)
                    {
                        case "Last_Profit_Value":
                            last1 = Convert.ToDouble(item.Last_Profit_Value);
                            break;

                        case "Last_Sales_Value":
                            last1 = Convert.ToDouble(item.Last_Sales_Value);
                            break;

                        case "Last_Turn_Value":
                            last1 = Convert.ToDouble(item.Last_Turn_Value);
                            break;

                        case "Last_Qty_Value":
                            last1 = Convert.ToDouble(item.Last_Qty_Value);
                            break;

                        default:
                            last1 = 0;
                            break;
                    }

                    switch (statField2)
                    {
                        case "This_Profit_Value":
                            this1 = Convert.ToDouble(item.This_Profit_Value);
                            break;

                        case "This_Sales_Value":
                            this1 = Convert.ToDouble(item.This_Sales_Value);
                            break;

                        case "This_Turn_Value":
                            this1 = Convert.ToDouble(item.This_Turn_Value);
                            break;

                        case "This_Qty_Value":
                            this1 = Convert.ToDouble(item.This_Qty_Value);
                            break;

                        default:
                            this1 = 0;
                            break;
                    }

                    f_Last = RatingTrendHelper.DecimalRoundDown(last1, 2);
                    f_This = RatingTrendHelper.DecimalRoundDown(this1, 2);

                    // The change is measured against this period; for example, last 120 and this
                    // 100 give (20 * 1000) / 100 * 1000 = 200000. A this-period value of 0 gives
                    // 0.
                    if (f_This != 0.0)
                    {
                        trendValue = (int)Math.Round(((f_Last - f_This) * 1000) / Math.Abs(f_This) * 1000);
                    }
                    else
                    {
                        trendValue = 0;
                    }

                    trend = RatingTrendHelper.GetHexString(trendValue);
                }

                dict.Add(item.ItemSID, trend.ToUpper());
            }

            return dict;
        }

        /// <summary>
        /// Sort items by trend.
        /// </summary>
        private static List<long> SortItemSidsByTrend(SqlWhereClause whereClause)
        {
            String statField1 = string.Empty;
            String statField2 = string.Empty;

            var preferences = ComponentContextProvider.Context.Resolve<Preferences>();
            var statPrefs = preferences.Statistics;

            string statInvnCount = statPrefs.StatInvnCount;

            // Picks the matching last-period and this-period columns for the preference; an
            // unmatched preference leaves both names empty.
            switch (statInvnCount)
            {
                case "scSalesProfit":
                    statField1 = "Last_Profit_Value";
                    statField2 = "This_Profit_Value";
                    break;

                case "scSalesTotal":
                    statField1 = "Last_Sales_Value";
                    statField2 = "This_Sales_Value";
                    break;

                case "scTurn":
                    statField1 = "Last_Turn_Value";
                    statField2 = "This_Turn_Value";
                    break;

                case "scSalesQty":
                    statField1 = "Last_Qty_Value";
                    statField2 = "This_Qty_Value";
                    break;
            }

            var sql = string.Format(ItemTrendSQL, statField1, statField2, whereClause);

            var itemList = DbConnectionManager.Instance.DbConnection.Query<InventoryRatingTrend>(sql).ToList();

            var dict = GetTrendForAllItems(itemList, statField1, statField2);

            // Sorts by the uppercased trend string, the same way SortItemSidsByRating sorts
            // ratings.
            var sqlResult = dict.OrderBy(i => i.Value).Select(i => i.Key).ToList();

            return sqlResult;
        }
    }
}
