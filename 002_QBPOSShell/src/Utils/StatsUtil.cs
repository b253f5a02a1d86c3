/*
 * Exposes POS document counts as observables and document details as on-demand queries. Each count
 * observable emits once at subscription, then again whenever a change of its schema type arrives,
 * and each emission runs a synchronous REST count query. The detail properties issue a new query
 * and parse the XML reply on every access, with no caching.
 */
using System;
using System.Reactive.Linq;
using Intuit.LORVIVIO.QBPOSInterop;
using System.Reactive.Subjects;
using Intuit.LORVIVIO.Common;
using System.Xml.Linq;

namespace QBPOSShell.Utils
{
    public class Stats
    {
        private readonly POSService _service;

        public Stats(POSService service)
        {
            _service = service;
            // The observables are built once here, and the query parameter strings must match what
            // the service's "stats/count" command accepts.
            HeldReceiptsCount = CountObservable(SchemaType.HeldReceipt, "heldreceipts");
            HeldVouchersCount = CountObservable(SchemaType.HeldVoucher, "heldvouchers");
            SalesOrdersCount = CountObservable(SchemaType.SalesOrder, "salesorders");
            PurchaseOrdersCount = CountObservable(SchemaType.PurchaseOrder, "purchaseorders");
            ClockedInEmployeeCount = CountObservable(SchemaType.AEPTimeCard, "timecards");
        }

        IObservable<int> CountObservable(SchemaType schemaType, string queryParam)
        {
            // StartWith supplies an initial value so a subscriber gets a count without waiting for
            // a change. Select discards the change itself and re-queries the full count.
            return _service.ChangeSub.Where(x => x.EntityType == schemaType)
                .StartWith(new POSLogChange()).AndOn(_service.WhenDataAvailable)
                .Select(_ => GetCount(queryParam));
        }

        public IObservable<int> HeldReceiptsCount { get; private set; }
        public IObservable<int> HeldVouchersCount { get; private set; }
        public IObservable<int> SalesOrdersCount { get; private set; }
        public IObservable<int> PurchaseOrdersCount { get; private set; }
        public IObservable<int> ClockedInEmployeeCount { get; private set; }

        /// <summary>
        /// XElement.Parse throws if the reply is not well-formed XML.
        /// </summary>
        HeldDocsStats HeldDocsStats(string docName)
        {
            var result = XElement.Parse(_service.RESTQuery("stats/details " + docName));
            return new HeldDocsStats()
            {
                OldestSID = result.ElementLong("OldestSID"),
                OldestDate = result.ElementDate("OldestDate")
            };
        }

        public HeldDocsStats HeldReceiptsStats
        {
            get { return HeldDocsStats("heldreceipts"); }
        }

        public HeldDocsStats HeldVouchersStats
        {
            get { return HeldDocsStats("heldvouchers"); }
        }

        public SalesOrderStats SalesOrderStats
        {
            get
            {
                // This re-queries on every get, so repeated reads within one operation hit the
                // service each time.
                var result = XElement.Parse(_service.RESTQuery("stats/details salesorders"));
                return new SalesOrderStats()
                {
                    SalesOrders = result.ElementInt("SalesOrders"),
                    Layaways = result.ElementInt("Layaways"),
                    WorkOrders = result.ElementInt("WorkOrders")
                };
            }
        }

        int GetCount(string parameter)
        {
            try
            {
                // Any failure, including a non-numeric reply, reports 0, so 0 cannot be told apart
                // from an error.
                return int.Parse(_service.SimpleRESTQueryStrict("stats/count " + parameter));
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }

    public class HeldDocsStats
    {
        public long OldestSID { get; set; }
        public DateTime OldestDate{ get; set; }
    }

    public class SalesOrderStats
    {
        public int SalesOrders { get; set; }
        public int Layaways { get; set; }
        public int WorkOrders { get; set; }
    }
}
