/*
 * Request object graph that XmlSerializer turns into a QBMSXML document: a sign-on block carrying
 * the session ticket, and a message block. Null reference properties are left out of the XML, so
 * the message block carries only whichever of the query or modify requests has been set.
 */
namespace Intuit.LORVIVIO.WebStorage.MASModel
{
    using System;
    using System.Xml.Serialization;

    [XmlRoot("QBMSXML")]
    public class QBMSXMLRequest
    {
        public SignonMsgsRq SignonMsgsRq { get; set; }
        public QBMSXMLMsgsRq QBMSXMLMsgsRq { get; set; }
    }

    public class SignonMsgsRq
    {
        public SignonTicketRq SignonTicketRq { get; set; }
    }

    public class SignonTicketRq
    {
        public DateTime ClientDateTime { get; set; }
        public string SessionTicket { get; set; }
        public string InstallationID { get; set; }
        public int AppID { get; set; }
    }

    public class QBMSXMLMsgsRq
    {
        public MerchantAccountQueryRq MerchantAccountQueryRq { get; set; }
        public MerchantAccountModRq MerchantAccountModRq { get; set; }
    }

    public class MerchantAccountQueryRq
    {
    }

    public class MerchantAccountModRq
    {
        public string BatchCloseHour { get; set; }

        public string BatchCloseTimeDel { get; set; }
    }
}
