/*
 * Item and image models and their list roots for XmlSerializer. On Item, only Name, Desc and
 * Taxable sit in the cdm v3 namespace; the other fields use the default. Items and Images can only
 * be built from an existing sequence, since they have no parameterless constructor.
 */
namespace Intuit.LORVIVIO.WebStorage.Model
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class Item : POSEntity
    {
        [XmlElement(Namespace = "http://www.intuit.com/sb/cdm/v3")]
        public string Name { get; set; }

        [XmlElement(Namespace = "http://www.intuit.com/sb/cdm/v3")]
        public string Desc { get; set; }

        [XmlElement(Namespace = "http://www.intuit.com/sb/cdm/v3")]
        public bool Taxable { get; set; }

        public string DataState { get; set; }
        public string ItemType { get; set; }
        public int? ItemNumber { get; set; }
        public string Comments { get; set; }
        public ulong? DepartmentRef { get; set; }

        /// <summary>
        /// Each price is written as a repeated ItemPrice element, with no wrapper element around
        /// them.
        /// </summary>
        [XmlElement("ItemPrice")]
        public List<ItemPrice> Prices { get; set; }

        public bool UseForMobile { get; set; }
        public string ItemSize { get; set; }
        public string ItemAttribute { get; set; }
    }

    public class ItemPrice
    {
        public int PriceLevel { get; set; }
        public double Amount { get; set; }
    }

    [XmlRoot("Items")]
    public class Items : POSCollections<Item>
    {
        public Items(IEnumerable<Item> items) : base(items)
        {
        }
    }

    public class ItemImage : POSEntity
    {
        public string DataState { get; set; }
        /// <summary>
        /// ItemRef is a non-nullable ulong, so it is written as 0 when it has not been set.
        /// </summary>
        public ulong ItemRef { get; set; }
        public string Type { get; set; }
        public string Image { get; set; }

        /// <summary>
        /// ItemName is never written to or read from the XML.
        /// </summary>
        [XmlIgnore]
        public string ItemName { get; set; }
    }

    [XmlRoot("ItemImages")]
    public class Images : POSCollections<ItemImage>
    {
        public Images(IEnumerable<ItemImage> items) : base(items)
        {
        }
    }
}
