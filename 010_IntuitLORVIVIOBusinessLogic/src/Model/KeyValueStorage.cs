/*
 * Stores a string Value under a string EntryKey, with a nullable LastUpdate and the same three
 * Mobile fields as Department.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class KeyValueStorage
	{
		public string EntryKey {get;set;}
		public string Value {get;set;}
		public Nullable<System.DateTime> LastUpdate {get;set;}
		public Nullable<long> MobileId {get;set;}
		public Nullable<int> MobileSyncToken {get;set;}
		public Nullable<int> MobileSyncStatus {get;set;}
	}
}
