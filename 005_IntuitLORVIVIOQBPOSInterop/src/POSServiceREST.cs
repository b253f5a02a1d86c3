/*
 * Two exception types for REST replies: one takes an XML reply as its message, the other a raw
 * response string.
 */
using System;
using System.Xml.Linq;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class RESTInterpretationException : Exception
    {
        public RESTInterpretationException(XElement xml) : base(xml.ToString()) { }
    }

    public class RESTParseException : Exception
    {
        public RESTParseException(string response) : base(response) { }
    }
}
