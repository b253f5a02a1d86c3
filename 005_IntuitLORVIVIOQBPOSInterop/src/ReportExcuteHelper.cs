using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Xml.Linq;
using ReportColumnDescriptor = Intuit.LORVIVIO.QBPOSInterop.ReportColumnDescriptor;
// ReSharper disable CheckNamespace

namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// Collects report results into a bindable ReportDataList and exposes runs by tag or SID,
    /// either as a single call or through an observable.
    /// </summary>
    public class ReportExecuteHelper : IReportProcess
    {
        private ReportData _reportdata;
        private readonly ReportDataList _workingData;
        private readonly POSService _service;
        private bool _preserveinstance;

        #region implementation of IReportProcess (ver. 25.1)
        
        /// <summary>
        /// Process start event => Report Processing Started
        /// </summary>
        public event ReportingEvent ReportProcessStarted;

        /// <summary>
        /// Process Instance creation event => Report instance created
        /// </summary>
        public event ReportingEvent ReportInstanceCreated;

        /// <summary>
        /// Process raised event on instance create
        /// </summary>
        public void InstanceCreated()
        {
            if (ReportInstanceCreated != null)
                ReportInstanceCreated(this, null);
        }

        /// <summary>
        /// Process raised event on instance processing start or continuation if processing got aborted
        /// </summary>
        public void ProcessStarted()
        {
            // Clears the rows collected earlier, so each read starts from an empty list.
            _workingData.Clear();
            if (ReportProcessStarted != null)
                ReportProcessStarted(this, null);
        }

        /// <summary>
        /// Process finished event => Report Processing Finished
        /// </summary>
        public event ReportingEvent ReportProcessFinished;

        /// <summary>
        /// Process raised event on process finish
        /// </summary>
        public void ProcessFinished()
        {
            if (ReportProcessFinished != null)
                ReportProcessFinished(this, null);
        }

        /// <summary>
        /// Process retrieved report header information.
        /// </summary>
        /// <param name="title">Report title.</param>
        /// <param name="subtitle">Report subtitle.</param>
        /// <param name="reportFilter">Report filter.</param>
        /// <returns>Return true if process handled or got aborted</returns>
        public bool ProcessReportHeadings(string title, string subtitle, string reportFilter)
        {
            Title = title;
            Subtitle = subtitle;
            Filter = reportFilter;
            return true;
        }

        /// <summary>
        /// Title of this report
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Subtitle of this report
        /// </summary>
        public string Subtitle { get; set; }

        /// <summary>
        /// Filter description for this report
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// Filter parameter for report
        /// </summary>
        /// <remarks>
        /// This string can be passed to REST "<consoleURL>/report/settings?instance=<instance>"<FilterParameter> query to set filters
        /// </remarks>
        public string FilterParameter { get; set; }

        /// <summary>
        /// Gets a value indicating whether report in progress.
        /// </summary>
        public bool ReportInProgress
        {
            get { return _reportdata != null && _reportdata.ReportInProgress; }
        }

        /// <summary>
        /// Process down <see cref="columns"/> results.
        /// </summary>
        /// <param name="columns">Column collection.</param>
        /// <param name="detailColumns">Detail columns.</param>
        /// <returns>Return true if process handled or got aborted</returns>
        public bool ProcessReportColumns(ReportColumn[] columns, ReportColumn[] detailColumns)
        {
            _workingData.SetReportColumns(columns);
            _workingData.DetailColumns = detailColumns;
            return true;
        }

        /// <summary>
        /// Process report data row
        /// </summary>
        /// <param name="parentRow">parent row (used for detail rows)</param>
        /// <param name="values">field values collection. Same lenfth as ReportColumns, DetailColumns</param>
        /// <param name="rowType">row type</param>
        /// <returns>RowProcessor object or null if process abort is needed</returns>
        public object ProcessReportRow(object parentRow, object[] values, RowType rowType)
        {
            // The row returned here is handed back as parentRow for detail rows.
            return _workingData.AddRowValues(parentRow, values, rowType);
        }

        /// <summary>
        /// Process report Addendum
        /// </summary>
        /// <param name="addendum">XML collected from the report</param>
        /// <returns>Return true if process handled or got aborted</returns>
        public bool ProcessReportAddendum(XElement addendum)
        {
            Addendum = addendum;
            return true;
        }

        /// <summary>
        /// Addendum XML if report is XML report with extended data and customization<see cref="IsCustomReport"/>
        /// </summary>
        public XElement Addendum { get; set; }
        #endregion implementation of IReportProcess (ver. 25.1)

        /// <summary>
        /// Get Report Data definition
        /// </summary>
        public ReportDataList ReportData { get { return _workingData; } }

        /// <summary>
        /// Get the report instance ID. Valid until processing active.
        /// </summary>
        public string ReportInstance
        {
            get { return _reportdata != null ? _reportdata.ReportInstance : null; }
        }

        /// <summary>
        /// Get custom report results if supported.
        /// </summary>
        public string CustomReportResults
        {
            // Results are returned only when both this helper and the ReportData it created are
            // marked custom.
            get { return !IsCustomReport || _reportdata == null || !_reportdata.IsCustomReport ? null : _reportdata.CustomReportResults;}
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ReportExecuteHelper"/> is custom report.
        /// Format of custom XML report is partner and time specific.
        /// Use at your own risk.
        /// </summary>
        /// <value>
        ///   <c>true</c> if custom report; otherwise, <c>false</c>.
        /// </value>
        public bool IsCustomReport { get; set; }

        /// <summary>
        /// ReportExecuteHelper constructor.
        /// </summary>
        public ReportExecuteHelper(POSService service)
        {
            _service = service;
            _workingData = new ReportDataList();
        }

        /// <summary>
        /// Get SID of report from configuration.
        /// </summary>
        /// <param name="service">POSService instance</param>
        /// <param name="tag">Tag value</param>
        /// <returns>Configuration SID. Can be passed to "reportcreate" REPL command or call stored report processing</returns>
        public static long GetReportSIDByTag(POSService service, int tag)
        {
            string sid = service.RESTQuery(string.Format("report/config?tag={0}", tag));
            long isid; 
            // A failed parse leaves 0, which callers treat as "no such report".
            long.TryParse(sid, out isid);
            return isid;
        }

        private long GetReportSIDByTag(int tag)
        {
            return GetReportSIDByTag(_service, tag);
        }

        /// <summary>
        /// Create report instance by report tag and execute it. Asynchronous call
        /// </summary>
        /// <param name="tag"></param>
        public void RunReportWithTag(int tag)
        {
            // The previous ReportData is dropped before the lookup, so a failed lookup leaves
            // nothing to stop or read.
            _reportdata = null;
            _preserveinstance = false;
            long sid = GetReportSIDByTag(tag);
            RunReportWithSid(sid);
        }
        
        public void RunReportWithSid(long sid)
        {
            // SID 0 means the lookup failed, and no command is sent.
            if (sid == 0)
                return;

            _reportdata = new ReportData(_service)
            {
                CurrentReport = this,
                IsCustomReport = IsCustomReport
            };
            _reportdata.ExecuteReport(sid, FilterParameter);
        }

        /// <summary>
        /// Create report instance by the report tag and hold active report instance.
        /// </summary>
        /// <param name="tag">Report Tag value in Config.xml</param>
        public void PrepareReportInstance(int tag)
        {
            _reportdata = null;
            _preserveinstance = false;
            long sid = GetReportSIDByTag(tag);
            if (sid == 0)
                return;
            _reportdata = new ReportData(_service) { CurrentReport = this, IsCustomReport = IsCustomReport };
            
            _reportdata.CreateInstance(sid);
            // Set only after the create command has been sent. RunReportSynchronously passes this
            // flag on so failures keep the instance for another run.
            _preserveinstance = true;
        }

        /// <summary>
        /// Execute prepared report and execute results
        /// </summary>
        /// <param name="filter">Filter can be 
        /// <example>
        /// string filter = "duration=1&startdate=2012-09-24&enddate=2012-09-24";
        /// </example>
        /// </param>
        public void RunReportSynchronously(string filter)
        {
            // Does nothing when no instance was prepared. The call blocks until every page has
            // been read.
            if (_reportdata != null)
            {
                _reportdata.GetReportDataFromInstance(filter, _preserveinstance);
            }
        }

        /// <summary>
        ///     Gets an IObservable which will run the report with the specified 
        ///     filter and which will on notify on completion. 
        /// </summary>
        /// <param name="filter">
        /// The filter which would be passed as settings to the report.
        /// </param>
        public IObservable<Unit> RunReportAsynchronously(string filter)
        {
            // AsyncSubject replays the completion or error to anyone who subscribes later, so
            // subscribing after the run has finished still gets notified.
            var obs = new AsyncSubject<Unit>();
            Observable
                .ToAsync(
                    // Lamda which invokes the synchronous call to run the report.
                    () => RunReportSynchronously(filter)
                )()
                // Forward the result, error or completion to the subject.
                .Subscribe(obs);
            return obs;
        }

        /// <summary>
        /// Stop current report. Triggers stop report process which in turn causes "reportcancel" REPL command
        /// </summary>
        public void StopCurrentReporting()
        {
            if(_reportdata != null)
                _reportdata.StopReport();
        }

        public string ReportFieldByCaption(string fieldName, ReportDataList workingData)
        {
            // The lookup always uses this helper's own data; the workingData argument is ignored.
            PropertyDescriptorCollection properties = _workingData.GetItemProperties(null);
            try
            {
                // Captions are matched ignoring case, and the column's name is returned; the first
                // match wins.
                return properties.OfType<ReportColumnDescriptor>().Where(fld => String.Compare(fld.ReportColumn.Caption, fieldName, StringComparison.OrdinalIgnoreCase) == 0).Select(fld => fld.Name).FirstOrDefault();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public class ProgressEventArgs : EventArgs
    {
    }
}
