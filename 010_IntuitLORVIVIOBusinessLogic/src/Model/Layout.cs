			
/*
 * Holds a Layout1 string with its Area name and integer WS.
 */
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class Layout
	{
		public string Area {get;set;}
		public int WS {get;set;}
		public string Layout1 {get;set;}
	}
}
