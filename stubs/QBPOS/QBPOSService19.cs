// Stand-in for the legacy engine (the COM coclass QBPOS.QBPOSService19 behind the admin REPL).
// The engine is a host program that can't be had here; this plain stand-in lets POSService run:
// it answers each REPL command with its "%Completed%" (or "%Failed%") notification, raises the Login
// input on "init" and accepts the users of Users, raises "SYS:LoginToDatabase" with the connection
// string of the setting QBPOS_DB_CONNECTION (environment), and answers the REST paths with the
// plainest XML the interop layer's parsers accept. Its licence answer reports no licence. Like the
// engine, it writes key values and navigation traces into that company database, and keeps what the
// program writes under setup/ in the company preferences. It keeps the document open in the sale and
// voucher states, with the lines additem puts in.
// Callbacks come on a background thread, one after another, as the engine's do.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Sap.Data.SQLAnywhere;

namespace QBPOS
{
    public class QBPOSService19 : IQBPOSService
    {
        public const string ConnectionStringSetting = "QBPOS_DB_CONNECTION";
        const string LoggedOutState = @"QBPOS\LoggedOut";

        /// <summary>Users and their passwords.</summary>
        public static readonly ConcurrentDictionary<string, string> Users =
            new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["SysAdmin"] = "" };
        /// <summary>Entity schemas by entity name ({entity}/schema).</summary>
        public static readonly ConcurrentDictionary<string, XElement> Schemas = new ConcurrentDictionary<string, XElement>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Records by entity name and SID: an element with one child per field.</summary>
        public static readonly ConcurrentDictionary<string, ConcurrentDictionary<long, XElement>> Records =
            new ConcurrentDictionary<string, ConcurrentDictionary<long, XElement>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>The document open in each document state (receipt, voucher), its lines under ItemList.</summary>
        public static readonly ConcurrentDictionary<string, XElement> Documents = new ConcurrentDictionary<string, XElement>(StringComparer.OrdinalIgnoreCase);
        /// <summary>A document state's entity and the line fields of quantity and money.</summary>
        static readonly Dictionary<string, string[]> DocumentStates = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            [@"QBPOS\Sale"] = new[] { "receipt", "Qty", "InvcItemPrc" },
            [@"QBPOS\Voucher"] = new[] { "voucher", "ItmRcvd", "VouItmCost" }
        };
        /// <summary>Report results by report SID: a Report element whose ReportData rows are paged.</summary>
        public static readonly ConcurrentDictionary<string, XElement> Reports = new ConcurrentDictionary<string, XElement>();

        static readonly List<XElement> ChangeLog = new List<XElement>();
        static readonly XElement CompanyPrefs = new XElement("x");
        static int _reportInstances;

        readonly Regex _inputAnswer = new Regex(@"^(.*)\\(\w+)\?([^>]*)>(.*)$", RegexOptions.Singleline);
        readonly Dictionary<string, string> _instances = new Dictionary<string, string>();
        IServiceCallback _callback;
        Task _queue = Task.FromResult(0);
        string _user, _lastUser = "SysAdmin", _currentUser = "";

        /// <summary>Adds an entry to the change log, as the engine does when a record changes.</summary>
        public static void LogChange(string entity, long sid, string type)
        {
            lock (ChangeLog)
                ChangeLog.Add(new XElement("Change", new XAttribute("entity", entity), new XAttribute("id", ChangeLog.Count + 1),
                    new XAttribute("sid", sid), new XAttribute("computer", Environment.MachineName), new XAttribute("type", type)));
        }

        public void AttachCallback(IServiceCallback callback)
        {
            _callback = callback;
        }

        public void Execute(string command, string param)
        {
        }

        void Raise(Action<IServiceCallback> notify)
        {
            lock (this)
                _queue = _queue.ContinueWith(_ => { var cb = _callback; if (cb != null) notify(cb); });
        }

        void Completed(string state, string command, string result = "")
        {
            Raise(cb => cb.CommandNotify(string.Format("{0}>{1} [%Completed%] {2}", state, command, result)));
        }

        void Failed(string state, string command, string message)
        {
            Raise(cb => cb.CommandNotify(string.Format("{0}>{1} [%Failed%] {2}", state, command, message)));
        }

        void AskLogin(string message)
        {
            // A state with a text is the engine's message, shown with the next input.
            if (message != "")
                Raise(cb => cb.StateNotify(LoggedOutState + ">" + message));
            Raise(cb => cb.StateNotify(LoggedOutState + @"\Login?>"));
        }

        void LoginToDatabase()
        {
            var connection = Environment.GetEnvironmentVariable(ConnectionStringSetting);
            if (!string.IsNullOrEmpty(connection))
                Raise(cb => cb.EventNotify("SYS:LoginToDatabase " + connection));
        }

        public string REPLCommand(string fullCommand)
        {
            var answer = _inputAnswer.Match(fullCommand);
            if (answer.Success)
            {
                Completed("QBPOS", fullCommand);
                if (answer.Groups[2].Value == "Login")
                    AnswerLogin(answer.Groups[3].Value, answer.Groups[4].Value);
                return "";
            }

            // "State>command args": the state is the part before the first '>' when it holds no space.
            string state = "QBPOS", command = fullCommand;
            var pos = fullCommand.IndexOf('>');
            var space = fullCommand.IndexOf(' ');
            if (pos > 0 && (space < 0 || space > pos))
            {
                state = fullCommand.Substring(0, pos);
                command = fullCommand.Substring(pos + 1);
            }
            var verb = command.Split(' ')[0].ToLowerInvariant();
            var args = command.Length > verb.Length ? command.Substring(verb.Length + 1).Trim() : "";

            switch (verb)
            {
                case "init":
                case "logon":
                    Completed(state, command);
                    AskLogin("");
                    break;
                case "logout":
                    // The shell answers the logged-out state with "Logon".
                    _currentUser = "";
                    Completed(state, command);
                    Raise(cb => cb.StateNotify(LoggedOutState + ">"));
                    break;
                case "logintodatabase":
                    Completed(state, command);
                    LoginToDatabase();
                    break;
                case "reportcreate":
                    var instance = (++_reportInstances).ToString();
                    lock (_instances) _instances[instance] = args;
                    Completed(state, command, instance);
                    break;
                case "reportclose":
                case "reportcancel":
                    lock (_instances) _instances.Remove(args);
                    Completed(state, command);
                    break;
                case "additem":
                    // In a document state the lines go into its document, which the engine then shows again.
                    Completed(state, command);
                    if (AddItems(state, args))
                        Raise(cb => cb.StateNotify(state + ">"));
                    break;
                case "isemvpinpadconnected":
                case "rebootpinpad":
                case "filewritetopinpad":
                    Failed(state, command, "No PIN pad is connected");
                    break;
                default:
                    Completed(state, command);
                    break;
            }
            return "";
        }

        /// <summary>
        /// Adds lines to the document of a document state, "SID[:Qty[/Money]]," for each item (a
        /// quantity of 1 where none is given), and tells whether the state has a document.
        /// </summary>
        static bool AddItems(string state, string items)
        {
            string[] fields;
            if (!DocumentStates.TryGetValue(state, out fields))
                return false;
            var document = Documents.GetOrAdd(fields[0], _ => new XElement("x", new XElement("ItemList")));
            var lines = document.Element("ItemList");
            lock (document)
                foreach (var item in items.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var parts = item.Split(':', '/');
                    lines.Add(new XElement("i", new XElement("NaturalPos", lines.Elements().Count() + 1), new XElement("ItemSID", parts[0]),
                        new XElement(fields[1], parts.Length > 1 ? parts[1] : "1"), parts.Length > 2 && parts[2] != "" ? new XElement(fields[2], parts[2]) : null));
                }
            return true;
        }

        void AnswerLogin(string key, string value)
        {
            if (key == "user")
            {
                _user = value;
                return;
            }
            if (key != "pwd")
                return;

            string password;
            if (_user != null && Users.TryGetValue(_user, out password) && password == (value ?? ""))
            {
                _currentUser = _lastUser = _user;
                LoginToDatabase();
                Raise(cb => cb.StateNotify("QBPOS>"));
            }
            else
            {
                AskLogin("Invalid user name or password");
            }
        }

        static string Simple(object response, bool success = true)
        {
            return new XElement("x", new XAttribute("Result", success ? "success" : "error"),
                new XAttribute("Response", response ?? "")).ToString();
        }

        public string RESTQuery(string query)
        {
            // "[get |put |post |delete ]path[?query][ body]"; paths take '/' or '\'.
            var verb = "get";
            var m = Regex.Match(query, @"^(get|put|post|delete)\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (m.Success)
            {
                verb = m.Groups[1].Value.ToLowerInvariant();
                query = m.Groups[2].Value;
            }
            var space = query.IndexOf(' ');
            var body = space < 0 ? "" : query.Substring(space + 1);
            var target = space < 0 ? query : query.Substring(0, space);
            var q = target.IndexOf('?');
            var path = (q < 0 ? target : target.Substring(0, q)).Replace('\\', '/').TrimEnd('/');
            var parameters = (q < 0 ? "" : target.Substring(q + 1)).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2))
                .GroupBy(p => p[0], StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First().Length > 1 ? Uri.UnescapeDataString(g.First()[1]) : "", StringComparer.OrdinalIgnoreCase);
            var parts = path.Split('/');
            var head = parts[0].ToLowerInvariant();
            var rest = parts.Length > 1 ? parts[1] : "";

            switch (head)
            {
                case "application":
                    return rest == "state" ? "<x state=\"Ready\"/>" : Simple("");
                case "installation":
                    if (rest == "type") return Simple("server");
                    if (rest == "applicationpath") return Simple(AppDomain.CurrentDomain.BaseDirectory);
                    return "<x/>";
                case "mode":
                    return Simple("false");
                case "handle":
                    return Simple("0");
                case "log":
                    return Simple("");
                case "security":
                    switch (rest.ToLowerInvariant())
                    {
                        case "on": return Simple("False");
                        case "currentuser": return Simple(_currentUser);
                        case "lastuser": return Simple(_lastUser);
                        case "userlist": return new XElement("x", Users.Keys.OrderBy(u => u).Select(u => new XElement("User", u))).ToString();
                        case "schema": return "<x/>";
                        default: return Simple("True");
                    }
                case "feature":
                    // Feature/Search without a command is the feature list, which is empty here.
                    return parameters.ContainsKey("command") ? Simple("enabled") : "<x/>";
                case "databases":
                    // The real databases name their computer; the current and last one their server.
                    return new XElement("x", new XElement("Database", new XAttribute("name", "Company"),
                        new XAttribute(rest == "real" ? "computer" : "server", Environment.MachineName), "QBPOS")).ToString();
                case "files":
                    return rest == "help" ? Simple("") : "<x/>";
                case "setup":
                    return Setup(verb, rest, body);
                case "changes":
                    return Changes(rest, parameters);
                case "kvs":
                    if (Execute("update KeyValueStorage set Value = ? where EntryKey = ?", body, rest) == 0)
                        Execute("insert into KeyValueStorage (EntryKey, Value) values (?, ?)", rest, body);
                    return Simple("");
                case "report":
                    return rest == "schema" ? Entity(parts[0], rest, parameters) : Report(rest, parameters);
                case "navigationtrace":
                    if (verb == "post")
                        SaveTrace(XElement.Parse(body));
                    else if (verb == "delete")
                        Execute("delete from NavigationTrace where SID = ?", long.Parse(rest));
                    else
                        break;
                    return Simple("");
                case "image":
                case "qbposxml":
                    return verb == "get" ? "<x/>" : Simple("");
                case "inputbox":
                    return "<x/>";
            }
            return Entity(parts[0], rest, parameters);
        }

        /// <summary>
        /// Runs a statement on the company database; without a database it changes nothing.
        /// </summary>
        static int Execute(string sql, params object[] values)
        {
            var connection = Environment.GetEnvironmentVariable(ConnectionStringSetting);
            if (string.IsNullOrEmpty(connection))
                return 0;
            using (DbConnection db = new SAConnection(connection))
            using (var command = db.CreateCommand())
            {
                db.Open();
                command.CommandText = sql;
                foreach (var value in values)
                {
                    var parameter = command.CreateParameter();
                    parameter.Value = value;
                    command.Parameters.Add(parameter);
                }
                return command.ExecuteNonQuery();
            }
        }

        static readonly object TraceLock = new object();

        static void SaveTrace(XElement trace)
        {
            long docSid;
            long.TryParse((string)trace.Element("DocRefSID"), out docSid);
            lock (TraceLock)
                Execute("insert into NavigationTrace (SID, DataState, CreationDate, Area, ComputerName, DocSID, LeftBehind, Caption, Extras) " +
                    "select coalesce(max(SID), 0) + 1, 0, ?, ?, ?, ?, 0, ?, ? from NavigationTrace",
                    DateTime.Now, (string)trace.Element("NavigationArea"), Environment.MachineName, docSid,
                    (string)trace.Element("Caption"), (string)trace.Element("Extras"));
        }

        static string Setup(string verb, string name, string body)
        {
            // XML the program puts under setup/ (saveaddons' add-on list) goes into the company
            // preferences, each element in place of the one of its name.
            if (verb == "put" && body.StartsWith("<"))
            {
                lock (CompanyPrefs)
                    foreach (var e in XElement.Parse(body).Elements())
                    {
                        CompanyPrefs.Elements(e.Name).Remove();
                        CompanyPrefs.Add(e);
                    }
                return Simple("");
            }
            switch (name.ToLowerInvariant())
            {
                case "license":
                    // No licence: the edition is the free one and registration is not enabled.
                    return "<x Status=\"Disabled\" Edition=\"0\" IsTrial=\"false\" IsRealTrial=\"false\" TrialDaysLeft=\"0\"/>";
                case "company":
                    lock (CompanyPrefs)
                        return CompanyPrefs.ToString();
                case "taxes":
                case "accounting":
                case "workstation":
                case "localactivity":
                case "mas":
                    return "<x/>";
                case "dbinstance":
                    return Simple("QBPOS");
                default:
                    return Simple("");
            }
        }

        static string Changes(string rest, IDictionary<string, string> parameters)
        {
            lock (ChangeLog)
            {
                if (rest == "current")
                    return Simple(ChangeLog.Count);
                string b;
                int from;
                int.TryParse(parameters.TryGetValue("base", out b) ? b : "0", out from);
                return new XElement("x", ChangeLog.Skip(from)).ToString();
            }
        }

        string Report(string rest, IDictionary<string, string> parameters)
        {
            string instance, sid;
            XElement report;
            if (rest != "results" || !parameters.TryGetValue("instance", out instance))
                return rest == "settings" ? Simple("") : "<x/>";
            lock (_instances)
                if (!_instances.TryGetValue(instance, out sid) || !Reports.TryGetValue(sid, out report))
                    return Simple("Unknown report instance", false);

            // rowstart and rowend select rows by position; rowend is taken as a count from rowstart.
            string value;
            var start = parameters.TryGetValue("rowstart", out value) ? int.Parse(value) : 0;
            var count = parameters.TryGetValue("rowend", out value) ? int.Parse(value) : int.MaxValue;
            var page = new XElement(report);
            var data = page.Element("ReportData");
            if (data != null)
                data.ReplaceNodes(report.Element("ReportData").Elements().Skip(start).Take(count));
            return page.ToString();
        }

        /// <summary>
        /// A parameter naming a field of the record keeps it when the field holds one of the listed
        /// values, ignoring case ("StyleSID=[3,4]", "Name=Boots"); an empty list ("DataState=()") keeps all.
        /// </summary>
        static bool Matches(XElement record, IDictionary<string, string> parameters)
        {
            return parameters.All(p =>
            {
                var field = record.Element(p.Key);
                var values = p.Value.Trim('[', ']', '(', ')').Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                return field == null || values.Length == 0 || values.Any(v => string.Equals(v.Trim(), field.Value, StringComparison.OrdinalIgnoreCase));
            });
        }

        static string Entity(string entity, string rest, IDictionary<string, string> parameters)
        {
            XElement schema;
            var records = Records.GetOrAdd(entity, _ => new ConcurrentDictionary<long, XElement>());
            switch (rest.ToLowerInvariant())
            {
                case "schema":
                    return Schemas.TryGetValue(entity, out schema) ? schema.ToString() : new XElement("x", new XAttribute("entity", entity)).ToString();
                case "idsearch":
                    return new XElement("x", records.Keys.OrderBy(k => k).Select(k => new XElement("SID", k))).ToString();
                case "search":
                    return new XElement("x", records.OrderBy(r => r.Key).Select(r => r.Value).Where(r => Matches(r, parameters))).ToString();
                case "fullsearch":
                    // The SIDs of the records with a field holding the term, ignoring case: limit
                    // caps the list, hitcount counts every hit.
                    string term, limit;
                    parameters.TryGetValue("term", out term);
                    var hits = records.OrderBy(r => r.Key).Where(r => r.Value.Descendants()
                        .Any(e => !e.HasElements && e.Value.IndexOf(term ?? "", StringComparison.OrdinalIgnoreCase) >= 0)).Select(r => r.Key).ToList();
                    return new XElement("x", new XAttribute("hitcount", hits.Count),
                        hits.Take(parameters.TryGetValue("limit", out limit) ? int.Parse(limit) : int.MaxValue).Select(k => new XElement("SID", k))).ToString();
            }

            long sid;
            XElement record;
            // "current" is the document open in the entity's document state.
            XElement document;
            if (rest.Equals("current", StringComparison.OrdinalIgnoreCase) && Documents.TryGetValue(entity, out document))
                lock (document)
                    record = new XElement(document);
            else if (!long.TryParse(rest, out sid) || !records.TryGetValue(sid, out record))
                return Simple("Record not found", false);
            string fields;
            // No field list (or an empty one) asks for the whole record.
            var names = parameters.TryGetValue("fields", out fields) ? fields.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
            return new XElement("x", new XAttribute("Result", "success"),
                record.Elements().Where(e => names.Length == 0 || names.Contains(e.Name.LocalName))).ToString();
        }
    }
}
