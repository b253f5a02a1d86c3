/*
 * Holds an ItemSID alongside a DiscountSID, with a nullable unit index, conflict code, and sold
 * quantity, price and cost.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class DiscountItem
	{
		public long DiscountSID {get;set;}
		public long ItemSID {get;set;}
		public Nullable<int> UOMIndex {get;set;}
		public Nullable<int> ItemConflict {get;set;}
		public Nullable<decimal> SoldQty {get;set;}
		public Nullable<decimal> SoldPrice {get;set;}
		public Nullable<decimal> SoldCost {get;set;}
	}
}
