namespace QBPOSShell.ViewModel.Reports
{
    /// <summary>
    /// The engine's tags of the reports the home page's widget runs (report/config?tag=).
    /// </summary>
    public enum DashboardReportsTag
    {
        DailyTrends = 1,
        CustomerTrends,
        YearOverYear,
        DepartmentSummary
    }
}
