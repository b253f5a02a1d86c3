/*
 * Records one audit event as data. EventID, EventDate, type, info and origin are non-nullable, so
 * if unset they read as 0 or DateTime.MinValue, while WSNo and all strings may be null.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class AuditEventLog
	{
		public int EventID {get;set;}
		public System.DateTime EventDate {get;set;}
		public int EventType {get;set;}
		public int EventInfo {get;set;}
		public int EventOrigin {get;set;}
		public string Identity {get;set;}
		public string ComputerName {get;set;}
		public string AppUserName {get;set;}
		public string OSUserName {get;set;}
		public Nullable<int> WSNo {get;set;}
		public string EventMessage {get;set;}
	}
}
