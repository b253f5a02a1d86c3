/*
 * Holds customer cost and net-price decimals per DateID and CustSID, and every field is
 * non-nullable.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class Customer_Counts
	{
		public System.DateTime DateID {get;set;}
		public long CustSID {get;set;}
		public decimal Rcpt_Nrm_Cost {get;set;}
		public decimal Rcpt_Ret_Cost {get;set;}
		public decimal Rcpt_Net_Price {get;set;}
	}
}
