			
/*
 * Holds three long text fields for one ItemSID, as data only.
 */
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class InventoryLongDesc
	{
		public long ItemSID {get;set;}
		public string Desc2 {get;set;}
		public string DescWeb {get;set;}
		public string KeywordWeb {get;set;}
	}
}
