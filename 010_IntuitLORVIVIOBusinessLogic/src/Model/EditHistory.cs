/*
 * Records one edit note by SID, ItemPos and FID, with a clerk, a description and a nullable
 * EditDate.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class EditHistory
	{
		public long SID {get;set;}
		public int ItemPos {get;set;}
		public int FID {get;set;}
		public string Clerk {get;set;}
		public string EditDesc {get;set;}
		public Nullable<System.DateTime> EditDate {get;set;}
	}
}
