using System.Windows.Input;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop.ACL;

namespace QBPOSShell.ViewModel.Shared
{
    /// <summary>
    /// An entry of the Ctrl+Tab switcher and the Windows menu: its caption, group, navigation trace
    /// and the command that reopens it (run with the entry as its parameter).
    /// </summary>
    public class SwitchToCommand
    {
        public SwitchToCommand(string caption)
        {
            Caption = caption;
        }

        public AccessControlList Acl { get; set; }
        public string Caption { get; set; }
        public string SwitchGroup { get; set; }
        public bool IsSeparator { get; set; }
        public NavTrace Trace { get; set; }
        public ICommand TargetCommand { get; set; }
    }
}
