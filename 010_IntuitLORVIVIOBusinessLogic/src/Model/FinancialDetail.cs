/*
 * Pairs a POS_SID and POS_DocType with a string FS_ID and an FS document type and name under a
 * SessionSID. It also holds a sync direction, a consolidation byte and LastEdit.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class FinancialDetail
	{
		public long SessionSID {get;set;}
		public long POS_SID {get;set;}
		public string FS_ID {get;set;}
		public int POS_DocType {get;set;}
		public string FS_DocType {get;set;}
		public string FS_DocName {get;set;}
		public int SyncDirection {get;set;}
		public byte IsConsolidated {get;set;}
		public System.DateTime LastEdit {get;set;}
	}
}
