/*
 * Builds a JSON body for a collection of departments, nesting the items under a Categories
 * object's Category list. Before serializing, it configures the resolver inherited from the base
 * serializer to ignore several flag and ID properties and to rename the metadata's last-updated
 * time, then hands that resolver to Newtonsoft.Json.
 */
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZenvoVel.Logging;
using Intuit.LORVIVIO.WebStorage.Model;



namespace Intuit.LORVIVIO.WebStorage.Serializers
{
    public class DepartmentJsonSerializer : JsonSerializers<Department>
    {
        public DepartmentJsonSerializer()
        {
            // With the base class appending "s", the plural resource name becomes "categories".
            ResourceName = "categorie"; 
        }


        public override string SerializeData(POSCollections<Department> content)
        {
            PosCategories category = new PosCategories
            {
                Categories = new Categories
                {
                    Category = LoadCategoryData(content)
                }
            };

            // These rules are applied to the inherited resolver on every call, just before it is
            // attached to the settings below.
            jsonResolver.IgnoreProperty(typeof(POSEntity), new[] { "SyncTokenSpecified", "SID", "IdSpecified"});
            jsonResolver.IgnoreProperty(typeof(MetaData), new[] { "CreateTimeSpecified", "LastUpdatedTimeSpecified", "ServerLastUpdatedTimeSpecified" });
            jsonResolver.RenameProperty(typeof(MetaData), "LastUpdatedTime", "ClientLastUpdatedTime");

            JsonSerializerSettings jsonSettings = new JsonSerializerSettings();
            jsonSettings.ContractResolver = jsonResolver;
            var contents = JsonConvert.SerializeObject(category, jsonSettings);
            return contents;
        }

        /// <summary>
        /// Copies the items into a new list for the Category property; a null content makes
        /// AddRange throw ArgumentNullException.
        /// </summary>
        private List<Department> LoadCategoryData(POSCollections<Department> content)
        {
            List<Department> category = new List<Department>();

            category.AddRange(content);

            return category;
        }

        /// <summary>
        /// These nested wrapper classes give the JSON its nesting: a Categories object holding a
        /// Category list of departments.
        /// </summary>
        public class PosCategories
        {
            public Categories Categories { get; set; }
           


        }
        public class Categories
        {
            public List<Department> Category { get; set; }
        }

    }
}
