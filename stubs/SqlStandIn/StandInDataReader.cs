// Stand-in for the SQL Server / Access (Jet) engine over SQLite: the data reader. It wraps
// Mono.Data.Sqlite's reader and types every column by its declared type (or, for COUNT/MAX/...
// expression columns, by what the aggregate runs over), so callers get Int32, Boolean, DateTime.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Mono.Data.Sqlite;

namespace SqlStandIn
{
    public sealed class StandInDataReader : DbDataReader
    {
        readonly SqliteDataReader _inner;
        readonly SqliteCommand _command;
        readonly StandInConnection _connection;
        readonly bool _closeConnection;
        readonly int _recordsAffected;
        readonly Type[] _types;
        readonly string[] _decl;
        object[] _row;
        bool _closed;

        internal StandInDataReader(SqliteDataReader inner, StandInConnection connection, bool closeConnection,
                                   ColumnHints hints, int recordsAffected, SqliteCommand command = null)
        {
            _inner = inner;
            _command = command;
            _connection = connection;
            _closeConnection = closeConnection;
            _recordsAffected = recordsAffected;
            int n = _inner == null ? 0 : _inner.FieldCount;
            _types = new Type[n];
            _decl = new string[n];
            for (int i = 0; i < n; i++)
            {
                string decl = null;
                try { decl = _inner.GetDataTypeName(i); }
                catch { }
                _decl[i] = decl ?? "";
                Type t = TypeMap.FromDecl(decl);
                if (t == null && hints != null) t = hints.For(i);
                _types[i] = t ?? typeof(object);
            }
            if (_inner != null && _connection != null) _connection.Track(this);
        }

        object[] Row
        {
            get
            {
                if (_row != null) return _row;
                if (_inner == null || _closed) throw new InvalidOperationException(_closed ? "The reader is closed." : "No data.");
                var row = new object[_types.Length];
                for (int i = 0; i < row.Length; i++) row[i] = TypeMap.Convert(Raw(i), _types[i]);
                _row = row;
                return row;
            }
        }

        /// <summary>The value as Mono.Data.Sqlite gives it, falling back when its own typing throws.</summary>
        object Raw(int i)
        {
            try { return _inner.GetValue(i); }
            catch { }
            try { return _inner.GetString(i); }
            catch { }
            try { return _inner.GetInt64(i); }
            catch { }
            try { return _inner.GetDouble(i); }
            catch { }
            return DBNull.Value;
        }

        public override bool Read()
        {
            _row = null;
            if (_inner == null || _closed) return false;
            return _inner.Read();
        }

        /// <summary>The forum sends one statement per command: there is never a next result.</summary>
        public override bool NextResult()
        {
            _row = null;
            return false;
        }

        public override void Close()
        {
            if (_closed) return;
            CloseInner();
            if (_connection != null) _connection.Untrack(this);
            if (_closeConnection && _connection != null) _connection.Close();
        }

        /// <summary>Releases the SQLite statement (also called when the connection closes under it).</summary>
        internal void CloseInner()
        {
            if (_closed) return;
            _closed = true;
            _row = null;
            try
            {
                if (_inner != null) _inner.Close();
            }
            finally
            {
                if (_command != null) _command.Dispose();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }

        public override int Depth { get { return 0; } }

        public override int FieldCount { get { return _types.Length; } }

        public override bool HasRows { get { return _inner != null && !_closed && _inner.HasRows; } }

        public override bool IsClosed { get { return _closed; } }

        public override int RecordsAffected { get { return _recordsAffected; } }

        public override object this[int ordinal] { get { return GetValue(ordinal); } }

        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }

        public override string GetName(int ordinal) { return _inner.GetName(ordinal); }

        public override int GetOrdinal(string name)
        {
            for (int i = 0; i < _types.Length; i++)
                if (string.Equals(_inner.GetName(i), name, StringComparison.Ordinal)) return i;
            for (int i = 0; i < _types.Length; i++)
                if (string.Equals(_inner.GetName(i), name, StringComparison.OrdinalIgnoreCase)) return i;
            throw new IndexOutOfRangeException(name);
        }

        public override string GetDataTypeName(int ordinal) { return _decl[ordinal]; }

        public override Type GetFieldType(int ordinal) { return _types[ordinal]; }

        public override object GetValue(int ordinal) { return Row[ordinal]; }

        public override int GetValues(object[] values)
        {
            var row = Row;
            int n = Math.Min(values.Length, row.Length);
            Array.Copy(row, values, n);
            return n;
        }

        public override bool IsDBNull(int ordinal) { return Row[ordinal] is DBNull; }

        T As<T>(int ordinal)
        {
            object v = Row[ordinal];
            // InvalidCastException, unlike SqlDataReader, which throws SqlNullValueException with
            // this message.
            if (v is DBNull) throw new InvalidCastException("Data is Null. This method or property cannot be called on Null values.");
            if (v is T) return (T)v;
            // Converts a value of another type, for example a long to an int, unlike
            // SqlDataReader, whose typed getters do no conversion and throw InvalidCastException.
            return (T)System.Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture);
        }

        public override bool GetBoolean(int ordinal) { return As<bool>(ordinal); }

        public override byte GetByte(int ordinal) { return As<byte>(ordinal); }

        public override char GetChar(int ordinal) { return As<char>(ordinal); }

        public override DateTime GetDateTime(int ordinal) { return As<DateTime>(ordinal); }

        public override decimal GetDecimal(int ordinal) { return As<decimal>(ordinal); }

        public override double GetDouble(int ordinal) { return As<double>(ordinal); }

        public override float GetFloat(int ordinal) { return As<float>(ordinal); }

        /// <summary>
        /// Throws, unlike SqlDataReader.GetGuid, which returns a uniqueidentifier column.
        /// </summary>
        public override Guid GetGuid(int ordinal) { throw new NotSupportedException("The forum keeps no GUIDs."); }

        public override short GetInt16(int ordinal) { return As<short>(ordinal); }

        public override int GetInt32(int ordinal) { return As<int>(ordinal); }

        public override long GetInt64(int ordinal) { return As<long>(ordinal); }

        public override string GetString(int ordinal) { return As<string>(ordinal); }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            // Throws, unlike SqlDataReader.GetBytes, which copies bytes from a binary column.
            throw new NotSupportedException("The forum keeps no binary columns.");
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            // Throws, unlike SqlDataReader.GetChars, which copies characters from a text column.
            throw new NotSupportedException("The forum reads whole strings.");
        }

        public override IEnumerator GetEnumerator() { return new DbEnumerator(this, _closeConnection); }

        /// <summary>What DataTable.Load asks for: the name, place and type of each column.</summary>
        public override DataTable GetSchemaTable()
        {
            // Only four schema columns, with every size -1, unlike SqlDataReader, whose schema
            // table also gives nullability, keys, base table and more.
            if (_inner == null || _types.Length == 0) return null;
            var t = new DataTable("SchemaTable");
            t.Locale = CultureInfo.InvariantCulture;
            t.Columns.Add("ColumnName", typeof(string));
            t.Columns.Add("ColumnOrdinal", typeof(int));
            t.Columns.Add("ColumnSize", typeof(int));
            t.Columns.Add("DataType", typeof(Type));
            for (int i = 0; i < _types.Length; i++) t.Rows.Add(GetName(i), i, -1, _types[i]);
            return t;
        }
    }
}
