/*
 * Holds one adjustment line as data only. SID, ItemPos and ItemSID are non-nullable, while units,
 * quantities and costs may be null.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class AdjustmentItem
	{
		public long SID {get;set;}
		public int ItemPos {get;set;}
		public long ItemSID {get;set;}
		public string SerialNum {get;set;}
		public string UnitOfMeasure {get;set;}
		public Nullable<decimal> NUnits {get;set;}
		public Nullable<decimal> OldQty {get;set;}
		public Nullable<decimal> AdjQty {get;set;}
		public Nullable<decimal> OldCost {get;set;}
		public Nullable<decimal> AdjCost {get;set;}
	}
}
