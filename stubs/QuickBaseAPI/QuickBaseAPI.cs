// Stand-in for the client of the online database service the e-commerce flow stores its
// subscriber records in (the service can't be had here and the tree names no address for it).
// It keeps each database's records in the process: API_AddRecord, API_EditRecord and API_DoQuery
// take the request documents EcommerceAuthentication builds and answer in the service's reply
// form (<qdbapi><errcode/><errtext/><record rid=".."><verified/>..</record></qdbapi>).
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace QBPOSShell.CloudSync
{
    public class QuickBaseAPI : IQuickBaseAPI
    {
        // The subscriber table's fields by id, named as the reply's record elements name them.
        private static readonly Dictionary<string, string> FieldNames = new Dictionary<string, string>
        {
            { "7", "dbid" }, { "8", "subscriberid" }, { "9", "planname" }, { "10", "activatedon" }, { "11", "verified" }
        };

        private readonly Dictionary<string, List<Dictionary<string, string>>> _tables = new Dictionary<string, List<Dictionary<string, string>>>();
        private int _lastRid;

        public XmlDocument AddNewQuickBaseRecord(XmlDocument EcommParameters, string dataBaseId)
        {
            lock (_tables)
            {
                var record = new Dictionary<string, string> { { "rid", (++_lastRid).ToString() } };
                SetFields(record, EcommParameters);
                Table(dataBaseId).Add(record);
                return Reply("API_AddRecord", 0, "No error", new XElement("rid", record["rid"]));
            }
        }

        public XmlDocument EditQuickBaseRecord(XmlDocument EcommParameters, string dataBaseId)
        {
            lock (_tables)
            {
                var rid = EcommParameters.SelectSingleNode("qdbapi/rid")?.InnerText;
                var record = Table(dataBaseId).FirstOrDefault(r => r["rid"] == rid);
                if (record == null)
                    return Reply("API_EditRecord", 30, "No such record");
                SetFields(record, EcommParameters);
                return Reply("API_EditRecord", 0, "No error", new XElement("rid", rid));
            }
        }

        /// <summary>
        /// The query is a chain of {'fid'.EX.value} terms, all of which a record must match.
        /// </summary>
        public XmlDocument DoQuickBaseQuery(string QueryParameter, string dataBaseId)
        {
            lock (_tables)
            {
                // Read as text: the request's user token may be a placeholder that is no XML.
                var query = Regex.Match(QueryParameter, "<query>(.*?)</query>").Groups[1].Value;
                var terms = Regex.Matches(query, @"\{'(\d+)'\.EX\.'?([^'}]*)'?\}").Cast<Match>().ToList();
                if (terms.Count == 0)
                    return Reply("API_DoQuery", 31, "Bad query");
                bool rids = QueryParameter.Contains("<includeRids>1</includeRids>");
                var found = Table(dataBaseId).Where(r => terms.All(t => Value(r, t.Groups[1].Value) == t.Groups[2].Value));
                return Reply("API_DoQuery", 0, "No error", found.Select(r => new XElement("record",
                    rids ? new XAttribute("rid", r["rid"]) : null,
                    FieldNames.Select(f => new XElement(f.Value, f.Key == "11" ? Checkbox(Value(r, f.Key)) : Value(r, f.Key))))).ToArray());
            }
        }

        private List<Dictionary<string, string>> Table(string dataBaseId)
        {
            List<Dictionary<string, string>> table;
            if (!_tables.TryGetValue(dataBaseId, out table))
                _tables[dataBaseId] = table = new List<Dictionary<string, string>>();
            return table;
        }

        private static void SetFields(Dictionary<string, string> record, XmlDocument request)
        {
            foreach (XmlNode field in request.SelectNodes("qdbapi/field"))
                record[field.Attributes["fid"].Value] = field.InnerText;
        }

        private static string Value(Dictionary<string, string> record, string fid)
        {
            string value;
            return record.TryGetValue(fid, out value) ? value : "";
        }

        // A checkbox field takes "1"/"True" as checked and answers 1 or 0.
        private static string Checkbox(string value)
        {
            return value == "1" || value.ToLowerInvariant() == "true" ? "1" : "0";
        }

        private static XmlDocument Reply(string action, int errcode, string errtext, params XElement[] content)
        {
            var doc = new XmlDocument();
            doc.LoadXml(new XElement("qdbapi", new XElement("action", action), new XElement("errcode", errcode),
                new XElement("errtext", errtext), content).ToString());
            return doc;
        }
    }
}
