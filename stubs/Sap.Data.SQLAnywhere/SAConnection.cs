// Stands in for SAP SQL Anywhere's ADO.NET provider (Sap.Data.SQLAnywhere.SAConnection), which
// can't be had: the connection hands on to PostgreSQL through Npgsql. The SQL Anywhere connection
// string (UID, PWD, DBN, LINKS=tcpip(host=..;port=..)) names the user, password, database and
// server; tables live in the schema qbpos, as they belong to the owner QBPOS on SQL Anywhere.
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Npgsql;

namespace Sap.Data.SQLAnywhere
{
    public class SAConnection : DbConnection
    {
        internal readonly NpgsqlConnection Inner;
        private string _connectionString;

        public SAConnection(string connectionString)
        {
            _connectionString = connectionString;
            Inner = new NpgsqlConnection(ToNpgsql(connectionString));
        }

        /// <summary>
        /// A part the SQL Anywhere string leaves out keeps Npgsql's default (localhost:5432).
        /// </summary>
        internal static string ToNpgsql(string connectionString)
        {
            var b = new NpgsqlConnectionStringBuilder { SearchPath = "qbpos,public", Host = Part(connectionString, "host") ?? "localhost" };
            var port = Part(connectionString, "port");
            if (port != null) b.Port = int.Parse(port);
            b.Username = Part(connectionString, "UID");
            b.Password = Part(connectionString, "PWD");
            b.Database = Part(connectionString, "DBN");
            return b.ConnectionString;
        }

        private static string Part(string connectionString, string key)
        {
            var m = Regex.Match(connectionString ?? "", @"(?:^|[;(])\s*" + key + @"\s*=\s*([^;)]*)", RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value.Trim() : null;
        }

        public override void Open()
        {
            try
            {
                Inner.Open();
            }
            catch (PostgresException ex) when (ex.SqlState == "28P01" || ex.SqlState == "28000")
            {
                throw new SAException("Invalid user ID or password", ex);
            }
        }

        public override void Close() => Inner.Close();

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }

        public override string ConnectionString
        {
            get => _connectionString;
            set { _connectionString = value; Inner.ConnectionString = ToNpgsql(value); }
        }

        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;
        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => Inner.BeginTransaction(isolationLevel);
        protected override DbCommand CreateDbCommand() => new SACommand { Connection = this };
    }

    /// <summary>
    /// The provider's error; a failed login carries SQL Anywhere's text "Invalid user ID or password".
    /// </summary>
    public class SAException : DbException
    {
        public SAException(string message, Exception inner) : base(message, inner) { }
    }
}
