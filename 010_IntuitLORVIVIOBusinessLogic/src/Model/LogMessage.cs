			
/*
 * Holds one message text and its type under a LogID, the same field that LogInfo holds.
 */
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class LogMessage
	{
		public int MessageID {get;set;}
		public int LogID {get;set;}
		public int LogType {get;set;}
		public string LogText {get;set;}
	}
}
