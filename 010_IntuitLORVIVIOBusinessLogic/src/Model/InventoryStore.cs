/*
 * Holds per-store quantities for one ItemSID: ordered, customer-ordered, held and pending amounts.
 * It adds Rem values for three of these and reorder fields.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class InventoryStore
	{
		public long ItemSID {get;set;}
		public int Store {get;set;}
		public Nullable<decimal> OrderedQty {get;set;}
		public Nullable<decimal> CustOrdQty {get;set;}
		public Nullable<decimal> HeldQty {get;set;}
		public Nullable<decimal> PendingQty {get;set;}
		public Nullable<decimal> CustOrdQtyRem {get;set;}
		public Nullable<decimal> HeldQtyRem {get;set;}
		public Nullable<decimal> PendQtyRem {get;set;}
		public Nullable<decimal> ReorderPoint {get;set;}
		public Nullable<byte> ReorderNotNull {get;set;}
	}
}
