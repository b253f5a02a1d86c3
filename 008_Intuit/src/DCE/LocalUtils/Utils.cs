/*
 * Collects facts about the host and the installed application: network reachability, version parts
 * parsed from the executable beside the application, attributes read from an XML registration
 * file, and OS, browser and bitness details. The version helpers form a chain. GetFilleVersion
 * supplies the raw text, GetProductVersion and GetReleaseVersion split it at spaces, and
 * DataFolder embeds the product version in its path. Every lookup that goes through DataFolder
 * therefore depends on that executable's version resource.
 */
using System;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using Intuit.LORVIVIO.DynamicConfigEngine;

namespace DCE.LocalUtils
{
    static class Utils
    {
        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetCheckConnection(
                    string lpszUrl, int dwFlags, int dwReserved);

        /// <summary>
        /// Flag 1 asks WinINet to force a connection attempt to the fixed URL, so the result
        /// reflects real reachability rather than a cached state.
        /// </summary>
        public static bool IsInternetConnected()
        {
            return InternetCheckConnection("http://www.vendor.example/", 1, 0);
        }

        internal static string GetStartupDirectory()
        {
            return Application.StartupPath;
        }

        /// <summary>
        /// Strips any "V", then rounds the product version as a decimal. Math.Round on a decimal
        /// rounds halves to even, so "19.0" gives 19, "19.5" gives 20 and "18.5" gives 18. Text
        /// that is not a plain number throws FormatException.
        /// </summary>
        internal static object GetQBMajorVersion()
        {
            string ver = GetProductVersion();
            ver = ver.Replace("V", "");
            return Math.Round(decimal.Parse(ver, System.Globalization.CultureInfo.InvariantCulture));
        }

        internal static string GetProductVersion()
        {
            // Splits on spaces and keeps the first token. With the fallback "19.0 R1" this yields
            // "19.0".
            string ver = GetFilleVersion();
            ver = ver.Replace("V", "");
            string[] splitt = ver.Split(' ');
            return splitt[0];
        }

        internal static object GetReleaseVersion()
        {
            // Takes the second space-separated token and drops "R". For "19.0 R1" this gives "1".
            // The raw text must contain a space, otherwise index 1 is out of range.
            string ver = GetFilleVersion();
            ver = ver.Replace("V", "");
            string[] splitt = ver.Split(' ');
            return splitt[1].Replace("R", "");
        }

        internal static string GetFilleVersion()
        {
            // When the executable is absent, the fixed fallback string is returned, so every
            // version-derived value and DataFolder still resolve.
            if (File.Exists(Application.StartupPath + "\\QBPOS.exe"))
            {
                FileVersionInfo oFileVersion = FileVersionInfo.GetVersionInfo(Application.StartupPath + "\\QBPOS.exe");
                return oFileVersion.ProductVersion;
            }
            else
            {
                return "19.0 R1";
            }
        }

        /// <summary>
        /// Reads the root element's ProductNumber attribute from the registration file. A missing
        /// file, invalid XML or any other exception yields an empty string. A missing attribute
        /// also yields an empty string, because GetAttribute returns empty.
        /// </summary>
        internal static string GetActiveSku()
        {
            try
            {              
                // DataFolder ends with a backslash, so plain concatenation forms a valid file
                // path.
                if (System.IO.File.Exists(Utils.DataFolder() + @"qbregistration.dat"))
                {
                    var content = System.IO.File.ReadAllText(Utils.DataFolder() + @"qbregistration.dat");
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(content);
                    if (doc.DocumentElement != null)
                    {
                        string productNumber = doc.DocumentElement.GetAttribute("ProductNumber");
                        return productNumber;
                    }
                }
            }
            catch(Exception)
            {
            }
            return string.Empty;
        }

        internal static object GetReleaseNumber()
        {
            return GetReleaseVersion();
        }

        internal static string GetCountry()
        {
            return "US";
        }

        /// <summary>
        /// Builds a path under the machine-wide application data folder with a trailing backslash.
        /// The version segment comes from GetProductVersion, so a different executable version
        /// points at a different folder.
        /// </summary>
        public static string DataFolder()
        {
            return string.Format(@"{0}\{1}",
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    string.Format(@"Intuit\QuickBooks Desktop Point of Sale {0}\", GetProductVersion()));
        }

        /// <summary>
        /// Same lookup as GetActiveSku, but for the LicenseNumber attribute, with the same
        /// empty-string result on any failure.
        /// </summary>
        internal static object GetLicenseNumber()
        {
            try
            {

                if (System.IO.File.Exists(Utils.DataFolder() + @"qbregistration.dat"))
                {
                    var content = System.IO.File.ReadAllText(Utils.DataFolder() + @"qbregistration.dat");
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(content);
                    if (doc.DocumentElement != null)
                    {
                        string licenseNumber = doc.DocumentElement.GetAttribute("LicenseNumber");
                        return licenseNumber;
                    }
                }
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }

        internal static object GetUserNumber()
        {
            return "";
        }

        internal static object GetInternetExplorerVersion()
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Internet Explorer");
            return rk.GetValue("Version");
        }

        /// <summary>
        /// Only four of the five ref parameters are written. hwPlatform keeps the caller's value,
        /// osFlavour receives the build number, and cDSversion receives the full version string.
        /// </summary>
        internal static void GetOSVersion(ref int hwPlatform, ref int osFlavour, ref int majorVersion, ref int minorVersion, ref string cDSversion)
        {            
            OperatingSystem os = Environment.OSVersion;
            cDSversion = os.VersionString.ToString();
            Version vs = os.Version;
            majorVersion = vs.Major;
            osFlavour = vs.Build;
            minorVersion = vs.Minor;            
        }

        internal static string GetMachineBit()
        {
            // Reflects the operating system's bitness, not the current process's.
            return (Environment.Is64BitOperatingSystem) ? "64" : "32";
        }

        internal static string GetSKULevel()
        {
            //Ignored for now
            return "";
        }
    }




}
