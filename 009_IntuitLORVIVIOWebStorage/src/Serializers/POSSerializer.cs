/*
 * Serializes objects to UTF-8 XML in the POS resource namespace, declaring cdm and xsi prefixes,
 * and names the REST resource each entity type maps to. Subclasses set the root element and
 * resource name for departments, item images and items, and the plural resource name is derived
 * from the singular.
 */
using System.Text;
using Intuit.LORVIVIO.WebStorage.Model;
using RestSharp.Serializers;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Intuit.LORVIVIO.WebStorage.Serializers
{
    public class POSSerializer<T> : IPOSSerializer<T> where T : POSEntity
    {
        private readonly XNamespace _defNs = XdomHelper.POSResource;
        private readonly XNamespace _cdm = XdomHelper.CDMResource;
        private readonly XNamespace _xmlNs = XdomHelper.XMLSContext;

        public POSSerializer()
        {
            ContentType = "application/xml";
        }

        public string Serialize(object obj)
        {
            var memoryStream = new MemoryStream();
            var namNamespaces = new XmlSerializerNamespaces();
            // Registering these prefixes makes the output use cdm and xsi rather than generated
            // prefixes.
            namNamespaces.Add("cdm", _cdm.ToString());
            namNamespaces.Add("xsi", _xmlNs.ToString());
            // Uses the runtime type of obj, not T, so a derived instance serializes with its own
            // members.
            var serializer = new System.Xml.Serialization.XmlSerializer(obj.GetType(), _defNs.ToString());
            serializer.Serialize(new StreamWriter(memoryStream), obj, namNamespaces);
            var data = memoryStream.ToArray();
            // Decoded as UTF-8 to match the StreamWriter's default encoding.
            return Encoding.UTF8.GetString(data);
        }

        public string RootElement { get; set; }
        public string Namespace { get; set; }
        public string DateFormat { get; set; }
        public string ContentType { get; set; }
        public string ResourceName { get; set; }

        /// <summary>
        /// Appends 's', so "department" gives "departments" and "image" gives "images"; with
        /// ResourceName unset the result is just "s".
        /// </summary>
        public string ResourceNamePlural {get { return ResourceName + 's'; }}
    }

    public class DepartmentSerializer : POSSerializer<Department>
    {
        public DepartmentSerializer()
        {
            RootElement = "Department";
            ResourceName = "department";
        }
    }

    public class ItemImageSerializer : POSSerializer<ItemImage>
    {
        public ItemImageSerializer()
        {
            RootElement = "ItemImage";
            // The resource name is "image" rather than a form of the root element, so the plural
            // is "images".
            ResourceName = "image";
        }
    }

    public class ItemSerializer : POSSerializer<Item>
    {
        public ItemSerializer()
        {
            RootElement = "Item";
            ResourceName = "item";
        }
    }
}
