/*
 * Stores navigation traces through a POSService. Saves and deletes are sent as text commands, and
 * loads read rows through a schema that is fetched on the first load and reused after that.
 * SaveTrace sends only RefSID, Area, Caption and, when present, Extras; ID, When, ItemsCount and
 * Total are not sent. Both writes then send an InProgressChanged message through Messenger.
 * LoadTraces maps each row to a NavigationTrace, reads item count and total from the Extras XML
 * for sales and order areas, and sorts the result.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel.Shared
{
    public class NavigationTrace
    {
        public long ID { get; set; }
        public DateTime When { get; set; }
        public string Area { get; set; }
        public long RefSID { get; set; }
        public string Caption { get; set; }
        public string Extras { get; set; }
        public int ItemsCount { get; set; }
        public double Total { get; set; }
    }
    
    public class NavigationTracePOSStorage : INavigationTraceStorage
    {
        #region private fields
        private readonly POSService _service;
        private readonly Lazy<ServiceSchema> _schema;
        #endregion private fields

        #region constructors
        public NavigationTracePOSStorage(POSService service)
        {
            _service = service;
            // The schema is not built until LoadTraces first reads _schema.Value, so the
            // constructor makes no service call.
            _schema = new Lazy<ServiceSchema>(() => SchemaHelper.GetNavigationTraceSchema(_service));
        }
        #endregion constructors
            
        #region INavigationTraceStorage interface implementation
        public void SaveTrace(NavigationTrace trace)
        {
            var query = new XElement("NavigationTrace");
            query.Add(new XElement("DocRefSID", trace.RefSID));
            query.Add(new XElement("NavigationArea", trace.Area));
            query.Add(new XElement("Caption", trace.Caption));
            if (!string.IsNullOrEmpty(trace.Extras))
                query.Add(new XElement("Extras", trace.Extras));
            // The XElement's ToString gives its XML text after the verb and path, e.g. post
            // navigationtrace/current <NavigationTrace>...</NavigationTrace>.
            _service.SimpleRESTQuery(string.Format("post navigationtrace/current {0}", query));
            Messenger.SendMessage(new InProgressChanged());
        }

        public void DeleteTrace(long traceID)
        {
            _service.SimpleRESTQuery(string.Format("delete navigationtrace/{0}", traceID));
            Messenger.SendMessage(new InProgressChanged());
        }

        public IEnumerable<NavigationTrace> LoadTraces()
        {
            IEnumerable<TempServiceData> dataList;
            try
            {
                // Any failure here gives an empty result instead of an exception, including a
                // failure while building the schema on first access.
                dataList = _service.ReadDataList(_schema.Value);
            }
            catch (Exception)
            {
                dataList = Enumerable.Empty<TempServiceData>();
            }

            // Sorts by Area string ascending, then newest When first within each area; e.g.
            // Customer traces come before PO traces, and a 10:05 trace comes before a 09:00 one in
            // the same area. The query is deferred, so rows are mapped each time the result is
            // enumerated.
            return from y in dataList.Select(NewNavTrace) orderby y.Area, y.When descending select y;
        }
        #endregion INavigationTraceStorage interface implementation

        #region private implementation
        /// <summary>
        /// The casts expect DocSID as a long, NavigationArea and Caption as strings, and
        /// CreationDate as a DateTime; a field of another type makes the cast throw while the
        /// caller enumerates.
        /// </summary>
        static NavigationTrace NewNavTrace(TempServiceData sd)
        {
            var trace = new NavigationTrace
            {
                ID = (long)sd.GetFieldValue("DocSID"),
                Area = (string)sd.GetFieldValue("NavigationArea"),
                Caption = (string)sd.GetFieldValue("Caption"),
                When = (DateTime)sd.GetFieldValue("CreationDate"),
            };
            // RefSID is set to 0 when the DocRefSID field is null.
            var docRefSID = sd.GetFieldValue("DocRefSID");
            if (docRefSID != null)
                trace.RefSID = (long)docRefSID;
            else
                trace.RefSID = 0;
            var extras = sd.GetFieldValue("Extras");
            if (extras != null)
            {
                trace.Extras = (string) extras;
                // Only these six areas get a count and total; other areas keep their Extras text,
                // but ItemsCount and Total stay 0.
                if (trace.Area == TraceAreas.Receipt || trace.Area == TraceAreas.Voucher ||
                    trace.Area == TraceAreas.SalesOrder || trace.Area == TraceAreas.Layaway || 
                    trace.Area == TraceAreas.WorkOrder || trace.Area == TraceAreas.PurchaseOrder)
                {
                    try
                    {
                        // Extras is read as XML with itemscount and total children. If parsing or
                        // reading fails, the fields keep what was set before the failure, e.g.
                        // ItemsCount is set but Total stays 0 when only total is unreadable.
                        var extrasElem = XElement.Parse(trace.Extras);
                        trace.ItemsCount = extrasElem.ElementInt("itemscount");
                        trace.Total = extrasElem.ElementDouble("total");
                    }
                    catch(Exception)
                    {}
                }
            }
            return trace;
        }
        #endregion private implementation
    }
}
