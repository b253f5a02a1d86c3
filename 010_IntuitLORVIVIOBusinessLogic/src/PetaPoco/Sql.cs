using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Intuit.LORVIVIO.BusinessLogic.PetaPoco
{
    /// <summary>
    /// A SQL statement with its arguments; "@N" in the text takes argument N, whatever the
    /// Database's EnableNamedParams says.
    /// </summary>
    public class Sql
    {
        private static readonly Regex rxParams = new Regex(@"(?<!@)@\w+", RegexOptions.Compiled);
        private string _sql;
        private object[] _args;

        public Sql(string sql, params object[] args)
        {
            _sql = ProcessParams(sql, args ?? new object[0], out _args);
        }

        public string SQL
        {
            get { return _sql; }
        }

        public object[] Arguments
        {
            get { return _args; }
        }

        /// <summary>
        /// Renumbers "@N" markers in the order they appear and lists their arguments in that order;
        /// "@@" is left for the Database to turn into "@".
        /// </summary>
        public static string ProcessParams(string sql, object[] args_src, out object[] args_dest)
        {
            var dest = new List<object>();
            string result = rxParams.Replace(sql, m =>
            {
                string param = m.Value.Substring(1);
                int paramIndex;
                if (!int.TryParse(param, out paramIndex))
                    throw new ArgumentException(string.Format("Parameter '@{0}' specified but no argument is named so", param));
                if (paramIndex < 0 || paramIndex >= args_src.Length)
                    throw new ArgumentOutOfRangeException(string.Format("Parameter '@{0}' specified but only {1} parameters supplied (in `{2}`)", paramIndex, args_src.Length, sql));
                dest.Add(args_src[paramIndex]);
                return "@" + (dest.Count - 1).ToString();
            });
            args_dest = dest.ToArray();
            return result;
        }
    }
}
