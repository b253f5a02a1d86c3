/*
 * Holds one electronic payment record in which EftSID is the only non-nullable field. It has
 * optional links to a batch, a receipt and a tender position, plus card, amount, status and
 * settlement data.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class EftRecord
	{
		public long EftSID {get;set;}
		public Nullable<long> EftBatchSID {get;set;}
		public Nullable<long> ReceiptSID {get;set;}
		public Nullable<int> TenderPos {get;set;}
		public Nullable<int> Workstation {get;set;}
		public Nullable<byte> EftSettled {get;set;}
		public Nullable<int> EftStatus {get;set;}
		public Nullable<int> EftBatchNum {get;set;}
		public Nullable<int> EftSaleType {get;set;}
		public Nullable<int> EftMethod {get;set;}
		public Nullable<byte> EftCardPresent {get;set;}
		public Nullable<int> EftCrdType {get;set;}
		public string EftCrdName {get;set;}
		/// <summary>
		/// Expiry month and year are two separate nullable ints rather than one date value.
		/// </summary>
		public Nullable<int> EftExpMonth {get;set;}
		public Nullable<int> EftExpYear {get;set;}
		public string EftCardNumber {get;set;}
		public string EftTxnID {get;set;}
		public string EftNumber {get;set;}
		public string EftAuth {get;set;}
		public string EftRef {get;set;}
		public string EftMisc {get;set;}
		public string ReconBatchID {get;set;}
		/// <summary>
		/// Amount, tax amount and balance are independent nullable decimals, and no relation
		/// between them is computed here.
		/// </summary>
		public Nullable<decimal> EftAmount {get;set;}
		public Nullable<decimal> EftTaxAmount {get;set;}
		public Nullable<decimal> EftBalance {get;set;}
		public string EftAVSCVV {get;set;}
		public Nullable<System.DateTime> EftDate {get;set;}
		public Nullable<System.DateTime> EftSettleDate {get;set;}
		public string Signature {get;set;}
	}
}
