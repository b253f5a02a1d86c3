using System;
using System.Collections.Specialized;
using System.Reactive.Linq;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// Runs an entity's history report (the stored report of the given tag, filtered to the
    /// entity's SID) for its detail pane. Report raises Reset when the rows are in; ReportFinished
    /// then hands over the report's addendum as its sender.
    /// </summary>
    public class EntityHistoryHelper
    {
        readonly ReportExecuteHelper _report;

        public EntityHistoryHelper(POSService service, long sid, int reportTag, bool partialLoad)
        {
            _report = new ReportExecuteHelper(service);
            _report.PrepareReportInstance(reportTag);
            Report = new ObservableWrapper(_report.ReportData);
            _report.RunReportAsynchronously(string.Format("&SID={0}{1}", sid, partialLoad ? "&PartialLoad=true" : ""))
                .ObserveOnDispatcher()
                .Subscribe(_ =>
                {
                    Report.RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    ReportFinished?.Invoke(_report.Addendum, EventArgs.Empty);
                });
        }

        public ObservableWrapper Report { get; private set; }

        public event EventHandler ReportFinished;
    }
}
