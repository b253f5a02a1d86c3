using System;
using System.IO;

namespace Intuit.LORVIVIO.Common
{
    /// <summary>
    /// Reads values from INI files: "[section]" headers, "key=value" lines, ";" comments.
    /// </summary>
    public class INIHelper
    {
        private static readonly INIHelper _instance = new INIHelper();

        private INIHelper()
        {
        }

        public static INIHelper GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// A file name without a folder is looked for beside the program. Section and key match
        /// without regard to case. A missing file, section or key gives defaultValue.
        /// </summary>
        public string IniReadValue(string section, string key, string iniFile, string defaultValue)
        {
            var path = Path.IsPathRooted(iniFile) ? iniFile : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, iniFile);
            if (!File.Exists(path))
                return defaultValue;

            var inSection = false;
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith(";"))
                    continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                var eq = line.IndexOf('=');
                if (inSection && eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(eq + 1).Trim();
            }
            return defaultValue;
        }
    }
}
