namespace QBPOSShell.ViewModel.Reports
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Windows.Input;
    using Autofac;
    using Intuit.LORVIVIO.Common;
    using Intuit.LORVIVIO.QBPOSInterop;
    using Intuit.LORVIVIO.QBPOSInterop.ACL;

    /// <summary>
    /// report view model
    /// </summary>
    public class ReportsWidgetVM : RegionViewModel
    {
        /// <summary>
        /// store the memory reports related info from DB
        /// </summary> 
        private ReportType _memorizedReports;

        /// <summary>
        /// this variable is a report download helper for sales report
        /// </summary>
        private ReportExecuteHelper _salesReport;

        /// <summary>
        /// this variable is a report download helper for customers report
        /// </summary>
        private ReportExecuteHelper _customersReport;

        /// <summary>
        /// this variable is a report download helper for sales year overy year report
        /// </summary>
        private ReportExecuteHelper _salesYearOverYearReport;

        /// <summary>
        /// this variable is the report download helper for the department summary
        /// </summary>
        private ReportExecuteHelper _salesDepartmentSummary;

        /// <summary>
        /// this variable is the data set identity
        /// </summary>
        private string _trendingDataSetID;

        /// <summary>
        /// this variable is the sales chart data
        /// </summary>
        private IList _departmentSalesChartData;

        /// <summary>
        /// this variable decides if there are reports under running
        /// </summary>
        private bool _reportsInProgress;

        /// <summary>
        /// store the date range for the current selected department summary report
        /// </summary>
        private string _departmentSummaryDateRange;

        /// <summary>
        /// this variable is the selected report
        /// </summary>
        private ReportStateDefinition _selectedReport;

        /// <summary>
        /// this variable is the available report states
        /// </summary>
        private List<ReportStateDefinition> _availableReports;

        /// <summary>
        /// this variable stores the selected report while offline
        /// </summary>
        private string _selectedReportStateOffline;

        /// <summary>
        /// Initializes a new instance of the ReportsWidgetVM class.
        /// </summary>
        /// <param name="context">
        /// this variable is the container context
        /// </param>
        /// <param name="acl">
        /// user access privalages
        /// </param>
        public ReportsWidgetVM(IComponentContext context, AccessControlList acl)
        {
            // Stored first so later wiring and UpdateDashboardReports can read the ACL;
            // UpdateDashboardReports reads Acl.Vcl when preferences load.
            Acl = acl;

            // Resolve injected services
            Service = context.Resolve<POSService>();
            POSCommands = context.Resolve<POSCommands>();

            // Initialize the command
            this.GoReports = new DelegatingCommand()
            {
                ExecuteRequested = this.ExecuteGoReports,
                CanExecuteRequested = this.CanExecuteGoReports
            };

            // RunReport has no CanExecute handler, so it is always enabled; the parameter is
            // appended to "reports " to pick the report.
            this.RunReport = new DelegatingCommand()
            {
                ExecuteRequested = this.ExecuteRunReport
            };

            this.RefreshDepartmentSummary = new DelegatingCommand()
            {
                ExecuteRequested = this.ExecuteRefreshDepartmentSummary,
            };

            // Stays null until UpdateMemorizedReports reads the configuration from the service.
            this.ReportConfiguration = null;

            // Refresh dashboard reports when sales are posted.
            Service.ChangeSub
                .Where(lc => (lc.EntityType == SchemaType.TransactionHistoryMasterAR
                    || lc.EntityType == SchemaType.TransactionHistoryMaster)
                    && lc.ChangeType == LogChangeType.Add)
                .Throttle(TimeSpan.FromSeconds(5))
                .Select(lc => 0L)
                .Merge(Observable.Interval(TimeSpan.FromMinutes(15)))
                .Subscribe(lc =>
                {
                    // Sales postings are throttled to one refresh per 5 seconds of quiet and
                    // merged with a 15 minute timer; both force a fresh run of the selected
                    // report.
                    RunDashboardReports(true);
                })
                .AddToDisposer(this);

            // The 0.2 second delay lets the visual state switch land before the view is asked to
            // resize, and the result is marshalled to the dispatcher.
            _selReportingStateNotify
                .Delay(TimeSpan.FromSeconds(.2))
                .ObserveOnDispatcher()
                .Subscribe(_ =>
                {
                    NeedToResizeContent();
                });

            // Report helpers signal completion on their own threads, so the busy state and
            // bindings are updated on the dispatcher.
            _reportCompleted
                .ObserveOnDispatcher()
                .Subscribe(_ =>
                {
                    UpdateReportsState();
                });

            // Update memorized reports when one is created or deleted
            Service.ChangeSub
                .Where(lc => lc.EntityType == SchemaType.MemorizedReport &&
                    (lc.ChangeType == LogChangeType.Add
                     || lc.ChangeType == LogChangeType.Delete
                     || lc.ChangeType == LogChangeType.Update))
                .Select(lc => 0L)
                .Merge(Observable.Interval(TimeSpan.FromMinutes(5)))
                .Subscribe(lc =>
                {
                    // Runs on any memorized report add, update or delete, and every 5 minutes; it
                    // is not added to the disposer, so it outlives this view model.
                    this.UpdateMemorizedReports();
                });

            // The report list depends on preferences and the ACL, so it is built only once
            // preferences have loaded, then on the dispatcher.
            context.Resolve<Preferences>()
                .WhenLoaded
                .ObserveOnDispatcher()
                .Subscribe(pc =>
                {
                    UpdateDashboardReports();
                })
                .AddToDisposer(this);
            // These two run after the subscriptions above, so any callback that reaches
            // UpdateDashboardReports before this point would find the list not yet created.
            this._availableReports = new List<ReportStateDefinition>();
            // The wrapper shares this list, so UpdateDashboardReports edits the list in place and
            // raises a Reset rather than replacing it.
            this.AvailableReports = new ObservableWrapper(this._availableReports);
        }

        #region Core Members

        /// <summary>
        /// Gets or sets the POS service.
        /// </summary>
        private POSService Service { get; set; }

        /// <summary>
        /// Gets or sets the POS commands.
        /// </summary>
        private POSCommands POSCommands { get; set; }

        /// <summary>
        /// Gets or sets the report configuration.
        /// </summary>
        private List<ReportType> ReportConfiguration { get; set; }

        /// <summary>
        /// Gets the memorized report configuration.
        /// </summary>
        public List<ReportDescription> MemorizedReports
        {
            get
            {
                // Null until memorized reports have been read, or when the configuration has no
                // "Memorized Reports" entry.
                return this._memorizedReports == null ? null : this._memorizedReports.Reports;
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the sales chart data.
        /// </summary>
        public IEnumerable SalesChartData { get; set; }

        /// <summary>
        /// Gets or sets the customers chart data.
        /// </summary>
        public IEnumerable CustomersChartData { get; set; }

        /// <summary>
        /// Gets or sets the sales date.
        /// </summary>
        public string SalesDate { get; set; }

        /// <summary>
        /// Gets or sets the total sales.
        /// </summary>
        public string TotalSales { get; set; }

        /// <summary>
        /// Gets or sets the number of sales.
        /// </summary>
        public string NumSales { get; set; }

        /// <summary>
        /// Gets or sets the new customer date.
        /// </summary>
        public string NewCustomerDate { get; set; }

        /// <summary>
        /// Gets or sets the number of customers.
        /// </summary>
        public string NumCustomers { get; set; }

        /// <summary>
        /// Gets or sets the trending data set identity.
        /// </summary>
        public string TrendingDataSetID
        {
            get
            {
                return _trendingDataSetID;
            }
            set
            {
                if (_trendingDataSetID != value)
                {
                    _trendingDataSetID = value;
                    // A new data set changes the chart content, so the view is asked to refit
                    // before the binding updates.
                    NeedToResizeContent();
                    RaisePropertyChanged("TrendingDataSetID");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Department Sales.
        /// </summary>
        public IList DepartmentSalesChartData
        {
            get
            {
                return _departmentSalesChartData;
            }

            set
            {
                _departmentSalesChartData = value;
                RaisePropertyChanged("DepartmentSalesChartData");
            }
        }

        /// <summary>
        /// Gets or sets the department summary department.
        /// </summary>
        public string Department { get; set; }

        /// <summary>
        /// Gets or sets the department summary total sales.
        /// </summary>
        public string TotalDeptSales { get; set; }

        /// <summary>
        /// Gets the format used for the value axis labels.
        /// </summary>
        public string ValuesFormatString
        {
            // Up to two decimals and thousands separators, e.g. 12345.6 shows as "12,345.6".
            get { return "#,###.##"; }
        }

        /// <summary>
        /// Gets the start date.
        /// </summary>
        public DateTime StartDate
        {
            get
            {
                // Thirty days back from midnight today, e.g. today the 31st gives the 1st of the
                // same month.
                return DateTime.Today.Subtract(TimeSpan.FromDays(30));
            }
        }

        /// <summary>
        /// Gets the end date.
        /// </summary>
        public DateTime EndDate
        {
            get
            {
                return DateTime.Today;
            }
        }

        /// <summary>
        /// Gets the GoReports command.
        /// </summary>
        public ICommand GoReports { get; private set; }

        /// <summary>
        /// Gets the RunReport command.
        /// </summary>
        public ICommand RunReport { get; private set; }

        /// <summary>
        /// Gets the RefreshDepartmentSummary command.
        /// </summary>
        public ICommand RefreshDepartmentSummary { get; private set; }

        /// <summary>
        /// Used to notify the view that it needs to resize its content to fit.
        /// </summary>
        private readonly Subject<Unit> _selReportNotify = new Subject<Unit>();

        /// <summary>
        /// Notification for selected reporting state.
        /// </summary>
        private readonly Subject<Unit> _selReportingStateNotify = new Subject<Unit>();

        /// <summary>
        /// used for report completion notification
        /// </summary>
        private readonly Subject<Unit> _reportCompleted = new Subject<Unit>();

        /// <summary>
        /// Gets the selReport notifified obserbable
        /// </summary>
        public IObservable<Unit> SelReportNotify
        {
            get
            {
                return _selReportNotify;
            }
        }

        /// <summary>
        /// Gets the ACL for the module.
        /// </summary>
        public AccessControlList Acl { get; private set; }

        /// <summary>
        /// Updates the memorized reports.
        /// </summary>
        private void UpdateMemorizedReports()
        {
            // The name is passed already URL-encoded, while the lookup below uses the plain name
            // with a space.
            this.ReportConfiguration = ReportHelper.ReadReportType(this.Service, "Memorized%20Reports");
            // Find returns null when no entry matches, leaving MemorizedReports null.
            this._memorizedReports = this.ReportConfiguration.Find(a =>
                a.Name == "Memorized Reports");

            this.RaisePropertyChanged("MemorizedReports");
        }

        /// <summary>
        /// invoked to which refresh department summary
        /// </summary>
        private void ExecuteRefreshDepartmentSummary(object obj)
        {
            if (_salesDepartmentSummary != null)
            {
                // Clearing the chart first makes the old slices disappear while the filtered
                // report runs.
                this.DepartmentSalesChartData = null;
                // The command parameter becomes the filter preset, e.g. "week" gives
                // "&filterpreset=week".
                this._salesDepartmentSummary.FilterParameter = string.Format("&filterpreset={0}", obj);
                this.ReportsInProgress = true;
                // Does nothing until the department summary has run once and created its helper.
                this._salesDepartmentSummary.RunReportWithTag((int)DashboardReportsTag.DepartmentSummary);
            }
        }

        /// <summary>
        /// this method will be invoked to switch to a specified reports
        /// </summary>
        /// <param name="obj">
        /// this field indicates which report the user wants to switch to
        /// </param>
        private void ExecuteRunReport(object obj)
        {
            this.POSCommands.ExecuteCommand("ShowModal", "reports " + obj);
        }

        /// <summary>
        /// this method will be invoked to switch to reports modality
        /// </summary>
        /// <param name="obj">
        /// not used
        /// </param>
        private void ExecuteGoReports(object obj)
        {
            this.POSCommands.ExecuteCommand("ShowModal", "reports");
        }

        /// <summary>
        /// used to decide whether the user can switch to reports modality
        /// </summary>
        /// <param name="sender">
        /// variable for decision
        /// </param>
        /// <returns>
        /// true if the user can switch to reports modality
        /// </returns>
        private bool CanExecuteGoReports(object sender)
        {
            return this.POSCommands.CanExecuteShowModalCommand("reports");
        }

        /// <summary>
        /// this method will be called when service connected
        /// </summary>
        public void Connected()
        {
            this.UpdateMemorizedReports();
            this.RunDashboardReports(true);
        }

        /// <summary>
        /// Query DB for dashboard widgets
        /// </summary>
        public void RunDashboardReports(bool forceRefresh)
        {
            // Set before the checks so the panel shows busy at once; each branch that starts a
            // report returns, and every other path clears it at the end.
            this.ReportsInProgress = true;
            if (this.SelectedReport == null)
            {
                ReportsInProgress = false;
                return;
            }

            if (SelectedReport.StateName.Equals("SalesTrendsChartState", StringComparison.OrdinalIgnoreCase) &&
                SelectedReport.DataSetID.Equals("SalesTrend", StringComparison.OrdinalIgnoreCase))
            {
                // With forceRefresh false an existing helper is kept, so switching back to a chart
                // shows its last data without requerying.
                if (_salesReport == null || forceRefresh)
                {
                    // A new helper is made on each forced run and the handler is attached to it;
                    // the earlier helper is not stopped here.
                    this._salesReport = new ReportExecuteHelper(this.Service);
                    this._salesReport.ReportProcessFinished += new ReportingEvent(this.SalesReportFinished);
                    this._salesReport.RunReportWithTag((int)DashboardReportsTag.DailyTrends);
                    return;
                }
            }
            else if (SelectedReport.StateName.Equals("CustomerTrendsChartState", StringComparison.OrdinalIgnoreCase) &&
                SelectedReport.DataSetID.Equals("CustomersTrend", StringComparison.OrdinalIgnoreCase))
            {
                if (_customersReport == null || forceRefresh)
                {
                    this._customersReport = new ReportExecuteHelper(this.Service);
                    this._customersReport.ReportProcessFinished += new ReportingEvent(this.CustomerReportFinished);
                    this._customersReport.RunReportWithTag((int)DashboardReportsTag.CustomerTrends);
                    return;
                }
            }
            else if (SelectedReport.StateName.Equals("SalesYearOverYearState", StringComparison.OrdinalIgnoreCase))
            {
                if (_salesYearOverYearReport == null || forceRefresh)
                {
                    this._salesYearOverYearReport = new ReportExecuteHelper(this.Service);
                    this._salesYearOverYearReport.ReportProcessFinished += new ReportingEvent(this.SalesComparisonReportFinished);
                    // Year-over-year output is read as text through CustomReportResults instead of
                    // chart rows.
                    this._salesYearOverYearReport.IsCustomReport = true;
                    this._salesYearOverYearReport.RunReportWithTag((int)DashboardReportsTag.YearOverYear);
                    return;
                }
            }
            else if (SelectedReport.StateName.Equals("DepartmentSummaryState", StringComparison.OrdinalIgnoreCase))
            {
                if (_salesDepartmentSummary == null || forceRefresh)
                {
                    this._salesDepartmentSummary = new ReportExecuteHelper(this.Service);
                    this._salesDepartmentSummary.ReportProcessFinished += new ReportingEvent(this.DepartmentSummaryReportFinished);
                    this._salesDepartmentSummary.RunReportWithTag((int)DashboardReportsTag.DepartmentSummary);
                    return;
                }
            }

            this.ReportsInProgress = false;
        }

        /// <summary>
        /// this method will be invoked after department summary report is finished
        /// </summary>
        /// <param name="sender">
        /// report execute helper
        /// </param>
        /// <param name="args">
        /// not used
        /// </param>
        private void DepartmentSummaryReportFinished(object sender, EventArgs args)
        {
            // The summary fields and chart data all come from the same report rows, so they stay
            // consistent with one run.
            this.Department = ((ReportExecuteHelper)sender).ReportFieldByCaption("fldDCSName", ((ReportExecuteHelper)sender).ReportData);
            this.TotalDeptSales = ((ReportExecuteHelper)sender).ReportFieldByCaption("fldExtPrc", ((ReportExecuteHelper)sender).ReportData);
            this.DepartmentSalesChartData = ((ReportExecuteHelper)sender).ReportData;
            // The date range shown is the filter the helper actually ran with.
            this.DepartmentSummaryDateRange = ((ReportExecuteHelper)sender).Filter;
            // Completion is routed through a subject so the busy state is recomputed on the
            // dispatcher.
            _reportCompleted.OnNext(new Unit());
        }

        /// <summary>
        /// test if all of the reports and report downloaders are done
        /// </summary>
        /// <returns>
        /// true if any of reports and/or downloaderis running otherwise false.
        /// </returns>
        private bool ReportsAreRunning()
        {
            // Busy stays true while any of the four helpers is still running, not just the one
            // that finished.
            return ReportIsRunning(_salesReport) || ReportIsRunning(_customersReport) ||
                ReportIsRunning(_salesYearOverYearReport) || ReportIsRunning(_salesDepartmentSummary);
        }

        /// <summary>
        /// test if reports and report downloaders are done helper method
        /// </summary>
        /// <param name="report">
        /// report to test
        /// </param>
        /// <returns>
        /// true if reporting still ongoing false otherwise
        /// </returns>
        private bool ReportIsRunning(ReportExecuteHelper report)
        {
            return report != null && report.ReportInProgress;
        }

        /// <summary>
        /// Gets or sets the duration time for current shown department summary report
        /// </summary>
        public string DepartmentSummaryDateRange
        {
            get
            {
                return _departmentSummaryDateRange;
            }

            set
            {
                _departmentSummaryDateRange = value;
            }
        }

        /// <summary>
        /// this method will be invoked after sales year over year report is finished
        /// </summary>
        /// <param name="sender">
        /// the report download helper
        /// </param>
        /// <param name="args">
        /// this parameter is not used
        /// </param>
        private void SalesComparisonReportFinished(object sender, EventArgs args)
        {
            // No fields are copied here; the view reads YearOverYearSalesResults when all
            // properties are raised.
            _reportCompleted.OnNext(new Unit());
        }

        /// <summary>
        /// this method will be invoked after downloading a report for customers
        /// </summary>
        /// <param name="sender">
        /// the report download helper
        /// </param>
        /// <param name="args">
        /// this parameter is not used
        /// </param>
        private void CustomerReportFinished(object sender, EventArgs args)
        {
            this.NewCustomerDate = ((ReportExecuteHelper)sender).ReportFieldByCaption("fldCreationDate", ((ReportExecuteHelper)sender).ReportData);
            this.NumCustomers = ((ReportExecuteHelper)sender).ReportFieldByCaption("fldCustDummy", ((ReportExecuteHelper)sender).ReportData);
            this.CustomersChartData = ((ReportExecuteHelper)sender).ReportData;
            _reportCompleted.OnNext(new Unit());
        }

        /// <summary>
        /// update the busy state based on reports
        /// </summary>
        private void UpdateReportsState()
        {
            // An empty property name tells WPF that every property changed, covering the plain
            // auto-properties that raise nothing themselves.
            this.RaisePropertyChanged(string.Empty);
            // Recomputed from all helpers so one finishing report cannot clear busy while another
            // still runs.
            this.ReportsInProgress = ReportsAreRunning();
            NeedToResizeContent();
        }

        /// <summary>
        /// this method will be invoked after sales reports are finished.
        /// </summary>
        /// <param name="sender">
        /// the report download helper
        /// </param>
        /// <param name="args">
        /// this parameter is not used
        /// </param>
        private void SalesReportFinished(object sender, EventArgs args)
        {
            this.SalesDate = ((ReportExecuteHelper)sender).ReportFieldByCaption("fldDocDate", ((ReportExecuteHelper)sender).ReportData);
            this.TotalSales = ((ReportExecuteHelper)sender).ReportFieldByCaption("fldTotal", ((ReportExecuteHelper)sender).ReportData);
            this.NumSales = ((ReportExecuteHelper)sender).ReportFieldByCaption("fldDocDummy", ((ReportExecuteHelper)sender).ReportData);
            this.SalesChartData = ((ReportExecuteHelper)sender).ReportData;

            _reportCompleted.OnNext(new Unit());
        }

        /// <summary>
        /// service is disconnected the end
        /// </summary>
        public void Disconnected()
        {
            // Each helper is null until its report has run once.
            if (_salesReport != null)
            {
                _salesReport.StopCurrentReporting();
            }

            if (_customersReport != null)
            {
                _customersReport.StopCurrentReporting();
            }

            if (_salesYearOverYearReport != null)
            {
                _salesYearOverYearReport.StopCurrentReporting();
            }

            if (_salesDepartmentSummary != null)
            {
                _salesDepartmentSummary.StopCurrentReporting();
            }

            // Cleared directly, since stopped helpers raise no completion here.
            this.ReportsInProgress = false;
        }

        /// <summary>
        /// Gets the product sales last 30 days by year.
        /// </summary>
        public string YearOverYearSalesResults
        {
            get
            {
                // Null until the year-over-year report has been selected once.
                if (_salesYearOverYearReport == null)
                {
                    return null;
                }

                return _salesYearOverYearReport.CustomReportResults;
            }
        }

        /// <summary>
        /// Gets the available report states.
        /// </summary>
        public ObservableWrapper AvailableReports
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the selected report.
        /// </summary>
        public ReportStateDefinition SelectedReport
        {
            get
            {
                return this._selectedReport;
            }

            set
            {
                // Re-selecting the same report does nothing, so it will not requery.
                if (this._selectedReport != value)
                {
                    this._selectedReport = value;
                    if (this._selectedReport != null)
                    {
                        // A null selection keeps the previous data set id.
                        this.TrendingDataSetID = this._selectedReport.DataSetID;
                    }

                    // Not forced, so a report already loaded is shown without requerying.
                    this.RunDashboardReports(false);
                    this.RaisePropertyChanged("SelectedReport");
                    this.RaisePropertyChanged("SelectedReportState");
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected report state name.
        /// </summary>
        public string SelectedReportState
        {
            get
            {
                if (this.SelectedReport == null)
                {
                    return null;
                }

                return this.SelectedReport.StateName;
            }

            set
            {
                // Find gives null for an unknown or unavailable state, e.g. the customer chart
                // without customer access, and that clears the selection.
                this.SelectedReport = this._availableReports.Find(a => a.StateName.Equals(value, StringComparison.OrdinalIgnoreCase));
                // The requested state is kept even when not found, so it can be applied when the
                // list is rebuilt.
                _selectedReportStateOffline = value;
                _selReportingStateNotify.OnNext(new Unit());
            }
        }

        /// <summary>
        /// Method to force the container to resize its content to fit.
        /// </summary>
        public void NeedToResizeContent()
        {
            this._selReportNotify.OnNext(new Unit());
        }

        /// <summary>
        /// gets or sets reports state
        /// </summary>
        public bool ReportsInProgress
        {
            get 
            {
                return this._reportsInProgress;
            }

            set
            {
                this._reportsInProgress = value;
                this.RaisePropertyChanged("ReportsInProgress");
            }
        }

        /// <summary>
        /// update control
        /// </summary>
        void UpdateDashboardReports()
        {           
            // Cleared and refilled in place because AvailableReports wraps this same list.
            this._availableReports.Clear();

            this._availableReports.Add(new ReportStateDefinition("Total Sales Graph",
                "SalesTrendsChartState", "SalesTrend"));

            // The customer trend is offered only when the ACL has customer features enabled.
            if (Acl.Vcl["Feature/Customers/"] == System.Windows.Visibility.Visible)
            {
                this._availableReports.Add(new ReportStateDefinition("New Customers Graph",
                    "CustomerTrendsChartState", "CustomersTrend"));
            }
                       
            // These two states take an empty data set id, so RunDashboardReports matches them on
            // state name only.
            this._availableReports.Add(new ReportStateDefinition("Year Over Year Comparison",
                "SalesYearOverYearState", string.Empty));
            this._availableReports.Add(new ReportStateDefinition("Sales By Department Graph",
                "DepartmentSummaryState", string.Empty));

            this.AvailableReports.RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            
            // Falls back to the sales trend when no state has been requested yet.
            if (string.IsNullOrEmpty(_selectedReportStateOffline))
            {
                this.SelectedReportState = "SalesTrendsChartState";
            }
            else
            {
                // Restores the last requested state; if it is no longer in the list the selection
                // becomes null.
                this.SelectedReportState = _selectedReportStateOffline;
            }
        }
    }
}
