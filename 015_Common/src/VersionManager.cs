using System.Reflection;

namespace Intuit.LORVIVIO.Common
{
    public static class VersionManager
    {
        /// <summary>
        /// Major.minor of the program that runs (the shell), e.g. "19.0".
        /// </summary>
        public static string CurrentVersion
        {
            get
            {
                var version = (Assembly.GetEntryAssembly() ?? typeof(VersionManager).Assembly).GetName().Version;
                return string.Format("{0}.{1}", version.Major, version.Minor);
            }
        }
    }
}
