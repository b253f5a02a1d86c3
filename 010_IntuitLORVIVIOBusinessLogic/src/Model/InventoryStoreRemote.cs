/*
 * Has the first six properties of InventoryStore in the same order, without the Rem quantities or
 * reorder fields.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class InventoryStoreRemote
	{
		public long ItemSID {get;set;}
		public int Store {get;set;}
		public Nullable<decimal> OrderedQty {get;set;}
		public Nullable<decimal> CustOrdQty {get;set;}
		public Nullable<decimal> HeldQty {get;set;}
		public Nullable<decimal> PendingQty {get;set;}
	}
}
