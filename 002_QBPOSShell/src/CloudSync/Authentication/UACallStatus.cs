/*
 * Outcome of a call: success, or one of two kinds of failure.
 */
namespace QBPOSShell.CloudSync.Authentication
{
    // GoPayment
    public enum UACallStatus:int
    {
        Success,
        MASFailure,
        GiftFailure
    }
}
