/*
 * Runs a server-side report and streams its rows into a ReportDataList while announcing progress
 * through observables. ExecuteReport pushes a seed into a subject that drives a chained pipeline:
 * create a report instance for the seed's SID, optionally send its filter settings, run it, page
 * its results into the list, then close it. Paging happens inside GetReportDataFromInstance, which
 * calls ReportREST in blocks of 1000 rows. ReportREST raises the heading and column events on the
 * first page and keeps the parsed columns in fields for later pages. WhenStarted and WhenFinished
 * bracket each fetch, and the pipeline stays active only until Dispose.
 */
namespace QBPOSShell.ViewModel
{
    using System;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Xml.Linq;
    using System.Linq;

    using ZenvoVel.Logging;

    using Intuit.LORVIVIO.QBPOSInterop;
    using Intuit.LORVIVIO.Common;
    using System.Collections.Generic;

    public class ReportRunner : IDisposable
    {
        private readonly Logger m_logger;
        private readonly POSService m_service;
        private readonly IDisposable m_repSub;
        /// <summary>
        /// Cleared at the start of each results fetch and filled row by row, so it holds only the
        /// most recent report's rows.
        /// </summary>
        private readonly ReportDataList m_list = new ReportDataList();
        /// <summary>
        /// Each seed pushed here by ExecuteReport starts one create, run and close sequence in the
        /// pipeline built by the constructor.
        /// </summary>
        private readonly Subject<ReportSeed> m_whenReportOrdered = new Subject<ReportSeed>();
        private readonly Subject<Unit> m_whenStarted = new Subject<Unit>();
        private readonly Subject<Unit> m_whenFinished = new Subject<Unit>();
        private readonly Subject<ReportHeading> m_whenHeading = new Subject<ReportHeading>();
        private readonly Subject<ReportColumns> m_whenColumns = new Subject<ReportColumns>();
        // Read from the first page and kept for the pages that follow.
        private ReportColumn[] columns;
        /// <summary>
        /// Set together with columns on the first page; while null, detail lines under data rows
        /// are skipped.
        /// </summary>
        private ReportColumn[] detailColumns;

        public ReportRunner(POSService service)
        {
            m_logger = new Logger(GetType());
            m_service = service;

            // The reportcreate step passes only results through OnSuccess, then takes ResultInfo
            // as the instance id used by the later commands and sends the seed's filter for that
            // instance.
            var reportOrder = from seed in m_whenReportOrdered
                              from report in m_service.REPLCommand(new ReportCommand(string.Format("reportcreate {0}", seed.SID))).OnSuccess()
                                              .Select(x => x.ResultInfo).Do(instance => SaveFilter(instance, seed.Filter))
                              select new { seed = seed, report = report };

            // The results fetch runs inside Do, so every page is read before this step emits and
            // before reportclose is sent.
            var reportRun = from a in reportOrder
                          from reportrun in m_service.REPLCommand(new ReportCommand(string.Format("reportrun {0}", a.report))).OnSuccess().Do(e => GetReportDataFromInstance(a.report, a.seed.Filter))
                          select new { a = a, reportrun = reportrun };

            // Unlike the earlier steps, the close command's result is not passed through
            // OnSuccess.
            var reportClose = from a in reportRun
                              from close in m_service.REPLCommand(new ReportCommand(string.Format("reportclose {0}", a.a.report)))
                              select a.a.seed;

            // Subscribing with no handlers is what makes the chained commands execute; nothing is
            // sent before this.
            m_repSub = reportClose.Subscribe();
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Ends the pipeline, so later ExecuteReport calls push seeds that no one observes.
            m_repSub.Dispose();
        }

        #endregion 

        /// <summary>
        /// The filter is appended right after the instance value, so it must carry its own
        /// separator such as "&amp;key=value".
        /// </summary>
        private void SaveFilter(string instance, string filter)
        {
            // Without a filter there are no settings to send.
            if (filter == null) return;
            m_service.RESTQuery(string.Format("put report/settings?instance={0}{1}", instance, filter));
        }

        /// <summary>
        /// Pages through the results until a page returns fewer than 1000 rows. The finally block
        /// makes WhenFinished fire even when the REST call throws.
        /// </summary>
        public void GetReportDataFromInstance(string instance, string filter)
        {
            try
            {
                int index = 0;
                m_whenStarted.OnNext(new Unit());
                m_list.Clear();
                while (true)
                {
                    int count;
                    // The first call uses index 0, which makes ReportREST parse the heading and
                    // columns. A page of exactly 1000 rows causes one more request, which returns
                    // 0 rows and ends the loop.
                    ReportREST(string.Format("report/results?instance={0}{1}", instance, filter), ref index, 1000, out count);
                    if (count < 1000) break;
                    index += 1000;
                }
            }
            finally
            {
                m_whenFinished.OnNext(new Unit());
            }
        }

