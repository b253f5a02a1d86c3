/*
 * Per-item profit, quantity, sales and turn figures in parallel This_ and Last_ sets; every figure
 * is a nullable decimal, so an absent value stays null rather than reading as zero.
 */
namespace Intuit.LORVIVIO.BusinessLogic.Model.Extended
{
    public class InventoryRatingTrend
    {
        public long ItemSID { get; set; }
        public int? QBItemType { get; set; }        
        public decimal? This_Profit_Value { get; set; }
        public decimal? This_Qty_Value { get; set; }
        public decimal? This_Sales_Value { get; set; }
        public decimal? This_Turn_Value { get; set; }
        public decimal? Last_Profit_Value { get; set; }
        public decimal? Last_Sales_Value { get; set; }
        public decimal? Last_Qty_Value { get; set; }
        public decimal? Last_Turn_Value { get; set; }
    }
}
