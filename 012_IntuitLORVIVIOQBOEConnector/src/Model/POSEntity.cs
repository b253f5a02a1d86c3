/*
 * Plain data classes for point-of-sale records: POSEntity carries the key, the timestamps and the
 * remote id and sync token shared by every entity, and POSCustomer adds the name fields.
 */
namespace Intuit.LORVIVIO.QBOEConnector.Model
{
    public class POSEntity
    {
        public long SID { get; set; }
        public System.DateTime CreateTime { get; set; }
        public System.DateTime LastUpdatedTime { get; set; }
        public uint QboId { get; set; }
        public uint SyncToken { get; set; }
        public System.DateTime QboSyncVersion { get; set; }
    }

    public class POSCustomer : POSEntity
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
