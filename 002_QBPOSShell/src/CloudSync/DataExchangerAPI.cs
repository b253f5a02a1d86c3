/*
 * Acts as a client for a remote item store, querying and writing rows of the "Ecommerce" and
 * "ApplicationSetting" tables by sending JSON over HTTP with an OAuth authorization header. The
 * constructor sets up the token creator and picks endpoint URLs from the resolved POSRest
 * environment. Two private transport methods send a body, one as a query POST and one with a
 * caller-chosen verb, and return the response text. On any failure they log and return an empty
 * string instead of throwing. The public methods build a request, send it, and pull one value out
 * of the XML reply through GetNodeTextFromXMLResponse.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Net;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.XPath;


using ZenvoVel.Logging;
using Autofac;
using Intuit.LORVIVIO.OAuthHelper;
using Newtonsoft.Json;
using Intuit.LORVIVIO.WebStorage;
using Newtonsoft.Json.Linq;
using WebEnvironment = Intuit.LORVIVIO.WebStorage.WebEnvironment;

namespace QBPOSShell.CloudSync
{
	public class DataExchangerAPI
	{
		private readonly IComponentContext _context;
		private readonly Logger _logger;
		/// <summary>
		/// Built and configured in the constructor; each request asks it for a fresh Authorization
		/// header value.
		/// </summary>
		TokenCreator tokenCreator;
		/// <summary>
		/// These defaults are the non-production endpoints, and SetEnvironment overwrites both in
		/// the constructor.
		/// </summary>
		private string getURL = "https://dataexchange-e2e.example/v1/Items/Query";
		private string createORupdateURL = "https://dataexchange-e2e.example/v1/Items";

		public DataExchangerAPI(IComponentContext context)
		{
			_logger = new Logger(GetType());
			_context = context;
			tokenCreator = new TokenCreator();
			tokenCreator.ConusmerKey = "YOUR_CONSUMER_KEY";
			var web = _context.Resolve<POSRest>();
			// Any environment other than Production maps to "E2E", matching the URL choice in
			// SetEnvironment.
			string evn = (web.WebEnvironment == WebEnvironment.Production) ? "Prod" : "E2E";
			tokenCreator.Environment = evn;
			_logger.Debug($"DataExchangerAPI: ConsumerKey - YOUR_CONSUMER_KEY. Environment - {evn}");
			// Must run after _context is assigned, because it resolves POSRest from the container.
			SetEnvironment();
		}

		private void SetEnvironment()
		{
			var web = _context.Resolve<POSRest>();
			switch (web.WebEnvironment)
			{
				case WebEnvironment.Production:
					getURL = "https://dataexchange.example/v1/Items/Query";
					createORupdateURL = "https://dataexchange.example/v1/Items";
					break;
				default:
					getURL = "https://dataexchange-e2e.example/v1/Items/Query";
					createORupdateURL = "https://dataexchange-e2e.example/v1/Items";
					break;
			}
		}

		/// <summary>
		/// Posts the body to the query endpoint and returns the response text only for status 200.
		/// Any other outcome yields an empty string, so callers cannot tell "no data" from "request
		/// failed".
		/// </summary>
		private string GetInfofromAWS(string body)
		{
			string info = "";
			try
			{
				string authHeader = tokenCreator.GetOAuthToken();
				HttpWebRequest req = (HttpWebRequest)WebRequest.Create(getURL);
				req.Headers.Add("Application", "QBPOS");
				req.Headers.Add(HttpRequestHeader.Authorization.ToString(), authHeader);
				req.ContentType = "application/json";
				req.Method = "POST";

				Stream stm = req.GetRequestStream();
				// ASCIIEncoding turns each non-ASCII character into '?', so the body arrives
				// intact only if it is plain ASCII.
				ASCIIEncoding encoding = new ASCIIEncoding();
				byte[] arrBytes = encoding.GetBytes(body);

				stm.Write(arrBytes, 0, arrBytes.Length);
				stm.Close();

				stm.Close();

				// GetResponse throws WebException for error statuses, so the else branch below is
				// reached only for other success codes such as 201 or 204, which still yield an
				// empty result.
				HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
				if (resp != null)
				{
					if (resp.StatusCode == HttpStatusCode.OK)
					{
						using (Stream respStream = resp.GetResponseStream())
						{
							StreamReader sr = new StreamReader(respStream);
							string response = sr.ReadToEnd();
							info = response.ToString();
						}
					}
					else
					{
						_logger.Error($"QuickBase Ecommerce settings verification API Error - {resp.StatusCode}    {resp.StatusDescription}");
					}
					resp.Close();
				}

			}
			catch (WebException ex)
			{
				_logger.Error(ex.Message);
				// ex.Response is null for failures without an HTTP reply, such as a timeout or
				// name-resolution error; the cast then gives null and only the message is logged.
				using (WebResponse response = ex.Response)
				{
					HttpWebResponse httpResponse = (HttpWebResponse)response;
					if (httpResponse != null)
					{
						using (Stream data = httpResponse.GetResponseStream())
						{
							string text = new StreamReader(data).ReadToEnd();
							_logger.Error($"QuickBase Ecommerce settings Status API Error Http Status Code{httpResponse.StatusCode} {text}");
						}
					}
					else
					{
						_logger.Error("Exception : QuickBase Ecommerce settings Edit API Error : " + ex.Message);
					}
				}
			}
			catch (Exception ex)
			{
				_logger.Error("Exception : QuickBase Ecommerce settings verification API Error : " + ex.Message);
				if (ex.InnerException != null)
				{
					_logger.Error("Inner Exception : QuickBase Ecommerce settings verification API Error : " + ex.InnerException.Message);
				}
			}

			return info;
		}

		/// <summary>
		/// Sends the body to the write endpoint with the given verb and follows the same result and
		/// error rules as GetInfofromAWS.
		/// </summary>
		private string AddEditIntoAWSDatabase(string method, string body, bool includeInactive = false)
		{
			string addEditData = "";
			try
			{
				string authHeader = tokenCreator.GetOAuthToken();
				HttpWebRequest req = (HttpWebRequest)WebRequest.Create(createORupdateURL);
				req.Headers.Add("Application", "QBPOS");
				req.Headers.Add(HttpRequestHeader.Authorization.ToString(), authHeader);
				req.ContentType = "application/json";
				// The verb must be one that allows a request body, because the request stream is
				// always opened; callers in this class pass "POST" or "PUT".
				req.Method = method;

				Stream stm = req.GetRequestStream();
				ASCIIEncoding encoding = new ASCIIEncoding();
				byte[] arrBytes = encoding.GetBytes(body);

				stm.Write(arrBytes, 0, arrBytes.Length);
				stm.Close();


				HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
				if (resp != null)
				{
					if (resp.StatusCode == HttpStatusCode.OK)
					{
						using (Stream respStream = resp.GetResponseStream())
						{
							StreamReader sr = new StreamReader(respStream);
							string response = sr.ReadToEnd();
							addEditData = response.ToString();
						}
					}
					else
					{
						_logger.Error($"QuickBase Ecommerce settings verification API Error - {resp.StatusCode}    {resp.StatusDescription}");
					}
					resp.Close();
				}

			}
			catch (WebException ex)
			{
				_logger.Error(ex.Message);
				using (WebResponse response = ex.Response)
				{
					HttpWebResponse httpResponse = (HttpWebResponse)response;
					if (httpResponse != null)
					{
						using (Stream data = httpResponse.GetResponseStream())
						{
							string text = new StreamReader(data).ReadToEnd();
							_logger.Error($"QuickBase Ecommerce settings Edit  Status API Error Http Status Code{httpResponse.StatusCode} {text}");
						}
					}
					else
					{
						_logger.Error("Exception : QuickBase Ecommerce settings Edit API Error : " + ex.Message);
					}
				}
			}
			catch (Exception ex)
			{
				_logger.Error("Exception : QuickBase Ecommerce settings verification API Error : " + ex.Message);
				if (ex.InnerException != null)
				{
					_logger.Error("Inner Exception : QuickBase Ecommerce settings verification API Error : " + ex.InnerException.Message);
				}
			}

			return addEditData;
		}

		/// <summary>
		/// Returns the Verified field of the first matching Ecommerce row, uppercased. It returns
		/// an empty string for a null or empty id, no match, or a failed request.
		/// </summary>
		public string GetECommerceSubsriberSetting(string subsriberId)
		{
			if (string.IsNullOrEmpty(subsriberId))
			{
				_logger.Error("GetECommerceSubsriberSetting: Invalid arguments");
				return string.Empty;
			}

			string verified = string.Empty;
			// The id is spliced into the where text as-is; an id of 42 gives
			// "{SubscriberId.EX.42}".
			string query = "{ \"select\": [\"*\"],\"where\": \"{SubscriberId.EX." + subsriberId + "}\",\"table\": \"Ecommerce\" }";
			_logger.Debug($"GetECommerceSubsriberSetting- input {query}");
			string result = GetInfofromAWS(query);
			_logger.Debug($"GetECommerceSubsriberSetting- response{result}");
			// The path is evaluated from the document node, so the reply's root element must be
			// ItemsQueryResults.
			string node = "ItemsQueryResults/data/Verified/value";
			verified =  GetNodeTextFromXMLResponse(result, node);
			return verified;
		}

		/// <summary>
		/// Serializes the whole table object as the POST body and treats the insert as successful
		/// only when the reply contains a non-empty Id.
		/// </summary>
		public Boolean AddNewECommerceRecordIntoDB(ECommerceTable eCommerceTable )
		{
			string body = JsonConvert.SerializeObject(eCommerceTable);
			_logger.Debug($"AddNewECommerceRecordIntoDB- input {body}");
			string response = AddEditIntoAWSDatabase("POST", body,true);
			_logger.Debug($"AddNewECommerceRecordIntoDB- response{response}");
			string node = "ItemsQueryResults/data/Id/value";
			string ecommerceId = GetNodeTextFromXMLResponse(response, node);
			_logger.Debug($"AddNewECommerceRecordIntoDB- response{ecommerceId}");
			if (ecommerceId != "")
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Finds the existing row's Id by subscriber, then PUTs the new plan fields against that
		/// Id. It reports success only if the reply echoes the same Id.
		/// </summary>
		public Boolean UpdateECommerceRecords(string subsriberId, string DbId, string PlanName, string PlanActivatedDate)
		{
			string query = "{ \"select\": [\"*\"],\"where\": \"{SubscriberId.EX." + subsriberId + "}\",\"table\": \"Ecommerce\" }";
			string response = GetInfofromAWS(query);
			string node = "ItemsQueryResults/data/Id/value";
			// The helper uppercases by default and this lowercases again, so the comparison below
			// is case-insensitive. For example, stored "AbC" becomes "abc", and a reply "ABC" also
			// lowers to "abc" and matches.
			var existingECommerceRecord = GetNodeTextFromXMLResponse(response, node).ToLower();
			_logger.Debug("UpdateECommerceRecords- get query input " + query + " Response" + response);
			if (!string.IsNullOrWhiteSpace(existingECommerceRecord))
			{
				dynamic res = new JObject();
				res.table = "Ecommerce";
				dynamic data = new JObject();
				data.Id = existingECommerceRecord;
				data.DbId = DbId;
				data.PlanName = PlanName;
				data.ActivatedOn = PlanActivatedDate;
				data.CreatedBy = "Ecommerce QBPOS Application";
				// The row is wrapped in an array, giving a body of the form
				// {"table":"Ecommerce","data":[{...}]}.
				res.data = new JArray(data);
				string update = JsonConvert.SerializeObject(res);
				_logger.Debug("UpdateECommerceRecords- updatequery " + update);
				string updatedECommerceResponse = AddEditIntoAWSDatabase("PUT", update,false);

				string updatednode = "ItemsQueryResults/data/Id/value";
				// This reads updatedECommerceResponse, so the result reflects the PUT request.
				var updatedRecordText = GetNodeTextFromXMLResponse(updatedECommerceResponse, updatednode);

				_logger.Debug("UpdateECommerceRecords- Response" + response);
				if (updatedRecordText.ToLower() == existingECommerceRecord)
				{
					return true;
				}
				else
				{
					return false;
				}
			}

			else
			{
				_logger.Error("UpdateECommerceRecords: failed to get UUID");
				return false;
			}
		}

		/// <summary>
		/// Parses the reply as XML and returns the inner text of the first node matching
		/// selectnode, uppercased unless IsCaseSensitive is true. An empty reply, no match, or a
		/// parse error gives an empty string. A null reply throws on Length, which the catch turns
		/// into an empty string too.
		/// </summary>
		private string GetNodeTextFromXMLResponse(string response, string selectnode, bool IsCaseSensitive = false)
		{
			try
			{
				if (response.Length > 0)
				{
					XmlDocument xmlDoc = new XmlDocument();
					// With no resolver, external DTDs and entities are not fetched while loading.
					xmlDoc.XmlResolver = null;
					xmlDoc.LoadXml(response);
					var xmlNodeList = xmlDoc.SelectNodes(selectnode);

					if (xmlNodeList != null && xmlNodeList.Count > 0)
					{
						if (IsCaseSensitive==false)
							return xmlNodeList[0].InnerText.ToUpper();
						else
							return xmlNodeList[0].InnerText;
						
					}
					else
					{

						// On no match, the whole reply is logged, which may be large.
						_logger.Error(response);
					}
				}
			}
			catch (Exception ex)
			{
				_logger.Error("GetNodeTextFromXMLResponse Exception:" + ex.Message);
			}
			return string.Empty;
		}

		/// <summary>
		/// Looks up an ApplicationSetting row by Name and returns its Value. Pass IsCaseSensitive
		/// as true to keep the stored case, since the default uppercases it.
		/// </summary>
		public string GetApplicationSettingToken(string token, bool IsCaseSensitive = false)
		{
			if (string.IsNullOrEmpty(token))
			{
				_logger.Error("GetECommerceSubsriberSetting: Invalid arguments");
				return string.Empty;
			}

			string tokenstring = string.Empty;
			string query = "{ \"select\": [\"*\"],\"where\": \"{Name.EX." + token + "}\",\"table\": \"ApplicationSetting\" }";
			string result = GetInfofromAWS(query);
			// Only the length is logged here, so the setting's value never reaches the debug log.
			_logger.Debug($"GetApplicationSettingToken: response length {result.Length}");
			string node = "ItemsQueryResults/data/Value/value";
			tokenstring = GetNodeTextFromXMLResponse(result, node,IsCaseSensitive);
			return tokenstring;
		}
	}
}
