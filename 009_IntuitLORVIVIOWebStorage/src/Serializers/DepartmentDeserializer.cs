/*
 * Turns a dynamic JSON result whose entries sit under Categories.Category into a collection of
 * Department objects. The constructor sets the root element and resource name on the base
 * deserializer, and GetData walks the entries in order, copying each one's fields and metadata. A
 * failure on one entry is recorded on that Department and logged, and the loop moves on, so one
 * bad entry does not stop the rest.
 */
#region Using Directives
using System;
using Intuit.LORVIVIO.WebStorage.Model;
using ZenvoVel.Logging;
#endregion

namespace Intuit.LORVIVIO.WebStorage.Serializers
{
    public class DepartmentDeserializer : JsonDeserializer<Department>
    {
        public DepartmentDeserializer()
        {
            RootElement = "Department";
            ResourceName = "categories";
        }

        public override POSCollections<Department> GetData(dynamic data)
        {
            var result = new POSCollections<Department>();

            // A missing level at any depth or an empty list yields an empty collection rather than
            // an exception.
            if (data != null && data.Categories != null && data.Categories.Category != null && data.Categories.Category.Count > 0)
            {
                for (var i = 0; i < data.Categories.Category.Count; i++)
                {
                    var department = new Department();

                    // Fields are assigned one at a time, so if an assignment throws, the fields
                    // set before it stay filled and the rest keep their defaults.
                    try
                    {
                        department.Id = data.Categories.Category[i].Id;
                        department.SyncToken = data.Categories.Category[i].SyncToken;
                        department.Name = data.Categories.Category[i].Name;
                        department.ExternalKey = data.Categories.Category[i].ExternalKey;

                        // Each timestamp falls back to null when the entry has no Metadata; only
                        // LastUpdatedTime goes through Convert.ToDateTime and is shifted to UTC.
                        var metaData = new MetaData
                        {
                            CreateTime =
                                data.Categories.Category[i].Metadata != null
                                    ? data.Categories.Category[i].Metadata.CreateTime
                                    : null,
                            ServerLastUpdatedTime =
                                data.Categories.Category[i].Metadata != null
                                    ? data.Categories.Category[i].Metadata.ServerLastUpdatedTime
                                    : null,
                            // Read under ClientLastUpdatedTime, the name the serializer sends.
                            LastUpdatedTime =
                                data.Categories.Category[i].Metadata != null &&
                                data.Categories.Category[i].Metadata.ClientLastUpdatedTime != null
                                    ? Convert.ToDateTime(
                                        data.Categories.Category[i].Metadata.ClientLastUpdatedTime).ToUniversalTime()
                                    : null
                        };

                        department.MetaData = metaData;

                        department.DataState = data.Categories.Category[i].DataState;
                        department.Code = data.Categories.Category[i].Code;
                    }
                    catch (Exception ex)
                    {
                        department.Error = ex.Message;
                        Logger.Debug(string.Format(" An Error occured while syncing department, department id # {0} with error {1}",
                                             new object[] { department.Id, ex.Message }));
                    }

                    // Entries that failed are still added with Error set, so the result holds one
                    // Department per input entry.
                    result.Add(department);
                }
            }

            return result;
        }
    }
}
