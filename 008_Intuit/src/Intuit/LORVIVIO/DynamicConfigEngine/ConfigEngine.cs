/*
 * Holds the process-wide dynamic configuration. A lazily created singleton copies its customer and
 * environment properties into the parser and downloader singletons, has the parser evaluate a
 * local JSON config file into a shared dictionary of values, and records the outcome in a status
 * flag. GetValue and IsFeatureEnabled read that dictionary only while the status is SUCCESS;
 * otherwise they return null or fall back to caller defaults. When the file is missing or fails to
 * parse, a forced download starts, and a parse failure also appends a FAILED entry to the
 * analytics list. The properties must be set before an init method runs, because they are copied
 * at that point.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using Intuit.LORVIVIO.DynamicConfigEngine.Utils.Downloader;
using Intuit.LORVIVIO.DynamicConfigEngine;
using System.IO;
using ZenvoVel.Logging;
using Newtonsoft.Json.Linq;

namespace Intuit.LORVIVIO.DynamicConfigEngine
{
    /// <summary>
    /// Reached only through Instance. The private constructor leaves the status FAILED until one of
    /// the init methods runs.
    /// </summary>
    public sealed class ConfigEngine
    {
        /// <summary>
        /// ConfigEngineStatus. 
        /// FAILED                    -  Engine failed to process  
        /// SUCCESS                 -  Engine initialized sucessfully
        /// INPROGRESS               -  Engine is running
        /// </summary>
        public enum ConfigEngineStatus { FAILED, INPROGRESS, SUCCESS };

        private const string FEATUREFLAGSTR = "FeatureFlag";
        private const string MINORVERSTR = "MinorVersion";
        private const string MAJORVERSTR = "MajorVersion";
        /// <summary>
        /// Both static fields are replaced through ref on every ParseFile call, so the last parse
        /// wins for the whole process.
        /// </summary>
        private static string[] _keywords = null; // List of JKeywords which needs are replaced in expressions
        /// <summary>
        /// ParseFile sets this to null before reading, so any failed parse leaves it null. The
        /// lookups below check for SUCCESS before touching it.
        /// </summary>
        private static Dictionary<string, object> _values = null; // Parsed based on expressions and SKU
        /// <summary>
        /// Supplied by the caller and handed to the downloader in AddFileDownloadCallback, so it
        /// must be assigned before that call.
        /// </summary>
        public EventHandler CallbackEvent;
        /// <summary>
        /// Created on first use by UpdateAnalyticsLogForDCE. Each entry is one batch: either a list
        /// raised by the downloader's analytics event or a single configEngineStatus FAILED object.
        /// </summary>
        public List<List<Newtonsoft.Json.Linq.JObject>> AnalyticsLogList;
        Logger _logger;

        public int PaymentCustomer { get; set; }

        public string webEnvironment { get; set; }

        public int IsGiftCard { get; set; }

        public int EcommerceActiveStatus { get; set; }

        public string GiftAccountNumber { get; set; }

        public string MerchantAccountNumber { get; set; }

        /// <summary>
        /// The thread-safe flag true means concurrent first reads of Instance still build only one
        /// engine.
        /// </summary>
        private static readonly Lazy<ConfigEngine> _lazyInstance = new Lazy<ConfigEngine>(() => new ConfigEngine(), true);
        public static ConfigEngine Instance { get { return _lazyInstance.Value; } }

        private ConfigEngineStatus _configEngineStatus = ConfigEngineStatus.INPROGRESS;
        /// <summary>
        /// Computed from the downloader's static ConfigPath when the singleton is built.
        /// InitDCEConfig reads this field, and callers may reassign it before that.
        /// </summary>
        public String ConfigPath = System.IO.Path.Combine(FileDownload.ConfigPath, "DCEconfig.json");

        private ConfigEngine()
        {
            _configEngineStatus = ConfigEngineStatus.FAILED;
            _logger = new Logger(this.GetType());
        }

        /// <summary>
        /// Pushes settings to the parser and downloader, subscribes to analytics, then starts a
        /// download. It never parses, so it sets the status to INPROGRESS and nothing more.
        /// </summary>
        public void InitConfigEngine()
        {
            _configEngineStatus = ConfigEngineStatus.INPROGRESS;
            FileParser.Instance.Initialize();
            FileParser.Instance.PaymentCustomer = PaymentCustomer;
            FileParser.Instance.MerchantAccountNumber = MerchantAccountNumber;
            FileParser.Instance.IsGiftCard = IsGiftCard;
            FileParser.Instance.EcommerceActiveStatus = EcommerceActiveStatus;
            FileParser.Instance.GiftAccountNumber = GiftAccountNumber;
            FileDownload.Instance.webEnvironment = webEnvironment;
            // Each call adds one more handler to the downloader event, so repeated calls record
            // each batch once per subscription.
            FileDownload.Instance.AnalyticsLogCallbackEvent += (sender, e) =>
            {
                UpdateAnalyticsLogForDCE(sender);
            };

            DirectoryInfo di = new DirectoryInfo(FileDownload.ConfigPath);
            // Removes only the ReadOnly bit from the config directory and keeps its other
            // attributes, so the download can write there.
            di.Attributes &= ~FileAttributes.ReadOnly;
            FileDownload.Instance.DownloadFile();
            
        }

        private void UpdateAnalyticsLogForDCE(object sender)
        {
            if (this.AnalyticsLogList == null)
            {
                this.AnalyticsLogList = new List<List<Newtonsoft.Json.Linq.JObject>>();
            }
            // sender must be a List<JObject>; any other type makes this cast throw
            // InvalidCastException.
            this.AnalyticsLogList.Add((List<Newtonsoft.Json.Linq.JObject>)sender);
        }

        public ConfigEngineStatus GetConfigEngineStatus()
        {
            return _configEngineStatus;
        }

        /// <summary>
        /// Same setup as InitConfigEngine but without the analytics subscription. It then parses
        /// the file at ConfigPath on the calling thread and ends with SUCCESS or FAILED.
        /// </summary>
        public void InitDCEConfig()
        {
            _configEngineStatus = ConfigEngineStatus.INPROGRESS;
            FileParser.Instance.Initialize();
            FileParser.Instance.PaymentCustomer = PaymentCustomer;
            FileParser.Instance.MerchantAccountNumber = MerchantAccountNumber;
            FileParser.Instance.IsGiftCard = IsGiftCard;
            FileParser.Instance.EcommerceActiveStatus = EcommerceActiveStatus;
            FileParser.Instance.GiftAccountNumber = GiftAccountNumber;
            FileDownload.Instance.webEnvironment = webEnvironment;

            // With no file there is nothing to parse. A forced download is requested and the
            // method returns with the status still INPROGRESS.
            if (!File.Exists(this.ConfigPath))
            {
                _logger.Error("Setting the config engine Error DCE Config file not found");
                FileDownload.Instance.IsScheduledDownloadForced = true;
                FileDownload.Instance.DownloadFile();
                return;
            }
            // Nothing in this method catches exceptions that ParseFile rethrows, so they reach the
            // caller and the status stays INPROGRESS.
            STATUS retStatus = FileParser.Instance.ParseFile(this.ConfigPath, ref _values, ref _keywords);
            if (retStatus == STATUS.SUCCESS)
            {
                _configEngineStatus = ConfigEngineStatus.SUCCESS;
            }
            else
            {
                _configEngineStatus = ConfigEngineStatus.FAILED;
                _logger.Error("Setting the config engine status as FAILED");
                // Builds a one-element batch that records the failure for analytics, then forces a
                // download to replace the rejected file.
                List<JObject> jannalyticsLogList = new List<JObject>();
                JObject jAnnDCEConfigStatus = new JObject();
                jAnnDCEConfigStatus.Add("configEngineStatus", "FAILED");
                jannalyticsLogList.Add(jAnnDCEConfigStatus);
                UpdateAnalyticsLogForDCE(jannalyticsLogList);
                FileDownload.Instance.IsScheduledDownloadForced = true;
                FileDownload.Instance.DownloadFile();
            }
        }

        public void AddFileDownloadCallback()
        {
            FileDownload.Instance.CallbackEvent += new EventHandler(CallbackEvent);
        }

        /// <summary>
        /// Parses a caller-chosen file. On success it schedules the next download: at the normal
        /// frequency when online, or at the retry frequency with a forced download when offline.
        /// </summary>
        public void InitConfigFile(string localConfigPath, bool isInternetConnected)
        {
            try
            {
                STATUS retStatus = FileParser.Instance.ParseFile(localConfigPath, ref _values, ref _keywords);

                if (retStatus == STATUS.SUCCESS)
                {
                    _configEngineStatus = ConfigEngineStatus.SUCCESS;
                    // ParseFile has just read Frequency and RetryFrequency from this file, so the
                    // timer follows the values in the file.
                    if (isInternetConnected)
                        Scheduler.Instance.ScheduleDownload();
                    else
                        Scheduler.Instance.ScheduleDownloadNow();
                }
                else
                {
                    _configEngineStatus = ConfigEngineStatus.FAILED;
                    _logger.Error("Setting the config engine status as FAILED");
                    List<JObject> jannalyticsLogList = new List<JObject>();
                    JObject jAnnDCEConfigStatus = new JObject();
                    jAnnDCEConfigStatus.Add("configEngineStatus", "FAILED");
                    jannalyticsLogList.Add(jAnnDCEConfigStatus);
                    UpdateAnalyticsLogForDCE(jannalyticsLogList);
                    FileDownload.Instance.IsScheduledDownloadForced = true;
                    FileDownload.Instance.DownloadFile();
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one rethrown from ParseFile, is only logged at debug
                // level. The status keeps whatever value it had before.
                this._logger.Debug("InitConfigFile" + ex.Message);
            }
        }

        // This can be used to get a top level key from json
        public string GetValue(string key)
        {
            try
            {
                // Returns the value's string form, so a nested object comes back as its JSON text.
                // A missing key, an unsuccessful status or an exception all give null.
                if (_configEngineStatus == ConfigEngineStatus.SUCCESS && _values.ContainsKey(key))
                    return _values[key].ToString();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            return null;
        }

        // This can be used to get a second level key from json 
        public string GetValue(string key1, string key2)
        {
            try
            {
                if (_configEngineStatus == ConfigEngineStatus.SUCCESS && _values.ContainsKey(key1))
                {
                    // A scalar at key1 makes this cast throw. A missing key2 makes the object
                    // indexer return null, so ToString throws. Either way the error is logged and
                    // null is returned.
                    Newtonsoft.Json.Linq.JContainer jsonObj = (Newtonsoft.Json.Linq.JContainer)_values[key1];
                    if (jsonObj != null)
                        return jsonObj[key2].ToString();
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            return null;
        }

        // This can be used to get a third level key from json 
        public string GetValue(string key1, string key2, string key3)
        {
            try
            {
                if (_configEngineStatus == ConfigEngineStatus.SUCCESS && _values.ContainsKey(key1))
                {
                    Newtonsoft.Json.Linq.JContainer jsonObj = (Newtonsoft.Json.Linq.JContainer)_values[key1];
                    if (jsonObj != null)
                    {
                        // The same rules apply one level deeper: a scalar at key2 or a missing
                        // key3 ends in the catch and returns null.
                        Newtonsoft.Json.Linq.JContainer jsonObj1 = (Newtonsoft.Json.Linq.JContainer)jsonObj[key2];
                        if (jsonObj1 != null)
                            return jsonObj1[key3].ToString();
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            return null;
        }

        /// <summary>
        /// Compares the given version with feature flag version and return true if supported and flase otherwise
        /// </summary>
        /// <param name="featureID">Feature identifier</param>
        /// <param name="defaultMajorVersion">Major version used when the feature flag is not configured</param>
        /// <param name="defaultMinorVersion">Minor version used when the feature flag is not configured</param>
        /// <returns></returns>
        public bool IsFeatureEnabled(string featureID, int defaultMajorVersion, int defaultMinorVersion)
        {
            // The -1 values act as sentinels. The configured version replaces them only when both
            // parts parse; otherwise the caller's defaults are used.
            bool retVal = true;
            int majorReqVersion = -1;
            int minorReqVersion = -1;
            int majorVersion = -1;
            int minorVersion = -1;

            try
            {
                // The running version is read first. If reading it throws, both parts stay -1, so
                // any non-negative default gives false.
                majorVersion = Convert.ToInt32(DCE.LocalUtils.Utils.GetQBMajorVersion());
                minorVersion = Convert.ToInt32(DCE.LocalUtils.Utils.GetReleaseNumber());
                if (_configEngineStatus == ConfigEngineStatus.SUCCESS)
                {
                    string reqMajorVersion = string.Empty;
                    string reqMinorVersion = string.Empty;

                    reqMajorVersion = GetValue(FEATUREFLAGSTR, featureID, MAJORVERSTR);
                    reqMinorVersion = GetValue(FEATUREFLAGSTR, featureID, MINORVERSTR);

                    int majorVer = -1;
                    int minorVer = -1;
                    // GetValue returns null, not an empty string, for a missing flag. Null passes
                    // the != Empty test, but TryParse then fails, so a missing flag falls through
                    // to the defaults.
                    if (reqMajorVersion != String.Empty && int.TryParse(reqMajorVersion, out majorVer) &&
                        reqMinorVersion != String.Empty && int.TryParse(reqMinorVersion, out minorVer))
                    {
                        majorReqVersion = majorVer;
                        minorReqVersion = minorVer;
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            // Negative configured values are treated as unset and also fall back to the defaults.
            if (majorReqVersion < 0 || minorReqVersion < 0)
            {
                majorReqVersion = defaultMajorVersion;
                minorReqVersion = defaultMinorVersion;
            }

            // Example: required 28.5 against running 28.3 has equal majors and 5 > 3, so the
            // result is false. Against running 29.0 the larger major decides, so the result is
            // true.
            if (majorReqVersion > majorVersion)
            {
                retVal = false;
            }
            else if (majorReqVersion < majorVersion)
            {
                retVal = true;
            }
            else if (minorReqVersion > minorVersion)
            {
                retVal = false;
            }
            else //majorVersion == majorReqVersion &&  minorReqVersion <= minorVersion
            {
                retVal = true;
            }
            return retVal;
        }
        public string JsonConverter()
        {
            // Serializes whatever _values holds, whatever the status. The result is the text null
            // when no parse has succeeded.
            return Newtonsoft.Json.JsonConvert.SerializeObject(_values);
        }
    }
}
