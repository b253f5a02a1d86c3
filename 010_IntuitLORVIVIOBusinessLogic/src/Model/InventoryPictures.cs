/*
 * Tracks a numbered picture per ItemSID, with a nullable state and last update time. It also
 * carries the three nullable Mobile sync fields that Department has.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class InventoryPictures
	{
		public long ItemSID {get;set;}
		public int PictureNum {get;set;}
		public Nullable<int> DataState {get;set;}
		public Nullable<System.DateTime> LastUpdate {get;set;}
		public Nullable<long> MobileId {get;set;}
		public Nullable<int> MobileSyncToken {get;set;}
		public Nullable<int> MobileSyncStatus {get;set;}
	}
}
