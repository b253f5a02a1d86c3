/*
 * Carries one discount definition as data. DiscountSID is its only non-nullable field, and the
 * rest hold text, integer codes, a byte flag, decimal sold totals and five dates.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class Discount
	{
		public long DiscountSID {get;set;}
		public Nullable<int> DataState {get;set;}
		public string Comments {get;set;}
		public string Clerk {get;set;}
		public string LastClerk {get;set;}
		public string Reason {get;set;}
		/// <summary>
		/// PriceLevels is a single string rather than a list, and its format is left to the code
		/// that fills it.
		/// </summary>
		public string PriceLevels {get;set;}
		public string CouponCode {get;set;}
		public Nullable<int> DiscountKind {get;set;}
		public Nullable<int> Status {get;set;}
		public Nullable<int> StExchStatus {get;set;}
		/// <summary>
		/// XValue is an int while YValue is a decimal, so only YValue can carry fractions.
		/// </summary>
		public Nullable<int> XValue {get;set;}
		public Nullable<int> DiscountType {get;set;}
		public Nullable<int> SoldMargin {get;set;}
		public Nullable<int> SoldMarkup {get;set;}
		public Nullable<int> ItemConflict {get;set;}
		public Nullable<byte> ApplyOver {get;set;}
		public Nullable<decimal> YValue {get;set;}
		public Nullable<decimal> SoldQty {get;set;}
		public Nullable<decimal> SoldPrice {get;set;}
		public Nullable<decimal> SoldCost {get;set;}
		public Nullable<decimal> SoldProfit {get;set;}
		public Nullable<System.DateTime> StartDate {get;set;}
		public Nullable<System.DateTime> StopDate {get;set;}
		public Nullable<System.DateTime> DiscountDate {get;set;}
		public Nullable<System.DateTime> CreationDate {get;set;}
		public Nullable<System.DateTime> LastEdit {get;set;}
	}
}
