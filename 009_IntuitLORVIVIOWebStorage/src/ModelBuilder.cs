/*
 * Request helpers: ProcessRequest wraps a request's begin/end response pair as an observable,
 * MASTicket forms the sign-on ticket, and QBMSXMLWriter writes indented XML headed by a qbmsxml
 * processing instruction.
 */
namespace Intuit.LORVIVIO.WebStorage
{
    using System;
    using System.IO;
    using System.Net;
    using System.Reactive.Linq;
    using System.Text;

    public static class ObservableHelper
    {
        public static IObservable<WebResponse> ProcessRequest(this WebRequest wr)
        {
            // The trailing call starts BeginGetResponse immediately, so the response is requested
            // here, not on subscription.
            return Observable.FromAsyncPattern<WebResponse>(wr.BeginGetResponse, wr.EndGetResponse)();
        }
    }

    public static class ModelExtensions
    {
        public static string MASTicket(this Model.User user)
        {
            return user.Ticket + ":" + user.CurrentRealmId;
        }
    }

    public class QBMSXMLWriter : System.Xml.XmlTextWriter
    {
        public QBMSXMLWriter(Stream w, Encoding encoding)
            : base(w, encoding)
        {
            Formatting = System.Xml.Formatting.Indented;
        }

        public override void WriteStartDocument()
        {
            base.WriteStartDocument();
            base.WriteProcessingInstruction("qbmsxml", "version=\"5.1\"");
        }
    }
}
