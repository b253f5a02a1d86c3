/*
 * A ServiceData that reads its own values from storage the first time any field is requested.
 */
namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class TempServiceData : ServiceData
    {
        public TempServiceData(long? id, ServiceSchema schema, IServiceStorage storage)
            : base(id, schema, storage)
        {
        }

        public override object GetFieldValue(string name)
        {
            // The record is marked read before reading so the fetch happens only once.
            if (!IsRead)
            {
                IsRead = true;
                ServiceHelper.ReadServiceData(_storage, this);
            }

            return base.GetFieldValue(name);
        }
    }
}
