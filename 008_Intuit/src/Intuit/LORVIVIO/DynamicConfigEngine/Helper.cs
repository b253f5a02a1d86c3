/*
 * Extension helpers used by the parser: whitespace collapsing for the raw file text, null or blank
 * checks, quoting, integer parsing with a fallback, DataTable evaluation of a boolean expression,
 * and reading JSON into a string-keyed dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using System.Data;

namespace Intuit.LORVIVIO.DynamicConfigEngine
{
    static class Helper
    {
        /// <summary>
        /// Tabs and line breaks become spaces, and runs of spaces shrink to one, so the rule
        /// patterns in ProcessExpression see at most one space. This applies inside JSON string
        /// values too. Example: a tab, newline, space sequence becomes a single space.
        /// </summary>
        public static string RmoveExtraWhiteSpace(this string str)
        {
            string singleSpace = " ";
            string doubleSpace = singleSpace + singleSpace;
            str = str.Replace("\t", singleSpace);
            str = str.Replace("\n", singleSpace);
            str = str.Replace("\r", singleSpace);
            while (str.Contains(doubleSpace))
                str = str.Replace(doubleSpace, singleSpace);
            return str;
        }

        /// <summary>
        /// Also returns true for strings made only of whitespace.
        /// </summary>
        public static bool IsNullOrEmpty(this string obj)
        {
            if (obj == null || obj.Trim() == "")
                return true;
            return false;
        }

        public static string PutSingleQuotes(this string str)
        {
            return "'" + str + "'";
        }

        /// <summary>
        /// Any failure, including null or overflow, returns defaultValue instead of throwing.
        /// </summary>
        public static int ParseInt(this string str, int defaultValue)
        {
            try
            {
                return int.Parse(str);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Compute runs the expression with no filter. Its result text must parse as a boolean, so
        /// a numeric result such as from 1+1 throws FormatException, which is rethrown.
        /// </summary>
        public static bool? Eval(this string expression)
        {
            try
            {
                DataTable dtbl = new DataTable();
                return bool.Parse(dtbl.Compute(expression, String.Empty).ToString());
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public static Dictionary<string, object> GetJsonContent(string jsonContent)
        {
            try
            {
                return JsonConvert.DeserializeObject<Dictionary<string, Object>>(jsonContent);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Reads the whole file and collapses its whitespace. A missing or unreadable file throws
        /// rather than returning null.
        /// </summary>
        public static String ReadJsonFile(String fileName)
        {
            try
            {
                using (StreamReader stream = new StreamReader(fileName))
                {
                    return stream.ReadToEnd().RmoveExtraWhiteSpace();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

    }
}
