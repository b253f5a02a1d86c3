/*
 * Holds an item's summary totals and derives profit and margin from net sales and cost of goods.
 */
using System;

namespace Intuit.LORVIVIO.BusinessLogic.Invntory
{
    public class ItemHistoryAddendum
    {
        const double Epsilon = 0.001;
        public double NetSales { get; set; }
        public double CostOfGoods { get; set; }
        public double Profit { get { return NetSales - CostOfGoods; } }
        /// <summary>
        /// Percentage margin. Net sales within 0.001 of zero give 0 instead of dividing; sales of
        /// 200 with cost 150 give 25.
        /// </summary>
        public double? ProfitMargin
        {
            get
            {
                return Math.Abs(NetSales) < Epsilon 
                    ? 0 
                    : 100.0 * (1.0 - CostOfGoods / NetSales);
            }
        }

        public double Received { get; set; }
        public double SalesReturns { get; set; }
        public double AdjustmentIn { get; set; }
        public double TransfersIn { get; set; }
        public double Sold { get; set; }
        public double VendorReturns { get; set; }
        public double AdjustmentOut { get; set; }
        public double TransfersOut { get; set; }
    }
}
