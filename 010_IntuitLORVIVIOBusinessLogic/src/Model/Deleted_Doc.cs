/*
 * Holds a DocSID with a nullable DocType, as data only with no logic.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class Deleted_Doc
	{
		public long DocSID {get;set;}
		public Nullable<int> DocType {get;set;}
	}
}
