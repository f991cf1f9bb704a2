// Stand-in for the SQL Server / Access (Jet) engine over SQLite: the command. It translates its
// CommandText (T-SQL or Jet SQL, by the connection's dialect) and runs the result on SQLite.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;

namespace SqlStandIn
{
    public sealed class StandInCommand : DbCommand
    {
        StandInConnection _connection;
        StandInTransaction _transaction;
        // holds the parameters; each execution copies them onto the real SQLite command
        readonly SqliteCommand _paramHolder = new SqliteCommand();
        int _timeout = 30;

        public StandInCommand() { }

        public StandInCommand(string commandText) { CommandText = commandText; }

        public StandInCommand(string commandText, StandInConnection connection)
        {
            CommandText = commandText;
            _connection = connection;
        }

        public override string CommandText { get; set; }

        public override int CommandTimeout { get { return _timeout; } set { _timeout = value; } }

        public override CommandType CommandType { get; set; }

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
            set
            {
                if (value != null && !(value is StandInConnection))
                    throw new ArgumentException("A StandInCommand needs a StandInConnection.");
                _connection = (StandInConnection)value;
            }
        }

        protected override DbParameterCollection DbParameterCollection { get { return _paramHolder.Parameters; } }

        protected override DbTransaction DbTransaction
        {
            get { return _transaction; }
            set { _transaction = (StandInTransaction)value; }
        }

        public override void Cancel() { }

        public override void Prepare() { }

        protected override DbParameter CreateDbParameter() { return new SqliteParameter(); }

        // ------------------------------------------------------------------ execution

        List<Step> Translate()
        {
            if (_connection == null) throw new InvalidOperationException("The Connection property has not been set.");
            if (_connection.State != ConnectionState.Open) throw new InvalidOperationException("The connection is not open.");
            if (CommandType == CommandType.StoredProcedure)
                throw new NotSupportedException("The SQLite stand-in cannot run stored procedures.");
            if (CommandType == CommandType.TableDirect)
                return new SqlTranslator(_connection.IsJet).Translate("SELECT * FROM [" + CommandText + "]");
            string sql = CommandText ?? "";
            var steps = new SqlTranslator(_connection.IsJet).Translate(sql);
            Trace(sql, steps);
            return steps;
        }

        static readonly string TraceFile = Environment.GetEnvironmentVariable("SQLSTANDIN_TRACE");
        static readonly object TraceLock = new object();

        static void Trace(string sql, List<Step> steps)
        {
            if (string.IsNullOrEmpty(TraceFile)) return;
            try
            {
                var lines = new List<string> { "-- " + DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + " IN:  " + sql.Trim() };
                Describe(steps, "", lines);
                lock (TraceLock) File.AppendAllText(TraceFile, string.Join(Environment.NewLine, lines) + Environment.NewLine);
            }
            catch { }
        }

        static void Describe(List<Step> steps, string indent, List<string> lines)
        {
            foreach (var s in steps)
            {
                if (s.Kind == StepKind.NoOp) lines.Add("   " + indent + "OUT: (no-op)");
                else if (s.Kind == StepKind.Sql) lines.Add("   " + indent + "OUT: " + s.Sql);
                else
                {
                    lines.Add("   " + indent + "IF " + (s.Negate ? "NOT " : "") + s.Cond + " " + (s.ExistsSql ?? ((s.TableName != null ? s.TableName + "." : "") + s.ObjName)));
                    Describe(s.Then, indent + "  ", lines);
                    if (s.Else.Count > 0)
                    {
                        lines.Add("   " + indent + "ELSE");
                        Describe(s.Else, indent + "  ", lines);
                    }
                }
            }
        }

        SqliteCommand Inner(string sql)
        {
            var c = _connection.Inner.CreateCommand();
            c.CommandText = sql;
            c.CommandTimeout = _timeout;
            var tx = _transaction ?? _connection.Transaction;
            if (tx != null && tx.Inner != null) c.Transaction = tx.Inner;
            foreach (SqliteParameter p in _paramHolder.Parameters)
            {
                object v = p.Value;
                if (v is DateTime) v = ((DateTime)v).ToString(SqlTokens.DateFormat, CultureInfo.InvariantCulture);
                else if (v is bool) v = (bool)v ? 1 : 0;
                else if (v == null) v = DBNull.Value;
                var q = new SqliteParameter(p.ParameterName, v);
                c.Parameters.Add(q);
            }
            return c;
        }

        Exception Fail(Exception e, string sql)
        {
            if (e is StandInException) return e;
            return new StandInException(e.Message + " [SQLite stand-in ran: " + sql + "] [sent: " + (CommandText ?? "").Trim() + "]", e);
        }

