/*
 * Holds one vendor entry per VendorPos for an ItemSID, with a nullable vendor SID, name, UPC, ALU
 * and order cost.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class InventoryVendor
	{
		public long ItemSID {get;set;}
		public int VendorPos {get;set;}
		public Nullable<long> VendSID {get;set;}
		public string VendName {get;set;}
		public Nullable<long> UPC {get;set;}
		public string ALU {get;set;}
		public Nullable<decimal> OrderCost {get;set;}
	}
}
