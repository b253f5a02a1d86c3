using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;

namespace Intuit.LORVIVIO.BusinessLogic.PetaPoco
{
    /// <summary>
    /// Runs SQL on the caller's open connection and maps the rows onto POCOs by column name
    /// (case-insensitive). The connection is shared by threads, so commands run one at a time.
    /// The caller owns the connection: Dispose leaves it open.
    /// </summary>
    public class Database : IDisposable
    {
        private readonly IDbConnection _sharedConnection;
        private readonly object _commandLock = new object();

        public Database(IDbConnection connection)
        {
            _sharedConnection = connection;
            EnableNamedParams = true;
        }

        public IDbConnection Connection
        {
            get { return _sharedConnection; }
        }

        /// <summary>
        /// When set, "@N" in plain SQL strings takes argument N; when cleared, "?" markers take the
        /// arguments in order. Sql objects always resolve "@N".
        /// </summary>
        public bool EnableNamedParams { get; set; }

        public void Dispose()
        {
        }

        public int Execute(Sql sql)
        {
            return Execute(sql.SQL, sql.Arguments);
        }

        public int Execute(string sql, params object[] args)
        {
            lock (_commandLock)
            {
                using (var cmd = CreateCommand(sql, args))
                {
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        public T ExecuteScalar<T>(string sql, params object[] args)
        {
            return ExecuteScalar<T>(sql, default(T), args);
        }

        /// <summary>
        /// Returns defaultValue when the query gives no row or NULL.
        /// </summary>
        public T ExecuteScalar<T>(string sql, T defaultValue, params object[] args)
        {
            object val;
            lock (_commandLock)
            {
                using (var cmd = CreateCommand(sql, args))
                {
                    val = cmd.ExecuteScalar();
                }
            }
            return val == null || val == DBNull.Value ? defaultValue : (T)PocoData.ChangeType(val, typeof(T));
        }

        /// <summary>
        /// The rows are read in full before the connection is free for the next command. A string or
        /// value type T takes the first column.
        /// </summary>
        public IEnumerable<T> Query<T>(string sql, params object[] args)
        {
            var result = new List<T>();
            lock (_commandLock)
            {
                using (var cmd = CreateCommand(sql, args))
                using (var r = cmd.ExecuteReader())
                {
                    var factory = PocoData.ForType(typeof(T)).GetFactory(r, 0, r.FieldCount);
                    while (r.Read())
                        result.Add((T)factory(r));
                }
            }
            return result;
        }

        /// <summary>
        /// Splits each row between T1 and T2 and hands both to cb; a null from cb means it is still
        /// collecting, and cb then gets (null, null) once more after the last row.
        /// </summary>
        public List<TRet> Fetch<T1, T2, TRet>(Func<T1, T2, TRet> cb, string sql, params object[] args)
        {
            var result = new List<TRet>();
            bool needTerminator = false;
            lock (_commandLock)
            {
                using (var cmd = CreateCommand(sql, args))
                using (var r = cmd.ExecuteReader())
                {
                    var first = PocoData.ForType(typeof(T1));
                    var second = PocoData.ForType(typeof(T2));
                    int split = first.FindSplitPoint(r, second);
                    var factory1 = first.GetFactory(r, 0, split);
                    var factory2 = second.GetFactory(r, split, r.FieldCount - split);
                    while (r.Read())
                    {
                        var ret = cb((T1)factory1(r), (T2)factory2(r));
                        if (ret != null)
                            result.Add(ret);
                        else
                            needTerminator = true;
                    }
                }
            }
            if (needTerminator)
            {
                var last = cb(default(T1), default(T2));
                if (last != null)
                    result.Add(last);
            }
            return result;
        }

        private IDbCommand CreateCommand(string sql, object[] args)
        {
            args = args ?? new object[0];
            if (EnableNamedParams)
                sql = Sql.ProcessParams(sql, args, out args);
            // A double @@ stands for a single @ in the text.
            sql = sql.Replace("@@", "@");

            var cmd = _sharedConnection.CreateCommand();
            cmd.CommandText = sql;
            foreach (var item in args)
            {
                var p = cmd.CreateParameter();
                p.Value = item ?? DBNull.Value;
                cmd.Parameters.Add(p);
            }
            return cmd;
        }

        /// <summary>
        /// The public settable properties of a POCO type, by name in any case.
        /// </summary>
        public class PocoData
        {
            private static readonly Dictionary<Type, PocoData> _cache = new Dictionary<Type, PocoData>();
            private readonly Type _type;
            private readonly Dictionary<string, PropertyInfo> _columns = new Dictionary<string, PropertyInfo>(StringComparer.OrdinalIgnoreCase);

            private PocoData(Type type)
            {
                _type = type;
                foreach (var pi in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                {
                    if (pi.CanWrite && pi.GetIndexParameters().Length == 0)
                        _columns[pi.Name] = pi;
                }
            }

            /// <summary>
            /// Drops the cached mappings, so the next query builds them again.
            /// </summary>
            public static void CleanCache()
            {
                lock (_cache)
                {
                    _cache.Clear();
                }
            }

            public static PocoData ForType(Type type)
            {
                lock (_cache)
                {
                    PocoData pd;
                    if (!_cache.TryGetValue(type, out pd))
                        _cache[type] = pd = new PocoData(type);
                    return pd;
                }
            }

            private bool IsScalar
            {
                get { return _type.IsValueType || _type == typeof(string) || _type == typeof(byte[]); }
            }

            /// <summary>
            /// This type takes the columns until a name repeats or a name belongs to the next type
            /// only.
            /// </summary>
            public int FindSplitPoint(IDataRecord r, PocoData next)
            {
                var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < r.FieldCount; i++)
                {
                    string name = r.GetName(i);
                    if (used.Contains(name) || (!_columns.ContainsKey(name) && next._columns.ContainsKey(name)))
                        return i;
                    used.Add(name);
                }
                return r.FieldCount;
            }

            /// <summary>
            /// NULL leaves a property at its default; unmatched columns are skipped.
            /// </summary>
            public Func<IDataRecord, object> GetFactory(IDataRecord r, int start, int count)
            {
                if (IsScalar)
                    return rec => rec.IsDBNull(start) ? (_type.IsValueType ? Activator.CreateInstance(_type) : null) : ChangeType(rec.GetValue(start), _type);

                var props = new PropertyInfo[count];
                for (int i = 0; i < count; i++)
                {
                    PropertyInfo pi;
                    _columns.TryGetValue(r.GetName(start + i), out pi);
                    props[i] = pi;
                }
                return rec =>
                {
                    var poco = Activator.CreateInstance(_type);
                    for (int i = 0; i < count; i++)
                    {
                        if (props[i] != null && !rec.IsDBNull(start + i))
                            props[i].SetValue(poco, ChangeType(rec.GetValue(start + i), props[i].PropertyType), null);
                    }
                    return poco;
                };
            }

            internal static object ChangeType(object value, Type type)
            {
                var target = Nullable.GetUnderlyingType(type) ?? type;
                if (target.IsInstanceOfType(value))
                    return value;
                if (target.IsEnum)
                    return Enum.ToObject(target, value);
                return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }
        }
    }
}
