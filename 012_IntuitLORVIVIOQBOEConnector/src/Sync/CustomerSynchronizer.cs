/*
 * Supplies the customer-specific hooks of the generic synchronizer. They map names between the
 * local POSCustomer and the remote Customer, and read and write customers in the XML exchanged
 * with the caller. The base class calls these hooks while it parses input and builds its reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Intuit.LORVIVIO.QBOEConnector.Model;
using QboSharp;
using QboSharp.Model;
using SyncSharp;

namespace Intuit.LORVIVIO.QBOEConnector.Sync
{
    public partial class CustomerSynchronizer : Synchronizer<POSCustomer, Customer>
    {
        public CustomerSynchronizer(RestSharpOE rest) : base(rest)
        {
        }

        /// <summary>
        /// Only the two name fields are copied; keys, versions and timestamps are not.
        /// </summary>
        public override Customer Convert(POSCustomer data1)
        {
            return new Customer
            {
                GivenName = data1.FirstName,
                FamilyName = data1.LastName,
            };
        }

        public override POSCustomer ConvertBack(Customer data2)
        {
            return new POSCustomer
            {
                FirstName = data2.GivenName,
                LastName = data2.FamilyName,
            };
        }

        /// <summary>
        /// Reads each child of the posdata element as one customer. Shared fields come through
        /// FromXML, then the names, where a missing name element becomes an empty string. A missing
        /// posdata element gives an empty list.
        /// </summary>
        public override List<POSCustomer> XmlToPOS(XElement xml)
        {
            var customers = xml.Element("posdata");

            if (customers == null)
                return new List<POSCustomer>();

            return customers.Elements().Select(x =>
                {
                    var item = FromXML(x);
                    item.LastName = x.ElementString("LastName");
                    item.FirstName = x.ElementString("FirstName");
                    return item;
                })
                .ToList();

        }

        /// <summary>
        /// Writes only SID and the two names, not the timestamps or the remote id.
        /// </summary>
        public override IEnumerable<XElement> POStoXml(IEnumerable<POSCustomer> syncResults)
        {
            return syncResults.Select(x => new XElement("customer",
                new XElement("SID", x.SID),
                new XElement("FirstName", x.FirstName),
                new XElement("LastName", x.LastName)));
        }
    }
}
