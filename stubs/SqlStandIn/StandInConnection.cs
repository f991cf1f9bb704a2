// Stand-in for the SQL Server / Access (Jet) engine over SQLite: the connection. It reads the
// connection strings the forum writes and opens the matching SQLite file:
//   Provider=Microsoft.Jet.OLEDB.4.0;Data Source=/abs/path/data/db.ascx  -> that file (Jet dialect)
//   Data Source=server; Database=forum; UID=sa; Password=x;             -> <app base>/data/forum.db (T-SQL)
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;

namespace SqlStandIn
{
    public sealed class StandInConnection : DbConnection
    {
        string _connectionString = "";
        SqliteConnection _inner;
        string _file;
        string _database;
        bool _jet;
        ConnectionState _state = ConnectionState.Closed;

        // column name -> declared type, per database file and table; cleared after any DDL
        static readonly ConcurrentDictionary<string, Dictionary<string, string>> SchemaCache =
            new ConcurrentDictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public StandInConnection() { }

        public StandInConnection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                if (_state != ConnectionState.Closed) throw new InvalidOperationException("The connection is open.");
                _connectionString = value ?? "";
                Resolve();
            }
        }

        /// <summary>True when the connection string names the Jet/ACE OLE DB provider.</summary>
        public bool IsJet { get { return _jet; } }

        /// <summary>The SQLite file this connection uses.</summary>
        public string FilePath { get { return _file; } }

        public override string Database { get { return _database ?? ""; } }

        public override string DataSource { get { return _file ?? ""; } }

        public override string ServerVersion { get { return _inner != null ? "SQLite " + _inner.ServerVersion : "SQLite"; } }

        public override ConnectionState State { get { return _state; } }

        public override int ConnectionTimeout { get { return 30; } }

        protected override DbProviderFactory DbProviderFactory { get { return StandInFactory.Instance; } }

        internal SqliteConnection Inner
        {
            get
            {
                if (_inner == null || _state != ConnectionState.Open)
                    throw new InvalidOperationException("The connection is not open.");
                return _inner;
            }
        }

        internal StandInTransaction Transaction { get; set; }

        // readers still open on this connection: closed with it, so no SQLite statement outlives it
        readonly List<WeakReference> _readers = new List<WeakReference>();

        internal void Track(StandInDataReader reader)
        {
            lock (_readers)
            {
                _readers.RemoveAll(w => !w.IsAlive);
                _readers.Add(new WeakReference(reader));
            }
        }

        internal void Untrack(StandInDataReader reader)
        {
            lock (_readers) _readers.RemoveAll(w => !w.IsAlive || ReferenceEquals(w.Target, reader));
        }

        void CloseReaders()
        {
            List<StandInDataReader> open;
            lock (_readers)
            {
                open = _readers.Select(w => w.Target as StandInDataReader).Where(r => r != null).ToList();
                _readers.Clear();
            }
            foreach (var r in open)
            {
                try { r.CloseInner(); } catch { }
            }
        }

        void Resolve()
        {
            _file = null;
            _database = null;
            _jet = false;
            if (_connectionString.Trim().Length == 0) return;
            var b = new DbConnectionStringBuilder();
            b.ConnectionString = _connectionString;
            string provider = Get(b, "provider");
            _jet = provider != null && (provider.IndexOf("jet", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                        provider.IndexOf("ace", StringComparison.OrdinalIgnoreCase) >= 0);
            string database = Get(b, "database", "initial catalog");
            string source = Get(b, "data source", "datasource", "dbq");
            string attach = Get(b, "attachdbfilename");
            string baseDir = AppDomain.CurrentDomain.BaseDirectory ?? Directory.GetCurrentDirectory();

            if (!_jet && !string.IsNullOrWhiteSpace(database))
            {
                _database = database.Trim();
                _file = Path.Combine(Path.Combine(baseDir, "data"), _database + ".db");
            }
            else if (!_jet && !string.IsNullOrWhiteSpace(attach))
            {
                _file = LocalPath(attach, baseDir);
                _database = Path.GetFileNameWithoutExtension(_file);
            }
            else if (_jet && !string.IsNullOrWhiteSpace(source))
            {
                _file = LocalPath(source, baseDir);
                _database = Path.GetFileNameWithoutExtension(_file);
            }
            else if (!_jet)
            {
                // a server without a database: SQL Server would use the login's default database
                _database = "master";
                _file = Path.Combine(Path.Combine(baseDir, "data"), "master.db");
            }
            else throw new ArgumentException("The connection string names no database file: " + _connectionString);
        }

        static string Get(DbConnectionStringBuilder b, params string[] keys)
        {
            foreach (var k in keys)
            {
                object v;
                if (b.TryGetValue(k, out v) && v != null) return v.ToString();
            }
            return null;
        }

        static string LocalPath(string path, string baseDir)
        {
            path = path.Trim();
            string dataDir = AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? Path.Combine(baseDir, "App_Data");
            path = path.Replace("|DataDirectory|", dataDir.TrimEnd('/', '\\') + Path.DirectorySeparatorChar);
            if (Path.DirectorySeparatorChar == '/') path = path.Replace('\\', '/');
            // the forum writes site-relative links as //data/db.ascx or ~/data/db.ascx
            if (path.StartsWith("//", StringComparison.Ordinal) || path.StartsWith("~/", StringComparison.Ordinal))
                path = Path.Combine(baseDir, path.TrimStart('~', '/'));
            else if (!Path.IsPathRooted(path))
                path = Path.Combine(baseDir, path);
            return Path.GetFullPath(path);
        }

        public override void Open()
        {
            if (_state == ConnectionState.Open) throw new InvalidOperationException("The connection is already open.");
            if (_file == null) throw new InvalidOperationException("The ConnectionString property has not been initialized.");
            string dir = Path.GetDirectoryName(_file);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            // WAL: readers never block writers, even a reader the caller forgot to close
            var inner = new SqliteConnection("Data Source=" + _file + ";Version=3;Pooling=False;Default Timeout=30;Synchronous=Normal;Journal Mode=WAL");
            try
            {
                inner.Open();
                using (var c = inner.CreateCommand())
                {
                    c.CommandText = "PRAGMA busy_timeout = 30000";
                    c.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                inner.Dispose();
                throw new StandInException("Cannot open SQLite database " + _file + ": " + e.Message, e);
            }
            _inner = inner;
            _state = ConnectionState.Open;
            OnStateChange(new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open));
        }

        public override void Close()
        {
            if (_inner == null) return;
            try
            {
                CloseReaders();
                if (Transaction != null) Transaction.Abandon();
                _inner.Close();
                _inner.Dispose();
            }
            finally
            {
                _inner = null;
                Transaction = null;
                _state = ConnectionState.Closed;
                OnStateChange(new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed));
            }
        }

        public override void ChangeDatabase(string databaseName)
        {
            if (_jet) throw new NotSupportedException("An Access database has no other databases.");
            bool open = _state == ConnectionState.Open;
            if (open) Close();
            var b = new DbConnectionStringBuilder();
            b.ConnectionString = _connectionString;
            b.Remove("initial catalog");
            b["Database"] = databaseName;
            ConnectionString = b.ConnectionString;
            if (open) Open();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (Transaction != null) throw new InvalidOperationException("A transaction is already active.");
            Transaction = new StandInTransaction(this, Inner.BeginTransaction(), isolationLevel);
            return Transaction;
        }

        protected override DbCommand CreateDbCommand() { return new StandInCommand { Connection = this }; }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }

        // ------------------------------------------------------------------ schema for typing

        internal Dictionary<string, string> ColumnsOf(string table)
        {
            string key = _file + "|" + table;
            Dictionary<string, string> cols;
            if (SchemaCache.TryGetValue(key, out cols)) return cols;
            cols = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            using (var c = Inner.CreateCommand())
            {
                c.CommandText = "PRAGMA table_info([" + table.Replace("]", "") + "])";
                using (var r = c.ExecuteReader())
                {
                    while (r.Read())
                    {
                        string name = System.Convert.ToString(r.GetValue(1));
                        string type = r.IsDBNull(2) ? "" : System.Convert.ToString(r.GetValue(2));
                        if (!cols.ContainsKey(name)) cols[name] = type;
                    }
                }
            }
            SchemaCache[key] = cols;
            return cols;
        }

        internal static void SchemaChanged() { SchemaCache.Clear(); }
    }

    public sealed class StandInTransaction : DbTransaction
    {
        readonly StandInConnection _connection;
        readonly IsolationLevel _level;
        SqliteTransaction _inner;

        internal StandInTransaction(StandInConnection connection, SqliteTransaction inner, IsolationLevel level)
        {
            _connection = connection;
            _inner = inner;
            _level = level;
        }

        internal SqliteTransaction Inner { get { return _inner; } }

        public override IsolationLevel IsolationLevel { get { return _level; } }

        protected override DbConnection DbConnection { get { return _connection; } }

        public override void Commit()
        {
            if (_inner == null) throw new InvalidOperationException("The transaction has completed.");
            _inner.Commit();
            Done();
        }

        public override void Rollback()
        {
            if (_inner == null) throw new InvalidOperationException("The transaction has completed.");
            _inner.Rollback();
            Done();
        }

        internal void Abandon()
        {
            if (_inner == null) return;
            try { _inner.Rollback(); } catch { }
            Done();
        }

        void Done()
        {
            if (_inner != null) _inner.Dispose();
            _inner = null;
            if (_connection.Transaction == this) _connection.Transaction = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Abandon();
            base.Dispose(disposing);
        }
    }
}
