// Stand-in for the SQL Server / Access (Jet) engine over SQLite: the command. It translates its
// CommandText (T-SQL or Jet SQL, by the connection's dialect) and runs the result on SQLite.
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Mono.Data.Sqlite;

namespace SqlStandIn
{
    public sealed class StandInCommand : DbCommand
    {
        StandInConnection _connection;
        // the parameters (@p0, ...) that the forum's new SQL binds; each SQLite command gets a copy
        readonly SqliteCommand _paramHolder = new SqliteCommand();

        public override string CommandText { get; set; }

        /// <summary>
        /// A plain stored value that starts at 0, and no statement reads it; SqlCommand starts at
        /// 30 seconds and ends with an error any command that runs longer.
        /// </summary>
        public override int CommandTimeout { get; set; }

        public override CommandType CommandType { get; set; }

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
            set { _connection = (StandInConnection)value; }
        }

        protected override DbParameterCollection DbParameterCollection { get { return _paramHolder.Parameters; } }

        protected override DbTransaction DbTransaction { get; set; }

        /// <summary>
        /// Does nothing here, where SqlCommand.Cancel tries to stop a command that is running.
        /// </summary>
        public override void Cancel() { }

        /// <summary>
        /// Prepares nothing; SqlCommand.Prepare makes a prepared version of the command on the
        /// server.
        /// </summary>
        public override void Prepare() { }

        protected override DbParameter CreateDbParameter()
        {
            return new SqliteParameter();
        }

        // ------------------------------------------------------------------ execution

        Step Translate()
        {
            if (_connection == null || _connection.State != ConnectionState.Open)
                throw new InvalidOperationException("The connection is not open.");
            var step = new SqlTranslator(_connection.IsJet).Translate(CommandText);
            return step;
        }

        SqliteCommand Inner(string sql)
        {
            var c = _connection.Inner.CreateCommand();
            c.CommandText = sql;
            foreach (SqliteParameter p in _paramHolder.Parameters)
                c.Parameters.Add(new SqliteParameter(p.ParameterName, p.Value));
            return c;
        }

        Exception Fail(Exception e, string sql)
        {
            if (e is StandInException) return e;
            return new StandInException(e.Message + " [SQLite stand-in ran: " + sql + "] [sent: " + (CommandText ?? "").Trim() + "]", e);
        }

        int Run(Step step)
        {
            if (step.Kind == StepKind.NoOp) return -1;
            if (step.Kind == StepKind.If) return Exists(step.ObjName) != step.Negate ? Run(step.Then) : -1;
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

        /// <summary>What the forum asks sysobjects / sysindexes: is there a table or index of that name?</summary>
        bool Exists(string name)
        {
            using (var c = Inner("SELECT count(*) FROM sqlite_master WHERE name = @n COLLATE NOCASE"))
            {
                c.Parameters.Add(new SqliteParameter("@n", name));
                return System.Convert.ToInt64(c.ExecuteScalar(), CultureInfo.InvariantCulture) != 0;
            }
        }

        public override int ExecuteNonQuery()
        {
            return Run(Translate());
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
            var step = Translate();
            bool closeConnection = (behavior & CommandBehavior.CloseConnection) != 0;
            if (!step.IsQuery)
                return new StandInDataReader(null, _connection, closeConnection, null, Run(step));

            ColumnHints hints = null;
            try { hints = TypeMap.Hints(step.Tree, _connection.ColumnsOf); }
            catch { }
            SqliteCommand c = null;
            try
            {
                c = Inner(step.Sql);
                var inner = c.ExecuteReader(behavior & ~CommandBehavior.CloseConnection);
                return new StandInDataReader(inner, _connection, closeConnection, hints, -1, c);
            }
            catch (Exception e)
            {
                if (c != null) c.Dispose();
                throw Fail(e, step.Sql);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _paramHolder.Dispose();
            base.Dispose(disposing);
        }
    }
}
