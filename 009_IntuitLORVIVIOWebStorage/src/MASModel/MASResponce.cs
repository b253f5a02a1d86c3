/*
 * Response object graph that XmlSerializer fills from the QBMSXML reply. MASProcessor reads either
 * the query result or the modify result out of QBMSXMLMsgsRs, and either one is null when the
 * reply lacks that element.
 */
namespace Intuit.LORVIVIO.WebStorage.MASModel
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [XmlRoot("QBMSXML")]
    public class QBMSXMLResponce
    {
        public QBMSXMLMsgsRs QBMSXMLMsgsRs { get; set; }
    }

    public class QBMSXMLMsgsRs
    {
        public MerchantAccountQueryRs MerchantAccountQueryRs { get; set; }
        public MerchantAccountModRs MerchantAccountModRs { get; set; }
    }

    public class MerchantAccountQueryRs
    {
        /// <summary>
        /// statusCode is read from an XML attribute on the element, not from a child element.
        /// </summary>
        [XmlAttribute(DataType = "int")]
        public int statusCode { get; set; }

        public string MerchantAccountNumber { get; set; }

        public double ConvenienceFees { get; set; }

        /// <summary>
        /// Each repeated CreditCardType element becomes one list entry, with no wrapper element
        /// around them.
        /// </summary>
        [XmlElement("CreditCardType")]
        public List<string> CreditCardType { get; set; }

        public bool IsCheckAccepted { get; set; }

        public int? BatchCloseHour { get; set; }

        public bool IsPayPageEnabled { get; set; }

        public bool IsGiftCardAccepted { get; set; }

        public bool IsPOSEnabled { get; set; }

        public string StatusDetail { get; set; }
    }

    public class MerchantAccountModRs
    {
        public string StatusDetail { get; set; }
    }
}
