/*
 * Turns one item's statistics into small integer buckets, using the statistic chosen by the
 * Statistics preference. The rating is 1 to 7 and the trend is 1 to 6. Both methods return 0 when
 * preferences cannot be resolved or when all twelve last/this statistics are zero.
 */
using System;
using Autofac;
using Intuit.LORVIVIO.BusinessLogic.Model;
using Intuit.LORVIVIO.Common;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class InventoryStatistics
    {
        /// <summary>
        /// Get Rating of item.
        /// </summary>
        public static int GetRating(Inventory item)
        {
            var statPrefs = ComponentContextProvider.Context.Resolve<Preferences>();
            var rating = 0;
            double thisValue = 0;
            double maxValue = 0;

            if (statPrefs == null)
            {
                return rating;
            }

            // Every statistic being zero is treated as having no data, and the method returns 0
            // rather than a bucket.
            if (item.Last_AvgCost_Value == 0 && item.Last_AvgQty_Value == 0 && item.Last_Profit_Value == 0 &&
                item.Last_Qty_Value == 0 && item.Last_Sales_Value == 0 && item.Last_Turn_Value == 0 &&
                item.This_AvgCost_Value == 0 && item.This_AvgQty_Value == 0 && item.This_Profit_Value == 0 &&
                item.This_Qty_Value == 0 && item.This_Sales_Value == 0 && item.This_Turn_Value == 0)
            {
                return rating;
            }

            string statInvnCount = statPrefs.Statistics.StatInvnCount;

            // An unmatched preference leaves thisValue and maxValue at 0, which ends in rating 1.
            switch (statInvnCount)
            {
                case "scSalesProfit":
                    thisValue = item.This_Profit_Value;
                    maxValue = (double)statPrefs.Statistics.Data.ThisInvnMaxProfit;
                    break;

                case "scSalesTotal":
                    thisValue = item.This_Sales_Value;
                    maxValue = (double)statPrefs.Statistics.Data.ThisInvnMaxSale;
                    break;

                case "scSalesQty":
                    thisValue = item.This_Qty_Value;
                    maxValue = (double)statPrefs.Statistics.Data.ThisInvnMaxQty;
                    break;

                case "scTurn":
                    thisValue = item.This_Turn_Value;
                    maxValue = (double)statPrefs.Statistics.Data.ThisInvnMaxTurn;
                    break;
            }

            if (maxValue > 0)
            {
                if (thisValue > 0)
                {
                    // The value's share of the maximum is mapped onto 3..7; for example, 50 of 200
                    // gives round(1) + 3 = 4, and a value above the maximum is capped at 7.
                    rating = (int)Math.Round((thisValue / maxValue) * 4) + 3;

                    if (rating < 3)
                    {
                        rating = 3;
                    }

                    if (rating > 7)
                    {
                        rating = 7;
                    }
                }
                else
                {
                    // A zero or negative value gets 2 when a positive maximum exists.
                    rating = 2;
                }
            }
            else
            {
                // A maximum that is zero or negative gives 1 regardless of the item's value.
                rating = 1;
            }

            return rating;
        }

        /// <summary>
        /// Get Trend of item.
        /// </summary>
        public static int GetTrend(Inventory item)
        {
            var statPrefs = ComponentContextProvider.Context.Resolve<Preferences>();
            var trend = 0;
            double thisValue = 0, lastValue = 0;
            double maxValue = 0;

            if (statPrefs == null)
            {
                return trend;
            }

            if (item.Last_AvgCost_Value == 0 && item.Last_AvgQty_Value == 0 && item.Last_Profit_Value == 0 &&
                item.Last_Qty_Value == 0 && item.Last_Sales_Value == 0 && item.Last_Turn_Value == 0 &&
                item.This_AvgCost_Value == 0 && item.This_AvgQty_Value == 0 && item.This_Profit_Value == 0 &&
                item.This_Qty_Value == 0 && item.This_Sales_Value == 0 && item.This_Turn_Value == 0)
            {
                return trend;
            }

            string statInvnCount = statPrefs.Statistics.StatInvnCount;

            switch (statInvnCount)
            {
                case "scSalesProfit":
                    thisValue = item.This_Profit_Value;
                    lastValue = item.Last_Profit_Value;
                    maxValue = statPrefs.Statistics.Data.ThisInvnMaxProfit;
                    break;

                case "scSalesTotal":
                    thisValue = item.This_Sales_Value;
                    lastValue = item.Last_Sales_Value;
                    maxValue = statPrefs.Statistics.Data.ThisInvnMaxSale;
                    break;

                case "scSalesQty":
                    thisValue = item.This_Qty_Value;
                    lastValue = item.Last_Qty_Value;
                    maxValue = statPrefs.Statistics.Data.ThisInvnMaxQty;
                    break;

                case "scTurn":
                    thisValue = item.This_Turn_Value;
                    lastValue = item.Last_Turn_Value;
                    maxValue = statPrefs.Statistics.Data.ThisInvnMaxTurn;
                    break;
            }

            // With no last-period value there is no base for a relative change, so the neutral
            // bucket 3 is returned.
            if (lastValue == 0)
            {
                trend = 3;

                return trend;
            }

            // Relative change from last period; for example, last 100 and this 130 give 0.30,
            // which falls into bucket 5. Growth of 0.51 or more gives 6 and a drop beyond -0.51
            // gives 1.
            thisValue = (thisValue - lastValue) / Math.Abs(lastValue);
            if (thisValue >= 0.51)
            {
                trend = 6;
            }
            else if (thisValue >= 0.11)
            {
                trend = 5;
            }
            else if (thisValue >= 0.00)
            {
                trend = 4;
            }
            else if (thisValue >= -0.11)
            {
                trend = 3;
            }
            else if (thisValue >= -0.51)
            {
                trend = 2;
            }
            else
            {
                trend = 1;
            }

            return trend;
        }
    }
}
