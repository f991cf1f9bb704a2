// Stand-in for the SQL Server / Access (Jet) engine over SQLite: the data reader. It wraps
// Mono.Data.Sqlite's reader and types every column by its declared type (or, for COUNT/MAX/...
// expression columns, by what the aggregate runs over), so callers get Int32, Boolean, DateTime.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Mono.Data.Sqlite;

namespace SqlStandIn
{
    public sealed class StandInDataReader : DbDataReader
    {
        SqliteDataReader _inner;
        readonly SqliteCommand _command;
        readonly StandInConnection _connection;
        readonly bool _closeConnection;
        readonly List<ColumnHints> _hints;
        readonly int _recordsAffected;
        int _result;
        Type[] _types;
        string[] _decl;
        object[] _row;
        bool _closed;

        internal StandInDataReader(SqliteDataReader inner, StandInConnection connection, bool closeConnection,
                                   List<ColumnHints> hints, int recordsAffected, SqliteCommand command = null)
        {
            _inner = inner;
            _command = command;
            _connection = connection;
            _closeConnection = closeConnection;
            _hints = hints;
            _recordsAffected = recordsAffected;
            Describe();
            if (_inner != null && _connection != null) _connection.Track(this);
        }

        void Describe()
        {
            int n = _inner == null ? 0 : _inner.FieldCount;
            _types = new Type[n];
            _decl = new string[n];
            ColumnHints hints = _hints != null && _result < _hints.Count ? _hints[_result] : null;
            for (int i = 0; i < n; i++)
            {
                string decl = null;
                try { decl = _inner.GetDataTypeName(i); }
                catch { }
                _decl[i] = decl ?? "";
                Type t = TypeMap.FromDecl(decl);
                if (t == null && hints != null) t = hints.For(i, n);
                _types[i] = t ?? typeof(object);
            }
            _row = null;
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

        public override bool NextResult()
        {
            _row = null;
            if (_inner == null || _closed) return false;
            if (!_inner.NextResult()) return false;
            _result++;
            Describe();
            return true;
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

        public override int RecordsAffected
        {
            get
            {
                if (_inner == null) return _recordsAffected;
                int n = _inner.RecordsAffected;
                if (n < 0) return _recordsAffected;
                return _recordsAffected < 0 ? n : _recordsAffected + n;
            }
        }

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

        public override string GetDataTypeName(int ordinal)
        {
            return _decl[ordinal].Length > 0 ? _decl[ordinal] : TypeName(_types[ordinal]);
        }

        static string TypeName(Type t)
        {
            if (t == typeof(int)) return "int";
            if (t == typeof(long)) return "bigint";
            if (t == typeof(bool)) return "bit";
            if (t == typeof(DateTime)) return "datetime";
            if (t == typeof(decimal)) return "money";
            if (t == typeof(double)) return "float";
            if (t == typeof(string)) return "nvarchar";
            if (t == typeof(byte[])) return "varbinary";
            return "sql_variant";
        }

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
            if (v is DBNull) throw new InvalidCastException("Data is Null. This method or property cannot be called on Null values.");
            if (v is T) return (T)v;
            return (T)System.Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture);
        }

        public override bool GetBoolean(int ordinal)
        {
            object v = Row[ordinal];
            if (v is string || v is long || v is int || v is double || v is decimal)
            {
                object b = TypeMap.Convert(v, typeof(bool));
                if (b is bool) return (bool)b;
            }
            return As<bool>(ordinal);
        }

        public override byte GetByte(int ordinal) { return As<byte>(ordinal); }

        public override char GetChar(int ordinal)
        {
            object v = Row[ordinal];
            var s = v as string;
            if (s != null && s.Length > 0) return s[0];
            return As<char>(ordinal);
        }

        public override DateTime GetDateTime(int ordinal)
        {
            object v = Row[ordinal];
            if (v is string)
            {
                object d = TypeMap.Convert(v, typeof(DateTime));
                if (d is DateTime) return (DateTime)d;
            }
            return As<DateTime>(ordinal);
        }

        public override decimal GetDecimal(int ordinal) { return As<decimal>(ordinal); }

        public override double GetDouble(int ordinal) { return As<double>(ordinal); }

        public override float GetFloat(int ordinal) { return As<float>(ordinal); }

        public override Guid GetGuid(int ordinal)
        {
            object v = Row[ordinal];
            if (v is Guid) return (Guid)v;
            if (v is byte[]) return new Guid((byte[])v);
            return new Guid(System.Convert.ToString(v, CultureInfo.InvariantCulture));
        }

        public override short GetInt16(int ordinal) { return As<short>(ordinal); }

