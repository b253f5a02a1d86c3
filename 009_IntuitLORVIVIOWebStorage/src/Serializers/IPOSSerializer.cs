/*
 * RestSharp XML serializer contract limited to POSEntity types, which also carries the entity's
 * singular and plural resource names.
 */
using Intuit.LORVIVIO.WebStorage.Model;
using RestSharp.Serializers;

namespace Intuit.LORVIVIO.WebStorage.Serializers
{
    public interface IPOSSerializer<in T> : RestSharp.Serialization.Xml.IXmlSerializer where T : POSEntity
    {
        string ResourceName { get; }
        string ResourceNamePlural { get; }
    }
}
