/*
 * Describes a report type and the reports under it. ReadReportType creates one per type and fills
 * each ReportDescription from the service's report config responses.
 */
namespace Intuit.LORVIVIO.QBPOSInterop
{
    using System.Collections.Generic;

    public class ReportType
    {
        /// <summary>
        /// The list starts empty, so callers can Add without a null check, but the setter can
        /// replace it with any list, including null.
        /// </summary>
        private List<ReportDescription> _reports = new List<ReportDescription>();

        public string Name { get; internal set; }

        public string Description { get; internal set; }

        public List<ReportDescription> Reports
        {
            get
            {
                return this._reports;
            }

            set
            {
                this._reports = value;
            }
        }
    }

    public class ReportDescription
    {
        public long Sid { get; internal set; }

        public bool Visible { get; internal set; }

        public string Output { get; internal set; }

        public string SubType { get; internal set; }

        public string Name { get; internal set; }

        public string Description { get; internal set; }
    }
}
