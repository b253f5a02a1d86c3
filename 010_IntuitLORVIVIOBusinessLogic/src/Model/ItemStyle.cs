			
/*
 * Pairs a DeptSID with a Desc1 and an ItemScale string.
 */
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class ItemStyle
	{
		public long DeptSID {get;set;}
		public string Desc1 {get;set;}
		public string ItemScale {get;set;}
	}
}
