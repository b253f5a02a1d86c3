/*
 * Holds one row of non-nullable decimal totals per DateID and ItemSID, split into Rcpt, Vchr, Adj
 * and Slip groups. Rcpt and Vchr keep Nrm and Ret values apart, while Adj and Slip store one Net
 * figure each.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class Inventory_Counts
	{
		public System.DateTime DateID {get;set;}
		public long ItemSID {get;set;}
		public decimal Rcpt_Net_Price {get;set;}
		public decimal Rcpt_Nrm_Qty {get;set;}
		public decimal Rcpt_Ret_Qty {get;set;}
		public decimal Rcpt_Nrm_Cost {get;set;}
		public decimal Rcpt_Ret_Cost {get;set;}
		public decimal Vchr_Nrm_Qty {get;set;}
		public decimal Vchr_Ret_Qty {get;set;}
		public decimal Vchr_Nrm_Cost {get;set;}
		public decimal Vchr_Ret_Cost {get;set;}
		public decimal Adj_Net_Qty {get;set;}
		public decimal Adj_Net_Cost {get;set;}
		public decimal Slip_Net_Qty {get;set;}
		public decimal Slip_Net_Cost {get;set;}
	}
}
