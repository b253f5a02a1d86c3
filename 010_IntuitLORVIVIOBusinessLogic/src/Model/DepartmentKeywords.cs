			
/*
 * Has the same five-field keyword shape as the other Keywords classes, tied to an SID.
 */
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class DepartmentKeywords
	{
		public long SID {get;set;}
		public int FID {get;set;}
		public int WordNo {get;set;}
		public int DataState {get;set;}
		public string Keyword {get;set;}
	}
}
