/*
 * Calls two merchant account services for the environment named by the shared POSRest. The gateway
 * path builds a QBMSXML request around a sign-on ticket, serializes it through QBMSXMLWriter,
 * posts it and exposes the parsed reply as an observable. The batch close hour methods call a JSON
 * endpoint synchronously with a bearer token, and report failure through return values or out
 * parameters rather than exceptions. WebEnvironment and CustomUri are read on every request, so
 * changing them redirects later calls.
 */
namespace Intuit.LORVIVIO.WebStorage
{
    using System;
    using System.IO;
    using System.Net;
    using System.Reactive.Linq;
    using System.Text;
    using System.Xml.Serialization;

    using Intuit.LORVIVIO.WebStorage.MASModel;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class MASProcessor
    {
        private readonly POSRest _rest;

        public MASProcessor(POSRest rest)
        {
            _rest = rest;
        }

        /// <summary>
        /// The request is posted while this method runs, because ProcessMasRequest writes the body
        /// and starts the response at once; subscribers only receive the result. A null parsed
        /// reply makes the selector throw, which ends the observable with an error.
        /// </summary>
        public IObservable<MerchantAccountQueryRs> MerchantAccountQuery(string ticket)
        {
            var request = new QBMSXMLRequest
                              {
                                  SignonMsgsRq = CreateSignon(ticket),
                                  QBMSXMLMsgsRq =
                                      new QBMSXMLMsgsRq { MerchantAccountQueryRq = new MerchantAccountQueryRq() }
                              };

            return Observable.Select(ProcessMasRequest(request), x => x.QBMSXMLMsgsRs.MerchantAccountQueryRs);
        }

        /// <summary>
        /// A negative hour turns the request into a delete: only BatchCloseTimeDel "true" is set,
        /// and BatchCloseHour stays null so its element is left out. For example, -1 sends just the
        /// delete flag, while 17 sends BatchCloseHour "17"; the hour is not range-checked here.
        /// </summary>
        public IObservable<MerchantAccountModRs> MerchantAccountMod(string ticket, int batchCloseHour)
        {
            var modRequest = new MerchantAccountModRq();
            if (batchCloseHour < 0)
            {
                modRequest.BatchCloseTimeDel = "true";
            }
            else
            {
                modRequest.BatchCloseHour = batchCloseHour.ToString();
            }

            var qbmsxmlRequest = new QBMSXMLRequest
                                    {
                                        SignonMsgsRq = CreateSignon(ticket),
                                        QBMSXMLMsgsRq = new QBMSXMLMsgsRq
                                                            {
                                                                MerchantAccountModRq =
                                                                    modRequest
                                                  },
                                    };
            return Observable.Select(ProcessMasRequest(qbmsxmlRequest), x => x.QBMSXMLMsgsRs.MerchantAccountModRs);
        }

        private IObservable<QBMSXMLResponce> ProcessMasRequest(QBMSXMLRequest request)
        {
            var serializer = new XmlSerializer(typeof(QBMSXMLRequest));

            var str = new MemoryStream();
            var writer = new QBMSXMLWriter(str, Encoding.UTF8);
            var ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding its
            // default xsi and xsd declarations to the root element.
            ns.Add("", "");

            serializer.Serialize(writer, request, ns);
            return Observable.Select(CreateMASRequest(str.ToArray()).ProcessRequest(), ParseMASResponce);
        }

        /// <summary>
        /// Gives null when there is no response or no stream, and the callers' selectors then
        /// dereference that null; otherwise the reply is deserialized.
        /// </summary>
        private static QBMSXMLResponce ParseMASResponce(WebResponse response)
        {
            var serializer = new XmlSerializer(typeof(QBMSXMLResponce));

            if (response == null)
            {
                return null;
            }

            var responseStream = response.GetResponseStream();
            if (responseStream == null)
            {
                return null;
            }

            using (response) return serializer.Deserialize(responseStream) as QBMSXMLResponce;
        }

        /// <summary>
        /// ClientDateTime is the local time at which the request is built. The ticket is passed
        /// through as given, for example in the ticket:realm form that MASTicket produces, and
        /// InstallationID and AppID are fixed values.
        /// </summary>
        private static SignonMsgsRq CreateSignon(string ticket)
        {
            return new SignonMsgsRq { SignonTicketRq = new SignonTicketRq { ClientDateTime = DateTime.Now, SessionTicket = ticket, InstallationID = "QBPOSV18", AppID = -1 } };
        }

        /// <summary>
        /// Chooses the gateway URL from WebEnvironment and throws ArgumentOutOfRangeException for
        /// any value without a case. It then writes the body, so the returned request only needs
        /// its response fetched.
        /// </summary>
        private WebRequest CreateMASRequest(byte[] body)
        {
            string merchantAccountUrl;
            switch (_rest.WebEnvironment)
            {
                case WebEnvironment.QA:
                    merchantAccountUrl = "https://merchantaccount.qa.quickbooks.com/j/AppGateway";
                    break;
                case WebEnvironment.QA2:
                    merchantAccountUrl = "https://merchantaccount.qa2.quickbooks.com/j/AppGateway";
                    break;
                case WebEnvironment.PTC:
                    merchantAccountUrl = "https://merchantaccount.ptc.quickbooks.com/j/AppGateway";
                    break;
                case WebEnvironment.Perf:
                    merchantAccountUrl = "https://merchantaccount.perf.quickbooks.com/j/AppGateway";
                    break;
                case WebEnvironment.PRDQ:
                    merchantAccountUrl = "https://merchantaccount.prdq.quickbooks.com/j/AppGateway";
                    break;
                case WebEnvironment.PRDV:
                    merchantAccountUrl = "https://merchantaccount.prdv.quickbooks.com/j/AppGateway";
                    break;
                case WebEnvironment.STGQ:
                    merchantAccountUrl = "https://merchantaccount.stgq.quickbooks.com/j/AppGateway";
                    break;
                case WebEnvironment.STGV:
                    merchantAccountUrl = "https://merchantaccount.stgv.quickbooks.com/j/AppGateway";
                    break;
                case WebEnvironment.Prod:
                    merchantAccountUrl = "https://merchantaccount.quickbooks.com/j/AppGateway";
                    break;
                case WebEnvironment.STGF:
                    merchantAccountUrl = "https://merchantaccount.stgf.quickbooks.com/j/AppGateway";
                    break;
                case WebEnvironment.STGL:
                    merchantAccountUrl = "https://merchantaccount.stgl.quickbooks.com/j/AppGateway";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // A non-empty CustomUri replaces scheme, host and port but keeps the path
            // /j/AppGateway. Because AbsolutePath starts with a slash, a CustomUri that ends in
            // one yields a double slash.
            if (!string.IsNullOrEmpty(_rest.CustomUri)) merchantAccountUrl = _rest.CustomUri + new Uri(merchantAccountUrl).AbsolutePath;

            // This setting is process-wide: it allows only TLS 1.2 for every later connection in
            // the process, not just this request.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            var request = (HttpWebRequest)WebRequest.Create(merchantAccountUrl);
            request.Method = "POST";
            request.ContentType = "application/x-qbmsxml";
            // Timeout is in milliseconds (six seconds here) and applies to synchronous calls such
            // as GetRequestStream; HttpWebRequest does not apply it to BeginGetResponse.
            request.Timeout = 6000;
            var requestStream = request.GetRequestStream();
            // Offset 3 skips the three-byte UTF-8 byte-order mark that the writer's encoding puts
            // at the start of the stream, so the body begins at the XML declaration.
            requestStream.Write(body, 3, body.Length - 3);
            // Closing the stream completes the body before the response is asked for.
            requestStream.Close();

            return request;
        }

        /// <summary>
        /// Returns a message string in every case. Any exception is caught and turned into a
        /// failure message, including the WebException that GetResponse throws for error statuses.
        /// </summary>
        public string SetBatchCloseHour(string realmId, string bearerToken, string requiredHour)
        {
            try
            {
                HttpWebRequest request = GetBatchCloseRequestClient("POST", realmId, bearerToken);

                // The hour is quoted with a space on each side, so "5" is sent as
                // {"batchCloseHour":" 5 "}.
                string data = "{\"batchCloseHour\":\" " + requiredHour + " \"}";
                var dataByte = Encoding.UTF8.GetBytes(data);
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(dataByte, 0, dataByte.Length);
                }

                // Only 200 OK counts as success. Another status that GetResponse returns without
                // throwing, such as 204, gives the failure message with its code and description.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                if (response != null && response.StatusCode == HttpStatusCode.OK)
                {
                    return "Set Batch close hour successfully updated. RealmId-" + realmId + " BatchCloseHour:" + requiredHour;
                }
                else
                {
                    return
                        "Set Batch close hour failed for realmId- " + realmId + " BatchCloseHour:" + requiredHour +
                        "Response Code-" + response.StatusCode + " Description-" + response.StatusDescription;
                }
            }
            catch (Exception e)
            {
                return "Set Batch close hour failed for RealmId - " + realmId + " BatchCloseHour:" + requiredHour + " having exception :- " + e.Message;
            }
        }

        /// <summary>
        /// Three outcomes share the return value. On 200 OK it is the server's batchCloseHour. For
        /// any other status that does not throw, it is "0" with errResponse set. When anything
        /// throws, error statuses included, it is "-1" with errResponse holding the message.
        /// </summary>
        public string GetBatchCloseHour(string realmId, string bearerToken, out string errResponse)
        {
            string hour = "0";
            errResponse = "";
            try
            {
                HttpWebRequest request = GetBatchCloseRequestClient("GET", realmId, bearerToken);

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                if (response != null && response.StatusCode == HttpStatusCode.OK)
                {
                    StreamReader sr = new StreamReader(response.GetResponseStream());
                    var batchCloseDetail = sr.ReadToEnd();

                    // With no target type, DeserializeObject yields a JToken, so the dynamic
                    // member read converts batchCloseHour to a string: a number 5 becomes "5", and
                    // a missing property leaves hour null. An empty body keeps "0".
                    dynamic dynamicResponse = JsonConvert.DeserializeObject(batchCloseDetail);
                    if (dynamicResponse != null)
                    {
                        hour = dynamicResponse.batchCloseHour;
                    }
                }
                else
                {
                    errResponse = "Get Batch close hour failed - " + response.StatusCode + " " + response.StatusDescription;
                }
            }
            catch (Exception e)
            {
                errResponse = e.Message;
                hour = "-1";
            }

            return hour;
        }

        /// <summary>
        /// Returns true only for 200 OK; any other status or any exception leaves false, with
        /// errResponse describing what happened.
        /// </summary>
        public bool ClearBatchCloseHour(string realmId, string bearerToken, out string errResponse)
        {
            bool response = false;
            errResponse = "";
            try
            {
                HttpWebRequest request = GetBatchCloseRequestClient("DELETE", realmId, bearerToken);

                using (HttpWebResponse resp = (HttpWebResponse)request.GetResponse())
                if (resp != null && resp.StatusCode == HttpStatusCode.OK)
                {
                    response = true;
                }
                else
                {
                    errResponse = "Get Batch close hour failed - " + resp.StatusCode + " " + resp.StatusDescription;
                }
            }
            catch (Exception e)
            {
                errResponse = e.Message;
            }

            return response;
        }

        /// <summary>
        /// Builds an unsent request. bearerToken goes into Authorization exactly as given, so it
        /// must already carry its scheme. realmId becomes the Company-Id header, and each call adds
        /// a fresh random intuit_tid.
        /// </summary>
        private HttpWebRequest GetBatchCloseRequestClient(string requestMethod, string realmId, string bearerToken)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(GetBatchCloseHourURL());

            request.Method = requestMethod;
            request.Headers.Add(HttpRequestHeader.Authorization, bearerToken);
            request.ContentType = "application/json";
            request.Accept = "application/json";
            request.Headers.Add("intuit_tid", Guid.NewGuid().ToString());
            request.Headers.Add("Company-Id", realmId);
            return request;
        }

        /// <summary>
        /// Only QA, PTC, Perf and Prod have a URL here. Any other environment, including ones the
        /// gateway switch accepts, throws ArgumentOutOfRangeException, which the public batch
        /// methods catch and report as a failure.
        /// </summary>
        private string GetBatchCloseHourURL()
        {
            string batchCloseHourURL = string.Empty;

            switch (_rest.WebEnvironment)
            {
                case WebEnvironment.QA:
                    batchCloseHourURL = "https://qal.api.intuit.com/quickbooks/v4/payments/batches/hour";
                    break;
                case WebEnvironment.PTC:
                    batchCloseHourURL = "https://e2e.api.intuit.com/quickbooks/v4/payments/batches/hour";
                    break;
                case WebEnvironment.Perf:
                    batchCloseHourURL = "https://prf.api.intuit.com/quickbooks/v4/payments/batches/hour";
                    break;
                case WebEnvironment.Prod:
                    batchCloseHourURL = "https://api.intuit.com/quickbooks/v4/payments/batches/hour";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            if (!string.IsNullOrEmpty(_rest.CustomUri)) batchCloseHourURL = _rest.CustomUri + new Uri(batchCloseHourURL).AbsolutePath;

            return batchCloseHourURL;
        }
    }
}