        /// <summary>
        /// A pos of -1 omits the row range, and a fetchCount of -1 omits the row end. readCount is
        /// the number of row elements seen, including rows that are not stored, and stays 0 when
        /// the reply is not a Report or cannot be parsed.
        /// </summary>
        public void ReportREST(string query, ref int pos, int fetchCount, out int readCount)
        {
            readCount = 0;
            // Concatenating null yields an empty string. For example, pos 0 and fetchCount 1000
            // give "&rowstart=0&rowend=1000" appended to the query.
            string restRequest = pos == -1 ? null :
                                string.Format("&rowstart={0}", pos) + (fetchCount == -1 ? null : string.Format("&rowend={0}", fetchCount));
            string xReportMessage = m_service.RESTQuery(query + restRequest);
            try
            {
                XElement xTop = XElement.Parse(xReportMessage);
                if (xTop.Name.LocalName != "Report")
                {
                    readCount = 0;
                    return;
                }

                // Heading and column layout are parsed only on the first page; later pages use the
                // columns read there.
                if (pos == 0)
                {
                    XElement xReportTitle = xTop.Elements("ReportTitle").FirstOrDefault();
                    string title = xReportTitle == null ? "" : xReportTitle.Value;
                    XElement xReportSubtitle = xTop.Elements("ReportSubtitle").FirstOrDefault();
                    string subtitle = xReportSubtitle == null ? "" : xReportSubtitle.Value;
                    XElement xReportFilter = xTop.Elements("ReportFilter").FirstOrDefault();
                    string filter = xReportFilter == null ? "" : xReportFilter.Value;
                    m_whenHeading.OnNext(new ReportHeading() { Title = title, Subtitle = subtitle, Filter = filter });

                    columns = ReportHelper.ParseColumnDescription(xTop.Elements("Columns").FirstOrDefault());
                    // With no columns the method returns with readCount 0, which stops the paging
                    // loop; the list gets no columns and WhenColumns does not fire.
                    if (columns == null || columns.Count() == 0) return;
                    detailColumns = ReportHelper.ParseColumnDescription(xTop.Elements("DetailColumns").FirstOrDefault());
                    m_list.SetReportColumns(columns);
                    m_whenColumns.OnNext(new ReportColumns() { Columns = columns, DetailColumns = detailColumns });
                }

                if (columns == null) return;

                // One buffer per call is reused for every row (and one for every detail line) and
                // cleared before each, so cells a row lacks stay null rather than keeping an
                // earlier row's value.
                object[] values = new object[columns.Length];
                object[] detailValues = detailColumns == null ? null : new object[detailColumns.Length];

                var xData = xTop.Elements("ReportData").FirstOrDefault();
                if (xData != null)
                {
                    foreach (var xRow in xData.Elements())
                    {
                        // Every child element is counted, including unrecognised ones, so the
                        // caller's page-size check sees the raw row count.
                        readCount++;
                        for (int i = 0; i < values.Length; i++) values[i] = null;
                        RowType rowType;
                        // The element name picks the row type: DataRow gives Detail, SubtotalRow
                        // gives Subtotal, TotalRow gives Grandtotal, and any other name is counted
                        // but not stored.
                        if (xRow.Name.LocalName == "DataRow")
                            rowType = RowType.Detail;
                        else if (xRow.Name.LocalName == "SubtotalRow")
                            rowType = RowType.Subtotal;
                        else if (xRow.Name.LocalName == "TotalRow")
                            rowType = RowType.Grandtotal;
                        else
                            rowType = RowType.Other;
                        ReportHelper.FillReportingValues(values, xRow.Elements("ColData"), columns);
                        if (rowType != RowType.Other)
                        {
                            // The value returned for the parent row is passed back in as the owner
                            // of its detail lines.
                            var detailInfo = m_list.AddRowValues(null, values, rowType);
                            if (detailValues != null && rowType == RowType.Detail)
                            {
                                // Only Detail rows have their Details children read, each filled
                                // against the detail column layout.
                                foreach (var xDetail in xRow.Elements("Details").Elements())
                                {
                                    for (int i = 0; i < detailValues.Length; i++) detailValues[i] = null;
                                    ReportHelper.FillReportingValues(detailValues, xDetail.Elements("ColData"), detailColumns);
                                    m_list.AddRowValues(detailInfo, detailValues, rowType);
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Parse and data errors are logged and swallowed; readCount keeps the rows counted
                // before the failure, so a short count ends paging.
                m_logger.Error(ex);
            }
        }

        public IObservable<Unit> WhenStarted
        {
            // Fires before the list is cleared, at the start of each results fetch.
            get { return m_whenStarted; }
        }

        public IObservable<Unit> WhenFinished
        {
            get { return m_whenFinished; }
        }
        public IObservable<ReportHeading> WhenHeading
        {
            get { return m_whenHeading; }
        }
        public IObservable<ReportColumns> WhenColumns
        {
            get { return m_whenColumns; }
        }
        public ReportDataList List
        {
            get { return m_list; }
        }

        /// <summary>
        /// Only queues the report; the work runs in the pipeline subscribed to in the constructor.
        /// </summary>
        public void ExecuteReport(long sid, string filterParameter = null)
        {
            this.m_whenReportOrdered.OnNext(new ReportSeed() { SID = sid, Filter = filterParameter });
        }
    }
}
