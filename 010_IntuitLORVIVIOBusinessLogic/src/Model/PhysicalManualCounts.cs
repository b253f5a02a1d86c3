/*
 * Holds one manual count entry by an int SeqNum and an ItemSID, with a unit of measure, NUnits and
 * Qty that may all be null.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class PhysicalManualCounts
	{
		public int SeqNum {get;set;}
		public long ItemSID {get;set;}
		public Nullable<int> DataState {get;set;}
		public string UnitOfMeasure {get;set;}
		public Nullable<decimal> NUnits {get;set;}
		public Nullable<decimal> Qty {get;set;}
	}
}
