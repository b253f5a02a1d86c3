/*
 * Holds, for an integer Type, a design file name, an image name and design text.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class DocumentDesigns
	{
		public int Type {get;set;}
		public string DesignFileName {get;set;}
		public string ImageName {get;set;}
		public string DesignText {get;set;}
	}
}
