/*
 * Begins, ends or cancels an edit on a given ServiceData instance.
 */
namespace Intuit.LORVIVIO.QBPOSInterop
{
    public interface IServiceDataEditor
    {
        void BeginEdit(ServiceData serviceData);
        void EndEdit(ServiceData serviceData);
        void CancelEdit(ServiceData serviceData);
    }
}
