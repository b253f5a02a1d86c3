using Intuit.LORVIVIO.Common;

namespace QBPOSShell.PreMFA
{
    /// <summary>
    /// The sign-in security opt-in prompt shown on the shell's overlay; the newest one can be shown
    /// again from the switcher while it can still be shown.
    /// </summary>
    public class PreMFAVM : ViewModelBase
    {
        public PreMFAVM()
        {
            LastCreatedVm = this;
        }

        public static PreMFAVM LastCreatedVm { get; private set; }

        public bool CanShow { get; set; }
    }
}
