/*
 * Carries one department record with SID, code, name and comments. It also holds nullable tax and
 * margin values, edit and creation dates, and nullable Mobile sync fields.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class Department
	{
		public long SID {get;set;}
		public string DeptCode {get;set;}
		public string DeptName {get;set;}
		public string Comments {get;set;}
		public Nullable<int> DataState {get;set;}
		public Nullable<int> TaxCode {get;set;}
		public Nullable<int> MarginPercent {get;set;}
		public Nullable<int> StExchStatus {get;set;}
		public Nullable<System.DateTime> LastEdit {get;set;}
		public Nullable<System.DateTime> CreationDate {get;set;}
		/// <summary>
		/// LastUpdateMobile and the three Mobile properties are all nullable and are stored
		/// independently of LastEdit.
		/// </summary>
		public Nullable<System.DateTime> LastUpdateMobile {get;set;}
		public Nullable<long> MobileId {get;set;}
		public Nullable<int> MobileSyncToken {get;set;}
		public Nullable<int> MobileSyncStatus {get;set;}
	}
}
