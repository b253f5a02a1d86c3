/*
 * Places an ItemSID at an ItemPos within a KitSID, with a nullable unit index and a decimal Qty.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class InventoryKitItems
	{
		public long KitSID {get;set;}
		public int ItemPos {get;set;}
		public long ItemSID {get;set;}
		public Nullable<int> UOMIndex {get;set;}
		public Nullable<decimal> Qty {get;set;}
	}
}
