/*
 * Records a session by SessionSID with a required start, a nullable finish and status, and a
 * CompanyFile string.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class FinancialSession
	{
		public long SessionSID {get;set;}
		public System.DateTime SessionStart {get;set;}
		public Nullable<System.DateTime> SessionFinish {get;set;}
		public Nullable<int> SessionStatus {get;set;}
		public string CompanyFile {get;set;}
	}
}
