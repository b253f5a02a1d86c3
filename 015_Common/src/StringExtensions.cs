using System;

namespace Intuit.LORVIVIO.Common
{
    public static class StringExtensions
    {
        /// <summary>
        /// Whether value occurs in s under the given comparison (the overload .NET Framework lacks).
        /// </summary>
        public static bool Contains(this string s, string value, StringComparison comparison)
        {
            return s.IndexOf(value, comparison) >= 0;
        }
    }
}
