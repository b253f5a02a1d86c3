/*
 * Adapts IProgressBar onto ShellVM, so visibility and message text are read from and written
 * straight to the shell view model's properties, with no state kept here.
 */
using Intuit.LORVIVIO.Common;

namespace QBPOSShell.ViewModel
{
    public class ProgressBar : IProgressBar
    {
        private readonly ShellVM _shell;

        public ProgressBar(ShellVM shell)
        {
            _shell = shell;
        }

        public bool IsVisible
        {
            get
            {
                return _shell.ShowProgressBar;
            }
            set
            {
                _shell.ShowProgressBar = value;
            }
        }

        public void ShowMessage(string body)
        {
            _shell.ProgressMessageText = body;
        }
    }
}
