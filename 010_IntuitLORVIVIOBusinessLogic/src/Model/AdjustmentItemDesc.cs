/*
 * Adds descriptive fields in the same SID, ItemPos and ItemSID shape as AdjustmentItem. UPC is a
 * nullable long, so leading zeros cannot be kept, while ALU, ATTR and SIZE are free strings.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class AdjustmentItemDesc
	{
		public long SID {get;set;}
		public int ItemPos {get;set;}
		public long ItemSID {get;set;}
		public Nullable<int> ItemNo {get;set;}
		public Nullable<int> QBItemType {get;set;}
		public Nullable<int> SerialType {get;set;}
		public Nullable<long> DeptSID {get;set;}
		public Nullable<long> VendSID {get;set;}
		public Nullable<long> UPC {get;set;}
		public string ALU {get;set;}
		public string ATTR {get;set;}
		public string SIZE {get;set;}
		public string Desc1 {get;set;}
		public string Desc2 {get;set;}
	}
}
