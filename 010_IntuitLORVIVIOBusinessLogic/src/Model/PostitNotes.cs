/*
 * Holds one note in which SID and DataState are non-nullable. Priority, text, edit and creation
 * dates, and EmployeeSID may be null.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class PostitNotes
	{
		public long SID {get;set;}
		public int DataState {get;set;}
		public Nullable<int> Priority {get;set;}
		public string MessageText {get;set;}
		public Nullable<System.DateTime> LastEdit {get;set;}
		public Nullable<System.DateTime> CreationDate {get;set;}
		public Nullable<long> EmployeeSID {get;set;}
	}
}
