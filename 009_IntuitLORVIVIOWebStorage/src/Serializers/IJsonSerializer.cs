/*
 * RestSharp serializer contract for a POSEntity type, exposing its singular and plural resource
 * names.
 */
using Intuit.LORVIVIO.WebStorage.Model;
using RestSharp.Serializers;

namespace Intuit.LORVIVIO.WebStorage.Serializers
{
    public interface IJsonSerializer<in T> : ISerializer where T : POSEntity
    {
        string ResourceName { get; }
        string ResourceNamePlural { get; }
    }
}
