/*
 * Holds a MasterSID and a DetailSID together with an integer link type, an entity kind for each
 * side, and a DocDate.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class EntityLink
	{
		public long MasterSID {get;set;}
		public long DetailSID {get;set;}
		public int LinkType {get;set;}
		public int MasterEntity {get;set;}
		public int DetailEntity {get;set;}
		public System.DateTime DocDate {get;set;}
	}
}
