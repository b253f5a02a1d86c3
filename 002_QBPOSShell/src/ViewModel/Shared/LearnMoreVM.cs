/*
 * View model for a learn-more dialog; its caller fills in the URLs, the content and the intercept
 * command.
 */
using System;
using System.Windows.Input;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel.Shared
{
    class LearnMoreVM : ViewModelDlgBase
    {
        private readonly Preferences _prefs;

        public string NavigateURL { get; set; }
        public string InterceptURL { get; set; }
		public string IPDLearnMoreContent { get; set; }
        public ICommand InterceptCommand { get; set; }
        public LearnMoreVM(Preferences prefs)
        {
            _prefs = prefs;
        }

        /// <summary>
        /// Reads the preferences on each call and is true only when the license registration status
        /// is Enabled, ignoring case.
        /// </summary>
        public bool Registered { get { return string.Equals(_prefs.License.RegistrationStatus, "Enabled", StringComparison.OrdinalIgnoreCase); } }
    }
}
