using System.Xml.Linq;

namespace Intuit.LORVIVIO.WebStorage
{
    /// <summary>
    /// XML namespaces of the store's v1 resources. Internal, so callers that import both this
    /// namespace and Intuit.LORVIVIO.Common still see one XdomHelper.
    /// </summary>
    internal static class XdomHelper
    {
        public static readonly XNamespace POSResource = "http://www.intuit.com/sb/pos/v1";
        public static readonly XNamespace CDMResource = "http://www.intuit.com/sb/cdm/v3";
        public static readonly XNamespace XMLSContext = "http://www.w3.org/2001/XMLSchema-instance";
    }
}
