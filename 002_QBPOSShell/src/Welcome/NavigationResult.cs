/*
 * Outcome of handling a navigation: unhandled, handled, or handled and close.
 */
namespace QBPOSShell.Welcome
{
    public enum NavigationResult
    {
       Unhandled,
       Handled,
       HandledAndClose
    }
}
