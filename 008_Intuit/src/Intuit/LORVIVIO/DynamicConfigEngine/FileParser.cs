/*
 * Evaluates a rule-based JSON config against facts about the running machine and product. The
 * constructor collects those facts once as strings. ParseFile reads the file and checks its
 * checksum, then rewrites each rule into a DataTable expression: it lowercases the rule,
 * normalises operators and substitutes the facts. It evaluates each expression and merges the
 * apply blocks of the rules that came out true into one dictionary, returned by ref. The engine
 * sets customer properties such as PaymentCustomer before calling ParseFile, and they are
 * substituted the same way.
 */
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Collections.Generic;
using ZenvoVel.Logging;
using System.IO.IsolatedStorage;
using Intuit.LORVIVIO.DynamicConfigEngine.Utils;
using Microsoft.Win32;
using Intuit.LORVIVIO.DynamicConfigEngine.Utils.Downloader;

namespace Intuit.LORVIVIO.DynamicConfigEngine
{
    /// <summary>
    /// A lazy singleton. If any fact lookup in the constructor throws, Lazy caches that exception
    /// and every later access to Instance rethrows it.
    /// </summary>
    class FileParser
    {
        private static readonly Lazy<FileParser> _lazyInstance = new Lazy<FileParser>(() => new FileParser(), true);
        public static FileParser Instance { get { return _lazyInstance.Value; } }

        /// <summary>
        /// Both values are minutes read from the file by ParseFile. When the file's values are not
        /// integers, the defaults are 1440 and 10.
        /// </summary>
        public int Frequency { get; set; }
        public int RetryFrequency { get; set; }
        public int PaymentCustomer { get; set; }
        public string MerchantAccountNumber { get; set; }

        public int IsGiftCard { get; set; }

        public string GiftAccountNumber { get; set; }
        public int EcommerceActiveStatus { get; set; }

        // Parameters for the parser
        public string Sku { get; set; }
        public string Country { get; set; }
        public string Version { get; set; }
        public string Installversion { get; set; }

        public string SlipStream { get; set; }
        public string LicenseNumber { get; set; }
        public string DateToday { get; set; }
        public String UserNumForThrottle { get; set; }
        public String IEversion { get; set; }
        public String OS_HWplatform { get; set; }
        public String OS_BuildNumber { get; set; }
        public String OS_Majorversion { get; set; }
        public String OS_Minorversion { get; set; }
        public String OS_CDSversion { get; set; }
        public String MachineBit { get; set; }
        public String DotNetVersion { get; set; }
        private String _skuLevel { get; set; }

        /// <summary>
        /// Read from LocalMachine in the 32-bit registry view. The Release value is stored as its
        /// raw number, not as a dotted version.
        /// </summary>
        const string subkey = "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\";

