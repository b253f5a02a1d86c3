/*
 * Callback contract for receiving a report in parts: lifecycle signals, headings, column
 * definitions, typed rows linked to a parent row, and an XML addendum.
 */
using System.Xml.Linq;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public interface IReportProcess
    {
       
        void ProcessStarted();
        void ProcessFinished();
        void InstanceCreated();

        bool ProcessReportHeadings(string title, string subtitle, string reportFilter);

        bool ProcessReportColumns(ReportColumn[] columns, ReportColumn[] detailColumns);

        object ProcessReportRow(object parentRow, object[] values, RowType rowType);

        bool ProcessReportAddendum(XElement addendum);
    }
}
