/*
 * RestSharp deserializer contract for a POSEntity type, adding its singular and plural resource
 * names.
 */
using Intuit.LORVIVIO.WebStorage.Model;
using RestSharp.Deserializers;

namespace Intuit.LORVIVIO.WebStorage.Serializers
{
    public interface IJsonDeserializer<in T> : IDeserializer where T : POSEntity
    {
        string ResourceName { get; }
        string ResourceNamePlural { get; }
    }
}
