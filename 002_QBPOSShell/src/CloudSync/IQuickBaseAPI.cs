/*
 * Contract for adding, editing and querying records in a database chosen by id, with XML documents
 * as results.
 */
namespace QBPOSShell.CloudSync
{
    using System.Xml;

    interface IQuickBaseAPI
    {
        XmlDocument AddNewQuickBaseRecord(XmlDocument EcommParameters, string dataBaseId);
        XmlDocument EditQuickBaseRecord(XmlDocument EcommParameters, string dataBaseId);
        XmlDocument DoQuickBaseQuery(string QueryParameter, string dataBaseId);
    }
}
