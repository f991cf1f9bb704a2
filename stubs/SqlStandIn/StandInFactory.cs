// Stand-in for the SQL Server / Access (Jet) engine over SQLite: the ADO.NET provider factory.
// Register it in web.config:
//   <system.data><DbProviderFactories>
//     <remove invariant="SqlStandIn" />
//     <add name="SqlStandIn" invariant="SqlStandIn" description="SQL Server / Jet stand-in over SQLite"
//          type="SqlStandIn.StandInFactory, SqlStandIn" />
//   </DbProviderFactories></system.data>
// and get it with DbProviderFactories.GetFactory("SqlStandIn").
using System.Data.Common;

namespace SqlStandIn
{
    public sealed class StandInFactory : DbProviderFactory
    {
        /// <summary>DbProviderFactories looks this field up by name.</summary>
        public static readonly StandInFactory Instance = new StandInFactory();

        private StandInFactory() { }

        public override DbConnection CreateConnection() { return new StandInConnection(); }

        public override DbDataAdapter CreateDataAdapter() { return new StandInDataAdapter(); }
    }

    /// <summary>The adapter the forum fills its DataTables with, over <see cref="StandInCommand"/>.</summary>
    public sealed class StandInDataAdapter : DbDataAdapter
    {
    }

    /// <summary>Errors raised by the stand-in (translation or SQLite), with the SQL that failed.</summary>
    public sealed class StandInException : DbException
    {
        public StandInException(string message) : base(message) { }

        public StandInException(string message, System.Exception inner) : base(message, inner) { }
    }
}
