/*
 * Stores navigation traces in two places: database traces are posted to the service as a
 * NavigationTrace XML element, and memory traces go to a shared in-memory singleton. Loading reads
 * database traces through the business logic layer resolved from the component context. It
 * converts each trace to a NavTrace, newest first, and pulls an item count and total from the
 * extras XML for document areas. Deleting by id tries memory first and falls back to the service,
 * while lookups and deletes by area touch memory only. Saves and deletes by id then send an
 * InProgressChanged message.
 */
using Autofac;
using Intuit.LORVIVIO.BusinessLogic;
using Intuit.LORVIVIO.BusinessLogic.Model;
using Intuit.LORVIVIO.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class NavigationTracePOSStorage : INavigationTraceStorage
    {
        private readonly POSService _service;
        private readonly List<NavTrace> _inMemoryList = new List<NavTrace>();
        private readonly Lazy<ServiceSchema> _schema;

        public NavigationTracePOSStorage(POSService service)
        {
            _service = service;
            _schema = new Lazy<ServiceSchema>(() =>
            {
                return SchemaHelper.GetNavigationTraceSchema(_service);
            });
        }

        public void SaveTrace(NavTrace trace)
        {
            if (trace == null)
            {
                // A null trace is ignored and no message is sent.
                return;
            }

            // A trace of any other type is stored nowhere but still triggers the InProgressChanged
            // message below.
            if (trace.navTraceType == NavigationTraceType.DatabaseTrace)
            {
                // Post the navigation trace
                XElement navigationTraceElem = new XElement("NavigationTrace");

                // Attributes required for navigation
                navigationTraceElem.Add(new XElement("DocRefSID", trace.RefSID));
                navigationTraceElem.Add(new XElement("NavigationArea", trace.Area));
                navigationTraceElem.Add(new XElement("Caption", trace.Caption));

                // An empty Extras produces no element at all.
                if (!string.IsNullOrEmpty(trace.Extras))
                {
                    navigationTraceElem.Add(new XElement("Extras", trace.Extras));
                }

                // The element's XML text follows the verb and path, e.g. post
                // navigationtrace/current <NavigationTrace>...</NavigationTrace>.
                _service.SimpleRESTQuery(string.Format("post navigationtrace/current {0}", navigationTraceElem));
            }
            else if (trace.navTraceType == NavigationTraceType.MemoryTrace)
            {
                NavigationTraceInMemoryStorage.Instance.SaveTrace(trace);
            }

            Messenger.SendMessage(new Common.InProgressChanged());
        }

        public void DeleteTrace(long traceId)
        {
            // The service delete runs only when the in-memory store reports that it removed
            // nothing for this id, so an id found in memory never reaches the database.
            if (!NavigationTraceInMemoryStorage.Instance.DeleteTrace(traceId))
            {
                _service.SimpleRESTQuery(string.Format("delete navigationtrace/{0}", traceId));
            }

            Messenger.SendMessage(new Common.InProgressChanged());
        }

        public bool Exists(string area)
        {
            // Only the in-memory list is searched, with an exact, case-sensitive comparison;
            // database traces are not consulted.
            return NavigationTraceInMemoryStorage.Instance.NavigationTraceList.Any(x => x.Area.Equals(area));
        }

        public void DeleteTrace(string area)
        {
            // Removes only from memory and, unlike the id overload, sends no message.
            NavigationTraceInMemoryStorage.Instance.DeleteTrace(area);
        }

        public IEnumerable<NavTrace> LoadTraces()
        {
            IEnumerable<NavigationTrace> navigationTraces;

            // Any exception while resolving or reading the traces gives an empty result instead of
            // propagating.
            try
            {
                navigationTraces = ComponentContextProvider.Context.Resolve<BusinessLogicProvider>().
                    NavigationBusinessLogic.GetNavigationTraces();
            }
            catch (Exception)
            {
                navigationTraces = Enumerable.Empty<NavigationTrace>();
            }

            List<NavTrace> list = new List<NavTrace>();
            // Sorted newest first by When, which is taken from each trace's creation date.
            list.AddRange(navigationTraces.Select(NewNavTrace).OrderByDescending(x => x.When));

            return list;
        }

        public IEnumerable<NavTrace> LoadInMemoryList()
        {
            List<NavTrace> list = new List<NavTrace>();
            // Copies the singleton's list into a new one, newest first, so callers can't change
            // the stored list through the result.
            list.AddRange(NavigationTraceInMemoryStorage.Instance.NavigationTraceList.OrderByDescending(x => x.When));

            return list;
        }

        public void DeleteInMemoryList()
        {
            NavigationTraceInMemoryStorage.Instance.Clear();
        }

        private static NavTrace NewNavTrace(NavigationTrace navigationTrace)
        {
            // A missing DocSID becomes 0.
            NavTrace navTrace = new NavTrace
            {
                ID = navigationTrace.SID,
                Area = navigationTrace.Area,
                Caption = navigationTrace.Caption,
                When = navigationTrace.CreationDate,
                RefSID = navigationTrace.DocSID.GetValueOrDefault()
            };

            string extras = navigationTrace.Extras;

            if (extras != null)
            {
                navTrace.Extras = extras;

                // Only these six areas get their extras parsed; every other area keeps just the
                // raw text.
                if (navTrace.Area == "Receipt" || navTrace.Area == "Voucher" || navTrace.Area == "SO" || 
                    navTrace.Area == "Layaway" || navTrace.Area  == "WO" || navTrace.Area == "PO")
                {
                    // Supply ItemsCount and Total for recent list
                    try
                    {
                        // Extras must parse as an XML element. If parsing or reading a value
                        // throws, the trace is still returned, with ItemsCount and Total left as
                        // they were.
                        XElement el = XElement.Parse(navTrace.Extras);

                        navTrace.ItemsCount = XdomHelper.ElementInt(el, "itemscount");
                        navTrace.Total = XdomHelper.ElementDouble(el, "total");
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return navTrace;
        }
    }
}
