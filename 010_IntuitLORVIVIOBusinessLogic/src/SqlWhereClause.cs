/*
 * Builds the text of a SQL where clause from field comparisons, connectors and parentheses, kept
 * in call order in one list. ToString renders them, and callers place that text into a query
 * template with string.Format. Nothing checks that connectors sit between filters or that groups
 * are balanced, so callers must add And(), Or(), ConditionStart() and ConditionEnd() in the order
 * the SQL needs.
 */
namespace Intuit.LORVIVIO.BusinessLogic
{
    using System.Collections;
    using System.Text;

    public class SqlWhereClause
    {
        private readonly ArrayList _filters = new ArrayList();

        /// <summary>
        /// Numbers, char and bool go in unquoted through ToString. A DateTime becomes a quoted
        /// 'yyyy-MM-dd HH:mm:ss.fff' literal, and anything else is converted to text, quoted, with
        /// single quotes doubled; ("Name","=","a'b") renders (Name = 'a''b'). Returns this for
        /// chaining.
        /// </summary>
        public SqlWhereClause AddWhereField<T>(string fieldname, string operation, T fieldvalue)
        {
            string value;
            if (fieldvalue is byte || fieldvalue is sbyte
                || fieldvalue is short || fieldvalue is ushort
                || fieldvalue is int || fieldvalue is uint
                || fieldvalue is long || fieldvalue is ulong
                || fieldvalue is float || fieldvalue is double
                || fieldvalue is decimal
                || fieldvalue is char || fieldvalue is bool)
            {
                value = fieldvalue.ToString();
            }
            else if (fieldvalue is System.DateTime)
            {
                var dt = (System.DateTime)(object)fieldvalue;
                value = string.Format("'{0}'", dt.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            }
            else
            {
                value = string.Format("'{0}'", System.Convert.ToString(fieldvalue).Replace("'", "''"));
            }

            _filters.Add(new Filter() { LeftSide = fieldname, Operation = operation, RightSide = value });
            return this;
        }

        /// <summary>
        /// Values are appended as given, neither quoted nor escaped, so they must already be SQL
        /// literals; ("SID", 1, 2, 3) renders (SID in (1,2,3)).
        /// </summary>
        public SqlWhereClause AddWhereIn<T>(string fieldname, params T[] values)
        {
            var sb = new StringBuilder();
            sb.Append('(');
            foreach (T val in values)
            {
                sb.Append(val);
                sb.Append(",");
            }
            sb.Remove(sb.Length - 1, 1);
            sb.Append(')');
            _filters.Add(new Filter() { LeftSide = fieldname, Operation = "in", RightSide = sb.ToString() });
            return this;
        }

        public SqlWhereClause And()
        {
            _filters.Add("AND");
            return this;
        }

        public SqlWhereClause Or()
        {
            _filters.Add("OR");
            return this;
        }

        public SqlWhereClause ConditionStart()
        {
            _filters.Add("(");
            return this;
        }

        public SqlWhereClause ConditionEnd()
        {
            _filters.Add(")");
            return this;
        }

        /// <summary>
        /// An empty list gives an empty string, so a template's "{0}" disappears. Otherwise the
        /// result looks like " where (A = 1) AND (B = 'x') ", with every element followed by a
        /// space.
        /// </summary>
        public override string ToString()
        {
            if (_filters.Count == 0)
            {
                return string.Empty;
            }

            var sb = new StringBuilder();
            sb.Append(" where ");
            foreach (object filter in _filters)
            {
                sb.Append(filter).Append(" ");
            }
            return sb.ToString();
        }

        public class Filter
        {
            public string LeftSide { get; set; }

            public string Operation { get; set; }

            public string RightSide { get; set; }

            public override string ToString()
            {
                return string.Format("({0} {1} {2})", LeftSide, Operation, RightSide);
            }
        }
    }
}
