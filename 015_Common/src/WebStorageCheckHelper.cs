using System;

namespace Intuit.LORVIVIO.Common
{
    /// <summary>
    /// Value checks for the cloud fields the shell fills from the company database's mobile-sync
    /// rows; they give the values XdomHelper's cloud readers give for the engine's XML (an empty
    /// string or a zero id or reference reads as absent).
    /// </summary>
    public static class WebStorageCheckHelper
    {
        public static string checkString(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>
        /// For keys and type names: never null, no surrounding spaces.
        /// </summary>
        public static string checkStringReturnNoSpace(string value)
        {
            return (value ?? "").Trim();
        }

        public static int checkInt(int value)
        {
            return value;
        }

        public static int? checkInt(int? value)
        {
            return value;
        }

        public static long checkLong(long value)
        {
            return value;
        }

        /// <summary>
        /// A reference: a missing or negative one reads as 0.
        /// </summary>
        public static ulong? checkLong(long? value)
        {
            return value > 0 ? (ulong)value.Value : 0;
        }

        public static double checkDouble(decimal? value)
        {
            return (double)(value ?? 0);
        }

        public static bool checkBoolean(bool value)
        {
            return value;
        }

        public static DateTime? checkDateTime(DateTime? value)
        {
            return value;
        }

        /// <summary>
        /// A missing or zero id reads as null, so the record goes up as a new one.
        /// </summary>
        public static ulong? checkId(long? value)
        {
            return value > 0 ? (ulong?)value.Value : null;
        }

        /// <summary>
        /// A missing or negative sync token reads as null.
        /// </summary>
        public static uint? checkSyncToken(int? value)
        {
            return value >= 0 ? (uint?)value.Value : null;
        }
    }
}
