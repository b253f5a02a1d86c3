// Small local replacement of the cloud services that 009 (POSRest, MASProcessor) talks to: the OAuth1
// consumer and xAuth sign-in endpoints, the accounts endpoints (realms, grants, the user), the POS store
// (XML v1 and JSON v2, receipts on the payment/mobile path) and the payments batch-close hour. It keeps
// what it is sent per realm, gives new records an Id and SyncToken and bumps the token on update, answers
// queries since a marker page by page, and checks tokens. It serves http://127.0.0.1 only; the clients
// reach it through POSRest.CustomUri (store, receipts, batch close) and CustomOAuthUri (OAuth, accounts).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LocalCloudStore
{
    public class Account
    {
        public string Login;
        public string Password;
        public string UserId;
        public string Email;
        /// <summary>Realms in the accounts service's JSON shape: realmId, displayName, Persona, RealmStatus, grant…</summary>
        public List<JObject> Realms = new List<JObject>();
    }

    public class CloudStoreServer : IDisposable
    {
        public const int ImageTooLarge = 20007;
        public const int ObjectNotFound = 610;
        public const int StaleSyncToken = 5010;
        public int MaxImageBytes = 512 * 1024;

        private readonly HttpListener _listener = new HttpListener();
        private readonly object _lock = new object();
        private readonly Dictionary<string, string> _consumers = new Dictionary<string, string>();
        private readonly Dictionary<string, Tuple<string, Account>> _accessTokens = new Dictionary<string, Tuple<string, Account>>();
        private readonly Dictionary<string, Account> _bearers = new Dictionary<string, Account>();
        private readonly List<Account> _accounts = new List<Account>();
        // realm -> kind (singular resource name) -> records in the shape the v2 reads give back.
        private readonly Dictionary<string, Dictionary<string, List<JObject>>> _store = new Dictionary<string, Dictionary<string, List<JObject>>>();
        private readonly Dictionary<string, int?> _batchCloseHours = new Dictionary<string, int?>();
        private long _nextId = 1;
        private DateTime _lastStamp = DateTime.MinValue;

        public CloudStoreServer(int port)
        {
            BaseUri = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(BaseUri + "/");
        }

        public string BaseUri { get; private set; }

        public CloudStoreServer Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = _listener.GetContext(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Serve(context));
                }
            }) { IsBackground = true }.Start();
            return this;
        }

        public void Dispose()
        {
            _listener.Close();
        }

        public void AddAccount(Account account)
        {
            lock (_lock) _accounts.Add(account);
        }

        /// <summary>What the web sign-in page does: signs the user in and returns the authorization code of
        /// the session (the account's id, a dot and a secret), which the sign-in library turns into the
        /// bearer token.</summary>
        public string SignIn(string login, string password)
        {
            lock (_lock)
            {
                var account = _accounts.FirstOrDefault(a => a.Login == login && a.Password == password);
                if (account == null) return null;
                var code = account.UserId + "." + NewSecret();
                _bearers["Bearer " + code] = account;
                return code;
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            Reply reply;
            try
            {
                lock (_lock) reply = Route(request, request.Url.AbsolutePath, body);
            }
            catch (Exception e)
            {
                reply = new Reply(500, "text/plain", e.Message);
            }
            var bytes = Encoding.UTF8.GetBytes(reply.Body ?? "");
            context.Response.StatusCode = reply.Status;
            context.Response.ContentType = reply.ContentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private class Reply
        {
            public readonly int Status;
            public readonly string ContentType;
            public readonly string Body;

            public Reply(int status, string contentType, string body)
            {
                Status = status;
                ContentType = contentType;
                Body = body;
            }
        }

        private static Reply Form(int status, string body) { return new Reply(status, "application/x-www-form-urlencoded", body); }

        private static Reply Json(int status, object body) { return new Reply(status, "application/json", JsonConvert.SerializeObject(body)); }

        private static Reply Xml(int status, XElement body) { return new Reply(status, "application/xml", body.ToString()); }

        private static readonly Dictionary<string, string> V1Types = new Dictionary<string, string>
        {
            { "setting", "Setting" }, { "receipt", "SalesReceipt" }, { "department", "Department" }, { "item", "Item" }, { "image", "ItemImage" }
        };

        /// <summary>A record as store XML v1: arrays become repeated elements, nulls are left out.</summary>
        private static XElement ToXml(string name, JToken token)
        {
            var element = new XElement(name == "Metadata" ? "MetaData" : name);
            if (!(token is JObject))
                element.Value = token.Type == JTokenType.Date ? ((DateTime)token).ToString("o") : (string)token;
            else
                foreach (var property in ((JObject)token).Properties().Where(p => p.Value.Type != JTokenType.Null))
                    element.Add(property.Value is JArray ? property.Value.Select(x => ToXml(property.Name, x)) : (object)ToXml(property.Name, property.Value));
            return element;
        }

        private Reply Route(HttpListenerRequest request, string path, string body)
        {
            var query = request.QueryString;
            if (path == "/oauth/v1/create_consumer")
            {
                if (string.IsNullOrEmpty(query["appToken"])) return Form(400, "oauth_problem=parameter_absent&oauth_parameters_absent=appToken");
                var key = NewSecret();
                _consumers[key] = NewSecret();
                return Form(200, "oauth_consumer_key=" + key + "&oauth_consumer_secret=" + _consumers[key]);
            }
            if (path == "/oauth/v1/get_access_token_by_intuit_credentials") return XAuth(request);
            if (path == "/oauth/v1/get_request_token") return RequestToken(request);
            if (path == "/oauth2/v1/tokens/migrate") return Migrate(request, body);
            if (path == "/j/AppGateway") return MerchantAccount(XDocument.Parse(body.TrimStart('\uFEFF')).Root);

            Account bearer;
            _bearers.TryGetValue(request.Headers["Authorization"] ?? "", out bearer);
            var segments = path.Trim('/').Split('/');
            int pos = Array.IndexOf(segments, "gpservices");
            if (pos >= 0 && segments.Length > pos + 2 && segments[pos + 1] == "pos")
                return bearer == null ? Json(401, "Unauthorized") : Store(request.HttpMethod, segments.Skip(pos + 2).ToArray(), query, body, bearer);
            if (pos >= 0 && segments.Length > pos + 4 && segments[pos + 1] == "payment" && segments[pos + 2] == "mobile")
                return bearer == null ? Json(401, "Unauthorized") : Receipts(segments.Skip(pos + 3).ToArray(), query, bearer);
            if (path.EndsWith("/v4/payments/batches/hour"))
                return bearer == null ? Json(401, "Unauthorized") : BatchCloseHour(request.HttpMethod, request.Headers["Company-Id"], body);
            if (segments.Length >= 2 && segments[0] == "v1")
                return bearer == null ? Json(401, "Unauthorized") : Accounts(request.HttpMethod, segments, query, body, bearer);
            return Json(404, "Not found");
        }

        // ---- OAuth1 ----

        private Reply XAuth(HttpListenerRequest request)
        {
            var parameters = OAuthParameters(request);
            string consumerSecret;
            if (!_consumers.TryGetValue(parameters["oauth_consumer_key"] ?? "", out consumerSecret))
                return Form(401, "oauth_problem=consumer_key_unknown");
            if (Signature(request, parameters, consumerSecret, "") != parameters["oauth_signature"])
                return Form(401, "oauth_problem=signature_invalid");
            var account = _accounts.FirstOrDefault(a => a.Login == parameters["x_auth_username"]);
            if (account == null)
                return Form(401, "oauth_problem=parameter_rejected&oauth_parameters_rejected=xoauth_login_name");
            if (account.Password != parameters["x_auth_password"])
                return Form(401, "oauth_problem=parameter_rejected&oauth_parameters_rejected=xoauth_password");
            var token = NewSecret();
            var secret = NewSecret();
            _accessTokens[token] = Tuple.Create(secret, account);
            return Form(200, "oauth_token=" + token + "&oauth_token_secret=" + secret);
        }

        /// <summary>A request token for the web sign-in of a known consumer that signed the request.</summary>
        private Reply RequestToken(HttpListenerRequest request)
        {
            var parameters = OAuthParameters(request);
            string consumerSecret;
            if (!_consumers.TryGetValue(parameters["oauth_consumer_key"] ?? "", out consumerSecret)
                || Signature(request, parameters, consumerSecret, "") != parameters["oauth_signature"])
                return Form(401, "oauth_problem=signature_invalid");
            return Form(200, "oauth_token=" + NewSecret() + "&oauth_token_secret=" + NewSecret() + "&oauth_callback_confirmed=true");
        }

        /// <summary>Trades an OAuth1 access token, signed for with its secret, for an OAuth2 authorization code.</summary>
        private Reply Migrate(HttpListenerRequest request, string body)
        {
            var parameters = OAuthParameters(request);
            string consumerSecret;
            Tuple<string, Account> token;
            if (!_consumers.TryGetValue(parameters["oauth_consumer_key"] ?? "", out consumerSecret)
                || !_accessTokens.TryGetValue(parameters["oauth_token"] ?? "", out token)
                || Signature(request, parameters, consumerSecret, token.Item1) != parameters["oauth_signature"])
                return Json(401, new { error = "invalid_token" });
            if (string.IsNullOrEmpty(HttpUtility.ParseQueryString(body)["client_id"])) return Json(400, new { error = "invalid_client" });
            var code = token.Item2.UserId + "." + NewSecret();
            _bearers["Bearer " + code] = token.Item2;
            return Json(200, new { code });
        }

        private static NameValueCollection OAuthParameters(HttpListenerRequest request)
        {
            var result = new NameValueCollection();
            var header = request.Headers["Authorization"] ?? "";
            // Only the exact, case-sensitive prefix "OAuth " is read, and any other header yields
            // an empty collection. HTTP authentication scheme names are case-insensitive, so a
            // client that sends "oauth " gets no parameters here and then fails the consumer key
            // or signature checks.
            if (!header.StartsWith("OAuth ")) return result;
            foreach (var part in header.Substring(6).Split(','))
            {
                var pair = part.Trim().Split(new[] { '=' }, 2);
                if (pair.Length == 2) result[pair[0]] = Uri.UnescapeDataString(pair[1].Trim('"'));
            }
            return result;
        }

        /// <summary>HMAC-SHA1 over the RFC 5849 base string: method, URL without query, sorted parameters.</summary>
        private static string Signature(HttpListenerRequest request, NameValueCollection oauth, string consumerSecret, string tokenSecret)
        {
            // Only the header's OAuth parameters and the query string go into the base string. RFC
            // 5849 also counts form-encoded body parameters, so a client that signs such a body
            // produces a signature that does not match the one computed here.
            var all = new List<string>();
            foreach (string key in oauth)
                if (key != "oauth_signature" && key != "realm") all.Add(Escape(key) + "=" + Escape(oauth[key]));
            foreach (string key in request.QueryString)
                all.Add(Escape(key) + "=" + Escape(request.QueryString[key]));
            all.Sort(StringComparer.Ordinal);
            var url = request.Url.GetLeftPart(UriPartial.Path);
            var baseString = request.HttpMethod + "&" + Escape(url) + "&" + Escape(string.Join("&", all));
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Escape(consumerSecret) + "&" + Escape(tokenSecret))))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));
        }

        private static string Escape(string value)
        {
            return Uri.EscapeDataString(value ?? "").Replace("!", "%21").Replace("*", "%2A").Replace("'", "%27")
                .Replace("(", "%28").Replace(")", "%29");
        }

        private static string NewSecret()
        {
            return Guid.NewGuid().ToString("N");
        }

        // ---- accounts ----

        private Reply Accounts(string method, string[] segments, NameValueCollection query, string body, Account bearer)
        {
            if (method == "GET" && segments.Length == 3 && segments[1] == "users" && segments[2] == "me")
                return Json(200, new { username = bearer.Login, email = new { address = bearer.Email } });
            if (method == "GET" && segments.Length == 4 && segments[1] == "users" && segments[3] == "bulk_lookup_realms")
            {
                if (segments[2] != bearer.UserId) return Json(403, "Forbidden");
                var status = query["realmIdRealmFilter"] ?? "ACTIVE";
                var roleTypes = (query["roleTypesRoleFilter"] ?? "").Split(',').Select(x => x.Trim()).Where(x => x != "").ToList();
                var realms = bearer.Realms.Where(r => status == "ALL" || (string)r["RealmStatus"] == status).Select(r =>
                {
                    var realm = (JObject)r.DeepClone();
                    realm.Remove("grant");
                    foreach (var persona in realm["Persona"] ?? new JArray())
                        if (roleTypes.Count > 0 && persona["Role"] != null)
                            persona["Role"] = new JArray(persona["Role"].Where(x => roleTypes.Contains((string)x["roleType"])));
                    return realm;
                });
                return Json(200, new { realm = realms });
            }
            if (method == "POST" && segments.Length == 3 && segments[1] == "realms" && segments[2] == "bulk_lookup_realm_grants")
            {
                var ids = JObject.Parse(body)["realmIds"].Select(x => (long)x).ToList();
                var grants = bearer.Realms.Where(r => ids.Contains((long)r["realmId"]))
                    .Select(r => new { realmId = ((long)r["realmId"]).ToString(), grant = r["grant"] ?? new JArray() });
                return Json(200, new { realmGrants = grants });
            }
            return Json(404, "Not found");
        }

        // ---- store ----

        private List<JObject> Records(string realm, string kind)
        {
            Dictionary<string, List<JObject>> kinds;
            if (!_store.TryGetValue(realm, out kinds)) _store[realm] = kinds = new Dictionary<string, List<JObject>>();
            List<JObject> records;
            if (!kinds.TryGetValue(kind, out records)) kinds[kind] = records = new List<JObject>();
            return records;
        }

        private static string Singular(string resource)
        {
            var name = resource == "categories" ? "category" : resource;
            return name.EndsWith("s") ? name.Substring(0, name.Length - 1) : name;
        }

        private static readonly Dictionary<string, string> V2Roots = new Dictionary<string, string>
        {
            { "category", "Categories|Category" }, { "product", "Products|Product" }, { "image", "Images|ProductImage" },
            { "receipt", "Receipts|Receipt" }
        };

        private Reply Store(string method, string[] path, NameValueCollection query, string body, Account bearer)
        {
            if (method == "GET" && string.Join("/", path) == "user/v1/info")
            {
                var realm = bearer.Realms.Select(r => (string)r["realmId"]).FirstOrDefault();
                return Xml(200, ToXml("User", JObject.FromObject(new { LoginName = bearer.Login, AuthId = bearer.UserId, Ticket = NewSecret(), CurrentRealmId = realm })));
            }
            if (path.Length < 3 || !bearer.Realms.Any(r => (string)r["realmId"] == path[2])) return Json(403, "Forbidden");
            var kind = Singular(path[0]);
            var records = Records(path[2], kind);
            if (path[1] == "v1" && method == "GET")
            {
                int page = int.Parse(query["PageNumber"] ?? "1"), size = int.Parse(query["PageSize"] ?? "100");
                return Xml(200, new XElement("QueryResponce", new XElement("CdmCollections",
                    Since(records, query).Skip((page - 1) * size).Take(size).Select(x => ToXml(V1Types[kind], x)))));
            }
            if (path[1] == "v1" && method == "POST")
            {
                var root = XElement.Parse(body);
                var single = path[0] == kind;
                var sent = single ? new[] { root } : root.Elements().ToArray();
                var results = sent.Select(x => Save(records, FromXml(x), null)).ToList();
                if (single && results[0]["ErrorCode"] != null)
                    return Xml(400, new XElement(root.Name.Namespace + "Error",
                        new XElement(root.Name.Namespace + "ErrorCode", (int)results[0]["ErrorCode"]),
                        new XElement(root.Name.Namespace + "Message", (string)results[0]["Message"])));
                return single ? Xml(200, ToXml(V1Types[kind], results[0]))
                    : Xml(200, new XElement("CdmCollections", results.Select(x => ToXml("CdmObject", Result(x)))));
            }
            if (path[1] == "v2" && V2Roots.ContainsKey(kind))
            {
                var roots = V2Roots[kind].Split('|');
                if (method == "GET")
                {
                    var found = Since(records, query);
                    if (query["hasProduct"] == "True")
                        found = found.Where(x => Records(path[2], "product").Any(p => (string)p["Id"] == (string)x["ProductId"]));
                    return Page(roots, found, query);
                }
                if (method == "PUT")
                    return Json(200, JObject.Parse(body)[roots[0]][roots[1]].Select(x => Result(Save(records, (JObject)x, kind))));
            }
            return Json(404, "Not found");
        }

        private Reply Receipts(string[] path, NameValueCollection query, Account bearer)
        {
            // v2/{realm}/receipts[/{id}]
            if (!bearer.Realms.Any(r => (string)r["realmId"] == path[1])) return Json(403, "Forbidden");
            var records = Records(path[1], "receipt");
            var roots = V2Roots["receipt"].Split('|');
            if (path.Length > 3)
                return Page(roots, records.Where(x => (string)x["Id"] == path[3]), query);
            return Page(roots, Since(records, query), query);
        }

        private static Reply Page(string[] roots, IEnumerable<JObject> found, NameValueCollection query)
        {
            int offset = int.Parse(query["offset"] ?? "0"), max = int.Parse(query["max"] ?? "100");
            return Json(200, new JObject { { roots[0], new JObject { { roots[1], new JArray(found.Skip(offset).Take(max)) } } } });
        }

        /// <summary>Records changed at or after ModifyDateMin, oldest first; ReceiptStatus "AOrB" keeps receipts with status A or B.</summary>
        private static IEnumerable<JObject> Since(List<JObject> records, NameValueCollection query)
        {
            var min = query["ModifyDateMin"] == null ? DateTime.MinValue
                : DateTime.Parse(query["ModifyDateMin"].Replace("-0000", "Z")).ToUniversalTime();
            var statuses = query["ReceiptStatus"] == null ? null : query["ReceiptStatus"].Split(new[] { "Or" }, StringSplitOptions.None);
            return records.Where(x => (DateTime)x["Metadata"]["ServerLastUpdatedTime"] >= min)
                .Where(x => statuses == null || statuses.Contains((string)x.SelectToken("SalesReceiptHeader.ReceiptStatus")))
                .OrderBy(x => (DateTime)x["Metadata"]["ServerLastUpdatedTime"]).ThenBy(x => (long)x["Id"]);
        }

        /// <summary>Creates a record (no Id) or updates the stored one whose SyncToken it carries, in the
        /// shape the reads give back. Returns the record, or ErrorCode/Message when it is rejected.</summary>
        private JObject Save(List<JObject> records, JObject sent, string kind)
        {
            var error = Reject(records, sent, kind);
            if (error != null)
                return new JObject { { "ExternalKey", sent["ExternalKey"] }, { "Id", sent["Id"] }, { "SyncToken", sent["SyncToken"] },
                    { "ErrorCode", error.Item1 }, { "Message", error.Item2 } };
            var metadata = (sent["Metadata"] ?? sent["MetaData"]) as JObject ?? new JObject();
            var stored = new JObject(sent.Properties().Where(p => p.Name != "MetaData" && p.Name != "Metadata" && p.Name != "Error"));
            if (stored["ProductPriceList"] != null) stored["ProductPrice"] = stored["ProductPriceList"];
            stored.Remove("ProductPriceList");
            var old = records.FirstOrDefault(x => sent["Id"] != null && sent["Id"].Type != JTokenType.Null && (string)x["Id"] == (string)sent["Id"]);
            var now = Stamp();
            var clientTime = metadata["ClientLastUpdatedTime"] ?? metadata["LastUpdatedTime"];
            stored["Id"] = old == null ? _nextId++ : (long)old["Id"];
            stored["SyncToken"] = old == null ? 0 : (long)old["SyncToken"] + 1;
            stored["Metadata"] = new JObject { { "CreateTime", old == null ? now : old["Metadata"]["CreateTime"] },
                { "ServerLastUpdatedTime", now }, { "LastUpdatedTime", clientTime }, { "ClientLastUpdatedTime", clientTime } };
            if (old != null) records.Remove(old);
            records.Add(stored);
            return stored;
        }

        private Tuple<int, string> Reject(List<JObject> records, JObject sent, string kind)
        {
            if (kind == "image" && Convert.FromBase64String((string)sent["ImageBytes"] ?? "").Length > MaxImageBytes)
                return Tuple.Create(ImageTooLarge, "The image is larger than the store accepts");
            if (sent["Id"] == null || sent["Id"].Type == JTokenType.Null) return null;
            var old = records.FirstOrDefault(x => (string)x["Id"] == (string)sent["Id"]);
            if (old == null) return Tuple.Create(ObjectNotFound, "No record has the Id " + sent["Id"]);
            if ((string)old["SyncToken"] != (string)sent["SyncToken"])
                return Tuple.Create(StaleSyncToken, "The record was changed since SyncToken " + sent["SyncToken"]);
            return null;
        }

        private static JObject Result(JObject saved)
        {
            return new JObject { { "ExternalKey", saved["ExternalKey"] }, { "Id", saved["Id"] }, { "SyncToken", saved["SyncToken"] },
                { "ErrorCode", saved["ErrorCode"] ?? 0 }, { "Message", saved["Message"] }, { "Cause", saved["Cause"] } };
        }

        /// <summary>Store XML (namespaces aside) as JSON: leaves become values, repeated Line/ItemPrice lists.</summary>
        private static JObject FromXml(XElement element)
        {
            var result = new JObject();
            foreach (var group in element.Elements().GroupBy(x => x.Name.LocalName))
            {
                var values = group.Select(x => x.HasElements ? (JToken)FromXml(x) : x.Value).ToList();
                result[group.Key] = values.Count > 1 || group.Key == "Line" || group.Key == "ItemPrice" ? new JArray(values) : values[0];
            }
            return result;
        }

        private DateTime Stamp()
        {
            var now = DateTime.UtcNow;
            _lastStamp = now > _lastStamp ? now : _lastStamp.AddMilliseconds(1);
            return _lastStamp;
        }

        // ---- merchant account gateway (QBMSXML) ----

        /// <summary>Answers MerchantAccountQueryRq from the realm's account data and MerchantAccountModRq by
        /// setting or clearing its batch close hour; the session ticket is "ticket:realm".</summary>
        private Reply MerchantAccount(XElement request)
        {
            var realmId = ((string)request.Descendants("SessionTicket").FirstOrDefault() ?? "").Split(':').Last();
            var realm = _accounts.SelectMany(a => a.Realms).FirstOrDefault(r => (string)r["realmId"] == realmId);
            var messages = new XElement("QBMSXMLMsgsRs");
            var query = request.Descendants("MerchantAccountQueryRq").Any();
            var mod = request.Descendants("MerchantAccountModRq").FirstOrDefault();
            var reply = new XElement(query ? "MerchantAccountQueryRs" : "MerchantAccountModRs");
            messages.Add(reply);
            if (realm == null)
            {
                if (query) reply.SetAttributeValue("statusCode", 10100);
                reply.Add(new XElement("StatusDetail", "No merchant account for realm " + realmId));
                return Xml(200, new XElement("QBMSXML", messages));
            }
            int? hour;
            _batchCloseHours.TryGetValue(realmId, out hour);
            if (query)
            {
                reply.SetAttributeValue("statusCode", 0);
                reply.Add(new XElement("MerchantAccountNumber", (string)realm["MerchantAccountNumber"]),
                    new XElement("BatchCloseHour", hour), new XElement("IsGiftCardAccepted", (bool?)realm["IsGiftCardAccepted"] == true),
                    new XElement("IsPOSEnabled", (bool?)realm["IsPOSEnabled"] == true));
                if (hour == null) reply.Element("BatchCloseHour").Remove();
            }
            else if ((string)mod.Element("BatchCloseTimeDel") == "true")
                _batchCloseHours.Remove(realmId);
            else
                _batchCloseHours[realmId] = int.Parse((string)mod.Element("BatchCloseHour"));
            reply.Add(new XElement("StatusDetail", "Status OK"));
            return Xml(200, new XElement("QBMSXML", messages));
        }

        // ---- payments batch close hour ----

        private Reply BatchCloseHour(string method, string realm, string body)
        {
            if (string.IsNullOrEmpty(realm)) return Json(400, "Company-Id is required");
            int? hour;
            _batchCloseHours.TryGetValue(realm, out hour);
            if (method == "GET") return Json(200, new { batchCloseHour = hour });
            if (method == "DELETE")
            {
                _batchCloseHours.Remove(realm);
                return Json(200, new { });
            }
            int value;
            if (method != "POST" || !int.TryParse(((string)JObject.Parse(body)["batchCloseHour"] ?? "").Trim(), out value) || value < 0 || value > 23)
                return Json(400, "batchCloseHour must be an hour from 0 to 23");
            _batchCloseHours[realm] = value;
            return Json(200, new { batchCloseHour = value });
        }
    }
}
