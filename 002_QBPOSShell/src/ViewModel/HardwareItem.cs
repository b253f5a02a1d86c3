/*
 * Holds one hardware device row for display; PrefExists decides whether the stored value or a
 * setup prompt is shown and which button caption appears.
 */
namespace QBPOSShell.ViewModel
{
    public class HardwareItem
    {
        public bool PrefExists { get; set; }
        public string DeviceTitle { get; set; }
        public string LineLabel { get; set; }
        public string LineNote { get; set; }

        private string _value;
        public string Value
        {
            get
            {
                // Until PrefExists is true, Value reads as the setup prompt, but a value set
                // earlier is kept and shows once it turns true.
                return PrefExists ? _value : CsNotSetupYet;
            }
            set
            {
                _value = value;
            }
        }
        public string HardwareTag { get; set; }

        private const string CsNotSetupYet = "Click Setup to use this device";

        public string ButtonText {
            get { return !PrefExists ? "Setup" : "Configure / Test"; }
        }

        public bool ShowSetupButton 
        {
            // Rows with a null or empty device title get no setup button.
            get { return !string.IsNullOrEmpty(DeviceTitle); }
        }
    }
}
