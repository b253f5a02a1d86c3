/*
 * Appends a timestamped line to a per-day text file next to the executing assembly, but only when
 * that assembly's own config file contains an OAuthHelperLog app setting. Any failure returns
 * false instead of throwing.
 */
using System;
using System.IO;
using System.Web;
using System.Configuration;
using System.Reflection;

namespace Intuit.LORVIVIO.OAuthHelper
{
    #region To write logs in local file

    class WriteLogFile
    {
        public static bool WriteLog(string strMessage)
        {
            try
            {
                #region check AppSettings for log switch
                var configFile = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
                // Only the key's presence matters; any value, even "false", turns logging on.
                bool isLoggingNeeded = configFile.AppSettings.Settings["OAuthHelperLog"] != null;
                if (isLoggingNeeded)
                {
                    #endregion

                    #region Build Log File Name

                    // The yyyyMMdd date starts a new file each local calendar day.
                    string _logFileDate = System.DateTime.Today.ToString("yyyyMMdd");
                    string currentPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    string strFileName = Path.Combine(currentPath, "OAuthHelperLog_" + _logFileDate + ".txt");

                    #endregion

                    // FileMode.Append creates the file when missing, and each call opens and
                    // closes it.
                    using (FileStream objFilestream = new FileStream(strFileName, FileMode.Append, FileAccess.Write))
                    using (StreamWriter objStreamWriter = new StreamWriter((Stream)objFilestream))
                    {
                        objStreamWriter.WriteLine(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + "||" + strMessage);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                // Config or file errors are swallowed, so logging never throws into TokenCreator.
                return false;
            }
        }
    }

    #endregion
}
