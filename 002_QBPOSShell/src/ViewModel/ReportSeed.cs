/*
 * Plain data holders for reports: a seed pairing an SID with a filter string, heading text with
 * title, subtitle and filter, and two column arrays.
 */
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel
{
    public class ReportSeed
    {
        public long SID { get; set; }
        public string Filter { get; set; }
    }

    public class ReportHeading
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Filter { get; set; }
    }

    public class ReportColumns
    {
        public ReportColumn[] Columns { get; set; }
        public ReportColumn[] DetailColumns { get; set; }
    }
}
