/*
 * Drives one stored report through its server life cycle: REPL commands create, run and close a
 * report instance, and REST queries fetch its results page by page. ExecuteReport sends
 * reportcreate, and ReportCreateNotify stores the instance id, pushes any filter settings and
 * sends reportrun. On success ReportRunNotify calls ReportReady, which reads every page through
 * GetReportDataFromInstance and then sends reportclose. Each parsed heading, column set, row,
 * detail row and addendum is handed to CurrentReport, which must be set before results are read.
 * The callbacks share _reportInstance, _currentCommand and ReportInProgress, and ReportFailed
 * resets them.
 */
using System;
using System.Linq;
using System.Xml.Linq;
// ReSharper disable CheckNamespace

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class ReportData
    {
        private readonly POSService _service;
        /// <summary>
        /// Server-side id of the report instance, taken from the reportcreate result; null before
        /// creation, after a successful close, or after a failure that does not preserve it.
        /// </summary>
        private string _reportInstance;
        /// <summary>
        /// The REPL command most recently sent; it is replaced by each create, run, cancel or close
        /// and cleared on failure, readiness or close.
        /// </summary>
        private REPLCommand _currentCommand;
        /// <summary>
        /// When true, ReportFailed keeps _reportInstance so a prepared instance can be read again;
        /// it is set on every GetReportDataFromInstance call.
        /// </summary>
        private bool _preserveinstance;
        /// <summary>
        /// Settings appended to a put report/settings query right after the instance is created;
        /// null skips that query.
        /// </summary>
        private string _filterParameter;
        // Read from the first page and kept for the pages that follow.
        private ReportColumn[] columns;
        /// <summary>
        /// Detail column layout from the first page; null when the report has no DetailColumns
        /// element, which turns off detail-row reading.
        /// </summary>
        private ReportColumn[] detailColumns;

        public IReportProcess CurrentReport { get; set; }

        /// <summary>
        /// Create instance of report processor
        /// </summary>
        /// <param name="service">POS Service</param>
        public ReportData(POSService service)
        {
            _service = service;
        }

        public string ReportInstance { get { return _reportInstance; } }

        /// <summary>
        /// Virtual method - report has failed
        /// </summary>
        public virtual void ReportFailed()
        {
            // Clears progress and the pending command; the instance id survives only when the
            // current read asked to preserve it.
            ReportInProgress = false;
            _currentCommand = null;
            if(!_preserveinstance) 
                _reportInstance = null;
        }

        /// <summary>
        /// Execute report through REST call
        /// </summary>
        /// <param name="query">REST query</param>
        /// <param name="pos">row offset (-1: no offset)</param>
        /// <param name="fetchCount">number of rows to fetch (-1, no offset)</param>
        /// <param name="readCount">number of rows read in the range</param>
        public virtual void ReportREST(string query, ref int pos, int fetchCount, out int readCount)
        {
            readCount = 0;
            // Builds the paging suffix: pos 0 with fetchCount 1000 gives &rowstart=0&rowend=1000,
            // pos -1 sends no limits, and fetchCount -1 leaves only rowstart.
            string slimits = pos == -1 ? null : string.Format("&rowstart={0}", pos);
            if(slimits != null && fetchCount != -1)
            {
                slimits +=  (fetchCount == -1 ? null : string.Format("&rowend={0}", fetchCount));
            }

            string sxml = _service.RESTQuery(query + slimits);

            // Cleared before each page so a standard report never exposes text left from an
            // earlier custom read.
            CustomReportResults = null;

            if(IsCustomReport)
            {
                CustomReportResults = sxml;
                // Custom results are kept as raw text and not parsed; readCount becomes fetchCount
                // - 1, so with 1000 it is 999, below the page size, and the paging loop stops
                // after this single query.
                readCount = fetchCount - 1;
                return;
            }

            try
            {
                XElement xml = XElement.Parse(sxml);
                // A reply whose root element is not Report counts as a failure; readCount 0 also
                // ends the paging loop.
                if(xml.Name.LocalName != "Report")
                {
                    ReportInProgress = false;
                    ReportFailed();
                    readCount = 0;
                    return;
                }


                // Headings and column layouts are read only from the first page; later pages reuse
                // the columns and detailColumns fields.
                if (pos == 0)
                {
                    string title, subtitle, filter;
                    XElement element;

                    element = xml.Elements("ReportTitle").FirstOrDefault();    
                    title = element == null ? "" :  element.Value;

                    element = xml.Elements("ReportSubtitle").FirstOrDefault();    
                    subtitle = element == null ? "" : element.Value;

                    element = xml.Elements("ReportFilter").FirstOrDefault();    
                    filter = element == null ? "" : element.Value;
        
                    if(CurrentReport != null)
                        CurrentReport.ProcessReportHeadings(title, subtitle, filter);

                    columns = ReportHelper.ParseColumnDescription(xml.Elements("Columns").FirstOrDefault());
                    // A missing Columns element or an empty column list fails the read because
                    // rows could not be mapped; readCount is still 0, so paging stops too.
                    if (columns == null)
                    {
                        ReportInProgress = false;
                        ReportFailed();
                        return;
                    }

                    if(columns.Length == 0)
                    {
                        ReportInProgress = false;
                        ReportFailed();
                        return;
                    }

                    detailColumns = ReportHelper.ParseColumnDescription(xml.Elements("DetailColumns").FirstOrDefault());

                    if(CurrentReport != null)
                        CurrentReport.ProcessReportColumns(columns, detailColumns);
                }
                // Later pages use the columns read from the first page; with none read, the page
                // fails.
                if(columns == null)
                {
                    ReportInProgress = false;
                    ReportFailed();
                    return;
                }

                // One buffer per kind is reused for every row, so each handler call gets the same
                // array and a handler that keeps the values must copy them.
                object[]    rvalues = new object[columns.Length];
                object[]    dvalues = detailColumns == null ? null : new object[detailColumns.Length];

                XElement dataRows = xml.Elements("ReportData").FirstOrDefault();
                if(dataRows != null)
                {
                    foreach (XElement row in dataRows.Elements())
                    {
                        // Every child element counts toward readCount, including ones of unknown
                        // type that are skipped, so paging follows raw rows rather than handled
                        // ones.
                        readCount++;

                        // Cleared first so a cell missing from this row stays null instead of
                        // carrying over the previous row's value.
                        for (int ind = 0; ind < rvalues.Length; ind++)
                            rvalues[ind] = null;

                        RowType rowType;
                        // Element names map to row types; any other name gives RowType.None, whose
                        // values are still filled but never passed on.
                        if (row.Name.LocalName == "DataRow")
                            rowType = RowType.Data;
                        else if (row.Name.LocalName == "SubtotalRow")
                            rowType = RowType.Subtotal;
                        else if (row.Name.LocalName == "TotalRow")
                            rowType = RowType.Total;
                        else
                            rowType = RowType.None;

                        ReportHelper.FillReportingValues(rvalues, row.Elements("ColData"), columns);

                        if (rowType != RowType.None && CurrentReport != null)
                        {
                            // The handler's return value becomes the parent passed with each
                            // detail row, which links details to their data row.
                            object parent = CurrentReport.ProcessReportRow(null, rvalues, rowType);

                            // Details are read only for data rows and only when the first page
                            // declared detail columns.
                            if (dvalues != null && rowType == RowType.Data)
                            {
                                var details = row.Elements("Details");
                                foreach (XElement drow in details.Elements())
                                {
                                    // Cleared like rvalues, so a detail cell that is missing
                                    // stays null instead of keeping the previous detail row's value.
                                    for (int ind = 0; ind < dvalues.Length; ind++)
                                        dvalues[ind] = null;
                                    ReportHelper.FillReportingValues(dvalues, drow.Elements("ColData"), detailColumns);

                                    CurrentReport.ProcessReportRow(parent, dvalues, rowType);
                                }
                            }
                        }
                    }
                }

                // The addendum is handed over on every page that carries one, not only the first.
                XElement addendum = xml.Elements("Addendum").FirstOrDefault();
                if(addendum != null && CurrentReport != null)
                {
                    CurrentReport.ProcessReportAddendum(addendum);
                }

            }
            catch(Exception)
            {
                // Any exception while parsing or handling, including one thrown by CurrentReport,
                // fails the read; readCount keeps whatever rows were counted before it.
                ReportInProgress = false;
                ReportFailed();
                return;
            }
        }

        public bool IsCustomReport { get; set; }

        public string CustomReportResults { get; set; }

        public bool ReportInProgress { get; private set; }




        /// <summary>
        /// Virtual method - report instance ready
        /// </summary>
        public virtual void ReportReady()
        {
            // Runs inside the reportrun success notification and performs the whole synchronous
            // read there before closing the instance.
            _currentCommand = null;

            ReportInProgress = false;

            // The filter is empty and preservation is off, so ReportFailed will discard the
            // instance id; it is kept here so the instance is closed even after a failed read.
            string instance = _reportInstance;
            GetReportDataFromInstance("", false);
            if (instance != null)
            {
                // The close is sent for the saved id; on success ReportCloseNotify then forgets
                // the instance.
                _currentCommand = new ReportCommand(string.Format("reportclose {0}", instance));
                _service.REPLCommand(_currentCommand).Subscribe(ReportCloseNotify);
            }
        }

        /// <summary>
        /// Read execution oof current instance
        /// </summary>
        /// <param name="filter">DOWN_CMD_REPORT_SETTINGS parameters</param>
        /// <param name="preserveinstance"></param>
        public virtual void GetReportDataFromInstance(string filter, bool preserveinstance)
        {
            _preserveinstance = preserveinstance;
            ReportInProgress = true;
            try
            {
                // Paging starts at row 0 so the first ReportREST call also reads headings and
                // columns.
                int pos = 0;
                // CurrentReport must be non-null here, because ProcessStarted and ProcessFinished
                // are called without a null check.
                CurrentReport.ProcessStarted();

                int readcount;
                for (; ; )
                {
                    // The filter is appended right after the instance id with no separator added.
                    // If the server returns 1000, 1000 and 500 rows, reads run at pos 0, 1000 and
                    // 2000, and the short last page ends the loop.
                    ReportREST(string.Format("report/results?instance={0}{1}", _reportInstance, filter), ref pos, 1000, out readcount);
                    if(readcount < 1000)
                        break;
                    
                    pos += 1000;
                }
            }
            finally
            {
                // Resets progress and raises ProcessFinished even when a page query throws.
                ReportInProgress = false;
                CurrentReport.ProcessFinished();
            }
        }

        /// <summary>
        /// Create report instance
        /// </summary>
        /// <param name="sid">Report Saved SID value</param>
        /// <param name="filterParameter">filter parameter set</param>
        public void ExecuteReport(long sid, string filterParameter)
        {
            // Starts the asynchronous chain; the filter is stored for ReportCreateNotify, which
            // applies it once the instance id is known.
            ReportInProgress = false;
            _reportInstance = null;
            _filterParameter = filterParameter;

            _currentCommand = new ReportCommand(string.Format("reportcreate {0}", sid));
            _service.REPLCommand(_currentCommand).Subscribe(ReportCreateNotify);
        }

        /// <summary>
        /// Cancel CURRENT active report instance
        /// </summary>
        public void StopReport()
        {
            // With no instance yet, for example while reportcreate is still pending, only the flag
            // is reset and no cancel is sent.
            ReportInProgress = false;
            if(_reportInstance != null)
            {
                _currentCommand = new ReportCommand(string.Format("reportcancel {0}", _reportInstance));
                _service.REPLCommand(_currentCommand).Subscribe(ReportCancelNotify);
            }
        }

        /// <summary>
        /// Treats every cancel notification, whatever its status, as a failure, so progress and the
        /// pending command are cleared.
        /// </summary>
        private void ReportCancelNotify(REPLCommandProgress cmd)
        {
            // Notify failure
            ReportFailed();
        }

        /// <summary>
        /// Creates an instance without running it; results are read later through
        /// GetReportDataFromInstance.
        /// </summary>
        public void CreateInstance(long sid)
        {
            _reportInstance = null;
            _currentCommand = new ReportCommand(string.Format("reportcreate {0}", sid));
            _service.REPLCommand(_currentCommand).Subscribe(CreateInstanceNotify);

        }

        /// <summary>
        /// Unlike ReportCreateNotify, success only records the id and notifies CurrentReport; no
        /// settings or reportrun are sent, and progress notifications are ignored.
        /// </summary>
        private void CreateInstanceNotify(REPLCommandProgress cmd)
        {
            switch(cmd.Status)
            {
                case CommandStatus.Fail:
                    //Notify failure
                    ReportFailed();
                    break;

                case CommandStatus.Success:
                    _reportInstance = cmd.ResultInfo;
                    if(CurrentReport != null)
                        CurrentReport.InstanceCreated();
                    break;

                default:
                    break;
            }
        }
        
        /// <summary>
        /// Process asynchronous report instance create command
        /// </summary>
        /// <param name="cmd"></param>
        private void ReportCreateNotify(REPLCommandProgress cmd)
        {
            switch(cmd.Status)
            {
                case CommandStatus.Fail:
                    //Notify failure
                    ReportFailed();
                    break;

                case CommandStatus.Success:
                    _reportInstance = cmd.ResultInfo;

                    // Settings are pushed with a blocking REST call before reportrun is sent, so
                    // the run starts after they are applied.
                    if(_filterParameter != null)
                        _service.RESTQuery(string.Format("put report/settings?instance={0}{1}", _reportInstance, _filterParameter));

                    _currentCommand = new ReportCommand(string.Format("reportrun {0}", _reportInstance));
                    _service.REPLCommand(_currentCommand).Subscribe(ReportRunNotify);
                    break;

                default:
                    break;
            }

        }

        /// <summary>
        /// Process asynchronous report execution command
        /// </summary>
        /// <param name="cmd"></param>
        private void ReportRunNotify(REPLCommandProgress cmd)
        {
            // A notification arriving with no instance id, for example after a failure cleared it,
            // ends the run as failed whatever its status.
            if (string.IsNullOrEmpty(_reportInstance))
            {
                ReportInProgress = false;
                ReportFailed();
                return;
            }

            switch(cmd.Status)
            {
                case CommandStatus.Fail:
                    ReportInProgress = false;
                    ReportFailed();
                   break;

                case CommandStatus.Progress:
                    // Progress notifications only keep ReportInProgress set; rows are read after
                    // Success.
                    ReportInProgress = true;
                    break;

                case CommandStatus.Success:
                    ReportInProgress = false;
                    ReportReady();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Process asynchronous report close command
        /// </summary>
        /// <param name="cmd"></param>
        private void ReportCloseNotify(REPLCommandProgress cmd)
        {
            ReportInProgress = false;

            if (string.IsNullOrEmpty(_reportInstance))
            {
                ReportInProgress = false;
                ReportFailed();
                return;
            }

            switch(cmd.Status)
            {
                case CommandStatus.Fail:
                    ReportFailed();
                    break;

                case CommandStatus.Success:
                    // A successful close forgets the instance, so a later StopReport sends no
                    // cancel.
                    _currentCommand = null;
                    _reportInstance = null;
                    break;

                default:
                    break;
            }
        }
    }
}
