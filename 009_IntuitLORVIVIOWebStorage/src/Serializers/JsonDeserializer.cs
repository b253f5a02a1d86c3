/*
 * Turns a response's JSON body into a Json.NET dynamic object and hands it to GetData, which
 * subclasses can override to build the POSCollections<T> that is returned.
 */
using Intuit.LORVIVIO.WebStorage.Model;
using ZenvoVel.Logging;
using Newtonsoft.Json;
using RestSharp.Deserializers;

namespace Intuit.LORVIVIO.WebStorage.Serializers
{
    public class JsonDeserializer<T> : IJsonDeserializer<T> where T : POSEntity
    {
        protected readonly Logger Logger;

        public JsonDeserializer()
        {
            Logger = new Logger(GetType());
        }

        public virtual POSCollections<T> GetData(dynamic data)
        {
            return data;
        }

        /// <summary>
        /// Because data is dynamic, GetData binds at run time and its result converts to T1 at run
        /// time, so a T1 that result cannot convert to fails only then.
        /// </summary>
        public T1 Deserialize<T1>(RestSharp.IRestResponse response)
        {
            dynamic data = JsonConvert.DeserializeObject(response.Content);
            var dataItems = GetData(data);
            return dataItems;
        }

        /// <summary>
        /// None of these five properties are read within this class.
        /// </summary>
        public string DateFormat { get; set; }
        public string Namespace { get; set; }
        public string RootElement { get; set; }
        public string ResourceName { get; set; }
        public string ResourceNamePlural { get; set; }
    }
}