        int Run(Step step)
        {
            switch (step.Kind)
            {
                case StepKind.NoOp:
                    return -1;
                case StepKind.If:
                    int total = -1;
                    foreach (var s in Condition(step) ? step.Then : step.Else) total = Add(total, Run(s));
                    return total;
                default:
                    try
                    {
                        using (var c = Inner(step.Sql))
                        {
                            int n = c.ExecuteNonQuery();
                            return step.IsQuery || step.IsDdl ? -1 : n;
                        }
                    }
                    catch (Exception e) { throw Fail(e, step.Sql); }
                    finally
                    {
                        if (step.IsDdl) StandInConnection.SchemaChanged();
                    }
            }
        }

        static int Add(int total, int n)
        {
            if (n < 0) return total;
            return total < 0 ? n : total + n;
        }

        bool Condition(Step step)
        {
            bool result;
            string sql;
            switch (step.Cond)
            {
                case CondKind.Exists:
                    sql = step.ExistsSql;
                    break;
                case CondKind.Index:
                    sql = "SELECT count(*) FROM sqlite_master WHERE type = 'index' AND name = @n COLLATE NOCASE";
                    break;
                case CondKind.Table:
                    sql = "SELECT count(*) FROM sqlite_master WHERE type IN ('table', 'view') AND name = @n COLLATE NOCASE";
                    break;
                case CondKind.Column:
                    result = step.TableName != null && step.ObjName != null && _connection.ColumnsOf(step.TableName).ContainsKey(step.ObjName);
                    return step.Negate ? !result : result;
                default:
                    sql = "SELECT count(*) FROM sqlite_master WHERE name = @n COLLATE NOCASE";
                    break;
            }
            try
            {
                using (var c = _connection.Inner.CreateCommand())
                {
                    c.CommandText = sql;
                    if (step.Cond != CondKind.Exists) c.Parameters.Add(new SqliteParameter("@n", step.ObjName ?? ""));
                    var tx = _transaction ?? _connection.Transaction;
                    if (tx != null && tx.Inner != null) c.Transaction = tx.Inner;
                    object v = c.ExecuteScalar();
                    result = v != null && !(v is DBNull) && System.Convert.ToInt64(v, CultureInfo.InvariantCulture) != 0;
                }
            }
            catch (Exception e) { throw Fail(e, sql); }
            return step.Negate ? !result : result;
        }

        public override int ExecuteNonQuery()
        {
            int total = -1;
            foreach (var step in Translate()) total = Add(total, Run(step));
            return total;
        }

        public override object ExecuteScalar()
        {
            using (var r = ExecuteDbDataReader(CommandBehavior.Default))
            {
                if (r.FieldCount > 0 && r.Read()) return r.GetValue(0);
                return null;
            }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var steps = Translate();
            // run what comes before the first query; the query and what follows it feed the reader
            int total = -1;
            int q = 0;
            for (; q < steps.Count; q++)
            {
                var s = steps[q];
                if (s.Kind == StepKind.If)
                {
                    // an IF whose chosen branch holds a query stands in place for that branch
                    var branch = Condition(s) ? s.Then : s.Else;
                    steps.RemoveAt(q);
                    steps.InsertRange(q, branch);
                    q--;
                    continue;
                }
                if (s.Kind == StepKind.Sql && s.IsQuery) break;
                total = Add(total, Run(s));
            }
            bool closeConnection = (behavior & CommandBehavior.CloseConnection) != 0;
            if (q >= steps.Count)
                return new StandInDataReader(null, _connection, closeConnection, null, total);

            var rest = steps.Skip(q).Where(s => s.Kind == StepKind.Sql).ToList();
            string sql = string.Join(";\n", rest.Select(s => s.Sql));
            var hints = new List<ColumnHints>();
            foreach (var s in rest.Where(s => s.IsQuery))
            {
                ColumnHints h = null;
                try { h = TypeMap.Hints(s.Tree, _connection.ColumnsOf); }
                catch { }
                hints.Add(h);
            }
            SqliteCommand c = null;
            try
            {
                c = Inner(sql);
                var inner = c.ExecuteReader(behavior & ~CommandBehavior.CloseConnection);
                return new StandInDataReader(inner, _connection, closeConnection, hints, total, c);
            }
            catch (Exception e)
            {
                if (c != null) c.Dispose();
                throw Fail(e, sql);
            }
            finally
            {
                if (rest.Any(s => s.IsDdl)) StandInConnection.SchemaChanged();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _paramHolder.Dispose();
            base.Dispose(disposing);
        }
    }
}
