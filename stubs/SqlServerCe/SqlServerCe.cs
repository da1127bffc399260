// Stand-in for SQL Server Compact 4.0's ADO.NET provider (System.Data.SqlServerCe), which is
// Windows-only and not served here. It holds only the members TimeLine calls and hands the work on to
// SQLite through Mono.Data.Sqlite: SQL Server Compact's "top (n)" and "= any (subquery)" are rewritten
// for SQLite, and a broken primary key or unique constraint comes back as NativeError 25016.
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection
    {
        internal readonly SqliteConnection impl;

        /// <summary>
        /// Takes "Data Source=..." with |DataDirectory| resolved as ADO.NET does; other keywords are
        /// ignored.
        /// </summary>
        public SqlCeConnection(string connectionString)
        {
            string path = null;
            foreach (var part in connectionString.Split(';'))
            {
                var kv = part.Split(new[] { '=' }, 2);
                if (kv.Length == 2 && kv[0].Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                    path = kv[1].Trim();
            }
            if (path == null)
                throw new ArgumentException("Data Source is missing", "connectionString");
            var dir = AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? AppDomain.CurrentDomain.BaseDirectory;
            path = path.Replace("|DataDirectory|", dir.TrimEnd('/', '\\') + "\\").Replace('\\', Path.DirectorySeparatorChar);
            impl = new SqliteConnection("Data Source=" + path + ";FailIfMissing=True");
        }

        public void Open() { SqlCeException.wrap(() => { impl.Open(); return 0; }); }
        public void Close() { impl.Close(); }
    }

    public sealed class SqlCeCommand
    {
        static readonly Regex top = new Regex(@"\btop\s*\(\s*(\d+)\s*\)", RegexOptions.IgnoreCase);
        static readonly Regex any = new Regex(@"=\s*any\s*\(", RegexOptions.IgnoreCase);

        readonly SqliteCommand impl;

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            impl = new SqliteCommand(to_sqlite(commandText), connection.impl);
            Parameters = new SqlCeParameterCollection(impl.Parameters);
        }

        public SqlCeParameterCollection Parameters { get; private set; }

        public SqlCeDataReader ExecuteReader() { return SqlCeException.wrap(() => new SqlCeDataReader(impl.ExecuteReader())); }
        public int ExecuteNonQuery() { return SqlCeException.wrap(() => impl.ExecuteNonQuery()); }

        /// <summary>
        /// "= any (" becomes "in ("; each "top (n)" is dropped and "limit n" closes its own select,
        /// at the end of the text or before the parenthesis that ends its subquery.
        /// </summary>
        static string to_sqlite(string sql)
        {
            sql = any.Replace(sql, "in (");
            for (var m = top.Match(sql); m.Success; m = top.Match(sql))
            {
                int end = m.Index + m.Length;
                for (int depth = 0; end < sql.Length; ++end)
                {
                    if (sql[end] == '(') ++depth;
                    else if (sql[end] == ')' && depth-- == 0) break;
                }
                sql = sql.Substring(0, m.Index) + sql.Substring(m.Index + m.Length, end - m.Index - m.Length)
                    + " limit " + m.Groups[1].Value + sql.Substring(end);
            }
            return sql;
        }
    }

    public sealed class SqlCeParameterCollection
    {
        readonly SqliteParameterCollection impl;

        internal SqlCeParameterCollection(SqliteParameterCollection impl) { this.impl = impl; }

        public void AddWithValue(string parameterName, object value) { impl.AddWithValue(parameterName, value); }
    }

    public sealed class SqlCeDataReader : IDisposable
    {
        readonly SqliteDataReader impl;

        internal SqlCeDataReader(SqliteDataReader impl) { this.impl = impl; }

        public bool Read() { return SqlCeException.wrap(() => impl.Read()); }
        public object this[string name] { get { return impl[name]; } }
        public object this[int i] { get { return impl[i]; } }
        public bool IsDBNull(int i) { return impl.IsDBNull(i); }
        public void Dispose() { impl.Dispose(); }
    }

    public sealed class SqlCeException : DbException
    {
        SqlCeException(string message, int nativeError, Exception inner) : base(message, inner)
        {
            NativeError = nativeError;
        }

        public int NativeError { get; private set; }

        internal static T wrap<T>(Func<T> f)
        {
            try
            {
                return f();
            }
            catch (SqliteException e)
            {
                bool duplicate = e.ErrorCode == SQLiteErrorCode.Constraint
                    && Regex.IsMatch(e.Message, "unique|primary key", RegexOptions.IgnoreCase);
                throw new SqlCeException(e.Message, duplicate ? 25016 : (int)e.ErrorCode, e);
            }
        }
    }
}
