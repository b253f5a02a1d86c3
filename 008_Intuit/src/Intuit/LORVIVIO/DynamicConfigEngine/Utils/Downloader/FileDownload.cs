/*
 * Provides one shared downloader that keeps a local JSON config file in step with a remote copy
 * and then hands it to ConfigEngine. DownloadFile drives the flow: it checks connectivity, asks
 * IsDownloadRequired to compare the Version of the config entry in the remote metadata file with
 * the Version inside the local file, downloads the config when they differ or a download is
 * forced, and finally initializes the engine. The constructor creates the local folders and
 * appends the major version to the server URL, and webEnvironment adds a further path segment, so
 * it must be set before any download. Failures are logged and reported through
 * AnalyticsLogCallbackEvent rather than thrown. The one exception is being offline with no local
 * file, which ends the process.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Windows.Forms;
using System.Security.AccessControl;
using System.Security.Principal;
using ZenvoVel.Logging;
using Intuit.LORVIVIO.DynamicConfigEngine;
using Newtonsoft.Json.Linq;
using DCE.LocalUtils;
using Newtonsoft.Json;

namespace Intuit.LORVIVIO.DynamicConfigEngine.Utils.Downloader
{
    //Singleton class, for single instance 
    internal sealed class FileDownload
    {
        /// <summary>
        /// Inserted between the versioned server URL and the file name. A null value concatenates
        /// as empty, producing a double slash in the URL.
        /// </summary>
        public string webEnvironment { get; set; }
        /// <summary>
        /// One entry of the remote metadata file. Json.NET maps the Name and Version properties by
        /// name.
        /// </summary>
        public class FileMetaData
        {
            public string Name
            {
                get; set;
            }

            public string Version
            {
                get; set;
            }
        }
        /// <summary>
        /// Root of the metadata JSON, holding the array of per-file entries.
        /// </summary>
        public class MetadataContent
        {
            public List<FileMetaData> FileMetaData
            {
                get; set;
            }
        }

        /// <summary>
        /// Used as the local file name, the remote file name and the Name matched in the metadata
        /// entries.
        /// </summary>
        public const string CONFIG_JSON = "DCEconfig.json";
        public const string METADATA_JSON = "metadata.json";

        private Logger _logger = null;             

        public EventHandler CallbackEvent = null;

        /// <summary>
        /// Invoked with a List of JObject name/value pairs passed as the sender and null event
        /// args, both on success and on failure.
        /// </summary>
        public EventHandler AnalyticsLogCallbackEvent = null;

        //No payload for now
        public void OnCallback()
        {
            if(CallbackEvent != null)
                CallbackEvent(this, null);
        }

        //Making this as lazy, as it will be more readable in .NET 4+
        static readonly Lazy<FileDownload> _lazyInstance =
            new Lazy<FileDownload>(() => new FileDownload(), true);

        /// <summary>
        /// The Lazy is thread-safe, so the private constructor runs exactly once, on the first read
        /// of Instance.
        /// </summary>
        public static FileDownload Instance
        {
            get
            {
                return _lazyInstance.Value;
            }
        }

        //Setting this property to true allows us to forcefully download, even when the versions match
        public bool IsScheduledDownloadForced { get; set; }

        //QB production location, this location is checked where ever required
        public static string QBPOSDocumentPath
        {
            get
            {
                // Recomputed on every read, so each access re-reads the executable's version
                // through DataFolder.
                return DCE.LocalUtils.Utils.DataFolder(); ;
            }
        }

        //Private constructor to enforce singleton approach
        private FileDownload()
        {
            // The logger is created before the try block so that the catch can log construction
            // failures.
            _logger = new Logger(this.GetType());
            try
            {
                if (!Directory.Exists(QBPOSDocumentPath))
                {
                    Directory.CreateDirectory(QBPOSDocumentPath);
                }
                if (!Directory.Exists(ConfigPath))
                {
                    Directory.CreateDirectory(ConfigPath);
                }

                //Bug 362149	
                //DCE - When running DCE for the first time, the call was not successful but the application was allowed to start without loading the DCE update to the application. 
                System.IO.File.SetAttributes(ConfigPath, System.IO.FileAttributes.Normal);

                // Field initializers run before the constructor body, so _serverUrl already holds
                // the base URL here and gains a major-version segment. For example, the fallback
                // version text "19.0 R1" appends "19/". If an earlier step throws, the URL keeps
                // no version segment.
                _serverUrl = _serverUrl + DCE.LocalUtils.Utils.GetQBMajorVersion()+"/";
                IsScheduledDownloadForced = false;
            }
            catch (Exception Ex)
            {
                _logger.Error("In FileDownload Exception " + Ex.Message);
            }
        }

        private readonly string _serverUrl = "https://http-download.vendor.example/POS_DCE/";

        /// <summary>
        /// The Config subfolder of the data folder. It is where the config file is read from and
        /// written to.
        /// </summary>
        public static string ConfigPath
        {
            get
            {
                return Path.Combine(QBPOSDocumentPath, "Config");
            }
        }

        /// <summary>
        /// Wraps the engine call so that its exceptions are logged instead of reaching
        /// DownloadFile.
        /// </summary>
        private void InitConfigFile(string configFilePath, bool isInternetConnected)
        {
            try
            {
                ConfigEngine.Instance.InitConfigFile(configFilePath,  isInternetConnected);
            }
            catch (Exception Ex)
            {
                _logger.Error("In InitConfigFile Exception " + Ex.Message);
            }
        }

        /// <summary>
        /// Returns the remote metadata text, or an empty string on any failure, which callers treat
        /// as an unknown version. Decoding as ASCII turns any byte above 127 into "?".
        /// </summary>
        private string DownloadMetadataFile()
        {
            string stringdata = string.Empty;
            // Starts with the FileType pair. A status pair, plus an error pair on failure, is
            // appended before the callback fires.
            List<JObject> metadataLoggerParams = new List<JObject>() {
                new JObject() { { "Name","FileType"}, { "Value","Meta data"} }                           
            };
            try
            {
                
                using (var client = new WebClient())
                {
                    // For example: the versioned base URL, then webEnvironment, "/" and
                    // "metadata.json".
                    string Url = _serverUrl + webEnvironment + "/" + METADATA_JSON;

                    var uri = new Uri(Url);
                    byte[] arbyteImg = client.DownloadData(uri);
                    stringdata = System.Text.Encoding.ASCII.GetString(arbyteImg);

                    if (AnalyticsLogCallbackEvent != null)
                    {
                        metadataLoggerParams.Add(new JObject { { "Name", "Status" }, { "Value", "Sucess" } });
                        AnalyticsLogCallbackEvent(metadataLoggerParams, null);
                    }
                }      
            }
            catch (Exception Ex)
            {
                _logger.Error("In DownloadMetadataFile Exception " + Ex.Message);
                if (AnalyticsLogCallbackEvent != null)
                {
                    metadataLoggerParams.Add(new JObject { { "Name", "Status" }, { "Value", "Failed" } });
                    metadataLoggerParams.Add(new JObject { { "Name", "Error" }, { "Value", Ex.Message } });
                    AnalyticsLogCallbackEvent(metadataLoggerParams, null);
                }
            }
            return stringdata;
        }


        /// <summary>
        /// Fetches the named remote file into the Config folder under the same name. An empty
        /// response leaves the existing local file untouched and raises no analytics event. Errors
        /// are logged and reported with a Failed status.
        /// </summary>
        public void Download(string fileName)
        {
            List<JObject> downloadLoggerParams = new List<JObject>()
            {
                new JObject() { { "Name", "FileType" }, { "Value", "Config data" } }
            };
            string Filename = ConfigPath + "\\" + fileName;
            try
            {
                using (var client = new WebClient())
                {
                    var proxy = client.Proxy;

                    // Passes the logged-on user's credentials so that an authenticating proxy
                    // accepts the request.
                    if (proxy != null)
                    {
                        proxy.Credentials = CredentialCache.DefaultCredentials;
                        client.Proxy = proxy;
                    }
                    string Url = _serverUrl + webEnvironment + "/" + fileName;

                    var uri = new Uri(Url);
                    byte[] arbyteImg = client.DownloadData(uri);
                    string data = System.Text.Encoding.ASCII.GetString(arbyteImg);

                    if (!string.IsNullOrEmpty(data))
                    {
                        // Overwrites any earlier copy. Permissions are restricted only after the
                        // new content is written.
                        File.WriteAllText(Filename, data);
                        RestrictFilePermission(Filename);

                        if (AnalyticsLogCallbackEvent != null)
                        {
                            downloadLoggerParams.Add(new JObject { { "Name", "Status" }, { "Value", "Sucess" } });
                            AnalyticsLogCallbackEvent(downloadLoggerParams, null);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                _logger.Error("In Download Exception " + Ex.Message);
                if (AnalyticsLogCallbackEvent != null)
                {
                    downloadLoggerParams.Add(new JObject { { "Name", "Status" }, { "Value", "Failed" } });
                    downloadLoggerParams.Add(new JObject { { "Name", "Error" }, { "Value", Ex.Message } });
                    AnalyticsLogCallbackEvent(downloadLoggerParams, null);
                }
            }
        }

        /// <summary>
        /// Adds a Deny Delete rule for every account that already holds an explicit or inherited
        /// rule on the file, except the two application-package groups. If translating any identity
        /// fails, the catch is reached before SetAccessControl, so no rule is applied at all.
        /// </summary>
        private void RestrictFilePermission(string file)
        {
            try
            {
                FileSecurity fSecurity = File.GetAccessControl(file);
                var users = fSecurity.GetAccessRules(true, true, typeof(System.Security.Principal.SecurityIdentifier));
                
                foreach (FileSystemAccessRule user in users)
                {
                    NTAccount ntaccount = (NTAccount)user.IdentityReference.Translate(typeof(NTAccount));

                    if (ntaccount.Value != "APPLICATION PACKAGE AUTHORITY\\ALL APPLICATION PACKAGES" &&
                        ntaccount.Value != "APPLICATION PACKAGE AUTHORITY\\ALL RESTRICTED APPLICATION PACKAGES")
                    { 
                        fSecurity.AddAccessRule(new FileSystemAccessRule(ntaccount.Value,
                            System.Security.AccessControl.FileSystemRights.Delete,
                            AccessControlType.Deny));
                    }
                }
                File.SetAccessControl(file, fSecurity);
            }
            catch (Exception Ex)
            {
                this._logger.Error("Error in RestrictFilePermission File : "+ file + Ex.Message);
            }
        }

        public void DownloadFile()
        {                    
            // The same path serves as the download target, the offline existence check and the
            // file passed to the engine.
            string cosFilePath = Path.Combine(ConfigPath, CONFIG_JSON);
            // Starts as true and becomes false only when the connectivity check fails. The value
            // is forwarded to the engine.
            bool isInternetConnected = true;
            try
            {
                if (DCE.LocalUtils.Utils.IsInternetConnected())
                {
                    bool isDownloadRequired = IsDownloadRequired();

                    // IsDownloadRequired runs first, so the metadata request and its analytics
                    // event happen even when the forced flag alone would trigger the download.
                    if (isDownloadRequired || IsScheduledDownloadForced)
                    {
                        Download(CONFIG_JSON);
                    }
                }
                else
                {
                    isInternetConnected = false;
                    this._logger.Error("Client machine internet is not working, Pls check internet setting.");
                    // Offline with no local copy, there is nothing to load: a message box is shown
                    // and the process exits with code 0, so InitConfigFile is never reached.
                    if (!System.IO.File.Exists(cosFilePath))
                    {
                        this._logger.Error("Local config file is not available.");
                        DialogResult popResult = MessageBox.Show("Sorry, QuickBooks Desktop Point of Sale encountered an error.\r\nDetails: Your system internet is not working unable to download config file, Please check your internet connection and try again.\r\n\r\n If the still problem persists, please contact technical support.");
                        System.Environment.Exit(0);
                    }
                }
                // Reached both online and offline with an existing file. A failed download still
                // initializes from whatever local file exists.
                InitConfigFile(cosFilePath, isInternetConnected);
            }
            catch (Exception Ex)
            {
                _logger.Error("In DownloadFile  " + cosFilePath + "Exception " + Ex.Message);
            }
        }

        /// <summary>
        /// Returns the Version of the first metadata entry whose Name equals the config file name
        /// (case-sensitive). An empty download, no matching entry, or a parse error returns an
        /// empty string.
        /// </summary>
        private string GetMetaDataVersion()
        {                   
            try
            {
                string stringdata = DownloadMetadataFile();
                if (!stringdata.Equals(string.Empty))
                {
                    MetadataContent content = Newtonsoft.Json.JsonConvert.DeserializeObject<MetadataContent>(stringdata);
                    List<FileMetaData> metaDataList = content.FileMetaData;
                    foreach (FileMetaData eachFile in metaDataList)
                    {
                        if (eachFile.Name.Equals(CONFIG_JSON))
                        {
                            return eachFile.Version;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                _logger.Error("In GetMetaDataVersion Exception " + Ex.Message);
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads the Version field from the local config file through Helper. A missing file, empty
        /// content or absent field yields an empty string, so the first run always counts as
        /// outdated.
        /// </summary>
        private string GetConfigVersion()
        {
            try
            {
                string filePath = Path.Combine(ConfigPath, CONFIG_JSON);
                if (System.IO.File.Exists(filePath))
                {
                    string configdata = Helper.ReadJsonFile(filePath);
                    if (!Helper.IsNullOrEmpty(configdata))
                    {
                        var json = Helper.GetJsonContent(configdata);
                        if (json["Version"] != null)
                        {
                            return json["Version"].ToString();
                        }
                    }
                }            
            }
            catch (Exception Ex)
            {
                _logger.Error("In GetConfigVersion Exception " + Ex.Message);
            }
            return string.Empty;
        }

        //Is download required ? Calls GetMetaDataVersion & GetConfigVersion
        //& returns the boolean.
        public bool IsDownloadRequired()
        {
            // Either version being empty means download. Identical strings mean skip. Different
            // strings fall through to the final return true, as does any exception. For example:
            // remote "5" with local "4" downloads, while both "5" does not.
            try
            {
                string metadataVersion = GetMetaDataVersion();                            
                string configVersion = GetConfigVersion();
                
                if (AnalyticsLogCallbackEvent != null)
                {                 
                    List<JObject> versionLoggerParams = new List<JObject>()
                    {
                        new JObject() { { "Name","MetadataVersion"}, { "Value",metadataVersion } },
                        //For the First time we will not have config version : so making it as empty if it is null
                        new JObject() { { "Name","ConfigVersion"}, { "Value",configVersion ?? "" } }
                    };
                    AnalyticsLogCallbackEvent(versionLoggerParams, null);
                }

                // Comparison is exact text, not numeric, so "1.0" and "1.00" count as different
                // and cause a download.
                if (metadataVersion.Equals(string.Empty) || configVersion.Equals(string.Empty))
                {
                    return true;
                }
                else if (metadataVersion.Equals(configVersion))
                {
                    //Same version no need to download
                    return false;
                }
            }
            catch (Exception Ex)
            {
                _logger.Error("In IsDownloadRequired Exception " + Ex.Message);
            }
            return true;
        }
    }
}
