/*
 * Sort direction; None is zero, so it is the default value.
 */
namespace Intuit.LORVIVIO.QBPOSInterop
{
    public enum SortOrder
    {
        None, Asc, Desc
    }
}
