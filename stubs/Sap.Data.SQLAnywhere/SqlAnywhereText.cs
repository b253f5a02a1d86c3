// Part of the stand-in for SAP SQL Anywhere's provider: turns the SQL Anywhere dialect the
// program sends into PostgreSQL's. Markers "?" (in order) and "@N" (the N-th argument) outside
// quotes become $n; then TOP n, a quoted alias, CONVERT to text, string "+", and
// "insert ... on existing update" are rewritten.
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Sap.Data.SQLAnywhere
{
    public static class SqlAnywhereText
    {
        private const RegexOptions Opt = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private static readonly Regex Top = new Regex(@"^(\s*select\s+)top\s+(\$\d+|\d+)\s+(.*?);?\s*$", Opt);
        private static readonly Regex QuotedAlias = new Regex(@"\bas\s+'(\w+)'", Opt);
        private static readonly Regex Convert = new Regex(@"\bconvert\s*\(\s*varchar\s*\(\s*\d+\s*\)\s*,\s*([^,()]+?)\s*,\s*(108|110)\s*\)", Opt);
        private static readonly Regex PlusLiteral = new Regex(@"\+\s*('[^']*')\s*\+", Opt);
        private static readonly Regex Upsert = new Regex(@"^\s*insert\s+into\s+((?:\w+\.)?(\w+))\s*\(([^)]*)\)\s*on\s+existing\s+update\s+(values\s*\(.*\))\s*$", Opt);

        public static bool IsTemporaryOption(string sql) => Regex.IsMatch(sql ?? "", @"^\s*set\s+temporary\s+option\b", Opt);

        public static string Rewrite(string sql)
        {
            sql = NumberMarkers(sql);
            sql = Top.Replace(sql, "$1$3 limit $2");
            sql = QuotedAlias.Replace(sql, "as $1");
            sql = Convert.Replace(sql, m => string.Format("to_char({0},'{1}')", m.Groups[1].Value, m.Groups[2].Value == "110" ? "MM-DD-YYYY" : "HH24:MI:SS"));
            sql = PlusLiteral.Replace(sql, "|| $1 ||");
            return Upsert.Replace(sql, m => string.Format("insert into {0}({1}) {2} on conflict on constraint {3}_pkey do update set {4}",
                m.Groups[1].Value, m.Groups[3].Value, m.Groups[4].Value, m.Groups[2].Value.ToLowerInvariant(),
                string.Join(", ", m.Groups[3].Value.Split(',').Select(c => c.Trim()).Select(c => c + " = excluded." + c))));
        }

        /// <summary>
        /// "?" takes the next argument; "@N" argument N. Text inside '...' or "..." is left alone.
        /// </summary>
        private static string NumberMarkers(string sql)
        {
            var sb = new StringBuilder(sql.Length);
            int next = 0;
            char quote = '\0';
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (quote != '\0')
                {
                    if (c == quote) quote = '\0';
                }
                else if (c == '\'' || c == '"')
                {
                    quote = c;
                }
                else if (c == '?')
                {
                    sb.Append('$').Append(++next);
                    continue;
                }
                else if (c == '@' && i + 1 < sql.Length && char.IsDigit(sql[i + 1]))
                {
                    int j = i + 1;
                    while (j < sql.Length && char.IsDigit(sql[j])) j++;
                    sb.Append('$').Append(int.Parse(sql.Substring(i + 1, j - i - 1)) + 1);
                    i = j - 1;
                    continue;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
