// Stands in for SAP SQL Anywhere's SACommand: runs the command on PostgreSQL through Npgsql after
// SqlAnywhereText has rewritten the SQL Anywhere-only parts. Parameters are Npgsql's, bound by
// position as SQL Anywhere binds its "?" markers.
using System.Data;
using System.Data.Common;
using Npgsql;
using NpgsqlTypes;

namespace Sap.Data.SQLAnywhere
{
    public class SACommand : DbCommand
    {
        private readonly NpgsqlCommand _inner = new NpgsqlCommand();
        private SAConnection _connection;

        public override string CommandText { get; set; }
        public override int CommandTimeout { get => _inner.CommandTimeout; set => _inner.CommandTimeout = value; }
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get => _connection; set => _connection = (SAConnection)value; }
        protected override DbParameterCollection DbParameterCollection => _inner.Parameters;
        protected override DbTransaction DbTransaction { get => _inner.Transaction; set => _inner.Transaction = (NpgsqlTransaction)value; }

        public override void Cancel() => _inner.Cancel();
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => new NpgsqlParameter();

        /// <summary>
        /// SET TEMPORARY OPTION sets SQL Anywhere connection options that PostgreSQL has no use
        /// for: it is taken and not sent.
        /// </summary>
        public override int ExecuteNonQuery() => SqlAnywhereText.IsTemporaryOption(CommandText) ? 0 : Ready().ExecuteNonQuery();
        public override object ExecuteScalar() => Ready().ExecuteScalar();
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => Ready().ExecuteReader(behavior);

        private NpgsqlCommand Ready()
        {
            _inner.Connection = _connection.Inner;
            _inner.CommandText = SqlAnywhereText.Rewrite(CommandText);
            foreach (NpgsqlParameter p in _inner.Parameters)
            {
                // Positional ($n); a byte goes as smallint, a string untyped so PostgreSQL casts
                // it to the column's type as SQL Anywhere does.
                p.ParameterName = string.Empty;
                if (p.Value == null) p.Value = System.DBNull.Value;
                else if (p.Value is byte b) p.Value = (short)b;
                else if (p.Value is string) p.NpgsqlDbType = NpgsqlDbType.Unknown;
            }
            return _inner;
        }
    }
}
