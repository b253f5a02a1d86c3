/*
 * Stores an InfoValue string per InfoID, with a nullable Created date.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class EFTKeys
	{
		public int InfoID {get;set;}
		public Nullable<System.DateTime> Created {get;set;}
		public string InfoValue {get;set;}
	}
}
