/*
 * Records one navigation entry in which SID and CreationDate are required. Area, computer name, an
 * optional DocSID, a LeftBehind byte, Caption and Extras describe it.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class NavigationTrace
	{
		public long SID {get;set;}
		public Nullable<int> DataState {get;set;}
		public System.DateTime CreationDate {get;set;}
		public string Area {get;set;}
		public string ComputerName {get;set;}
		public Nullable<long> DocSID {get;set;}
		public Nullable<byte> LeftBehind {get;set;}
		public string Caption {get;set;}
		public string Extras {get;set;}
	}
}
