/*
 * Holds an upgrade call's outcome: its status, an error message and whether gifts are enabled.
 */
namespace QBPOSShell.CloudSync.Authentication
{
    public class MSUpgradeResult
    {
        public UACallStatus Status { get; set; }
        public string ErrorMessage { get; set; }
        public bool IsGiftEnabled { get; set; }
    }
}
