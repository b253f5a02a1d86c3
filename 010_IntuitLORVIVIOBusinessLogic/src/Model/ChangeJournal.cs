/*
 * Notes one change to a document by TableName, DocSID, ChangeType, date, Computer and SessionID,
 * holding data only.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class ChangeJournal
	{
		public int ID {get;set;}
		public string TableName {get;set;}
		public long DocSID {get;set;}
		public int ChangeType {get;set;}
		public System.DateTime ChangeDate {get;set;}
		public string Computer {get;set;}
		public string SessionID {get;set;}
	}
}
