/*
 * Supplies POS-side helpers: a base that treats POS entities as equal when their SID matches, and
 * a customer helper that reads customers from XML and writes them back out.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Intuit.LORVIVIO.QBOEConnector.Model;

namespace Intuit.LORVIVIO.QBOEConnector
{
	public class POSHelper<T> where T : POSEntity
	{
		public bool Equals(T x, T y)
		{
			// Both arguments are dereferenced, so a null x or y throws; names are ignored, so
			// equal SIDs mean equal entities.
			return x.SID == y.SID;
		}
		public int GetHashCode(T obj)
		{
			// A null object gets the helper's own hash instead of a SID hash.
			return obj != null ? obj.SID.GetHashCode() : base.GetHashCode();
		}
	}

	public class POSCustomerHelper : POSHelper<POSCustomer>, IPOSHelper<POSCustomer>
	{
		public IEnumerable<POSCustomer> Parse(XElement xml)
		{
			// Every child of the root becomes one customer, whatever its element name; the query
			// is lazy and runs again on each enumeration.
			return from x in xml.Elements()
				   select new POSCustomer
				   {
					   SID = x.ElementLong("SID"),
					   LastName = x.ElementString("LastName"),
					   FirstName = x.ElementString("FirstName"),
				   };
			
		}

		public string Serialize(IEnumerable<POSCustomer> data)
		{
			// Each item becomes a customer element holding SID, FirstName and LastName in that
			// order, under a data root.
			var xml = new XElement("data",
								   from x in data
								   select
									   new XElement("customer", new XElement("SID", x.SID),
													new XElement("FirstName", x.FirstName),
													new XElement("LastName", x.LastName)));
			return xml.ToString();
		}
	}
}
