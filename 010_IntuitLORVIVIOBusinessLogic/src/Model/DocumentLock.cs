			
/*
 * Pairs a DocSID with the Computer, SessionID and WSNo values stored alongside it.
 */
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class DocumentLock
	{
		public long DocSID {get;set;}
		public string Computer {get;set;}
		public string SessionID {get;set;}
		public int WSNo {get;set;}
	}
}
