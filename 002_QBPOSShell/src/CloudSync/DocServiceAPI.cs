/*
 * Uploads a transaction's receipt PDF to a document service, then records the returned document ID
 * against that transaction through a payments metadata endpoint, and logs each attempt to
 * analytics. The constructor resolves POSRest and KeyValueStorage from the Autofac context and
 * picks both endpoint URLs from the web environment. A caller runs UploadReceiptToDocService first
 * and passes the ID it returns to UploadToPayApiService. Both calls fetch a bearer token, tag the
 * request with a fresh GUID and the realm id, and send their name/value pairs to the analytics
 * logger from a finally block. The request objects and result strings are instance fields that
 * each call overwrites.
 */
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.Common.AnalyticsLogging;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.WebStorage;
using ZenvoVel.Logging;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace QBPOSShell.CloudSync
{
    public class DocServiceAPI
    {
        private readonly IComponentContext _context;
        private readonly Logger _logger;
        private string _docURL;
        private string _payApiURL;
        /// <summary>
        /// Outcome label of the latest receipt upload: reset to "Failed" at the start of each call,
        /// set to "Success" or "Exception" by the code below, and written to analytics in the
        /// finally block.
        /// </summary>
        private string _apiDocServiceResult;
        /// <summary>
        /// Same kind of label as _apiDocServiceResult, but for the latest payments metadata call.
        /// </summary>
        private string _payApiResult;
        /// <summary>
        /// JSON metadata sent as the first multipart part. It is built once per instance, and each
        /// upload only replaces its commonAttributes.
        /// </summary>
        private Documnet _documnet;
        private CommonAttributes commonAttributes;
        /// <summary>
        /// Folder where each receipt is expected to exist as "&lt;txnID&gt;.pdf" before an upload
        /// is attempted.
        /// </summary>
        private string _cpFolderPath;
        private POSRest _posRest;
        private PayAPIAttributes payAPIAttributes;
        private KeyValueStorage _kvs;

        public DocServiceAPI(IComponentContext context)
        {
            _logger = new Logger(GetType());
            _context = context;
            _posRest = _context.Resolve<POSRest>();
            // Used only for the debug line below; any environment other than Prod is logged as
            // "E2E".
            var environment = _context.Resolve<POSRest>().WebEnvironment == WebEnvironment.Prod ? "Prod" : "E2E";
            commonAttributes = new CommonAttributes() {
                name = "QBPOS",
                documentType = "W2",
                is7216 = false };
            _cpFolderPath = MiscUtils.GetCPFolderPath();
            _documnet = new Documnet();
            payAPIAttributes = new PayAPIAttributes();
            _kvs = _context.Resolve<KeyValueStorage>();
            _logger.Debug("QBPOS-MTL-TOOL Environment - " + environment);
            // Must run after _context is assigned, because SetEnvironment resolves POSRest again
            // from it.
            SetEnvironment();
        }

        /// <summary>
        /// Sets both endpoint URLs as a pair. Any WebEnvironment other than E2E or Prod falls to
        /// the default branch and gets the E2E pair.
        /// </summary>
        private void SetEnvironment()
        {
            var posrest = _context.Resolve<POSRest>();
            switch (posrest.WebEnvironment)
            {
                case WebEnvironment.E2E:
                    _docURL = "https://documents-e2e.service.example/v2/documents";
                    _payApiURL = "https://payments-e2e.service.example/v5/payments/transactions/metadata";
                    break;
                case WebEnvironment.Prod:
                    _docURL = "https://documents.service.example/v2/documents";
                    _payApiURL = "https://payments.service.example/v5/payments/transactions/metadata";
                    break;
                default:
                    _docURL = "https://documents-e2e.service.example/v2/documents";
                    _payApiURL = "https://payments-e2e.service.example/v5/payments/transactions/metadata";
                    break;
            }
        }

        /// <summary>
        /// Returns the document ID parsed from the Location header on 200/201. It returns "1" on
        /// 408/503/504/505. It returns an empty string on any other status, on an empty token, or
        /// on an exception. A "1" result leaves the logged result as "Failed", so callers can't
        /// tell it apart from a real ID by its return value alone.
        /// </summary>
        public string UploadReceiptToDocService(string txnID, int retryCount)
        {
            _apiDocServiceResult = "Failed";
            _logger.Debug("MTL Processor :: Uploading Receipt to Doc Service : -----Started.");
            var namevaluePairs = new List<NameValuePair>();
            namevaluePairs.Add(new NameValuePair("TxnId", txnID));
            namevaluePairs.Add(new NameValuePair("RetryCount", retryCount.ToString()));
            string txtdocumentId = string.Empty;
            try
            {
                // The transaction ID is stamped on the shared attributes before serializing, so
                // the JSON part names this call's transaction.
                commonAttributes.TxnID = txnID;
                _documnet.commonAttributes = commonAttributes;
                var jsonDocumentPayload = Newtonsoft.Json.JsonConvert.SerializeObject(_documnet);
                var byteDocumentPayload = Encoding.ASCII.GetBytes(jsonDocumentPayload);
                var pdfpath = Path.Combine(_cpFolderPath, txnID + ".pdf");
                // Throws if the PDF is missing; the outer catch then records "Exception" and the
                // method returns an empty string.
                var receiptbits = File.ReadAllBytes(pdfpath);
                var myRequest = new HttpRequestMessage(HttpMethod.Post, _docURL);
                // Post Multipart will passed as a multipart/form-data content
                var content = new MultipartFormDataContent("---Content Boundary");
                // Serialized document json data will pos as ByteArrayContent
                var payload1Data = new ByteArrayContent(byteDocumentPayload);
                payload1Data.Headers.Add("Content-Type", "application/json");
                // "document" and "file" are the form field names the service receives. The JSON
                // part is added before the PDF part.
                content.Add(payload1Data, "document", "document.json");
                _logger.Debug("MTL Processor :: Uploading Receipt to Doc Service : binded doument.json file.");
                //Receipt will pos as ByteArrayContent
                var payload2Data = new ByteArrayContent(receiptbits);
                payload2Data.Headers.Add("Content-Type", "application/pdf");
                content.Add(payload2Data, "file", txnID + ".pdf");
                _logger.Debug("MTL Processor :: Uploading Receipt to Doc Service : binded receipt pdf.");
                myRequest.Content = content;
                // Task.Run runs the token call on the thread pool, and .Result blocks this thread
                // until it finishes. A failure arrives wrapped in an AggregateException and is
                // handled by the outer catch.
                string token = Task.Run(async () =>
                {
                    return await _posRest.GetOAuth2BearerToken();
                }).Result;
                // This early return still passes through the finally block, so analytics logs the
                // call with result "Failed".
                if (string.IsNullOrWhiteSpace(token))
                {
                    _logger.Error("MTL Processor :: Uploading Receipt to Doc Service : empty token Received so existing.");
                    return string.Empty;
                }
                _logger.Debug("MTL Processor :: Uploading Receipt to Doc Service : token Received");
                // A new GUID per request goes into both the tid header and the debug log, so a
                // logged request can be matched to the server's records.
                var guid = System.Guid.NewGuid().ToString();
                _logger.Debug("MTL Processor :: Uploading Receipt to Doc Service : Intuit_tid : " + guid);
                //  Myheaders will require to pos to api
                myRequest.Headers.Add("Authorization", token);
                myRequest.Headers.Add("intuit_tid", guid);
                myRequest.Headers.Add("intuit_userid", _posRest.RealmId);
                myRequest.Headers.Add("intuit_purposeid", "YOUR_PURPOSE_ID");
                myRequest.Headers.Add("intuit_assetid", "YOUR_ASSET_ID");

                // A new HttpClient is created for each upload and disposed when this block ends.
                using (HttpClient client = new HttpClient())
                {
                    try
                    {
                        // With ResponseContentRead, the task completes only after the response
                        // body is buffered; .Result then blocks until that happens.
                        Task<HttpResponseMessage> requestTask = client.SendAsync(myRequest, HttpCompletionOption.ResponseContentRead, System.Threading.CancellationToken.None);
                        _logger.Debug("MTL Processor :: Uploading Receipt to Doc Service : Receipt has sent for " + txnID);
                        HttpResponseMessage response = requestTask.Result;
                        var responseStatus = response.StatusCode;
                        _logger.Debug("MTL Processor :: Uploading Receipt to Doc Service : Receipt uploaded status code :" + responseStatus.ToString() + " for " + txnID);
                        switch (response.StatusCode)
                        {
                            // if the receipt is uploaded ( status 200 or 201)
                            case HttpStatusCode.OK:
                            case HttpStatusCode.Created:
                                // Takes the text after the last '/' of the Location path; for
                                // example, "/v2/documents/abc123" gives LastIndexOf = 13, and
                                // Substring(14) gives "abc123".
                                txtdocumentId = response.Headers.Location.LocalPath
                                                .Substring(response.Headers.Location.LocalPath.LastIndexOf("/") + 1);
                                _logger.Inform("MTL Processor :: Uploading Receipt to Doc Service : Receipt uploaded successfully, returned DocumentID = " + txtdocumentId);
                                _apiDocServiceResult = "Success";
                                break;
                            // we could receive 408, 503, 504 or 505 http status code due other reason too.. most likely DNS error which Shell don't handle properly
                            // setting documentID = 1 where we could easily get the details for requests returned error which need to be examined closely
                            case HttpStatusCode.RequestTimeout:
                            case HttpStatusCode.ServiceUnavailable:
                            case HttpStatusCode.GatewayTimeout:
                            case HttpStatusCode.HttpVersionNotSupported:
                                // These statuses yield the marker ID "1" instead of an empty
                                // string, while the result label stays "Failed".
                                txtdocumentId = "1";
                                _logger.Inform("MTL Processor :: Uploading Receipt to Doc Service : Set documentID = 1,  Status Code : " + responseStatus.ToString());
                                break;
                            default:
                                _logger.Inform("MTL Processor :: Uploading Receipt to Doc Service : Receipt failed to upload, Status Code :" +responseStatus.ToString());
                                break;
                        }
                        _logger.Debug("MTL Processor :: Uploading Receipt to Doc Service : Receipt upload = " + _apiDocServiceResult + ", returned DocumentID = " + txtdocumentId);
                        // The status and document ID are logged on every response; the ID is an
                        // empty string for statuses handled by the default case.
                        namevaluePairs.Add(new NameValuePair("StatusCode", response.StatusCode.ToString()));
                        namevaluePairs.Add(new NameValuePair("DocumentID", txtdocumentId));
                    }
                    catch (Exception ex)
                    {
                        // Send or response failures are recorded the same way as in the outer
                        // catch, so analytics sees "Exception" and the method returns whatever ID
                        // was set before the failure.
                        _apiDocServiceResult = "Exception";
                        namevaluePairs.Add(new NameValuePair("DocServiceException :", ex.Message));
                        _logger.Error("MTL Processor :: Document upload error : " + ex.Message + "\r\n StackTrace : " + ex.StackTrace);
                    }
                }
            }
            catch(Exception ex)
            {
                _apiDocServiceResult = "Exception";
                namevaluePairs.Add(new NameValuePair("DocServiceException :", ex.Message));
                _logger.Error("MTL Processor :: Document service upload error " + ex.Message + "\r\n StackTrace : " + ex.StackTrace);
            }
            finally
            {
                // Runs on every exit path, including the early empty-token return, so each attempt
                // yields one analytics event.
                namevaluePairs.Add(new NameValuePair("DocserviceResult", _apiDocServiceResult));
                UpdateAnalyticsLog(namevaluePairs);
            }
            return txtdocumentId;
        }
    /// <summary>
    /// Posts JSON linking txnID to documentID on the payments endpoint and returns true only for
    /// 200, 201 or 202. It uses HttpWebRequest, so error statuses arrive as a WebException instead
    /// of a response.
    /// </summary>
    public bool UploadToPayApiService(string txnID, string documentID, int retryCount)
        {
            _payApiResult = "Failed";
            _logger.Debug("MTL Processor :: PayAPI Receipt : document Id updating started for Txn ID : " + txnID);
            bool detailsResult = false;
            var namevaluePairs = new List<NameValuePair>();
            namevaluePairs.Add(new NameValuePair("TxnId", txnID));
            namevaluePairs.Add(new NameValuePair("DocumentID", documentID));
            namevaluePairs.Add(new NameValuePair("RetryCount", retryCount.ToString()));
            try
            {
                string token = Task.Run(async () =>
                {
                    return await _posRest.GetOAuth2BearerToken();
                }).Result;
                if (string.IsNullOrWhiteSpace(token))
                {
                    _logger.Error("MTL Processor :: Uploading Receipt : empty token Received so existing.");
                    // The finally block still logs this attempt, with result "Failed".
                    return false;
                }
                _logger.Debug("MTL Processor :: PayAPI Receipt : token received.");
                payAPIAttributes.id = txnID;
                payAPIAttributes.documentServiceId = documentID;
                // Built from the environment's document URL plus the ID; for example, with ID
                // "abc123" it becomes _docURL + "/abc123".
                payAPIAttributes.documentServiceLocation = _docURL + "/" + documentID;
                var jsonPayApiPayload = Newtonsoft.Json.JsonConvert.SerializeObject(payAPIAttributes);
                var guid = System.Guid.NewGuid().ToString();
                _logger.Debug("MTL Processor : Pay API Uploading Request ID : " + guid);
                HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(_payApiURL);
                wr.Headers.Add("intuit_tid", guid);
                wr.Headers.Add("Authorization", token);
                wr.Headers.Add("company_id", _posRest.RealmId);
                wr.ContentType = "application/json";
                wr.Method = "POST";
                _logger.Debug("MTL Processor : Pay API Payload : \r\n" + jsonPayApiPayload);
                // The writer is disposed before GetResponse, which closes the request stream so
                // the body is complete when the response is requested.
                using (var sw = new StreamWriter(wr.GetRequestStream()))
                {
                    sw.Write(jsonPayApiPayload);
                }
                // HttpWebRequest throws a WebException for statuses of 400 and above, so the
                // switch below sees only non-error codes; for example, 204 falls to the default
                // case as a failure.
                HttpWebResponse httpResponse = (HttpWebResponse)wr.GetResponse();
                _logger.Debug("MTL Processor :: PayAPI Receipt : requested for doc ID updation.");
                if (httpResponse != null)
                {
                    switch (httpResponse.StatusCode)
                    {
                        // if the API result is 200, 201 or 202 i.e. success
                        case HttpStatusCode.OK:
                        case HttpStatusCode.Created:
                        case HttpStatusCode.Accepted:
                            detailsResult = true;
                            _payApiResult = "Success";
                            _logger.Inform("MTL Processor :: Pay API Receipt : Document ID updated successfully.");
                            break;
                        // handle other status code as failure
                        default:
                            _logger.Inform("MTL Processor :: Pay API Receipt : Document ID failed to update. Status Code :" + httpResponse.StatusCode.ToString() + "Status Description : " + httpResponse.StatusDescription);
                            break;
                    }
                    namevaluePairs.Add(new NameValuePair("Response", _payApiResult));
                    namevaluePairs.Add(new NameValuePair("StatusCode", httpResponse.StatusCode.ToString()));
                    // Closing the response releases its connection; the WebException path relies
                    // on the using block for the same purpose.
                    httpResponse.Close();
                }
            }
            catch (WebException wex)
            {
                _payApiResult = "Exception";
                namevaluePairs.Add(new NameValuePair("PayAPIWebException :", wex.Message));
                _logger.Error(wex.Message);
                // wex.Response is null when no HTTP response came back, for example on a
                // name-resolution or connection failure. In that case the else branch logs the
                // exception; otherwise the error body is read and logged with its status code.
                using (var response = wex.Response)
                {
                    var httpResponse = (HttpWebResponse)response;
                    if (httpResponse != null)
                    {
                        using (Stream data = httpResponse.GetResponseStream())
                        using (var reader = new StreamReader(data))
                        {
                            var text = reader.ReadToEnd();
                            _logger.Error("MTL Processor::PayAPI Receipt: Http Status Code" + httpResponse.StatusCode.ToString() + " " + text);
                        }
                    }
                    else
                    {
                        _logger.Error("MTL Processor::PayAPI Receipt: Error  " + wex.Message + "\r\n Stack trace : " + wex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches everything else, including the AggregateException from the blocking
                // token call; for that wrapper the inner message carries the actual cause.
                _payApiResult = "Exception";
                namevaluePairs.Add(new NameValuePair("PayAPIException :", ex.Message));
                _logger.Error("MTL Processor::PayAPI Receipt: Error Message" + ex.Message + "\r\n Stack trace : " + ex.StackTrace);
                if (ex.InnerException != null)
                {
                    _logger.Error("MTL Processor::PayAPI Receipt: Inner Error Message" + ex.InnerException.Message);
                }
            }
            finally
            {
                // Runs on every exit path, including the empty-token return, so each attempt
                // yields one analytics event carrying its final label.
                namevaluePairs.Add(new NameValuePair("PayApiResult", _payApiResult));
                UpdateAnalyticsLog(namevaluePairs);
            }
            return detailsResult;
        }
        /// <summary>
        /// Appends the app context and three identifiers from key-value storage to the caller's
        /// pairs, then sends them without waiting. The callback only logs the send result. Both
        /// callers always add pairs first, so the count check passes for them. An exception thrown
        /// here escapes through the caller's finally block.
        /// </summary>
        private void UpdateAnalyticsLog(List<NameValuePair> namevaluePairs)
        {
            var analyticsLogger = _context.Resolve<IAnalyticsLogger>();
            if (namevaluePairs.Count > 0 && analyticsLogger != null)
            {
                namevaluePairs.Add(new NameValuePair("appcontext", "QBPOSMTLReceipts"));
                namevaluePairs.Add(new NameValuePair("MerchantAccountNumber", _kvs["MerchantAccountNumber"]));
                namevaluePairs.Add(new NameValuePair("realmId", _kvs["realmId"]));
                namevaluePairs.Add(new NameValuePair("DatabaseId", _kvs["DataBaseInstanceId"]));
                analyticsLogger.LogInfoAsync(
                    (args2, result) =>
                    {
                        _logger.Error(String.Format("Sent:{0}", result));
                    }, namevaluePairs.ToArray()
                );
            }
        }

    }

    /// <summary>
    /// Public fields with no behavior. Newtonsoft.Json, used in this file, binds public fields by
    /// name, so these names line up with JSON keys of the same spelling.
    /// </summary>
    class AccessTokenResp
    {
        public string access_token;
        public string token_type;
        public int expires_in;
        public int Status;
        public string StatusMessage;
    }
    /// <summary>
    /// Field container with no behavior; every value, including NextBillingDate, is kept as a
    /// string.
    /// </summary>
    class Profile
    {
        public string SubscriberId;
        public string CustomerType;
        public string SubscriptionStatus;
        public string PlanName;
        public string BillingType;
        public string NextBillingDate;
    }
    /// <summary>
    /// Wraps a Profile together with a numeric status and a message, in the same field-only form as
    /// AccessTokenResp.
    /// </summary>
    class SubscriptionPlan
    {
        public Profile Profile;
        public int Status;
        public string StatusMessage;

    }
}
