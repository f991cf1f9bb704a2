/*
 * Runs a forum's first-time setup as an ASP.NET page that a client calls once per step, choosing
 * the step with the request value "action". The steps check that each settings file can be saved,
 * test a database connection, store site settings and rewrite the database keys in web.config,
 * create the tables from one of two embedded scripts, and seed groups, boards, users and levels.
 * The last step marks the site installed and deletes the installer. Success gives an empty
 * response; failure writes a message and ends the response through ErrorMessage.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Xml;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.IO;
using DalroNia.Provider;
using DalroNia.Kernel.Handlers;
using Settings = DalroNia.Provider.Settings;

#region 安装模块
namespace DalroNia.Installer
{
	/// <summary>
	/// Installer page. Every step is a private method reached only through Page_Load's dispatch. No
	/// step keeps state between requests except what it saves to the settings files, web.config or
	/// the database.
	/// </summary>
	public class Install : Page
	{
		/// <summary>
		/// Holds the "action" request value for the current request; it is written and read only in
		/// Page_Load.
		/// </summary>
		private string action;

		/// <summary>
		/// page load 处理
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Checked before any dispatch. Once Delete has saved Installed as true, every action,
			// delete included, gets the refusal message below and nothing else runs.
			if (Settings.Basis.Installed)
			{
				// ErrorMessage ends the response, so the return below is reached only if
				// Response.End returns normally.
				ErrorMessage("失败：论坛已经安装完成，安装模块不可再次运行！");
				return;
			}

			// A missing or unrecognised action matches no case below, so the request ends with an
			// empty response and nothing changes.
			action = Fetch.Get("action");
			// Each step is a separate request and the switch does not enforce their order. The
			// caller must send them in a workable sequence: tables before the insert steps,
			// initgroup before inituser, and delete last.
			switch (action)
			{
				case "detect":
					Detect();
					break;
				case "connect":
					Connect();
					break;
				case "init":
					Initial();
					break;
				// The table script is chosen from the connection's provider type, not from any
				// request value.
				case "createtables":
					CreateTables();
					break;
				// Run once on empty tables: the group ids that inituser writes assume these rows
				// were numbered from 1.
				case "initgroup":
					InitGroup();
					break;
				case "initstructure":
					InitStructure();
					break;
				case "inituser":
					InitUser();
					break;
				case "initlevel":
					InitLevel();
					break;
				// Only runs a read through UserHandler, so it shows whether the configured data
				// layer can query the group table.
				case "dal":
					DAL();
					break;
				// After this step succeeds, the Installed check above rejects every later request
				// to this page.
				case "delete":
					Delete();
					break;
			}
		}

		/// <summary>
		/// 文件写入权限检查
		/// </summary>
		private void Detect()
		{
			// Names the settings object to save. The same value is put into the error message, so
			// it is expected to be one of the nine names handled below.
			string file = Fetch.Get("file");
			bool error = false;

			// An unmatched file value saves nothing and leaves error false, so the response is
			// empty, just as on success.
			switch (file)
			{
				// Every case has the same shape: one Save call on a different settings object,
				// wrapped in its own try/catch.
				case "rewriter":
					try
					{
						// The save is the write test itself. Any exception from Save, not only a
						// permission error, sets the flag, and the exception detail is discarded.
						Settings.Rewriter.Save();
					}
					catch
					{
						error = true;
					}
					break;
				case "attach":
					try
					{
						Settings.Attach.Save();
					}
					catch
					{
						error = true;
					}
					break;
				case "basis":
					try
					{
						Settings.Basis.Save();
					}
					catch
					{
						error = true;
					}
					break;
				case "service":
					try
					{
						Settings.Service.Save();
					}
					catch
					{
						error = true;
					}
					break;
				case "statistic":
					try
					{
						Settings.Statistic.Save();
					}
					catch
					{
						error = true;
					}
					break;
				case "style":
					try
					{
						Settings.Style.Save();
					}
					catch
					{
						error = true;
					}
					break;
				case "tax":
					try
					{
						Settings.Tax.Save();
					}
					catch
					{
						error = true;
					}
					break;
				case "time":
					try
					{
						Settings.Time.Save();
					}
					catch
					{
						error = true;
					}
					break;
				case "verifier":
					try
					{
						Settings.Verifier.Save();
					}
					catch
					{
						error = true;
					}
					break;
			}

			// Only one file is tested per request, so checking all nine takes nine detect
			// requests.
			if (error)
			{
				// The message is built from the requested name. For file "tax" it points at
				// Settings/tax.config.
				ErrorMessage("失败：文件 Settings/" + file + ".config 拒绝访问，目录 Settings/ 没有可写权限！");
			}
		}

		/// <summary>
		/// 数据库连接处理
		/// </summary>
		private void Connect()
		{
			// Declared outside the try so that the catch can close it when Open, not the
			// constructor, was the call that failed.
			Connection conn = null;
			try
			{
				// If the constructor throws, conn stays null, and the null check in the catch
				// skips Close.
				conn = new Connection();
				// Opening and closing at once is the whole test. No query is sent, so success only
				// proves that a connection can be opened.
				conn.Open();
				conn.Close();
			}
			catch (Exception e)
			{
				// Closed before ErrorMessage because ending the response stops the method there,
				// and nothing after the catch would run.
				if (conn != null)
					conn.Close();
				// The raw exception message becomes the response body the client sees.
				ErrorMessage(e.Message);
			}
		}

		/// <summary>
		/// 基本信息配置
		/// </summary>
		private void Initial()
		{
			// Each field is copied as received, with no trimming or validation.
			Settings.Basis.CompanyName = Fetch.Get("CompanyName");
			Settings.Basis.ForumName = Fetch.Get("ForumName");
			Settings.Basis.CopyRight = Fetch.Get("CopyRight");
			Settings.Basis.ICP = Fetch.Get("ICP");
			Settings.Basis.Prefix = Fetch.Get("Prefix");
			// Token is stored in Basis like the other fields; this class does not read it again.
			Settings.Basis.Token = Fetch.Get("Token");
			

			// The request key here is the lower-case "tableprefix", unlike the capitalised keys
			// above.
			Settings.Basis.TablePrefix = Fetch.Get("tableprefix");

			// Basis is saved before web.config is touched. If SetWebConfig fails, the site
			// settings are already stored, and running init again saves them again.
			Settings.Basis.Save();
			// SetWebConfig returns false only when writing web.config fails. An exception while
			// loading the file is not caught there and leaves this method as an exception.
			if (!SetWebConfig())
				ErrorMessage("失败：文件 web.config 拒绝访问，没有可写权限！");
		}

		/// <summary>
        /// 设置数据库配置
		/// </summary>
		private bool SetWebConfig()
		{
			// Both branches set all three values, so they are assigned before the XML loop uses
			// them.
			string link, dbprovider, dal;
			// Only the exact, case-sensitive value "access" selects the Access settings. Any other
			// value, or none, takes the SQL Server branch.
			if (Fetch.Get("dbtype") == "access")
			{
				// For Access, the provider type, data-layer name and link are fixed strings, and
				// the server, database and login fields are ignored.
				dbprovider = "DalroNia.Provider.OleDbFactory, DalroNia.Provider";
				dal = "DalroNia.Access";
				link = "//data/db.ascx";
			}
			else
			{
				// Example: server "db1", dbname "forum", uid "u" and pwd "p" give "Data
				// Source=db1; Database=forum; UID=u; Password=p;". Values are inserted as
				// received.
				link = string.Format("Data Source={0}; Database={1}; UID={2}; Password={3};", Fetch.Get("server"), Fetch.Get("dbname"), Fetch.Get("uid"), Fetch.Get("pwd"));
				// This provider string does not contain "oledbfactory", which is how CreateTables
				// later tells the two back ends apart.
				dbprovider = "DalroNia.Provider.SqlDbFactory, DalroNia.Provider";
				dal = "DalroNia.SqlServer";
			}

			// Load throws if the mapped file is missing or is not well-formed XML.
			string path = Fetch.MapPath("//web.config");

			// The whole web.config is edited in memory and written back in one Save, so either all
			// three keys change or none do.
			XmlDocument xml = new XmlDocument();
			xml.Load(path);
			// GetElementsByTagName searches the whole document, so "add" elements in every section
			// are checked, not only those under appSettings.
			XmlNodeList xnl = xml.GetElementsByTagName("add");
			foreach (XmlElement xe in xnl)
			{
				// GetAttribute returns an empty string when there is no key attribute, so such
				// elements match no branch and are left alone.
				string s = xe.GetAttribute("key");
				// Keys are lower-cased before comparing, so "DbLink", "dblink" and "DBLINK" all
				// match. Only existing elements are updated: a key with no entry is not added.
				// Duplicate entries all receive the same value.
				if (s.ToLower() == "dblink")
				{
					xe.SetAttribute("value", link);
				}
				else if (s.ToLower() == "dbprovider")
				{
					xe.SetAttribute("value", dbprovider);
				}
				else if (s.ToLower() == "dal")
				{
					xe.SetAttribute("value", dal);
				}
			}

			// Only the save is guarded, because it is where a read-only web.config shows up.
			try
			{
				// On success, the keys in web.config now hold the link, provider and data-layer
				// values chosen above.
				xml.Save(path);
				return true;
			}
			catch
			{
				// The edits made in memory are lost, and Initial reports web.config as not
				// writable.
				return false;
			}
		}

		/// <summary>
		/// 数据字典
		/// </summary>
		private void DAL()
		{
			// Same open-call-close pattern as Connect, but it runs a real query through the data
			// layer instead of only opening a connection.
			Connection conn = null;
			try
			{
				conn = new Connection();
				// The returned list is discarded; the call matters only for whether it throws, and
				// its exception message becomes the response.
				UserHandler.GetGroupList(conn);
				conn.Close();
			}
			catch (Exception e)
			{
				// Closed before ErrorMessage for the same reason as in Connect: the response ends
				// inside ErrorMessage.
				if (conn != null)
					conn.Close();
				ErrorMessage(e.Message);
			}
		}

		/// <summary>
		/// 数据表生成
		/// </summary>
		private void CreateTables()
		{
			// Created outside the try blocks. Only failures of individual statements are turned
			// into a response message below.
			Connection conn = new Connection();
			string[] sql = null;
			// Provider.Type is lower-cased and searched for "oledbfactory". In the Access provider
			// string written by SetWebConfig, that name follows an 18-character namespace prefix,
			// so IndexOf returns 18 and the Access script is used. The SQL Server string lacks it,
			// IndexOf gives -1, and the SQL Server script runs.
			if (conn.Provider.Type.ToLower().IndexOf("oledbfactory") > 0)
			{
				// Splitting on '|' gives one CREATE TABLE per fragment, 26 in all. The Access
				// script has no existence checks, so on a database that already holds one of these
				// tables, that statement fails and the response ends there.
				sql = access_createtables.Split('|');
			}
			else
			{
				// The SQL Server script is also split on '|'. The SET ANSI_NULLS and SET
				// QUOTED_IDENTIFIER lines are separate fragments, and each table sits in an IF NOT
				// EXISTS block, so running the step again skips tables that already exist.
				sql = createtables.Split('|');
			}

			// Fragments run in script order, one ExecuteNonQuery each. No transaction is opened
			// here, so statements that succeeded before a failure stay applied.
			foreach (string sh in sql)
			{
				try
				{
					// Trim strips the blank lines around each fragment. This class passes the
					// <@'@> token in the table names on unchanged.
					conn.ExecuteNonQuery(sh.Trim());
				}
				catch (Exception e)
				{
					// Closed first because ErrorMessage ends the response: the loop does not go
					// on, and the Close after it is never reached.
					conn.Close();
					ErrorMessage(e.Message);
				}
			}
			// Reached only when every fragment succeeded.
			conn.Close();
		}

		/// <summary>
		/// 插入用户组数据
		/// </summary>
		private void InitGroup()
		{
			Connection conn = new Connection();

			// Split on '$' rather than '|' because the permission XML inside these inserts
			// contains '|' in its AttachType lists, such as ".jpg|.gif|.jpeg". Splitting on '|'
			// would cut each insert apart.
			string[] sql = initgroups.Split('$');
			foreach (string sh in sql)
			{
				try
				{
					// Nine inserts run in order. On a newly created table the identity column
					// numbers them 1 to 9, so inituser's group ids 5 and 1 and the Member table's
					// default group 2 refer to the fifth (administrator), first (guest) and second
					// (ordinary member) rows.
					conn.ExecuteNonQuery(sh.Trim());
				}
				catch (Exception e)
				{
					conn.Close();
					// A failing insert ends the response; earlier inserts stay, so running the
					// step again adds those groups a second time with new ids.
					ErrorMessage(e.Message);
				}
			}
			// Reached only after all nine inserts succeeded.
			conn.Close();
		}

		/// <summary>
		/// 初始化默认结构
		/// </summary>
		private void InitStructure()
		{
			Connection conn = new Connection();

			// One category, three boards with categoryid 1, and one link row. The boards assume
			// the category insert got id 1, which holds for a newly created category table.
			string[] sql = initstructure.Split('|');
			foreach (string sh in sql)
			{
				try
				{
					// Columns not named in these inserts take the defaults from the table scripts,
					// for example a board's ParentId of 0 and SortId of 0.
					conn.ExecuteNonQuery(sh.Trim());
				}
				catch (Exception e)
				{
					conn.Close();
					ErrorMessage(e.Message);
				}
			}
			conn.Close();
		}

		/// <summary>
		/// 初始化默认用户
		/// </summary>
		private void InitUser()
		{
			Connection conn = new Connection();

			// The administrator name comes from the request value "Admin".
			string username = Fetch.Get("Admin");
			// Single quotes are doubled so the name stays inside its quoted SQL literal; for
			// example, a'b becomes a''b.
			if (username != null)
				username = username.Replace("'", "''");
			// The password is passed through Text.MD5, and only the result is placed into the
			// statements.
			string password = DalroNia.Provider.Text.MD5(Fetch.Get("Password"));

			// Three statements: the administrator member in group 5, an anonymous member (匿名) in
			// group 1 with an empty password, and an administrator row pointing at uid 1.
			string[] sql = inituser.Split('|');
			foreach (string sh in sql)
			{
				try
				{
					// Both tokens are replaced in every fragment; the anonymous insert has
					// neither, so it runs unchanged. The administrator row's fixed uid 1 matches
					// the first member insert only when the member table was empty, because its
					// identity starts at 1.
					conn.ExecuteNonQuery(sh.Trim().Replace("$ADMIN$", username).Replace("$PASSWORD$", password));
				}
				catch (Exception e)
				{
					conn.Close();
					// A failure ends the response after any earlier inserts in this list have
					// already been applied.
					ErrorMessage(e.Message);
				}
			}
			conn.Close();
		}

		/// <summary>
		/// 初始化论坛等级
		/// </summary>
		private void InitLevel()
		{
			Connection conn = new Connection();

			// 26 levels, 0 to 25, each with star equal to its level number. Post thresholds rise
			// by 25, 25, then 50, 100, 150 and so on up to 1000 at level 22 (10550), then by 1050,
			// 1400 and 2000 to reach 15000 at level 25.
			string[] sql = initlevel.Split('|');
			foreach (string sh in sql)
			{
				try
				{
					// Each level row is independent, so the insert order only decides the ids the
					// levels receive.
					conn.ExecuteNonQuery(sh.Trim());
				}
				catch (Exception e)
				{
					conn.Close();
					ErrorMessage(e.Message);
				}
			}
			conn.Close();
		}

		/// <summary>
		/// 删除安装模块
		/// </summary>
		private void Delete()
		{
			//设置完成状态（先于删除安装 DLL：删除会使站点重启）
			Settings.Basis.Installed = true;
			// Save writes the flag at once. From here on, Page_Load rejects every action, so if
			// the deletions below fail they cannot be retried through this page.
			Settings.Basis.Save();

			//删除安装目录
			try
			{
				// Failures are ignored, so a locked or missing directory does not stop the DLL
				// deletion below.
				Dir.DeleteFolder(Fetch.MapPath("//installer"));
			}
			catch { }

			//删除安装DLL
			try
			{
				// The path is resolved against the virtual root "/" with cross-application mapping
				// turned off. Any error is swallowed, and the response stays empty either way.
				File.Delete(Request.MapPath("bin/DalroNia.Installer.dll", "/", false));
			}
			catch { }
		}

		/// <summary>
		/// 错误信息输出
		/// </summary>
		private void ErrorMessage(string s)
		{
			// Callers depend on this call not returning normally: Response.End stops the rest of
			// the page, which is why they close their connections before calling it.
			Response.Write(s);
			// In ASP.NET on the .NET Framework, Response.End ends the request by raising
			// ThreadAbortException. The exception passes up through the caller's catch block and
			// loop, so no later statement runs.
			Response.End();
		}

		#region Web 窗体设计器生成的代码
		/// <summary>
		/// InitializeComponent attaches Page_Load to the Load event before the base OnInit runs.
		/// Without this, this class gives Page_Load no subscription.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			// CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
			InitializeComponent();
			// Called after the handler is attached, so the base page's initialisation runs with
			// Page_Load already attached to Load.
			base.OnInit(e);
		}

		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion


		#region 安装时用到的 SQL 语句

		#region Access

		/// <summary>
		/// Access script: 26 CREATE TABLE statements separated by '|'. It uses AutoIncrement keys,
		/// memo columns for long text and now() defaults, with no existence checks and no named
		/// constraints. CreateTables runs it when the provider type names the OLE DB factory.
		/// </summary>
		private string access_createtables = @"

CREATE TABLE [<@'@>Conferred](
	[Id] AutoIncrement,
	[UID] int NOT NULL,
	[Username] string(40) NOT NULL,
	[MedalId] int NOT NULL,
	[Expirty] datetime NULL,
	Primary   Key   (Id)
)
 
|

CREATE TABLE [<@'@>Banned](
	[Id] AutoIncrement,
	[StartIp] int NOT NULL,
	[EndIp] int NOT NULL,
	[Remark] MEMO NULL,
	Primary   Key   (Id)
)

|

CREATE TABLE [<@'@>Adoration](
	[Id] AutoIncrement,
	[IdolId] int NOT NULL,
	[IdolaterId] int NOT NULL,
	[FansDescription] string(255) NULL,
	[IdolsDescription] string(255) NULL,
	[isspans1] bit NOT NULL DEFAULT 0,
	[isspans2] bit NOT NULL DEFAULT 0,
	[AddTime] datetime  NOT NULL DEFAULT now(),
	Primary   Key   (Id)
) 

|

CREATE TABLE [<@'@>Link](
	[Id] AutoIncrement,
	[Text] string(20) NULL,
	[Url] string(100) NULL,
	[Logo] string(100) NULL,
	[SortId] int  NULL DEFAULT 0,
	Primary   Key   (Id)
)

|

CREATE TABLE [<@'@>Advertise](
	[Id] AutoIncrement,
	[Type] int NOT NULL,
	[Name] string(20) NOT NULL,
	[Content] memo NOT NULL,
	[Expirty] datetime NULL,
	[AddTime] datetime NOT NULL DEFAULT now(),
    Primary   Key   (Id)
)

|
 
CREATE TABLE [<@'@>Group](
	[Id] AutoIncrement,
	[Type] int NOT NULL,
	[GroupName] string(20) NOT NULL,
	[LowestCredit] int NULL DEFAULT 0,
	[Stars] int NULL DEFAULT 0,
	[Color] string(7) NULL,
	[Avatar] string(40) NULL,
	[Permission] memo NULL,
	[Cutline] bit NOT NULL DEFAULT 1,
	[CutlineOrder] int NOT NULL DEFAULT 1,
	Primary   Key   (Id)
)

|

CREATE TABLE [<@'@>Manager](
	[Id] AutoIncrement,
	[UID] int NOT NULL,
	[Username] string(40) NOT NULL,
	[Permission] memo NULL,
	[Expirty] datetime NULL,
	[Addtime] datetime NOT NULL DEFAULT now(),
	Primary   Key   (Id)
)

|

CREATE TABLE [<@'@>Medal](
	[Id] AutoIncrement,
	[Name] string(20) NOT NULL,
	[Description] string(100) NULL,
	[Icon] string(100) NULL,
	Primary   Key   (Id)
)

|

CREATE TABLE [<@'@>Level](
	[Id] AutoIncrement,
	[Name] string(20) NOT NULL,
	[Post] int NOT NULL,
	[Star] int NOT NULL,
	Primary   Key   (Id)
)

|

CREATE TABLE [<@'@>Favourite](
	[Id] AutoIncrement,
	[UID] int NOT NULL,
	[Item] int NOT NULL,
	[ItemId] int NOT NULL,
	[AddTime] datetime NOT NULL DEFAULT now(),
	Primary   Key   (Id)
)

|

CREATE TABLE [<@'@>Friend](
	[Id] AutoIncrement,
	[UID] int NOT NULL,
	[FriendId] int NOT NULL,
	[Description] string(255) NULL,
	[AddTime] datetime NOT NULL  DEFAULT now(),
	Primary   Key   (Id)
)

|

CREATE TABLE [<@'@>Log](
	[Id] AutoIncrement,
	[UID] int NOT NULL,
	[Username] string(40) NOT NULL,
	[Action] string(100) NOT NULL,
	[Ip] string(15) NOT NULL,
	[AddTime] datetime NOT NULL DEFAULT now(),
	[ForSystem] bit NOT NULL DEFAULT 0,
	Primary   Key   (Id)
)

|

CREATE TABLE [<@'@>Moderator](
	[Id] AutoIncrement,
	[UID] int NOT NULL,
	[Username] string(40) NOT NULL,
	[BoardId] int NOT NULL DEFAULT 0,
	[Permission] memo NULL,
	[Expirty] datetime NULL,
	[SortId] int NOT NULL DEFAULT 0,
	Primary   Key   (Id)
)

|

CREATE TABLE [<@'@>Subject](
	[Id] AutoIncrement,
	[SubjectName] string(20) NOT NULL,
	[Description] string(50) NULL,
	[BoardId] int NOT NULL,
	Primary   Key   (Id)
)

|

CREATE TABLE [<@'@>Reply](
	[Id] AutoIncrement,
	[TopicId] int NOT NULL,
	[Body] memo NOT NULL,
	[AuthorId] int NOT NULL,
	[AuthorName] string(40) NOT NULL,
	[Ip] string(15) NOT NULL DEFAULT 'Unknow',
	[IssueTime] datetime NOT NULL  DEFAULT now(),
	[Tag] int NOT NULL  DEFAULT 0,
	[AttachIds] string(255) NULL,
	[VoteIds] string(255) NULL,
	[Deleted] bit NOT NULL  DEFAULT 0,
	Primary   Key   (Id)
)

|

CREATE TABLE [<@'@>Attach](
	[Id] AutoIncrement,
	[TopicId] int NOT NULL DEFAULT 0,
	[ReplyId] int NOT NULL DEFAULT 0,
	[BoardId] int NOT NULL DEFAULT 0,
	[UID] int NULL,
	[Username] string(40) NULL,
	[AttachName] string(100) NULL,
	[AttachPath] string(150) NULL,
	[AttachType] int NULL DEFAULT 0,
	[AttachSize] int NULL DEFAULT 0,
	[Downloads] int DEFAULT 0,
	[DownloadRequire] int NOT NULL DEFAULT 0,
	[UploadTime] datetime NOT NULL DEFAULT now(),
	Primary   Key   (Id)
)

|

CREATE TABLE [<@'@>Vote](
	[Id] AutoIncrement,
	[BoardId] int NOT NULL   DEFAULT 0,
	[TopicId] int NOT NULL   DEFAULT 0,
	[ReplyId] int NOT NULL   DEFAULT 0,
	[Items] memo NULL,
	[Tickets] string(150) NULL,
	[Users] memo NULL,
	[Multiable] bit NOT NULL   DEFAULT 0,
	[Expirty] int NOT NULL   DEFAULT 0,
	[Require] int NOT NULL   DEFAULT 0,
	[AddTime] datetime NOT NULL   DEFAULT now(),
	Primary   Key   (Id)
)

|

CREATE TABLE [<@'@>Permit](
	[Id] AutoIncrement,
	[UID] int NOT NULL   DEFAULT -1,
	[GroupId] int NOT NULL   DEFAULT -1,
	[BoardId] int NOT NULL   DEFAULT 0,
	[Permission] memo NULL,
	[Expirty] datetime NULL,
	Primary   Key   (Id)
)

|

CREATE TABLE [<@'@>Transaction](
	[Id] AutoIncrement,
	[Item] int NOT NULL   DEFAULT 0,
	[ItemId] int NOT NULL   DEFAULT 0,
	[Remark] string(255) NULL,
	[Buyer] string(40) NOT NULL,
	[BuyerId] int NOT NULL   DEFAULT 0,
	[Seller] string(40) NOT NULL,
	[SellerId] int NOT NULL   DEFAULT 0,
	[Total] int NOT NULL   DEFAULT 0,
	[Tax] int NOT NULL   DEFAULT 0,
	[AddTime] datetime NOT NULL   DEFAULT now(),
	[Expirty] datetime NULL,
	[DeletedByBuyer] bit NOT NULL   DEFAULT 0,
	[DeletedBySeller] bit NOT NULL   DEFAULT 0,
	Primary   Key   (Id)
)

|

CREATE TABLE [<@'@>Message](
	[Id] AutoIncrement,
	[SenderId] int NOT NULL,
	[SenderName] string(40) NOT NULL,
	[RecipientId] int NOT NULL,
	[RecipientName] string(40) NOT NULL,
	[Title] string(50) NOT NULL,
	[Body] memo NOT NULL,
	[Readed] bit NOT NULL   DEFAULT 0,
	[SendTime] datetime NOT NULL   DEFAULT now(),
	[SenderDeleted] bit NOT NULL   DEFAULT 0,
	[RecipientDeleted] bit NOT NULL   DEFAULT 0,
	Primary   Key   (Id)
)

|

CREATE TABLE [<@'@>Topic](
	[Id] AutoIncrement,
	[Type] int NOT NULL   DEFAULT 0,
	[BoardId] int NOT NULL   DEFAULT 0,
	[SubjectId] int NOT NULL   DEFAULT 0,
	[IconId] int NOT NULL   DEFAULT 0,
	[Title] string(100) NOT NULL,
	[TitleColor] string(40) NULL,
	[Body] memo NOT NULL   DEFAULT '',
	[AuthorId] int NOT NULL,
	[AuthorName] string(40) NOT NULL,
	[IssueTime] datetime NOT NULL   DEFAULT now(),
	[Views] int NOT NULL   DEFAULT 0,
	[Replies] int NOT NULL   DEFAULT 0,
	[LastReplyId] int NULL,
	[LastReplyUID] int NULL,
	[LastReplyAuthor] string(40) NULL,
	[LastReplyTime] datetime NULL   DEFAULT now(),
	[UDTime] datetime NOT NULL   DEFAULT now(),
	[Require] int NOT NULL   DEFAULT 0,
	[Price] int NOT NULL   DEFAULT 0,
	[Topped] int NOT NULL   DEFAULT 0,
	[Elited] bit NOT NULL   DEFAULT 0,
	[Locked] bit NOT NULL   DEFAULT 0,
	[Deleted] bit NOT NULL   DEFAULT 0,
	Primary   Key   (Id)
)

|

CREATE TABLE [<@'@>Online](
	[SessionId] string(24) NOT NULL,
	[UID] int NOT NULL,
	[Username] string(40) NOT NULL,
	[GroupId] int NOT NULL   DEFAULT 0,
	[BoardId] int NOT NULL   DEFAULT 0,
	[Ip] string(15) NOT NULL   DEFAULT 'Unknow',
	[Action] string(255) NOT NULL,
	[ActiveTime] datetime NOT NULL DEFAULT now(),
	[Agent] string(100) NULL,
	[Faded] bit NOT NULL   DEFAULT 0,
	Primary   Key   (SessionId)
)

|

CREATE TABLE [<@'@>Member](
	[UID] AutoIncrement,
	[Username] string(40) NOT NULL,
	[Password] string(32) NOT NULL,
	[Sex] bit NOT NULL  DEFAULT 1,
	[Email] string(40) NOT NULL,
	[GroupId] int NOT NULL DEFAULT 2,
	[GroupExpirty] datetime NULL,
	[RawGroupId] int NOT NULL DEFAULT 2,
	[Credit0] int NOT NULL DEFAULT 0,
	[Credit1] int NOT NULL DEFAULT 0,
	[Credit2] int NOT NULL DEFAULT 0,
	[Credit3] int NOT NULL DEFAULT 0,
	[Credit4] int NOT NULL DEFAULT 0,
	[Credit5] int NOT NULL DEFAULT 0,
	[Credit6] int NOT NULL DEFAULT 0,
	[LastIp] string(15) NOT NULL DEFAULT 'Unknow',
	[LastTime] datetime NOT NULL DEFAULT now(),
	[JoinIp] string(15) NOT NULL,
	[JoinTime] datetime NOT NULL DEFAULT now(),
	[Online] bit NOT NULL DEFAULT 0,
	[OnlineTotal] int NOT NULL DEFAULT 0,
	[Faded] bit NOT NULL DEFAULT 0,
	[Topics] int NOT NULL DEFAULT 0,
	[Replies] int NOT NULL DEFAULT 0,
	[Elites] int NOT NULL DEFAULT 0,
	[Logins] int NOT NULL DEFAULT 0,
	[Deletes] int NOT NULL DEFAULT 0,
	[TodayUploadTotal] int NOT NULL DEFAULT 0,
	[TodayUploadCount] int NOT NULL DEFAULT 0,
	[Locked] bit NOT NULL DEFAULT 0,
	[UnlockTime] datetime NULL,
	[Approved] bit NOT NULL DEFAULT 1,
	[Activated] bit NOT NULL DEFAULT 1,
	[Deleted] bit NOT NULL DEFAULT 0,
	[LoginQuestion] string(20) NULL,
	[LoginAnswer] string(32) NULL,
	[Question] string(20) NULL,
	[Answer] string(32) NULL,
	[Referrer] string(40) NULL,
	[Avatar] string(40) NULL DEFAULT 'avatars/01.gif',
	[AWidth] int NULL,
	[AHeight] int NULL,
	[Visualization] string(100) NULL,
	[VWidth] int NULL,
	[VHeight] int NULL,
	[Signature] memo NULL,
	[Info] memo NULL,
	[Personal] memo NULL,
	Primary   Key   (UID)
)

|

CREATE TABLE [<@'@>Administrator](
	[Id] AutoIncrement,
	[UID] int NOT NULL,
	[Username] string(40) NOT NULL,
	[Password] string(32) NOT NULL,
	[Permission] memo NULL,
	[Expirty] datetime NULL,
	[Logins] int NOT NULL DEFAULT 0,
	[LastTime] datetime NULL,
	[LastIp] string(15) NULL,
	[AddTime] datetime NOT NULL DEFAULT now(),
	Primary   Key   (Id)
)

|

CREATE TABLE [<@'@>Category](
	[Id] AutoIncrement,
	[CategoryName] string(24) NOT NULL,
	[Description] string(255) NULL,
	[Horizontal] bit NULL DEFAULT 0,
	[Columns] int NOT NULL DEFAULT 2,
	[Visible] bit NOT NULL DEFAULT 1,
	[SortId] int NULL DEFAULT 0,
	Primary   Key   (Id)
)

|

CREATE TABLE [<@'@>Board](
	[Id] AutoIncrement,
	[CategoryId] int NOT NULL,
	[ParentId] int NOT NULL DEFAULT 0,
	[SortId] int NOT NULL DEFAULT 0,
	[ParentSortId] int NOT NULL DEFAULT 1,
	[BoardName] string(255) NOT NULL,
	[Description] string(255) NULL,
	[Icon] string(100) NULL,
	[Topics] int NOT NULL DEFAULT 0,
	[Replies] int NOT NULL DEFAULT 0,
	[TodayTopics] int NOT NULL DEFAULT 0,
	[TodayReplies] int NOT NULL DEFAULT 0,
	[Childs] int NULL DEFAULT 0,
	[LastTopicId] int NULL DEFAULT 0,
	[LastTopicTitle] string(100) NULL DEFAULT '------',
	[LastTopicTime] datetime NULL DEFAULT now(),
	[LastTopicUID] int NULL DEFAULT 0,
	[LastTopicAuthor] string(40) NULL DEFAULT '------',
	[Announcement] memo NULL,
	[Restrict] memo NULL,
	[Specified] bit NOT NULL DEFAULT 1,
	[Hidden] bit NOT NULL DEFAULT 0,
	[ChildHorizontal] bit DEFAULT 0,
	[ChildColumns] int NOT NULL DEFAULT 2,
	Primary   Key   (Id)
)

";
        #endregion


        #region Sql Server

        /// <summary>
        /// SQL Server script: the same 26 tables, each wrapped in IF NOT EXISTS against sysobjects,
        /// with named default and primary-key constraints, nvarchar and ntext columns, and
        /// getdate() defaults. Topic's primary key is nonclustered because a separate guarded
        /// fragment, checked against sysindexes, builds the clustered index on UDTime; a table can
        /// have only one clustered index.
        /// </summary>
        private string createtables = @"
SET ANSI_NULLS ON
|
SET QUOTED_IDENTIFIER ON
|
IF NOT EXISTS (SELECT * from [dbo].sysobjects WHERE id = OBJECT_ID(N'[dbo].[<@'@>Conferred]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
BEGIN
CREATE TABLE [dbo].[<@'@>Conferred](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[UID] [int] NOT NULL,
	[Username] [nvarchar](40) NOT NULL,
	[MedalId] [int] NOT NULL,
	[Expirty] [datetime] NULL,
 CONSTRAINT [PK_<@'@>Conferred] PRIMARY KEY CLUSTERED 
(
	[Id] ASC
) ON [PRIMARY]
) ON [PRIMARY]
END
|

IF NOT EXISTS (SELECT * from [dbo].sysobjects WHERE id = OBJECT_ID(N'[dbo].[<@'@>Banned]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
BEGIN
CREATE TABLE [dbo].[<@'@>Banned](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[StartIp] [bigint] NOT NULL,
	[EndIp] [bigint] NOT NULL,
	[Remark] [ntext] NULL,
 CONSTRAINT [PK_<@'@>Banned] PRIMARY KEY CLUSTERED 
(
	[Id] ASC
) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
END

|
SET ANSI_NULLS ON
|
SET QUOTED_IDENTIFIER ON
|
IF NOT EXISTS (SELECT * from [dbo].sysobjects WHERE id = OBJECT_ID(N'[dbo].[<@'@>Adoration]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
BEGIN
CREATE TABLE [dbo].[<@'@>Adoration](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[IdolId] [int] NOT NULL,
	[IdolaterId] [int] NOT NULL,
	[FansDescription] [nvarchar](255) NULL,
	[IdolsDescription] [nvarchar](255) NULL,
	[isspans1] [bit] NOT NULL CONSTRAINT [DF_<@'@>Adoration_isspans1]  DEFAULT ((0)),
	[isspans2] [bit] NOT NULL CONSTRAINT [DF_<@'@>Adoration_isspans2]  DEFAULT ((0)),
	[AddTime] [datetime] NOT NULL CONSTRAINT [DF_<@'@>Adoration_AddTime]  DEFAULT (getdate()),
 CONSTRAINT [PK_<@'@>Adoration] PRIMARY KEY CLUSTERED 
(
	[Id] ASC
) ON [PRIMARY]
) ON [PRIMARY]
END
|

SET ANSI_NULLS ON
|
SET QUOTED_IDENTIFIER ON
|
IF NOT EXISTS (SELECT * from [dbo].sysobjects WHERE id = OBJECT_ID(N'[dbo].[<@'@>Link]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
BEGIN
CREATE TABLE [dbo].[<@'@>Link](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[Text] [nvarchar](20) NULL,
	[Url] [nvarchar](100) NULL,
	[Logo] [nvarchar](100) NULL,
	[SortId] [int] NULL CONSTRAINT [DF_<@'@>Link_SortId]  DEFAULT ((0)),
 CONSTRAINT [PK_<@'@>Link] PRIMARY KEY CLUSTERED 
(
	[Id] ASC
) ON [PRIMARY]
) ON [PRIMARY]
END
|

SET ANSI_NULLS ON
|
SET QUOTED_IDENTIFIER ON
|
IF NOT EXISTS (SELECT * from [dbo].sysobjects WHERE id = OBJECT_ID(N'[dbo].[<@'@>Advertise]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
BEGIN
CREATE TABLE [dbo].[<@'@>Advertise](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[Type] [int] NOT NULL,
	[Name] [nvarchar](20) NOT NULL,
	[Content] [ntext] NOT NULL,
	[Expirty] [datetime] NULL,
	[AddTime] [datetime] NOT NULL CONSTRAINT [DF_<@'@>Advertise_AddTime]  DEFAULT (getdate()),
 CONSTRAINT [PK_<@'@>Advertise] PRIMARY KEY CLUSTERED 
(
	[Id] ASC
) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
END
|

SET ANSI_NULLS ON
|
SET QUOTED_IDENTIFIER ON
|
IF NOT EXISTS (SELECT * from [dbo].sysobjects WHERE id = OBJECT_ID(N'[dbo].[<@'@>Group]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
BEGIN
CREATE TABLE [dbo].[<@'@>Group](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[Type] [int] NOT NULL,
	[GroupName] [nvarchar](20) NOT NULL,
	[LowestCredit] [int] NULL CONSTRAINT [DF_<@'@>Group_LowerCredit]  DEFAULT ((0)),
	[Stars] [int] NULL CONSTRAINT [DF_<@'@>Group_Stars]  DEFAULT ((0)),
	[Color] [nvarchar](7) NULL,
	[Avatar] [nvarchar](40) NULL,
	[Permission] [ntext] NULL,
	[Cutline] [bit] NOT NULL CONSTRAINT [DF_<@'@>Group_Cutline]  DEFAULT ((1)),
	[CutlineOrder] [int] NOT NULL CONSTRAINT [DF_<@'@>Group_CutlineOrder]  DEFAULT ((1)),
 CONSTRAINT [PK_<@'@>Group] PRIMARY KEY CLUSTERED 
(
	[Id] ASC
) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
END
|

SET ANSI_NULLS ON
|
SET QUOTED_IDENTIFIER ON
|
IF NOT EXISTS (SELECT * from [dbo].sysobjects WHERE id = OBJECT_ID(N'[dbo].[<@'@>Manager]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
BEGIN
CREATE TABLE [dbo].[<@'@>Manager](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[UID] [int] NOT NULL,
	[Username] [nvarchar](40) NOT NULL,
	[Permission] [ntext] NULL,
	[Expirty] [datetime] NULL,
	[Addtime] [datetime] NOT NULL CONSTRAINT [DF_<@'@>Manage_Addtime]  DEFAULT (getdate()),
 CONSTRAINT [PK_<@'@>Manage] PRIMARY KEY CLUSTERED 
(
	[Id] ASC
) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
END
|

SET ANSI_NULLS ON
|
SET QUOTED_IDENTIFIER ON
|
IF NOT EXISTS (SELECT * from [dbo].sysobjects WHERE id = OBJECT_ID(N'[dbo].[<@'@>Medal]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
BEGIN
CREATE TABLE [dbo].[<@'@>Medal](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[Name] [nvarchar](20) NOT NULL,
	[Description] [nvarchar](100) NULL,
	[Icon] [nvarchar](100) NULL,
 CONSTRAINT [PK_<@'@>Medal] PRIMARY KEY CLUSTERED 
(
	[Id] ASC
) ON [PRIMARY]
) ON [PRIMARY]
END
|

SET ANSI_NULLS ON
|
SET QUOTED_IDENTIFIER ON
|
IF NOT EXISTS (SELECT * from [dbo].sysobjects WHERE id = OBJECT_ID(N'[dbo].[<@'@>Level]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
BEGIN
CREATE TABLE [dbo].[<@'@>Level](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[Name] [nvarchar](20) NOT NULL,
	[Post] [int] NOT NULL,
	[Star] [int] NOT NULL,
 CONSTRAINT [PK_<@'@>Level] PRIMARY KEY CLUSTERED 
(
	[Id] ASC
) ON [PRIMARY]
) ON [PRIMARY]
END
|

SET ANSI_NULLS ON
|
SET QUOTED_IDENTIFIER ON
|
IF NOT EXISTS (SELECT * from [dbo].sysobjects WHERE id = OBJECT_ID(N'[dbo].[<@'@>Favourite]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
BEGIN
CREATE TABLE [dbo].[<@'@>Favourite](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[UID] [int] NOT NULL,
	[Item] [int] NOT NULL,
	[ItemId] [int] NOT NULL,
	[AddTime] [datetime] NOT NULL CONSTRAINT [DF_<@'@>Favourite_AddTime]  DEFAULT (getdate()),
 CONSTRAINT [PK_<@'@>Favourite] PRIMARY KEY CLUSTERED 
(
	[Id] ASC
) ON [PRIMARY]
) ON [PRIMARY]
END
|

SET ANSI_NULLS ON
|
SET QUOTED_IDENTIFIER ON
|
IF NOT EXISTS (SELECT * from [dbo].sysobjects WHERE id = OBJECT_ID(N'[dbo].[<@'@>Friend]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
BEGIN
CREATE TABLE [dbo].[<@'@>Friend](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[UID] [int] NOT NULL,
	[FriendId] [int] NOT NULL,
	[Description] [nvarchar](255) NULL,
	[AddTime] [datetime] NOT NULL CONSTRAINT [DF_<@'@>Friend_AddTime]  DEFAULT (getdate()),
 CONSTRAINT [PK_<@'@>Friend] PRIMARY KEY CLUSTERED 
(
	[Id] ASC
) ON [PRIMARY]
) ON [PRIMARY]
END
|

SET ANSI_NULLS ON
|
SET QUOTED_IDENTIFIER ON
|
IF NOT EXISTS (SELECT * from [dbo].sysobjects WHERE id = OBJECT_ID(N'[dbo].[<@'@>Log]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
BEGIN
CREATE TABLE [dbo].[<@'@>Log](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[UID] [int] NOT NULL,
	[Username] [nvarchar](40) NOT NULL,
	[Action] [nvarchar](100) NOT NULL,
	[Ip] [nvarchar](15) NOT NULL,
	[AddTime] [datetime] NOT NULL CONSTRAINT [DF_<@'@>Log_AddTime]  DEFAULT (getdate()),
	[ForSystem] [bit] NOT NULL CONSTRAINT [DF_<@'@>Log_ForSystem]  DEFAULT ((0)),
 CONSTRAINT [PK_<@'@>Log] PRIMARY KEY CLUSTERED 
(
	[Id] ASC
) ON [PRIMARY]
) ON [PRIMARY]
END
|

SET ANSI_NULLS ON
|
SET QUOTED_IDENTIFIER ON
|
IF NOT EXISTS (SELECT * from [dbo].sysobjects WHERE id = OBJECT_ID(N'[dbo].[<@'@>Moderator]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
BEGIN
CREATE TABLE [dbo].[<@'@>Moderator](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[UID] [int] NOT NULL,
	[Username] [nvarchar](40) NOT NULL,
	[BoardId] [int] NOT NULL CONSTRAINT [DF_<@'@>Moderator_BoardId]  DEFAULT ((0)),
	[Permission] [ntext] NULL,
	[Expirty] [datetime] NULL,
	[SortId] [int] NOT NULL CONSTRAINT [DF_<@'@>Moderator_SortId]  DEFAULT ((0)),
 CONSTRAINT [PK_<@'@>Moderator] PRIMARY KEY CLUSTERED 
(
	[Id] ASC
) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
END
|

SET ANSI_NULLS ON
|
SET QUOTED_IDENTIFIER ON
|
IF NOT EXISTS (SELECT * from [dbo].sysobjects WHERE id = OBJECT_ID(N'[dbo].[<@'@>Subject]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
BEGIN
CREATE TABLE [dbo].[<@'@>Subject](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[SubjectName] [nvarchar](20) NOT NULL,
	[Description] [nvarchar](50) NULL,
	[BoardId] [int] NOT NULL,
 CONSTRAINT [PK_<@'@>Subject] PRIMARY KEY CLUSTERED 
(
	[Id] ASC
) ON [PRIMARY]
) ON [PRIMARY]
END
|

SET ANSI_NULLS ON
|
SET QUOTED_IDENTIFIER ON
|
IF NOT EXISTS (SELECT * from [dbo].sysobjects WHERE id = OBJECT_ID(N'[dbo].[<@'@>Reply]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
BEGIN
CREATE TABLE [dbo].[<@'@>Reply](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[TopicId] [int] NOT NULL,
	[Body] [ntext] NOT NULL,
	[AuthorId] [int] NOT NULL,
	[AuthorName] [nvarchar](40) NOT NULL,
	[Ip] [nvarchar](15) NOT NULL CONSTRAINT [DF_<@'@>Reply_Ip]  DEFAULT (N'Unknow'),
	[IssueTime] [datetime] NOT NULL CONSTRAINT [DF_<@'@>Reply_IssueTime]  DEFAULT (getdate()),
	[Tag] [int] NOT NULL CONSTRAINT [DF_<@'@>Reply_Tag]  DEFAULT ((0)),
	[AttachIds] [nvarchar](255) NULL,
	[VoteIds] [nvarchar](255) NULL,
	[Deleted] [bit] NOT NULL CONSTRAINT [DF_<@'@>Reply_Status]  DEFAULT ((0)),
 CONSTRAINT [PK_<@'@>Reply] PRIMARY KEY CLUSTERED 
(
	[Id] ASC
) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
END
|

SET ANSI_NULLS ON
|
SET QUOTED_IDENTIFIER ON
|
IF NOT EXISTS (SELECT * from [dbo].sysobjects WHERE id = OBJECT_ID(N'[dbo].[<@'@>Attach]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
BEGIN
CREATE TABLE [dbo].[<@'@>Attach](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[TopicId] [int] NOT NULL CONSTRAINT [DF_<@'@>Attach_TopicId]  DEFAULT ((0)),
	[ReplyId] [int] NOT NULL CONSTRAINT [DF_<@'@>Attach_ReplyId]  DEFAULT ((0)),
	[BoardId] [int] NOT NULL CONSTRAINT [DF_<@'@>Attach_BoardId]  DEFAULT ((0)),
	[UID] [int] NULL,
	[Username] [nvarchar](40) NULL,
	[AttachName] [nvarchar](100) NULL,
	[AttachPath] [nvarchar](150) NULL,
	[AttachType] [int] NULL CONSTRAINT [DF_<@'@>Attach_AttachType]  DEFAULT ((0)),
	[AttachSize] [int] NULL CONSTRAINT [DF_<@'@>Attach_AttachSize]  DEFAULT ((0)),
	[Downloads] [int] NOT NULL CONSTRAINT [DF_<@'@>Attach_Downloads]  DEFAULT ((0)),
	[DownloadRequire] [int] NOT NULL CONSTRAINT [DF_<@'@>Attach_DownloadRequire]  DEFAULT ((0)),
	[UploadTime] [datetime] NOT NULL CONSTRAINT [DF_<@'@>Attach_UploadTime]  DEFAULT (getdate()),
 CONSTRAINT [PK_<@'@>Attach] PRIMARY KEY CLUSTERED 
(
	[Id] ASC
) ON [PRIMARY]
) ON [PRIMARY]
END
|

SET ANSI_NULLS ON
|
SET QUOTED_IDENTIFIER ON
|
IF NOT EXISTS (SELECT * from [dbo].sysobjects WHERE id = OBJECT_ID(N'[dbo].[<@'@>Vote]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
BEGIN
CREATE TABLE [dbo].[<@'@>Vote](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[BoardId] [int] NOT NULL CONSTRAINT [DF_<@'@>Vote_BoardId]  DEFAULT ((0)),
	[TopicId] [int] NOT NULL CONSTRAINT [DF_<@'@>Vote_UID]  DEFAULT ((0)),
	[ReplyId] [int] NOT NULL CONSTRAINT [DF_<@'@>Vote_ReplyId]  DEFAULT ((0)),
	[Items] [ntext] NULL,
	[Tickets] [nvarchar](150) NULL,
	[Users] [ntext] NULL,
	[Multiable] [bit] NOT NULL CONSTRAINT [DF_<@'@>Vote_Multiable]  DEFAULT ((0)),
	[Expirty] [int] NOT NULL CONSTRAINT [DF_<@'@>Vote_Expirty]  DEFAULT ((0)),
	[Require] [int] NOT NULL CONSTRAINT [DF_<@'@>Vote_Require]  DEFAULT ((0)),
	[AddTime] [datetime] NOT NULL CONSTRAINT [DF_<@'@>Vote_AddTime]  DEFAULT (getdate()),
 CONSTRAINT [PK_<@'@>Vote] PRIMARY KEY CLUSTERED 
(
	[Id] ASC
) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
END
|

SET ANSI_NULLS ON
|
SET QUOTED_IDENTIFIER ON
|
IF NOT EXISTS (SELECT * from [dbo].sysobjects WHERE id = OBJECT_ID(N'[dbo].[<@'@>Permit]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
BEGIN
CREATE TABLE [dbo].[<@'@>Permit](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[UID] [int] NOT NULL CONSTRAINT [DF_<@'@>Permit_UID]  DEFAULT ((-1)),
	[GroupId] [int] NOT NULL CONSTRAINT [DF_<@'@>Permit_GID]  DEFAULT ((-1)),
	[BoardId] [int] NOT NULL CONSTRAINT [DF_<@'@>Permit_BID]  DEFAULT ((0)),
	[Permission] [ntext] NULL,
	[Expirty] [datetime] NULL,
 CONSTRAINT [PK_<@'@>Permit] PRIMARY KEY CLUSTERED 
(
	[Id] ASC
) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
END
|

SET ANSI_NULLS ON
|
SET QUOTED_IDENTIFIER ON
|
IF NOT EXISTS (SELECT * from [dbo].sysobjects WHERE id = OBJECT_ID(N'[dbo].[<@'@>Transaction]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
BEGIN
CREATE TABLE [dbo].[<@'@>Transaction](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[Item] [int] NOT NULL CONSTRAINT [DF_<@'@>Transaction_Item]  DEFAULT ((0)),
	[ItemId] [int] NOT NULL CONSTRAINT [DF_<@'@>Transaction_ItemId]  DEFAULT ((0)),
	[Remark] [nvarchar](255) NULL,
	[Buyer] [nvarchar](40) NOT NULL,
	[BuyerId] [int] NOT NULL CONSTRAINT [DF_<@'@>Transaction_BuyerId]  DEFAULT ((0)),
	[Seller] [nvarchar](40) NOT NULL,
	[SellerId] [int] NOT NULL CONSTRAINT [DF_<@'@>Transaction_SellerId]  DEFAULT ((0)),
	[Total] [int] NOT NULL CONSTRAINT [DF_<@'@>Transaction_Total]  DEFAULT ((0)),
	[Tax] [int] NOT NULL CONSTRAINT [DF_<@'@>Transaction_Tax]  DEFAULT ((0)),
	[AddTime] [datetime] NOT NULL CONSTRAINT [DF_<@'@>Transaction_AddTime]  DEFAULT (getdate()),
	[Expirty] [datetime] NULL,
	[DeletedByBuyer] [bit] NOT NULL CONSTRAINT [DF_<@'@>Transaction_DeletedByBuyer]  DEFAULT ((0)),
	[DeletedBySeller] [bit] NOT NULL CONSTRAINT [DF_<@'@>Transaction_DeletedBySeller]  DEFAULT ((0)),
 CONSTRAINT [PK_<@'@>Transaction] PRIMARY KEY CLUSTERED 
(
	[Id] ASC
) ON [PRIMARY]
) ON [PRIMARY]
END
|

SET ANSI_NULLS ON
|
SET QUOTED_IDENTIFIER ON
|
IF NOT EXISTS (SELECT * from [dbo].sysobjects WHERE id = OBJECT_ID(N'[dbo].[<@'@>Message]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
BEGIN
CREATE TABLE [dbo].[<@'@>Message](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[SenderId] [int] NOT NULL,
	[SenderName] [nvarchar](40) NOT NULL,
	[RecipientId] [int] NOT NULL,
	[RecipientName] [nvarchar](40) NOT NULL,
	[Title] [nvarchar](50) NOT NULL,
	[Body] [ntext] NOT NULL,
	[Readed] [bit] NOT NULL CONSTRAINT [DF_<@'@>Message_Readed]  DEFAULT ((0)),
	[SendTime] [datetime] NOT NULL CONSTRAINT [DF_<@'@>Message_SendTime]  DEFAULT (getdate()),
	[SenderDeleted] [bit] NOT NULL CONSTRAINT [DF_<@'@>Message_Status]  DEFAULT ((0)),
	[RecipientDeleted] [bit] NOT NULL CONSTRAINT [DF_<@'@>Message_RecipientDeleted]  DEFAULT ((0)),
 CONSTRAINT [PK_<@'@>Message] PRIMARY KEY CLUSTERED 
(
	[Id] ASC
) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
END
|

SET ANSI_NULLS ON
|
SET QUOTED_IDENTIFIER ON
|
IF NOT EXISTS (SELECT * from [dbo].sysobjects WHERE id = OBJECT_ID(N'[dbo].[<@'@>Topic]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
BEGIN
CREATE TABLE [dbo].[<@'@>Topic](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[Type] [int] NOT NULL CONSTRAINT [DF_<@'@>Topic_Type]  DEFAULT ((0)),
	[BoardId] [int] NOT NULL CONSTRAINT [DF_<@'@>Topic_BoardId]  DEFAULT ((0)),
	[SubjectId] [int] NOT NULL CONSTRAINT [DF_<@'@>Topic_SubjectId]  DEFAULT ((0)),
	[IconId] [int] NOT NULL CONSTRAINT [DF_<@'@>Topic_Icon]  DEFAULT ((0)),
	[Title] [nvarchar](100) NOT NULL,
	[TitleColor] [nvarchar](40) NULL,
	[Body] [ntext] NOT NULL CONSTRAINT [DF_<@'@>Topic_Body]  DEFAULT (N''),
	[AuthorId] [int] NOT NULL,
	[AuthorName] [nvarchar](40) NOT NULL,
	[IssueTime] [datetime] NOT NULL CONSTRAINT [DF_<@'@>Topic_IssueTime]  DEFAULT (getdate()),
	[Views] [int] NOT NULL CONSTRAINT [DF_<@'@>Topic_Views]  DEFAULT ((0)),
	[Replies] [int] NOT NULL CONSTRAINT [DF_<@'@>Topic_Replies]  DEFAULT ((0)),
	[LastReplyId] [int] NULL,
	[LastReplyUID] [int] NULL,
	[LastReplyAuthor] [nvarchar](40) NULL,
	[LastReplyTime] [datetime] NULL CONSTRAINT [DF_<@'@>Topic_LastReplyTime]  DEFAULT (getdate()),
	[UDTime] [datetime] NOT NULL CONSTRAINT [DF_<@'@>Topic_UDTime]  DEFAULT (getdate()),
	[Require] [int] NOT NULL CONSTRAINT [DF_<@'@>Topic_CreditRequire]  DEFAULT ((0)),
	[Price] [int] NOT NULL CONSTRAINT [DF_<@'@>Topic_CreditType]  DEFAULT ((0)),
	[Topped] [int] NOT NULL CONSTRAINT [DF_<@'@>Topic_Topped]  DEFAULT ((0)),
	[Elited] [bit] NOT NULL CONSTRAINT [DF_<@'@>Topic_Elited]  DEFAULT ((0)),
	[Locked] [bit] NOT NULL CONSTRAINT [DF_<@'@>Topic_Locked]  DEFAULT ((0)),
	[Deleted] [bit] NOT NULL CONSTRAINT [DF_<@'@>Topic_Deleted]  DEFAULT ((0)),
 CONSTRAINT [PK_<@'@>Topic] PRIMARY KEY NONCLUSTERED 
(
	[Id] ASC
) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
END
|

IF NOT EXISTS (SELECT * from [dbo].sysindexes WHERE id = OBJECT_ID(N'[dbo].[<@'@>Topic]') AND name = N'IX_<@'@>Topic')
CREATE CLUSTERED INDEX [IX_<@'@>Topic] ON [dbo].[<@'@>Topic] 
(
	[UDTime] ASC
) ON [PRIMARY]
|

SET ANSI_NULLS ON
|
SET QUOTED_IDENTIFIER ON
|
IF NOT EXISTS (SELECT * from [dbo].sysobjects WHERE id = OBJECT_ID(N'[dbo].[<@'@>Online]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
BEGIN
CREATE TABLE [dbo].[<@'@>Online](
	[SessionId] [nvarchar](24) NOT NULL,
	[UID] [int] NOT NULL,
	[Username] [nvarchar](40) NOT NULL,
	[GroupId] [int] NOT NULL CONSTRAINT [DF_<@'@>Online_GroupId]  DEFAULT ((0)),
	[BoardId] [int] NOT NULL CONSTRAINT [DF_<@'@>Online_BoardId]  DEFAULT ((-1)),
	[Ip] [nvarchar](15) NOT NULL CONSTRAINT [DF_<@'@>Online_Ip]  DEFAULT (N'Unknow'),
	[Action] [nvarchar](255) NOT NULL,
	[ActiveTime] [datetime] NOT NULL CONSTRAINT [DF_<@'@>Online_ActiveTime]  DEFAULT (getdate()),
	[Agent] [nvarchar](100) NULL,
	[Faded] [bit] NOT NULL CONSTRAINT [DF_<@'@>Online_Faded]  DEFAULT ((0)),
 CONSTRAINT [PK_<@'@>Online] PRIMARY KEY CLUSTERED 
(
	[SessionId] ASC
) ON [PRIMARY]
) ON [PRIMARY]
END
|

SET ANSI_NULLS ON
|
SET QUOTED_IDENTIFIER ON
|
IF NOT EXISTS (SELECT * from [dbo].sysobjects WHERE id = OBJECT_ID(N'[dbo].[<@'@>Member]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
BEGIN
CREATE TABLE [dbo].[<@'@>Member](
	[UID] [int] IDENTITY(1,1) NOT NULL,
	[Username] [nvarchar](40) NOT NULL,
	[Password] [nvarchar](32) NOT NULL,
	[Sex] [bit] NOT NULL CONSTRAINT [DF_<@'@>Member_Sex]  DEFAULT ((1)),
	[Email] [nvarchar](40) NOT NULL,
	[GroupId] [int] NOT NULL CONSTRAINT [DF_<@'@>Member_Power]  DEFAULT ((2)),
	[GroupExpirty] [datetime] NULL,
	[RawGroupId] [int] NOT NULL CONSTRAINT [DF_<@'@>Member_RawGroupId]  DEFAULT ((2)),
	[Credit0] [int] NOT NULL CONSTRAINT [DF_<@'@>Member_Experience]  DEFAULT ((0)),
	[Credit1] [int] NOT NULL CONSTRAINT [DF_<@'@>Member_ExtendedCredit1]  DEFAULT ((0)),
	[Credit2] [int] NOT NULL CONSTRAINT [DF_<@'@>Member_ExtendedCredit2]  DEFAULT ((0)),
	[Credit3] [int] NOT NULL CONSTRAINT [DF_<@'@>Member_ExtendedCredit3]  DEFAULT ((0)),
	[Credit4] [int] NOT NULL CONSTRAINT [DF_<@'@>Member_ExtendedCredit4]  DEFAULT ((0)),
	[Credit5] [int] NOT NULL CONSTRAINT [DF_<@'@>Member_ExtendedCredit5]  DEFAULT ((0)),
	[Credit6] [int] NOT NULL CONSTRAINT [DF_<@'@>Member_ExtendedCredit6]  DEFAULT ((0)),
	[LastIp] [nvarchar](15) NOT NULL CONSTRAINT [DF_<@'@>Member_LastIp]  DEFAULT (N'Unknow'),
	[LastTime] [datetime] NOT NULL CONSTRAINT [DF_<@'@>Member_LastTime]  DEFAULT (getdate()),
	[JoinIp] [nvarchar](15) NOT NULL,
	[JoinTime] [datetime] NOT NULL CONSTRAINT [DF_<@'@>Member_JoinTime]  DEFAULT (getdate()),
	[Online] [bit] NOT NULL CONSTRAINT [DF_<@'@>Member_Online]  DEFAULT ((0)),
	[OnlineTotal] [int] NOT NULL CONSTRAINT [DF_<@'@>Member_OnlineTotal]  DEFAULT ((0)),
	[Faded] [bit] NOT NULL CONSTRAINT [DF_<@'@>Member_Faded]  DEFAULT ((0)),
	[Topics] [int] NOT NULL CONSTRAINT [DF_<@'@>Member_Topics]  DEFAULT ((0)),
	[Replies] [int] NOT NULL CONSTRAINT [DF_<@'@>Member_Replies]  DEFAULT ((0)),
	[Elites] [int] NOT NULL CONSTRAINT [DF_<@'@>Member_Elites]  DEFAULT ((0)),
	[Logins] [int] NOT NULL CONSTRAINT [DF_<@'@>Member_Logins]  DEFAULT ((0)),
	[Deletes] [int] NOT NULL CONSTRAINT [DF_<@'@>Member_Deletes]  DEFAULT ((0)),
	[TodayUploadTotal] [int] NOT NULL CONSTRAINT [DF_<@'@>Member_TodayUploadTotal]  DEFAULT ((0)),
	[TodayUploadCount] [int] NOT NULL CONSTRAINT [DF_<@'@>Member_TodayUploadCount]  DEFAULT ((0)),
	[Locked] [bit] NOT NULL CONSTRAINT [DF_<@'@>Member_Locked]  DEFAULT ((0)),
	[UnlockTime] [datetime] NULL,
	[Approved] [bit] NOT NULL CONSTRAINT [DF_<@'@>Member_Approved]  DEFAULT ((1)),
	[Activated] [bit] NOT NULL CONSTRAINT [DF_<@'@>Member_Activated]  DEFAULT ((1)),
	[Deleted] [bit] NOT NULL CONSTRAINT [DF_<@'@>Member_Deleted]  DEFAULT ((0)),
	[LoginQuestion] [nvarchar](20) NULL,
	[LoginAnswer] [nvarchar](32) NULL,
	[Question] [nvarchar](20) NULL,
	[Answer] [nvarchar](32) NULL,
	[Referrer] [nvarchar](40) NULL,
	[Avatar] [nvarchar](40) NULL CONSTRAINT [DF_<@'@>Member_Avatar]  DEFAULT (N'avatars/01.gif'),
	[AWidth] [int] NULL,
	[AHeight] [int] NULL,
	[Visualization] [nvarchar](100) NULL,
	[VWidth] [int] NULL,
	[VHeight] [int] NULL,
	[Signature] [ntext] NULL,
	[Info] [ntext] NULL,
	[Personal] [ntext] NULL,
 CONSTRAINT [PK_<@'@>Member] PRIMARY KEY CLUSTERED 
(
	[UID] ASC
) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
END
|

SET ANSI_NULLS ON
|
SET QUOTED_IDENTIFIER ON
|
IF NOT EXISTS (SELECT * from [dbo].sysobjects WHERE id = OBJECT_ID(N'[dbo].[<@'@>Administrator]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
BEGIN
CREATE TABLE [dbo].[<@'@>Administrator](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[UID] [int] NOT NULL,
	[Username] [nvarchar](40) NOT NULL,
	[Password] [nvarchar](32) NOT NULL,
	[Permission] [ntext] NULL,
	[Expirty] [datetime] NULL,
	[Logins] [int] NOT NULL CONSTRAINT [DF_<@'@>Administrator_Logins]  DEFAULT ((0)),
	[LastTime] [datetime] NULL,
	[LastIp] [nvarchar](15) NULL,
	[AddTime] [datetime] NOT NULL CONSTRAINT [DF_<@'@>Administrator_AddTime]  DEFAULT (getdate()),
 CONSTRAINT [PK_<@'@>Administrator] PRIMARY KEY CLUSTERED 
(
	[Id] ASC
) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
END
|

SET ANSI_NULLS ON
|
SET QUOTED_IDENTIFIER ON
|
IF NOT EXISTS (SELECT * from [dbo].sysobjects WHERE id = OBJECT_ID(N'[dbo].[<@'@>Category]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
BEGIN
CREATE TABLE [dbo].[<@'@>Category](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[CategoryName] [nvarchar](24) NOT NULL,
	[Description] [nvarchar](255) NULL,
	[Horizontal] [bit] NULL CONSTRAINT [DF_<@'@>Category_TemplateId]  DEFAULT ((0)),
	[Columns] [int] NOT NULL CONSTRAINT [DF_<@'@>Category_PerRow]  DEFAULT ((2)),
	[Visible] [bit] NOT NULL CONSTRAINT [DF_<@'@>Category_Visible]  DEFAULT ((1)),
	[SortId] [int] NULL CONSTRAINT [DF_<@'@>Category_SortId]  DEFAULT ((0)),
 CONSTRAINT [PK_<@'@>Category] PRIMARY KEY CLUSTERED 
(
	[Id] ASC
) ON [PRIMARY]
) ON [PRIMARY]
END
|

SET ANSI_NULLS ON
|
SET QUOTED_IDENTIFIER ON
|
IF NOT EXISTS (SELECT * from [dbo].sysobjects WHERE id = OBJECT_ID(N'[dbo].[<@'@>Board]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
BEGIN
CREATE TABLE [dbo].[<@'@>Board](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[CategoryId] [int] NOT NULL,
	[ParentId] [int] NOT NULL CONSTRAINT [DF_<@'@>Board_ParentId]  DEFAULT ((0)),
	[SortId] [int] NOT NULL CONSTRAINT [DF_<@'@>Board_SortId]  DEFAULT ((0)),
	[ParentSortId] [int] NOT NULL CONSTRAINT [DF_<@'@>Board_ParentSortId]  DEFAULT ((1)),
	[BoardName] [nvarchar](255) NOT NULL,
	[Description] [nvarchar](255) NULL,
	[Icon] [nvarchar](100) NULL,
	[Topics] [int] NOT NULL CONSTRAINT [DF_<@'@>Board_Topics]  DEFAULT ((0)),
	[Replies] [int] NOT NULL CONSTRAINT [DF_<@'@>Board_Replies]  DEFAULT ((0)),
	[TodayTopics] [int] NOT NULL CONSTRAINT [DF_<@'@>Board_TodayTopics]  DEFAULT ((0)),
	[TodayReplies] [int] NOT NULL CONSTRAINT [DF_<@'@>Board_TodayReplies]  DEFAULT ((0)),
	[Childs] [int] NULL CONSTRAINT [DF_<@'@>Board_Childs]  DEFAULT ((0)),
	[LastTopicId] [int] NULL CONSTRAINT [DF_<@'@>Board_LastTopicId]  DEFAULT ((0)),
	[LastTopicTitle] [nvarchar](100) NULL CONSTRAINT [DF_<@'@>Board_LastTopicTitle]  DEFAULT (N'------'),
	[LastTopicTime] [datetime] NULL CONSTRAINT [DF_<@'@>Board_LastTopicTime]  DEFAULT (getdate()),
	[LastTopicUID] [int] NULL CONSTRAINT [DF_<@'@>Board_LastTopicUID]  DEFAULT ((0)),
	[LastTopicAuthor] [nvarchar](40) NULL CONSTRAINT [DF_<@'@>Board_LastTopicAuthor]  DEFAULT (N'------'),
	[Announcement] [ntext] NULL,
	[Restrict] [ntext] NULL,
	[Specified] [bit] NOT NULL CONSTRAINT [DF_<@'@>Board_PermitType]  DEFAULT ((1)),
	[Hidden] [bit] NOT NULL CONSTRAINT [DF_<@'@>Board_Status]  DEFAULT ((0)),
	[ChildHorizontal] [bit] NOT NULL CONSTRAINT [DF_<@'@>Board_ChildHorizontal]  DEFAULT ((0)),
	[ChildColumns] [int] NOT NULL CONSTRAINT [DF_<@'@>Board_ChildColumns]  DEFAULT ((2)),
 CONSTRAINT [PK_<@'@>Board] PRIMARY KEY CLUSTERED 
(
	[Id] ASC
) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
END
";

        #endregion

        #endregion

        #region 用户组

        /// <summary>
        /// Nine group rows separated by '$'. The permission XML sits inside a single-quoted SQL
        /// literal, so its quotes are doubled (version=''1.0'') and the stored text reads
        /// version='1.0'. The two type-2 rows get an empty Permission. The {IMGDIR} token in Avatar
        /// is stored as written. LowestCredit for the three member tiers rises 1, 500, 1000.
        /// </summary>
        private string initgroups = @"
insert into [<@'@>group]([type], groupname, LowestCredit, Stars, Color, Avatar, Permission, Cutline, CutlineOrder) values(3, '游客', 0, 0, '#000000', '{IMGDIR}/online_guest.gif', '<?xml version=''1.0'' encoding=''utf-16''?><NormalPermission xmlns:xsi=''http://www.w3.org/2001/XMLSchema-instance'' xmlns:xsd=''http://www.w3.org/2001/XMLSchema''><AllowAccess>true</AllowAccess><AllowNewVote>false</AllowNewVote><AllowVote>false</AllowVote><AllowNewTopic>false</AllowNewTopic><AllowNewReply>false</AllowNewReply><AllowViewElite>false</AllowViewElite><LimitRequire>0</LimitRequire><LimitPrice>0</LimitPrice><TopicContentSize>65535</TopicContentSize><ReplyContentSize>65535</ReplyContentSize><AllowUpload>false</AllowUpload><AttachType>.jpg|.gif|.jpeg|.rar|.zip|.doc</AttachType><AttachSizePerDay>0</AttachSizePerDay><AttachCountPerDay>0</AttachCountPerDay><AllowImage>false</AllowImage><AllowFlash>false</AllowFlash><AllowMedia>false</AllowMedia><AllowQuote>false</AllowQuote><AllowCode>false</AllowCode><AllowAccessForum>true</AllowAccessForum><AllowViewUserInfo>false</AllowViewUserInfo><AllowFade>false</AllowFade><UserSearch>1</UserSearch><AllowChangeStyle>true</AllowChangeStyle><AllowViewOnlineList>false</AllowViewOnlineList><AllowViewUserList>false</AllowViewUserList><AllowViewIP>false</AllowViewIP><AllowViewAttachList>false</AllowViewAttachList><AllowCustomHonor>false</AllowCustomHonor><UserCustomFace>0</UserCustomFace><UserSignature>0</UserSignature><SignatureSize>0</SignatureSize><AllowSendMessage>false</AllowSendMessage><MessageSize>0</MessageSize><FavouriteCount>0</FavouriteCount><FriendCount>0</FriendCount></NormalPermission>', 1, 10)
$
insert into [<@'@>group]([type], groupname, LowestCredit, Stars, Color, Avatar, Permission, Cutline, CutlineOrder) values(3, '普通会员', 1, 0, '#000000', '{IMGDIR}/online_member.gif', '<?xml version=''1.0'' encoding=''utf-16''?><NormalPermission xmlns:xsi=''http://www.w3.org/2001/XMLSchema-instance'' xmlns:xsd=''http://www.w3.org/2001/XMLSchema''><AllowAccess>true</AllowAccess><AllowNewVote>true</AllowNewVote><AllowVote>true</AllowVote><AllowNewTopic>true</AllowNewTopic><AllowNewReply>true</AllowNewReply><AllowViewElite>true</AllowViewElite><LimitRequire>500</LimitRequire><LimitPrice>500</LimitPrice><TopicContentSize>10000</TopicContentSize><ReplyContentSize>10000</ReplyContentSize><AllowUpload>true</AllowUpload><AttachType>.jpg|.gif|.jpeg|.rar|.zip|.png|.doc</AttachType><AttachSizePerDay>3072</AttachSizePerDay><AttachCountPerDay>3</AttachCountPerDay><AllowImage>true</AllowImage><AllowFlash>false</AllowFlash><AllowMedia>false</AllowMedia><AllowQuote>true</AllowQuote><AllowCode>false</AllowCode><AllowAccessForum>true</AllowAccessForum><AllowViewUserInfo>true</AllowViewUserInfo><AllowFade>false</AllowFade><UserSearch>1</UserSearch><AllowChangeStyle>true</AllowChangeStyle><AllowViewOnlineList>true</AllowViewOnlineList><AllowViewUserList>true</AllowViewUserList><AllowViewIP>false</AllowViewIP><AllowViewAttachList>true</AllowViewAttachList><AllowCustomHonor>true</AllowCustomHonor><UserCustomFace>1</UserCustomFace><UserSignature>1</UserSignature><SignatureSize>50</SignatureSize><AllowSendMessage>true</AllowSendMessage><MessageSize>500</MessageSize><FavouriteCount>20</FavouriteCount><FriendCount>20</FriendCount></NormalPermission>', 1, 4)
$
insert into [<@'@>group]([type], groupname, LowestCredit, Stars, Color, Avatar, Permission, Cutline, CutlineOrder) values(1, '版主', 0, 0, '#000000', '{IMGDIR}/online_mod.gif', '<?xml version=''1.0'' encoding=''utf-16''?><NormalPermission xmlns:xsi=''http://www.w3.org/2001/XMLSchema-instance'' xmlns:xsd=''http://www.w3.org/2001/XMLSchema''><AllowAccess>true</AllowAccess><AllowNewVote>true</AllowNewVote><AllowVote>true</AllowVote><AllowNewTopic>true</AllowNewTopic><AllowNewReply>true</AllowNewReply><AllowViewElite>true</AllowViewElite><LimitRequire>10000</LimitRequire><LimitPrice>1000</LimitPrice><TopicContentSize>30000</TopicContentSize><ReplyContentSize>30000</ReplyContentSize><AllowUpload>true</AllowUpload><AttachType>.jpg|.gif|.jpeg|.rar|.zip|.doc</AttachType><AttachSizePerDay>81920</AttachSizePerDay><AttachCountPerDay>30</AttachCountPerDay><AllowImage>true</AllowImage><AllowFlash>true</AllowFlash><AllowMedia>true</AllowMedia><AllowQuote>true</AllowQuote><AllowCode>true</AllowCode><AllowAccessForum>true</AllowAccessForum><AllowViewUserInfo>true</AllowViewUserInfo><AllowFade>true</AllowFade><UserSearch>2</UserSearch><AllowChangeStyle>true</AllowChangeStyle><AllowViewOnlineList>true</AllowViewOnlineList><AllowViewUserList>true</AllowViewUserList><AllowViewIP>false</AllowViewIP><AllowViewAttachList>true</AllowViewAttachList><AllowCustomHonor>true</AllowCustomHonor><UserCustomFace>7</UserCustomFace><UserSignature>3</UserSignature><SignatureSize>255</SignatureSize><AllowSendMessage>true</AllowSendMessage><MessageSize>500</MessageSize><FavouriteCount>200</FavouriteCount><FriendCount>100</FriendCount></NormalPermission>', 1, 3)
$
insert into [<@'@>group]([type], groupname, LowestCredit, Stars, Color, Avatar, Permission, Cutline, CutlineOrder) values(1, '超级版主', 0, 0, '#000000', '{IMGDIR}/online_supermod.gif', '<?xml version=''1.0'' encoding=''utf-16''?><NormalPermission xmlns:xsi=''http://www.w3.org/2001/XMLSchema-instance'' xmlns:xsd=''http://www.w3.org/2001/XMLSchema''><AllowAccess>true</AllowAccess><AllowNewVote>true</AllowNewVote><AllowVote>true</AllowVote><AllowNewTopic>true</AllowNewTopic><AllowNewReply>true</AllowNewReply><AllowViewElite>true</AllowViewElite><LimitRequire>10000</LimitRequire><LimitPrice>1000</LimitPrice><TopicContentSize>50000</TopicContentSize><ReplyContentSize>50000</ReplyContentSize><AllowUpload>true</AllowUpload><AttachType>.jpg|.gif|.jpeg|.rar|.zip|.doc</AttachType><AttachSizePerDay>163840</AttachSizePerDay><AttachCountPerDay>50</AttachCountPerDay><AllowImage>true</AllowImage><AllowFlash>true</AllowFlash><AllowMedia>true</AllowMedia><AllowQuote>true</AllowQuote><AllowCode>true</AllowCode><AllowAccessForum>true</AllowAccessForum><AllowViewUserInfo>true</AllowViewUserInfo><AllowFade>true</AllowFade><UserSearch>2</UserSearch><AllowChangeStyle>true</AllowChangeStyle><AllowViewOnlineList>true</AllowViewOnlineList><AllowViewUserList>true</AllowViewUserList><AllowViewIP>false</AllowViewIP><AllowViewAttachList>true</AllowViewAttachList><AllowCustomHonor>true</AllowCustomHonor><UserCustomFace>7</UserCustomFace><UserSignature>3</UserSignature><SignatureSize>300</SignatureSize><AllowSendMessage>true</AllowSendMessage><MessageSize>10000</MessageSize><FavouriteCount>200</FavouriteCount><FriendCount>100</FriendCount></NormalPermission>', 1, 2)
$
insert into [<@'@>group]([type], groupname, LowestCredit, Stars, Color, Avatar, Permission, Cutline, CutlineOrder) values(1, '管理员', 0, 0, '#000000', '{IMGDIR}/online_admin.gif', '<?xml version=''1.0'' encoding=''utf-16''?><NormalPermission xmlns:xsi=''http://www.w3.org/2001/XMLSchema-instance'' xmlns:xsd=''http://www.w3.org/2001/XMLSchema''><AllowAccess>true</AllowAccess><AllowNewVote>true</AllowNewVote><AllowVote>true</AllowVote><AllowNewTopic>true</AllowNewTopic><AllowNewReply>true</AllowNewReply><AllowViewElite>true</AllowViewElite><LimitRequire>9999</LimitRequire><LimitPrice>9999</LimitPrice><TopicContentSize>50000</TopicContentSize><ReplyContentSize>50000</ReplyContentSize><AllowUpload>true</AllowUpload><AttachType>.jpg|.gif|.jpeg|.rar|.zip|.doc</AttachType><AttachSizePerDay>1048576</AttachSizePerDay><AttachCountPerDay>50</AttachCountPerDay><AllowImage>true</AllowImage><AllowFlash>true</AllowFlash><AllowMedia>true</AllowMedia><AllowQuote>true</AllowQuote><AllowCode>true</AllowCode><AllowAccessForum>true</AllowAccessForum><AllowViewUserInfo>true</AllowViewUserInfo><AllowFade>true</AllowFade><UserSearch>2</UserSearch><AllowChangeStyle>true</AllowChangeStyle><AllowViewOnlineList>true</AllowViewOnlineList><AllowViewUserList>true</AllowViewUserList><AllowViewIP>true</AllowViewIP><AllowViewAttachList>true</AllowViewAttachList><AllowCustomHonor>true</AllowCustomHonor><UserCustomFace>7</UserCustomFace><UserSignature>15</UserSignature><SignatureSize>1000</SignatureSize><AllowSendMessage>true</AllowSendMessage><MessageSize>10000</MessageSize><FavouriteCount>1000</FavouriteCount><FriendCount>1000</FriendCount></NormalPermission>', 1, 1)
$
insert into [<@'@>group]([type], groupname, LowestCredit, Stars, Color, Avatar, Permission, Cutline, CutlineOrder) values(2, '贵宾', 0, 0, '#000000', '{IMGDIR}/online_honor.gif', '', 1, 1)
$
insert into [<@'@>group]([type], groupname, LowestCredit, Stars, Color, Avatar, Permission, Cutline, CutlineOrder) values(2, '商业用户', 0, 0, '#000000', '{IMGDIR}/online_vip.gif', '', 1, 1)
$
insert into [<@'@>group]([type], groupname, LowestCredit, Stars, Color, Avatar, Permission, Cutline, CutlineOrder) values(3, '中级会员', 500, 0, '#000000', '{IMGDIR}/online_member.gif', '<?xml version=''1.0'' encoding=''utf-16''?><NormalPermission xmlns:xsi=''http://www.w3.org/2001/XMLSchema-instance'' xmlns:xsd=''http://www.w3.org/2001/XMLSchema''><AllowAccess>true</AllowAccess><AllowNewVote>true</AllowNewVote><AllowVote>true</AllowVote><AllowNewTopic>true</AllowNewTopic><AllowNewReply>true</AllowNewReply><AllowViewElite>true</AllowViewElite><LimitRequire>1000</LimitRequire><LimitPrice>1000</LimitPrice><TopicContentSize>20000</TopicContentSize><ReplyContentSize>20000</ReplyContentSize><AllowUpload>true</AllowUpload><AttachType>.jpg|.gif|.jpeg|.rar|.zip|.png|.doc</AttachType><AttachSizePerDay>10240</AttachSizePerDay><AttachCountPerDay>10</AttachCountPerDay><AllowImage>true</AllowImage><AllowFlash>true</AllowFlash><AllowMedia>true</AllowMedia><AllowQuote>true</AllowQuote><AllowCode>true</AllowCode><AllowAccessForum>true</AllowAccessForum><AllowViewUserInfo>true</AllowViewUserInfo><AllowFade>true</AllowFade><UserSearch>2</UserSearch><AllowChangeStyle>true</AllowChangeStyle><AllowViewOnlineList>true</AllowViewOnlineList><AllowViewUserList>true</AllowViewUserList><AllowViewIP>false</AllowViewIP><AllowViewAttachList>true</AllowViewAttachList><AllowCustomHonor>true</AllowCustomHonor><UserCustomFace>5</UserCustomFace><UserSignature>3</UserSignature><SignatureSize>200</SignatureSize><AllowSendMessage>true</AllowSendMessage><MessageSize>1000</MessageSize><FavouriteCount>50</FavouriteCount><FriendCount>50</FriendCount></NormalPermission>', 0, 9)
$
insert into [<@'@>group]([type], groupname, LowestCredit, Stars, Color, Avatar, Permission, Cutline, CutlineOrder) values(3, '高级会员', 1000, 0, '#000000', '{IMGDIR}/online_member.gif', '<?xml version=''1.0'' encoding=''utf-16''?><NormalPermission xmlns:xsi=''http://www.w3.org/2001/XMLSchema-instance'' xmlns:xsd=''http://www.w3.org/2001/XMLSchema''><AllowAccess>true</AllowAccess><AllowNewVote>true</AllowNewVote><AllowVote>true</AllowVote><AllowNewTopic>true</AllowNewTopic><AllowNewReply>true</AllowNewReply><AllowViewElite>true</AllowViewElite><LimitRequire>5000</LimitRequire><LimitPrice>5000</LimitPrice><TopicContentSize>30000</TopicContentSize><ReplyContentSize>30000</ReplyContentSize><AllowUpload>true</AllowUpload><AttachType>.jpg|.gif|.jpeg|.rar|.zip|.png|.doc</AttachType><AttachSizePerDay>10240</AttachSizePerDay><AttachCountPerDay>10</AttachCountPerDay><AllowImage>true</AllowImage><AllowFlash>true</AllowFlash><AllowMedia>true</AllowMedia><AllowQuote>true</AllowQuote><AllowCode>true</AllowCode><AllowAccessForum>true</AllowAccessForum><AllowViewUserInfo>true</AllowViewUserInfo><AllowFade>true</AllowFade><UserSearch>2</UserSearch><AllowChangeStyle>true</AllowChangeStyle><AllowViewOnlineList>true</AllowViewOnlineList><AllowViewUserList>true</AllowViewUserList><AllowViewIP>false</AllowViewIP><AllowViewAttachList>true</AllowViewAttachList><AllowCustomHonor>true</AllowCustomHonor><UserCustomFace>7</UserCustomFace><UserSignature>3</UserSignature><SignatureSize>200</SignatureSize><AllowSendMessage>true</AllowSendMessage><MessageSize>5000</MessageSize><FavouriteCount>50</FavouriteCount><FriendCount>50</FriendCount></NormalPermission>', 0, 8)

";

        #endregion

        #region  初始化默认结构

        /// <summary>
        /// Default structure run by InitStructure: one test category, three test boards under
        /// category 1, and one link row with sort id 1, separated by '|'.
        /// </summary>
        private string initstructure = @"
insert into <@'@>category (CategoryName, Description) values('默认测试区', '默认测试区')

|

insert into <@'@>board(categoryid, boardname, Description) values(1, '测试版面1', '测试版面1')
|

insert into <@'@>board(categoryid, boardname, Description) values(1, '测试版面2', '测试版面2')
|

insert into <@'@>board(categoryid, boardname, Description) values(1, '测试版面3', '测试版面3')
|
insert into <@'@>link([Text], [Url], [Logo], [SortId]) values('DalroNia 官方', 'http://www.forum.example', 'images/logo/dalronia.gif', 1)


";
        #endregion

        #region 初始化默认用户

        /// <summary>
        /// Statements with $ADMIN$ and $PASSWORD$ tokens that InitUser replaces before running
        /// them. Because the administrator member is inserted first, an empty member table gives it
        /// UID 1, which the administrator insert refers to.
        /// </summary>
        private string inituser = @"

insert into [<@'@>member] ([username], [password], [email], [groupid], [joinip]) values('$ADMIN$', '$PASSWORD$', 'admin@forum.example', 5, '127.0.0.1')
|
insert into [<@'@>member] ([username], [password], [email], [groupid], [joinip]) values('匿名', '', 'admin@forum.example', 1, '127.0.0.1')
|
insert into [<@'@>administrator] ([uid], [username], [password]) values(1, '$ADMIN$', '$PASSWORD$')

";
        #endregion

        #region 初始化论坛经验等级

        /// <summary>
        /// The 26 level rows run by InitLevel, one '|'-separated insert each: name and star carry
        /// the level number, and post holds its threshold.
        /// </summary>
        private string initlevel = @"
insert into [<@'@>level]([name], post, star) values('0级', 0, 0)
|
insert into [<@'@>level]([name], post, star) values('1级', 25, 1)
|
insert into [<@'@>level]([name], post, star) values('2级', 50, 2)
|
insert into [<@'@>level]([name], post, star) values('3级', 100, 3)
|
insert into [<@'@>level]([name], post, star) values('4级', 200, 4)
|
insert into [<@'@>level]([name], post, star) values('5级', 350, 5)
|
insert into [<@'@>level]([name], post, star) values('6级', 550, 6)
|
insert into [<@'@>level]([name], post, star) values('7级', 800, 7)
|
insert into [<@'@>level]([name], post, star) values('8级', 1100, 8)
|
insert into [<@'@>level]([name], post, star) values('9级', 1450, 9)
|
insert into [<@'@>level]([name], post, star) values('10级', 1850, 10)
|
insert into [<@'@>level]([name], post, star) values('11级', 2300, 11)
|
insert into [<@'@>level]([name], post, star) values('12级', 2800, 12)
|
insert into [<@'@>level]([name], post, star) values('13级', 3350, 13)
|
insert into [<@'@>level]([name], post, star) values('14级', 3950, 14)
|
insert into [<@'@>level]([name], post, star) values('15级', 4600, 15)
|
insert into [<@'@>level]([name], post, star) values('16级', 5300, 16)
|
insert into [<@'@>level]([name], post, star) values('17级', 6050, 17)
|
insert into [<@'@>level]([name], post, star) values('18级', 6850, 18)
|
insert into [<@'@>level]([name], post, star) values('19级', 7700, 19)
|
insert into [<@'@>level]([name], post, star) values('20级', 8600, 20)
|
insert into [<@'@>level]([name], post, star) values('21级', 9550, 21)
|
insert into [<@'@>level]([name], post, star) values('22级', 10550, 22)
|
insert into [<@'@>level]([name], post, star) values('23级', 11600, 23)
|
insert into [<@'@>level]([name], post, star) values('24级', 13000, 24)
|
insert into [<@'@>level]([name], post, star) values('25级', 15000, 25)
";
        #endregion
	}
}
#endregion
