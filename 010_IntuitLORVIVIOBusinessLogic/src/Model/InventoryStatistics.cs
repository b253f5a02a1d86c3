			
/*
 * Holds per-item figures in This and Last pairs for quantity, profit, sales, turn, average
 * quantity and average cost. All twelve are non-nullable decimals, so an unset value reads as 0.
 */
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class InventoryStatistics
	{
		public long ItemSID {get;set;}
		public decimal This_Qty_Value {get;set;}
		public decimal Last_Qty_Value {get;set;}
		public decimal This_Profit_Value {get;set;}
		public decimal Last_Profit_Value {get;set;}
		public decimal This_Sales_Value {get;set;}
		public decimal Last_Sales_Value {get;set;}
		public decimal This_Turn_Value {get;set;}
		public decimal Last_Turn_Value {get;set;}
		public decimal This_AvgQty_Value {get;set;}
		public decimal Last_AvgQty_Value {get;set;}
		public decimal This_AvgCost_Value {get;set;}
		public decimal Last_AvgCost_Value {get;set;}
	}
}
