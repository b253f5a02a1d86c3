			
/*
 * Holds per-customer sales and profit figures in This, Last and Total columns. All six are
 * non-nullable decimals that default to 0.
 */
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class CustomerStatistics
	{
		public long CustSID {get;set;}
		public decimal This_Profit_Value {get;set;}
		public decimal This_Sales_Value {get;set;}
		public decimal Last_Profit_Value {get;set;}
		public decimal Last_Sales_Value {get;set;}
		public decimal Total_Profit_Value {get;set;}
		public decimal Total_Sales_Value {get;set;}
	}
}
