/*
 * Holds physical inventory data per ItemSID and integer PIType. It has a nullable status and
 * store, counted and last quantities, an on-hand quantity, price, cost and a change byte.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class PhysicalInventory
	{
		public long ItemSID {get;set;}
		public int PIType {get;set;}
		public Nullable<int> PIStatus {get;set;}
		public Nullable<int> Store {get;set;}
		public Nullable<decimal> Qty {get;set;}
		public Nullable<decimal> PILastQty {get;set;}
		public Nullable<decimal> QtyO_H {get;set;}
		public Nullable<decimal> OrigPrc {get;set;}
		public Nullable<decimal> InvnCost {get;set;}
		public Nullable<byte> InvnItemQtyChg {get;set;}
	}
}
