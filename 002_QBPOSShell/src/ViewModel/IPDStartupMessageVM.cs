/*
 * Holds a dialog's startup message; IsIPDVisible is true only when that message is neither null
 * nor empty.
 */
using Intuit.LORVIVIO.Common;

namespace QBPOSShell.ViewModel
{
    public class IPDStartupMessageVM : ViewModelDlgBase
    {
        public string StartupMessage { get; set; }
        public bool IsIPDVisible { get { return !string.IsNullOrEmpty(StartupMessage); } }
       
    }
}
