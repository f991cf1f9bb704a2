// Stand-in for the SQL Server / Access (Jet) engine over SQLite: the connection. It reads the
// connection strings the forum writes and opens the matching SQLite file:
//   Provider=Microsoft.Jet.OLEDB.4.0;Data Source=/abs/path/data/db.ascx  -> that file (Jet dialect)
//   Data Source=server; Database=forum; UID=sa; Password=x;             -> <app base>/data/forum.db (T-SQL)
// The forum takes no transactions and stays on its one database.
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

        /// <summary>True when the connection string names the Jet OLE DB provider.</summary>
        public bool IsJet { get { return _jet; } }

        public override string Database { get { return _database ?? ""; } }

        public override string DataSource { get { return _file ?? ""; } }

        /// <summary>
        /// A fixed value, even while closed, unlike SqlConnection, which reports the server's
        /// version number and throws when the connection is closed.
        /// </summary>
        public override string ServerVersion { get { return "SQLite"; } }

        public override ConnectionState State { get { return _state; } }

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
            // Only provider, data source and database are read. User, password, timeout and
            // pooling keys are ignored, and no login is checked, unlike SqlConnection.
            var b = new DbConnectionStringBuilder();
            b.ConnectionString = _connectionString;
            string provider = Get(b, "provider");
            _jet = provider != null && provider.IndexOf("jet", StringComparison.OrdinalIgnoreCase) >= 0;
            if (_jet)
            {
                string source = Get(b, "data source");
                if (string.IsNullOrWhiteSpace(source)) throw new ArgumentException("The connection string names no database file: " + _connectionString);
                _file = Path.GetFullPath(source.Trim());
                _database = Path.GetFileNameWithoutExtension(_file);
            }
            else
            {
                // no database named: SQL Server would use the login's default one
                string database = Get(b, "database");
                _database = string.IsNullOrWhiteSpace(database) ? "master" : database.Trim();
                // The T-SQL Data Source (the server) is ignored, and DataSource returns this file
                // path, unlike SqlConnection, which returns the server name.
                _file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", _database + ".db");
            }
        }

        static string Get(DbConnectionStringBuilder b, string key)
        {
            object v;
            return b.TryGetValue(key, out v) && v != null ? v.ToString() : null;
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
                _inner.Close();
                _inner.Dispose();
            }
            finally
            {
                _inner = null;
                _state = ConnectionState.Closed;
                OnStateChange(new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed));
            }
        }

        public override void ChangeDatabase(string databaseName)
        {
            // Throws, unlike SqlConnection.ChangeDatabase, which switches the open connection to
            // the named database.
            throw new NotSupportedException("The SQLite stand-in stays on the database its connection string names.");
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // Throws, unlike SqlConnection, which starts a transaction here.
            throw new NotSupportedException("The SQLite stand-in takes no transactions.");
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
}
