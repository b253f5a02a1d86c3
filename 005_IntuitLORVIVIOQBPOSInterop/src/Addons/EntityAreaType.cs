/*
 * Two entity areas, List and Edit; List is zero, the default.
 */
namespace Intuit.LORVIVIO.QBPOSInterop.Addons
{
    public enum EntityAreaType
    {
        List, Edit
    }
}
