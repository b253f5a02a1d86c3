/*
 * Base JSON serializer for POS entities, exposed to RestSharp through ISerializer. Serialize casts
 * the object to a collection of T and forwards it to the virtual SerializeData, which subclasses
 * override; the base version returns an empty string. The constructor creates a logger for the
 * runtime type, plus a contract resolver and a date converter that subclasses reuse.
 */
using ZenvoVel.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using RestSharp.Serializers;
using Intuit.LORVIVIO.WebStorage.Model;



namespace Intuit.LORVIVIO.WebStorage.Serializers
{
    public class JsonSerializers<T> : IJsonSerializer<T>, ISerializer
        where T : POSEntity
    {
        protected PropertyRenameAndIgnoreSerializerContractResolver jsonResolver;
        protected ISODateTimeConverter jsonFormatter;
        protected readonly Logger Logger;

        public JsonSerializers()
        {
            Logger = new Logger(GetType());
            jsonResolver = new PropertyRenameAndIgnoreSerializerContractResolver();
            jsonFormatter = new ISODateTimeConverter(Logger);
        }
        public string Serialize(object obj)
        {
            // When obj is not a POSCollections<T>, the as cast yields null, which is passed on to
            // SerializeData.
            return SerializeData(obj as POSCollections<T>);
        }

        public string RootElement { get; set; }
        public string Namespace { get; set; }
        public string DateFormat { get; set; }
        public string ContentType { get; set; }


        public string ResourceName { get; set; }
        /// <summary>
        /// Derived by appending "s", so "categorie" gives "categories", and a null ResourceName
        /// gives "s".
        /// </summary>
        public string ResourceNamePlural { get { return ResourceName + "s"; } }

        public virtual string SerializeData(POSCollections<T> content)
        {
            return "";
        }

    }
}
