/*
 * Holds one row of item data in which SeqNum is the only non-nullable field. The rest are item,
 * vendor and department details, codes, quantities and scan values.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class PDT_Download
	{
		public long SeqNum {get;set;}
		public Nullable<long> ItemSID {get;set;}
		public Nullable<int> ItemNO {get;set;}
		public Nullable<int> DataState {get;set;}
		public Nullable<int> QBItemType {get;set;}
		public Nullable<int> SerialFlag {get;set;}
		public Nullable<long> VendSID {get;set;}
		public string VendName {get;set;}
		public Nullable<long> DeptSID {get;set;}
		public string DeptName {get;set;}
		public string Desc1 {get;set;}
		public string Desc2 {get;set;}
		public string Attr {get;set;}
		public string Size {get;set;}
		public Nullable<long> UPC {get;set;}
		public string ALU {get;set;}
		public Nullable<byte> CheckMark {get;set;}
		/// <summary>
		/// Qty is a nullable int while QtyO_H is a nullable decimal, so only QtyO_H can hold
		/// fractional amounts.
		/// </summary>
		public Nullable<int> Qty {get;set;}
		public Nullable<decimal> QtyO_H {get;set;}
		public Nullable<int> Unrecognized {get;set;}
		public string ScannedValue {get;set;}
		public Nullable<System.DateTime> LastEdit {get;set;}
		public Nullable<System.DateTime> CreationDate {get;set;}
	}
}
