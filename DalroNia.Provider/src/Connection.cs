/*
 * Opens one database connection per Connection object and runs SQL through it, using the provider
 * class named in appSettings dbprovider and the dblink value. Every Execute method goes through
 * CreateCommand. It opens or reopens the connection on demand, swaps the table prefix placeholder
 * for Settings.Basis.TablePrefix and counts the command in Queries. DbFactory picks the ADO.NET
 * provider factory, either from appSettings dbfactory or from the subclass's default name, and
 * each subclass turns dblink into a connection string. Callers may Close at any time; the next
 * command reopens the same connection object.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;

namespace DalroNia.Provider
{
	/// <summary>
	/// 数据库连接，按 appSettings 的 dbprovider 与 dblink 建立，首次执行时打开
	/// </summary>
	public class Connection
	{
		/// <summary>
		/// 表名前缀占位符
		/// </summary>
		private const string TablePrefixHolder = "<@'@>";

		/// <summary>
		/// Instance of the class named by dbprovider; its Factory also supplies the data adapters
		/// used by ExecuteQuery.
		/// </summary>
		private DbFactory _provider;
		private string _link;
		/// <summary>
		/// Created on the first Open and kept afterwards; Close only closes it, so the same object
		/// is opened again later.
		/// </summary>
		private DbConnection _connection;
		/// <summary>
		/// Raised in CreateCommand before the statement runs, so a statement that throws while
		/// executing is still counted.
		/// </summary>
		private int _queries;

		public Connection()
		{
			string type = ConfigurationManager.AppSettings["dbprovider"];
			// Type.GetType with throwOnError true throws when the name can't be resolved, and the
			// cast throws when the class is not a DbFactory. The class needs a public
			// parameterless constructor, as SqlDbFactory and OleDbFactory have.
			_provider = (DbFactory)Activator.CreateInstance(System.Type.GetType(type, true));
			// Set after construction, so Type is still null while the DbFactory constructor runs.
			_provider.Type = type;
			_link = ConfigurationManager.AppSettings["dblink"];
		}

		/// <summary>
		/// 数据库工厂
		/// </summary>
		public DbFactory Provider
		{
			get
			{
				return _provider;
			}
		}

		/// <summary>
		/// 是否处于打开状态
		/// </summary>
		public bool Connected
		{
			get
			{
				// False before the first command and after Close; any state other than Closed
				// counts as connected.
				return _connection != null && _connection.State != ConnectionState.Closed;
			}
		}

		/// <summary>
		/// 已执行的语句数
		/// </summary>
		public int Queries
		{
			get
			{
				return _queries;
			}
		}

		/// <summary>
		/// 打开连接
		/// </summary>
		public void Open()
		{
			if (_connection == null)
				_connection = _provider.CreateConnection(_link);
			// Checked apart from the null test so that a connection shut by Close is opened again.
			if (_connection.State == ConnectionState.Closed)
				_connection.Open();
		}

		/// <summary>
		/// 关闭连接，之后的执行会重新打开
		/// </summary>
		public void Close()
		{
			if (_connection != null)
				_connection.Close();
		}

		private DbCommand CreateCommand(string sql)
		{
			Open();
			DbCommand command = _connection.CreateCommand();
			// Every occurrence is replaced: with TablePrefix "dn_" the text "SELECT * FROM
			// <@'@>users" becomes "SELECT * FROM dn_users".
			command.CommandText = sql.Replace(TablePrefixHolder, Settings.Basis.TablePrefix);
			_queries++;
			return command;
		}

		/// <summary>
		/// 执行查询，返回结果表
		/// </summary>
		public DataTable ExecuteQuery(string sql)
		{
			DataTable table = new DataTable();
			using (DbCommand command = CreateCommand(sql))
			{
				// The adapter comes from the same provider factory as the connection, so it
				// matches the command's provider type.
				using (DbDataAdapter adapter = _provider.Factory.CreateDataAdapter())
				{
					adapter.SelectCommand = command;
					adapter.Fill(table);
				}
			}
			return table;
		}

		/// <summary>
		/// 执行语句，返回影响的行数
		/// </summary>
		public int ExecuteNonQuery(string sql)
		{
			using (DbCommand command = CreateCommand(sql))
			{
				return command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// 执行带参数的语句（参数依次为 @p0, @p1, ...），返回影响的行数
		/// </summary>
		public int ExecuteNonQuery(string sql, params object[] values)
		{
			using (DbCommand command = CreateCommand(sql))
			{
				// Names follow the array index: values ("x", 5) become @p0 = "x" and @p1 = 5, so
				// the SQL must refer to @p0, @p1 and so on.
				for (int i = 0; i < values.Length; i++)
				{
					DbParameter parameter = command.CreateParameter();
					parameter.ParameterName = "@p" + i;
					parameter.Value = values[i];
					command.Parameters.Add(parameter);
				}
				return command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// 执行查询，返回第一行第一列
		/// </summary>
		public object ExecuteScalar(string sql)
		{
			using (DbCommand command = CreateCommand(sql))
			{
				return command.ExecuteScalar();
			}
		}

		/// <summary>
		/// 执行查询，返回读取器（调用者负责关闭）
		/// </summary>
		public IDataReader ExecuteReader(string sql)
		{
			// The command is not disposed here; the returned reader is the only handle left on it.
			return CreateCommand(sql).ExecuteReader();
		}
	}

	/// <summary>
	/// 数据库工厂基类：从 DbProviderFactories 取得 ADO.NET 类
	/// </summary>
	public abstract class DbFactory
	{
		private string _type;
		private DbProviderFactory _factory;

		/// <param name="invariantName">appSettings 中未设 dbfactory 时使用的提供程序名</param>
		protected DbFactory(string invariantName)
		{
			string name = ConfigurationManager.AppSettings["dbfactory"];
			// An empty dbfactory setting is treated the same as a missing one.
			if (name == null || name == "")
				name = invariantName;
			// GetFactory throws when the chosen name is not a registered provider, so a bad
			// setting fails as soon as the Connection is built.
			_factory = DbProviderFactories.GetFactory(name);
		}

		/// <summary>
		/// 配置中的 dbprovider 值
		/// </summary>
		public string Type
		{
			get
			{
				return _type;
			}
			set
			{
				_type = value;
			}
		}

		/// <summary>
		/// ADO.NET 提供程序工厂
		/// </summary>
		public DbProviderFactory Factory
		{
			get
			{
				return _factory;
			}
		}

		/// <summary>
		/// 由 dblink 得到连接字符串
		/// </summary>
		protected abstract string GetConnectionString(string link);

		/// <summary>
		/// 创建（未打开的）连接
		/// </summary>
		public DbConnection CreateConnection(string link)
		{
			DbConnection connection = _factory.CreateConnection();
			// The connection string comes from the subclass; the connection stays closed until
			// Connection.Open.
			connection.ConnectionString = GetConnectionString(link);
			return connection;
		}
	}

	/// <summary>
	/// SQL Server：dblink 即连接字符串
	/// </summary>
	public class SqlDbFactory : DbFactory
	{
		public SqlDbFactory() : base("System.Data.SqlClient")
		{
		}

		protected override string GetConnectionString(string link)
		{
			return link;
		}
	}

	/// <summary>
	/// Access：dblink 为站点内数据库文件的路径
	/// </summary>
	public class OleDbFactory : DbFactory
	{
		public OleDbFactory() : base("System.Data.OleDb")
		{
		}

		protected override string GetConnectionString(string link)
		{
			// Fetch.MapPath resolves "~/x", "/x" and "x" alike against the site root, so dblink
			// may be written in any of these forms.
			return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Fetch.MapPath(link);
		}
	}
}
