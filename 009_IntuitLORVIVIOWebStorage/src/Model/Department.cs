/*
 * Base entity, department model and list root types for XmlSerializer. POSEntity places Id,
 * SyncToken, MetaData and ExternalKey in the cdm v3 namespace. It uses the Specified convention so
 * that null values produce no element, and SID is never written or read.
 */
namespace Intuit.LORVIVIO.WebStorage.Model
{
    using System.Xml.Serialization;

    public class POSEntity
    {
        [XmlIgnore]
        public long SID { get; set; }

        [XmlElement(Namespace = "http://www.intuit.com/sb/cdm/v3")]
        public ulong? Id { get; set; }

        /// <summary>
        /// XmlSerializer checks a bool named after a member plus Specified to decide whether to
        /// write that member. This one has no setter, so it only controls writing and always
        /// follows Id.
        /// </summary>
        public bool IdSpecified { get { return Id.HasValue; } }

        [XmlElement(Namespace = "http://www.intuit.com/sb/cdm/v3")]
        public uint? SyncToken { get; set; }

        public bool SyncTokenSpecified { get { return SyncToken.HasValue; } }

        [XmlElement(Namespace = "http://www.intuit.com/sb/cdm/v3")]
        public MetaData MetaData { get; set; }

        [XmlElement(Namespace = "http://www.intuit.com/sb/cdm/v3")]
        public string ExternalKey { get; set; }

        public string Error { get; set; }
    }

    public class Department : POSEntity
    {
        public string DataState { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
    }

    /// <summary>
    /// Element types are limited to POSEntity subclasses, and the parameterless constructor lets
    /// derived roots start empty.
    /// </summary>
    public class POSCollections<T> : System.Collections.Generic.List<T>
        where T : POSEntity
    {
        public POSCollections()
        {
        }

        public POSCollections(System.Collections.Generic.IEnumerable<T> entities) : base(entities)
        {
        }
    }

    /// <summary>
    /// Constructible empty or from a sequence; the parameterless one is required by XmlSerializer.
    /// </summary>
    [XmlRoot("Departments")]
    public class Departments : POSCollections<Department>
    {
        public Departments()
        {
        }

        public Departments(System.Collections.Generic.IEnumerable<Department> departments) : base(departments)
        {
        }
    }
}
