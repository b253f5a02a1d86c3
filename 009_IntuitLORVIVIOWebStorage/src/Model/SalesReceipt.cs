/*
 * A sales receipt made of one header plus its lines.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
namespace Intuit.LORVIVIO.WebStorage.Model
{
    public class SalesReceipt : POSEntity
    {
        public string Type { get; set; }
        public SalesReceiptHeader SalesReceiptHeader { get; set; }
        /// <summary>
        /// Items are written as repeated Line elements with no wrapping list element.
        /// </summary>
        [XmlElement("Line")]
        public List<Line> Lines { get; set; }

    }
}
