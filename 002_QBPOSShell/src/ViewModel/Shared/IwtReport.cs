/*
 * Plain data holder pairing a report's name and group with a command and an SID.
 */
using System.Windows.Input;

namespace QBPOSShell.ViewModel.Shared
{
    public class IwtReport
    {
        public string ReportName { get; set; }

        public string ReportGroup { get; set; }

        public ICommand Command { get; set; }

        public long SID { get; set; }
    }
}
