/*
 * Gathers generic helpers for turning POS entity collections into and out of XML text.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Intuit.LORVIVIO.QBOEConnector
{
    using Model;

    /// <summary>
    /// Helper methods for POSEntity
    /// </summary>
    public static class POSUtility
    {
        #region Helper methods for POSEntity collections

        public static IEnumerable<T> ParseInput<T>(string input) where T : POSEntity
        {
            // XElement.Parse throws XmlException on malformed input, so bad input fails here.
            var xml = XElement.Parse(input);
            

            return null;
        }

        public static string Serialize<T>(IEnumerable<T> data) where T : POSEntity
        {
            return null;
        }

        #endregion
    }
}
