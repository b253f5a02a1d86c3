/*
 * Describes one customer reward entry by RewardSID, CustSID and RewardPos. It carries a nullable
 * amount, percent and threshold, plus six nullable dates.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class CustomerReward
	{
		public long RewardSID {get;set;}
		public long CustSID {get;set;}
		public int RewardPos {get;set;}
		public Nullable<long> ReceiptRefSID {get;set;}
		public Nullable<int> Reason {get;set;}
		public string Clerk {get;set;}
		public Nullable<decimal> Amount {get;set;}
		/// <summary>
		/// Amount and Percent are separate nullable decimals, and nothing here requires either one
		/// to be set.
		/// </summary>
		public Nullable<decimal> Percent {get;set;}
		public Nullable<decimal> Treshold {get;set;}
		public Nullable<System.DateTime> TrackStart {get;set;}
		public Nullable<System.DateTime> TrackStop {get;set;}
		public Nullable<System.DateTime> MatureDate {get;set;}
		public Nullable<System.DateTime> EarnDate {get;set;}
		public Nullable<System.DateTime> ExpireDate {get;set;}
		public Nullable<System.DateTime> RedeemDate {get;set;}
	}
}
