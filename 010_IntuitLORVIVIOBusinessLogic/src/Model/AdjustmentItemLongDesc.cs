			
/*
 * Pairs an SID and ItemPos with a Desc2 string, with no logic.
 */
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class AdjustmentItemLongDesc
	{
		public long SID {get;set;}
		public int ItemPos {get;set;}
		public string Desc2 {get;set;}
	}
}
