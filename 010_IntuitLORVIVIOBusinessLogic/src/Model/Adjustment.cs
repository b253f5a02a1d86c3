/*
 * Holds one adjustment memo header as a plain property bag with no logic. SID is its only
 * non-nullable value field, so readers must allow null on every other number, decimal and date.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class Adjustment
	{
		public long SID {get;set;}
		public Nullable<int> MemoNum {get;set;}
		public Nullable<int> DataState {get;set;}
		public Nullable<int> MemoType {get;set;}
		public Nullable<int> MemoStatus {get;set;}
		public Nullable<long> DocRefSID {get;set;}
		public Nullable<long> VchrRefSID {get;set;}
		public Nullable<int> MemoSource {get;set;}
		public Nullable<int> Workstation {get;set;}
		public Nullable<int> Store {get;set;}
		public string Comments {get;set;}
		public string Clerk {get;set;}
		public string MemoReason {get;set;}
		public Nullable<int> QBFSStatus {get;set;}
		/// <summary>
		/// Transmitted and InvnUpdated are nullable bytes rather than bools, so they can hold any
		/// value from 0 to 255, or null.
		/// </summary>
		public Nullable<byte> Transmitted {get;set;}
		public Nullable<byte> InvnUpdated {get;set;}
		public Nullable<int> ItemsCount {get;set;}
		public Nullable<decimal> OldQty {get;set;}
		public Nullable<decimal> AdjQty {get;set;}
		public Nullable<decimal> OldCost {get;set;}
		public Nullable<decimal> AdjCost {get;set;}
		public Nullable<int> StExchStatus {get;set;}
		/// <summary>
		/// Date and time sit in two separate DateTime values, and nothing here combines them.
		/// </summary>
		public Nullable<System.DateTime> MemoDate {get;set;}
		public Nullable<System.DateTime> MemoTime {get;set;}
		public Nullable<System.DateTime> LastEdit {get;set;}
		public Nullable<System.DateTime> CreationDate {get;set;}
	}
}