        public override int GetInt32(int ordinal) { return As<int>(ordinal); }

        public override long GetInt64(int ordinal) { return As<long>(ordinal); }

        public override string GetString(int ordinal)
        {
            object v = Row[ordinal];
            if (v is DBNull) throw new InvalidCastException("Data is Null. This method or property cannot be called on Null values.");
            var s = v as string;
            return s ?? (string)TypeMap.Convert(v, typeof(string));
        }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            object v = Row[ordinal];
            var bytes = v as byte[] ?? (v is DBNull ? new byte[0] : (byte[])TypeMap.Convert(v, typeof(byte[])));
            if (buffer == null) return bytes.Length;
            int n = (int)Math.Max(0, Math.Min(length, bytes.Length - dataOffset));
            if (n > 0) Array.Copy(bytes, dataOffset, buffer, bufferOffset, n);
            return n;
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            object v = Row[ordinal];
            string s = v is DBNull ? "" : GetString(ordinal);
            if (buffer == null) return s.Length;
            int n = (int)Math.Max(0, Math.Min(length, s.Length - dataOffset));
            if (n > 0) s.CopyTo((int)dataOffset, buffer, bufferOffset, n);
            return n;
        }

        public override IEnumerator GetEnumerator() { return new DbEnumerator(this, _closeConnection); }

        public override DataTable GetSchemaTable()
        {
            if (_inner == null || _types.Length == 0) return null;
            var t = new DataTable("SchemaTable");
            t.Locale = CultureInfo.InvariantCulture;
            t.Columns.Add("ColumnName", typeof(string));
            t.Columns.Add("ColumnOrdinal", typeof(int));
            t.Columns.Add("ColumnSize", typeof(int));
            t.Columns.Add("NumericPrecision", typeof(short));
            t.Columns.Add("NumericScale", typeof(short));
            t.Columns.Add("DataType", typeof(Type));
            t.Columns.Add("ProviderType", typeof(int));
            t.Columns.Add("DataTypeName", typeof(string));
            t.Columns.Add("IsLong", typeof(bool));
            t.Columns.Add("AllowDBNull", typeof(bool));
            t.Columns.Add("IsReadOnly", typeof(bool));
            t.Columns.Add("IsRowVersion", typeof(bool));
            t.Columns.Add("IsUnique", typeof(bool));
            t.Columns.Add("IsKey", typeof(bool));
            t.Columns.Add("IsAutoIncrement", typeof(bool));
            t.Columns.Add("IsAliased", typeof(bool));
            t.Columns.Add("IsExpression", typeof(bool));
            t.Columns.Add("IsHidden", typeof(bool));
            t.Columns.Add("BaseSchemaName", typeof(string));
            t.Columns.Add("BaseCatalogName", typeof(string));
            t.Columns.Add("BaseTableName", typeof(string));
            t.Columns.Add("BaseColumnName", typeof(string));
            for (int i = 0; i < _types.Length; i++)
            {
                var r = t.NewRow();
                r["ColumnName"] = GetName(i);
                r["ColumnOrdinal"] = i;
                r["ColumnSize"] = -1;
                r["NumericPrecision"] = DBNull.Value;
                r["NumericScale"] = DBNull.Value;
                r["DataType"] = _types[i];
                r["ProviderType"] = (int)DbTypeOf(_types[i]);
                r["DataTypeName"] = GetDataTypeName(i);
                r["IsLong"] = false;
                r["AllowDBNull"] = true;
                r["IsReadOnly"] = false;
                r["IsRowVersion"] = false;
                r["IsUnique"] = false;
                r["IsKey"] = false;
                r["IsAutoIncrement"] = false;
                r["IsAliased"] = false;
                r["IsExpression"] = _decl[i].Length == 0;
                r["IsHidden"] = false;
                r["BaseSchemaName"] = DBNull.Value;
                r["BaseCatalogName"] = DBNull.Value;
                r["BaseTableName"] = DBNull.Value;
                r["BaseColumnName"] = GetName(i);
                t.Rows.Add(r);
            }
            return t;
        }

        static DbType DbTypeOf(Type t)
        {
            if (t == typeof(int)) return DbType.Int32;
            if (t == typeof(long)) return DbType.Int64;
            if (t == typeof(bool)) return DbType.Boolean;
            if (t == typeof(DateTime)) return DbType.DateTime;
            if (t == typeof(decimal)) return DbType.Decimal;
            if (t == typeof(double)) return DbType.Double;
            if (t == typeof(string)) return DbType.String;
            if (t == typeof(byte[])) return DbType.Binary;
            return DbType.Object;
        }
    }
}
