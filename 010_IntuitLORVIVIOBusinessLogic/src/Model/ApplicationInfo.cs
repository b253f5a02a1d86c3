			
/*
 * Maps an integer InfoID to a string InfoValue, with no logic or validation.
 */
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class ApplicationInfo
	{
		public int InfoID {get;set;}
		public string InfoValue {get;set;}
	}
}
