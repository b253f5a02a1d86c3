/*
 * Pairs an SID with a license key string and a nullable level.
 */
using System;
			
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
	public class LicenseUsage
	{
		public long SID {get;set;}
		public string LicenseKey {get;set;}
		public Nullable<int> LicenseLevel {get;set;}
	}
}
