/*
 * Nullable timestamps for an entity, all in the cdm v3 namespace. Each Specified property tells
 * XmlSerializer to write its timestamp only when it has a value, so unset times produce no
 * element.
 */
namespace Intuit.LORVIVIO.WebStorage.Model
{
    using System;
    using System.Xml.Serialization;

    public class MetaData
    {
        [XmlElement(Namespace = "http://www.intuit.com/sb/cdm/v3")]
        public DateTime? CreateTime { get; set; }

        public bool CreateTimeSpecified { get { return CreateTime.HasValue; } }

        [XmlElement(Namespace = "http://www.intuit.com/sb/cdm/v3")]
        public DateTime? LastUpdatedTime { get; set; }

        public bool LastUpdatedTimeSpecified { get { return LastUpdatedTime.HasValue; } }

        [XmlElement(Namespace = "http://www.intuit.com/sb/cdm/v3")]
        public DateTime? ServerLastUpdatedTime { get; set; }

        public bool ServerLastUpdatedTimeSpecified { get { return ServerLastUpdatedTime.HasValue; } }
    }
}
