/*
 * Holds a LogID, AppID and LogDate, all non-nullable, and LogMessage carries the same LogID field.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class LogInfo
	{
		public int LogID {get;set;}
		public int AppID {get;set;}
		public System.DateTime LogDate {get;set;}
	}
}
