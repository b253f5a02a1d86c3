/*
 * Builds the path of a company's local database file from a server entry, and checks names typed
 * into the wizard. SetServerInfo joins the common documents folder, a product folder that includes
 * the current version, the company name and "qbpos.db". It throws on any company name that
 * resolves outside the data folder, and otherwise stores the path in a static property shared by
 * all callers. ConnectionWizardUtils.IsFileNameCorrect rejects names that are empty, reserved or
 * not usable as a file name.
 */
using System;
using System.Linq;
using System.IO;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class CompanyFileInformation
    {
        /// <summary>
        /// Static, so one value is shared process-wide; only SetServerInfo assigns it, and a later
        /// successful call replaces an earlier one.
        /// </summary>
        static string _filepath;

        public static string CompanyFilePath
        {
            get
            {
                return _filepath;
            }
            private set
            {
                _filepath = value;
            }
        }

        public static void SetServerInfo(ServerInfo serverInfo)
        {
            string docsFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);

            string dataFolder = Path.Combine(
                docsFolder,
                "Intuit",
                String.Format("{0} {1}", "QuickBooks Desktop Point of Sale",
                Intuit.LORVIVIO.Common.VersionManager.CurrentVersion),
                "Data");

            string filePath = Path.Combine(
                dataFolder,
                serverInfo.CompanyName,
                "qbpos.db");

            // The trailing separator is normalised to exactly one, so a sibling folder such as
            // "Data2" cannot pass the prefix test for "Data". GetFullPath collapses ".." segments,
            // so a company name of "..\x" resolves outside the data folder and is rejected.
            string fullDataFolder = Path.GetFullPath(dataFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                + Path.DirectorySeparatorChar;
            string fullFilePath = Path.GetFullPath(filePath);
            if (!fullFilePath.StartsWith(fullDataFolder, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid company name.", "serverInfo");
            }

            // The combined path is stored as built, not its GetFullPath form.
            CompanyFilePath = filePath;
        }
    }

    public class ServerInfo
    {
        public string CompanyName { get; internal set; }
        public string Server { get; internal set; }
        public string ServiceName { get; internal set; }
    }

    public class BackupFile
    {
        public string Description { get; set; }
        public string FileName { get; set; }
    }

    static class ConnectionWizardUtils
    {
        /// <summary>
        /// Only whole-name matches are rejected (case-insensitively), so "con.txt" is not caught
        /// here.
        /// </summary>
        static readonly string[] Devices = new string[] { "aux", "con", "prn", "com1", "com2", "com3", "lpt1", "lpt2" };

        public static bool IsFileNameCorrect(string fileName)
        {
            if (String.IsNullOrEmpty(fileName)) { return false; }
            if (Devices.Any(c => String.Compare(fileName, c, true) == 0)) { return false; }

            // The join yields one element for each character of the name that is an invalid
            // file-name character, so any such character fails the check.
            if (fileName.Join(Path.GetInvalidFileNameChars(), c => c, i => i, (c, i) => c).Any()) { return false; }

            // The practice company name is reserved.
            if (String.Compare(fileName, "Sample Practice", true) == 0) { return false; }

            if (fileName.EndsWith(".") || fileName.Contains(";")) { return false; }

            return true;
        }
    }
}
