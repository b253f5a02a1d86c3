using Intuit.LORVIVIO.WebStorage.Model;

namespace Intuit.LORVIVIO.WebStorage.Serializers
{
    using Intuit.LORVIVIO.WebStorage.Model;
    public partial class PostDeserializer : JsonDeserializer<CdmObject>
    {
        /// <summary>
        /// Constructor for Post
        /// </summary>
        public PostDeserializer()
            : base()
        {
        }  

        /// <summary>
        /// The bulk reply is a list with one result per sent record, matched to it by ExternalKey;
        /// ErrorCode 0 means the record was saved.
        /// </summary>
        public override POSCollections<CdmObject> GetData(dynamic data)
        {
            var results = new POSCollections<CdmObject>();
            if (data == null)
                return results;
            for (var i = 0; i < data.Count; i++)
            {
                results.Add(new CdmObject
                {
                    ExternalKey = data[i].ExternalKey,
                    Id = data[i].Id,
                    SyncToken = data[i].SyncToken,
                    ErrorCode = data[i].ErrorCode != null ? (int)data[i].ErrorCode : 0,
                    Message = data[i].Message,
                    Cause = data[i].Cause
                });
            }
            return results;
        }
    }
}