        public string GetDotNetVersion()
        {
            string version = string.Empty;
            using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(subkey))
            {
                // Returns an empty string when the key or the value is absent; ParseFile later
                // turns that into *.
                if (ndpKey != null && ndpKey.GetValue("Release") != null)
                {
                    version = ndpKey.GetValue("Release").ToString();
                }

            }
            return version;
        }
        private FileParser()
        {
            try
            {
                //Get Computed Values
                Sku = DCE.LocalUtils.Utils.GetActiveSku();
                Version = DCE.LocalUtils.Utils.GetQBMajorVersion().ToString();
                SlipStream = DCE.LocalUtils.Utils.GetReleaseNumber().ToString();
                Country = DCE.LocalUtils.Utils.GetCountry().ToLower();
                LicenseNumber = DCE.LocalUtils.Utils.GetLicenseNumber().ToString();
                // The fixed format and invariant culture keep the date text independent of the
                // user's locale. The date is computed once, so a process that runs past midnight
                // keeps the start date.
                DateToday = System.DateTime.Today.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);

                UserNumForThrottle = DCE.LocalUtils.Utils.GetUserNumber().ToString();
                IEversion = DCE.LocalUtils.Utils.GetInternetExplorerVersion().ToString();
                int Hwplatform = 0;
                int buildnumber = 0;
                int majorversion = 0;
                int minorversion = 0;
                string OSCDSVersion = string.Empty;
                DCE.LocalUtils.Utils.GetOSVersion(ref Hwplatform, ref buildnumber, ref majorversion, ref minorversion, ref OSCDSVersion);
                OS_HWplatform = Hwplatform.ToString();
                OS_BuildNumber = buildnumber.ToString();
                OS_Majorversion = majorversion.ToString();
                OS_Minorversion = minorversion.ToString();
                OS_CDSversion = OSCDSVersion;
                MachineBit = DCE.LocalUtils.Utils.GetMachineBit();
                DotNetVersion = GetDotNetVersion();
                _skuLevel = DCE.LocalUtils.Utils.GetSKULevel();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Does nothing. Calling it only forces the lazy singleton to be built.
        /// </summary>
        public void Initialize()
        {
        }

        /// <summary>
        /// Converts expression from json to syntax understood by datatable compute
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>

        private string ProcessExpression(string str)
        {
            try
            {
                if (str == null)
                    return null;
                str = str.ToLower();
                // Spaces around operators are removed so the fixed patterns below, such as
                // country=*, match. Example: sku = pro becomes sku=pro.
                str = str.Replace(" =", "=");
                str = str.Replace(" <", "<");
                str = str.Replace(" >", ">");
                str = str.Replace(" *", "*");
                str = str.Replace("= ", "=");
                str = str.Replace("< ", "<");
                str = str.Replace("> ", ">");
                str = str.Replace("> =", ">=");
                str = str.Replace("< =", "<=");
                // Drops an r prefix on slipstream values, so slipstream=r5 compares the number 5
                // with SlipStream.
                str = str.Replace("slipstream=r", "slipstream=");
                str = str.Replace("slipstream>r", "slipstream>");
                str = str.Replace("slipstream<r", "slipstream<");
                str = str.Replace("slipstream<=r", "slipstream<=");
                str = str.Replace("slipstream>=r", "slipstream>=");
                // Turns single values into bounds. minthrottle=N means the user number is at least
                // N, maxthrottle=N means at most N, and the two dates become an inclusive range
                // around today.
                str = str.Replace("minthrottle=", "minthrottle>=");
                str = str.Replace("maxthrottle=", "maxthrottle<=");
                str = str.Replace("activationdate=", "activationdate>=");
                str = str.Replace("expirationdate=", "expirationdate<=");
                // Single quotes become #, the DataTable date-literal delimiter, so quoted dates
                // compare as dates. Keyword values get fresh single quotes later in ProcessRule,
                // after this step.
                str = str.Replace("'", "#");
                //If  values are in *, treat it as a valid expression. Simillar to an always rule. So user does not have to set "binary=*,country=*,sku=*......." etc
                str = str.Replace("binary=*", "1=1");
                str = str.Replace("country=*", "1=1");
                str = str.Replace("sku=*", "1=1");
                str = str.Replace("version=*", "1=1");
                str = str.Replace("slipstream=*", "1=1");
                // These patterns run after the bound rewrites above, which is why the date and
                // throttle forms carry >= and <=.
                str = str.Replace("activationdate>=*", "1=1");
                str = str.Replace("expirationdate<=*", "1=1");
                str = str.Replace("oshwplatform=*", "1=1");
                str = str.Replace("osbuildnum=*", "1=1");
                str = str.Replace("osmajorver=*", "1=1");
                str = str.Replace("osminorver=*", "1=1");
                str = str.Replace("oscdsver=*", "1=1");
                str = str.Replace("minthrottle>=*", "1=1");
                str = str.Replace("maxthrottle<=*", "1=1");
                str = str.Replace("machinebit=*", "1=1");
                str = str.Replace("dotnetver=*", "1=1");
                str = str.Replace("productlevel=*", "1=1");
                str = str.Replace("paymentcustomer=*", "1=1");
                str = str.Replace("isgiftcard=*", "1=1");
                // An unset merchant number is treated as the text 0 and stored back on the
                // property.
                if (this.MerchantAccountNumber == null)
                {
                    this.MerchantAccountNumber = "0";
                }
                // Every occurrence of the keyword becomes the actual number. The last { and the
                // first } then delimit a comma list of accepted numbers.
                if (this.MerchantAccountNumber != null && str.Contains("merchantaccountnumber"))
                {
                    str = str.Replace("merchantaccountnumber", this.MerchantAccountNumber?? "");
                    int startIndex = str.LastIndexOf("{");
                    int endIndex = str.IndexOf("}");
                    // Example: merchant 105 with rule merchantaccountnumber={100,103-107} becomes
                    // 105={100,103-107}. The range covers 105, so the list is replaced and the
                    // rule becomes 105=105, which is true. Merchant 200 instead gets 200=1, which
                    // is false.
                    if (startIndex >= 0 && endIndex > 0)
                    {
                        startIndex += 1;
                        string listAcctNumbers = str.Substring(startIndex, endIndex - startIndex);
                        var numberList =  listAcctNumbers.Split(',');
                        if (Array.IndexOf(numberList, this.MerchantAccountNumber) >= 0)
                        {
                            str = str.Replace("{" + listAcctNumbers + "}", this.MerchantAccountNumber);
                        }
                        else
                        {
                            // Only the first entry containing a dash is tried as a range. It is
                            // walked one number at a time, so a wide range costs one string
                            // comparison per number, and a non-numeric bound throws.
                            int index = Array.FindIndex(numberList, x => x.Contains("-"));
                            if (index >= 0)
                            {
                                bool found = false;
                                var numberRanage = numberList[index].Split('-');
                                if (numberRanage.Length == 2)
                                {
                                    for (Int64 number = Convert.ToInt64(numberRanage[0]); number <= Convert.ToInt64(numberRanage[1]); number++)
                                    {
                                        if (number.ToString() == this.MerchantAccountNumber)
                                        {
                                            str = str.Replace("{" + listAcctNumbers + "}", this.MerchantAccountNumber);
                                            found = true;
                                            break;
                                        }
                                    }
                                }
                                if (!found)
                                {
                                    str = str.Replace("{" + listAcctNumbers + "}", "1");
                                }
                            }
                            else
                            {
                                str = str.Replace("{" + listAcctNumbers + "}", "1");
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return str.Trim();
        }

        /// <summary>
        /// Returns null only for a null rule. Otherwise it returns the evaluated boolean, and
        /// exceptions propagate to ParseFile.
        /// </summary>
        private bool? ProcessRule(string expr, string[] keywords)
        {
            try
            {
                expr = ProcessExpression(expr);
                if (expr == null)
                    return null;
                // This is plain substring replacement, not whole-word. Example: with Sku pro,
                // Version 28 and pro in the keyword list, sku=pro and version>=27 becomes pro=pro
                // and 28>=27, then 'pro'='pro' and 28>=27, which is true.
                expr = expr.Replace("country", Country);
                expr = expr.Replace("sku", Sku);
                expr = expr.Replace(@"version", Version);
                expr = expr.Replace("slipstream", SlipStream);
                // Both dates become today's date literal, so activationdate>=#d# reads as today is
                // on or after d.
                expr = expr.Replace("activationdate", '#' + DateToday + '#');
                expr = expr.Replace("expirationdate", '#' + DateToday + '#');
                expr = expr.Replace("minthrottle", UserNumForThrottle);
                expr = expr.Replace("maxthrottle", UserNumForThrottle);
                expr = expr.Replace("iever", IEversion);
                expr = expr.Replace("oshwplatform", OS_HWplatform);
                expr = expr.Replace("osbuildnum", OS_BuildNumber);
                expr = expr.Replace("osmajorver", OS_Majorversion);
                expr = expr.Replace("osminorver", OS_Minorversion);
                expr = expr.Replace("oscdsver", OS_CDSversion);
                expr = expr.Replace("machinebit", MachineBit);
                expr = expr.Replace("dotnetver", DotNetVersion);
                expr = expr.Replace("productlevel", _skuLevel);
                expr = expr.Replace("paymentcustomer", PaymentCustomer.ToString());
                expr = expr.Replace("isgiftcard", IsGiftCard.ToString());
                expr = expr.Replace("ecommerceactivestatus", EcommerceActiveStatus.ToString());
                // Keywords are matched as whole words, case-insensitively, and wrapped in single
                // quotes so DataTable reads them as string literals.
                foreach (string keyword in keywords)
                {
                    string keywordLower = keyword.ToLower();
                    var pattern = string.Format(@"\b{0}\b", keywordLower);
                    expr = Regex.Replace(expr, pattern, keywordLower.PutSingleQuotes(), RegexOptions.IgnoreCase);

                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return expr.Eval();
        }
        /// <summary>
        /// Parses the json config file with the parameteres set in singelton object 
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public STATUS ParseFile(string fileName, ref Dictionary<string, Object> values, ref string[] keywords)
        {
            try
            {
                // Any fact that is null or blank is filled with * before rules are evaluated.
                if (Helper.IsNullOrEmpty(Country))
                    Country = "*";
                if (Helper.IsNullOrEmpty(Sku))
                    Sku = "*";
                if (Helper.IsNullOrEmpty(Version))
                    Version = "*";
                if (Helper.IsNullOrEmpty(SlipStream))
                    SlipStream = "*";
                if (Helper.IsNullOrEmpty(LicenseNumber))
                    LicenseNumber = "*";

                if (Helper.IsNullOrEmpty(IEversion))
                    IEversion = "*";
                if (Helper.IsNullOrEmpty(OS_BuildNumber))
                    OS_BuildNumber = "*";
                if (Helper.IsNullOrEmpty(OS_CDSversion))
                    OS_CDSversion = "*";
                if (Helper.IsNullOrEmpty(OS_HWplatform))
                    OS_HWplatform = "*";
                if (Helper.IsNullOrEmpty(OS_Majorversion))
                    OS_Majorversion = "*";
                if (Helper.IsNullOrEmpty(OS_Minorversion))
                    OS_Minorversion = "*";
                if (Helper.IsNullOrEmpty(MachineBit))
                    MachineBit = "*";
                if (Helper.IsNullOrEmpty(DotNetVersion))
                    DotNetVersion = "*";
                if (Helper.IsNullOrEmpty(UserNumForThrottle))
                    UserNumForThrottle = "*";
                if (Helper.IsNullOrEmpty(_skuLevel))
                    _skuLevel = "*";

                // Cleared first, so each early return below leaves the caller's dictionary null.
                values = null;
                string jsonStr = Helper.ReadJsonFile(fileName);
                if(jsonStr == null)
                {
                    return STATUS.INVALID_JSON_LOCATION;
                }
                // The file's content must match its embedded checksum before any rule is read.
                ChecksumInfoForJson cscInfo = Checksum.GenerateChecksumFromJsonContent(jsonStr);
                if (!cscInfo.IsChecksumOk)
                {
                    return STATUS.INVALID_JSON_DATA;
                }
                Dictionary<string, Object> jsonObj = Helper.GetJsonContent(jsonStr);
                if (jsonObj == null)
                {
                    return STATUS.INVALID_JSON_DATA;
                }
                // The keys keywords, frequency, Retryfrequency, rules and apply are required. If
                // one is missing, the dictionary indexer throws and the exception propagates out
                // of ParseFile.
                keywords = jsonObj["keywords"].ToString().ToLower().Split(',');
                Frequency = Helper.ParseInt(jsonObj["frequency"].ToString(), 1440);
                RetryFrequency = Helper.ParseInt(jsonObj["Retryfrequency"].ToString(), 10);
                Newtonsoft.Json.Linq.JContainer ruleObjs = (Newtonsoft.Json.Linq.JContainer)jsonObj["rules"];
                List<string> matchedRules = new List<string>();
                // Rule names are lowercased and collected. A rule that evaluates false or null is
                // skipped, and names starting with _comment are ignored.
                foreach (Newtonsoft.Json.Linq.JToken pair in ruleObjs)
                {
                    string name = ((Newtonsoft.Json.Linq.JProperty)pair).Name.ToLower();
                    if (name.StartsWith("_comment")) // Ignore comments in json
                        continue;
                    string str_expr = ((Newtonsoft.Json.Linq.JProperty)pair).Value.ToString();
                    bool? expr = ProcessRule(str_expr, keywords);
                    if (expr == true)
                    {
                        matchedRules.Add(name);
                    }
                }
                // Bulid json string based on applied rules in file. This is to support duplicate keys in file.
                Newtonsoft.Json.Linq.JContainer applyObjs = (Newtonsoft.Json.Linq.JContainer)jsonObj["apply"];
                string updatedJson = "";
                foreach (Newtonsoft.Json.Linq.JToken pair in applyObjs)
                {
                    string name = ((Newtonsoft.Json.Linq.JProperty)pair).Name.ToLower();
                    if (name.StartsWith("_comment")) // Ignore comments in json
                        continue;
                    if (matchedRules.Contains(name))
                    {
                        // Each matched apply value is an object. Its outer braces are cut off, and
                        // the members of all matched objects are joined inside one new object.
                        // Example: a={"x":1} and b={"x":2} give {"x":1, "x":2, } with line breaks.
                        // On deserializing, the later x replaces the earlier, so apply order
                        // decides.
                        string values_str = ((Newtonsoft.Json.Linq.JProperty)pair).Value.ToString().Trim();
                        values_str = values_str.Remove(0, 1);
                        values_str = values_str.Remove(values_str.Length - 1, 1);
                        updatedJson = updatedJson + values_str + ",\n";
                    }
                }
                updatedJson = "{" + updatedJson + "}";
                System.Console.WriteLine(updatedJson);
                // Json.NET accepts the trailing comma left by the loop. With no matched rules the
                // text is {}, which gives an empty dictionary.
                values = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Object>>(updatedJson);

            }
            catch (Exception e)
            {
                throw e;
            }
            return STATUS.SUCCESS;
        }
    }
}
