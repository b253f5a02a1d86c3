/*
 * Choices for a REST error: do nothing, log it, or throw.
 */
namespace Intuit.LORVIVIO.QBPOSInterop
{
    public enum RestErrorAction
    {
        None,
        Log,
        Throw
    }
}
