/*
 * Holds one EFT batch, where EftBatchSID and EftOpenBatch are non-nullable. The close time, total,
 * settled flag and remaining fields may be null, so a batch can be stored with only an open time.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class EftBatch
	{
		public long EftBatchSID {get;set;}
		public Nullable<int> DataState {get;set;}
		public Nullable<int> Store {get;set;}
		public Nullable<int> EftBatchNum {get;set;}
		public Nullable<int> EftBatchType {get;set;}
		public Nullable<byte> EftSettled {get;set;}
		public Nullable<int> StExchStatus {get;set;}
		public string EftMerchantNum {get;set;}
		public string EftDeviceID {get;set;}
		public Nullable<decimal> EftTotal {get;set;}
		public System.DateTime EftOpenBatch {get;set;}
		public Nullable<System.DateTime> EftCloseBatch {get;set;}
	}
}
