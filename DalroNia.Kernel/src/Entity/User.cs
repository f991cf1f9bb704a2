/*
 * Represents a forum member, filled either from the user cookie or from a database row. The
 * connection-only constructor reads the cookie and falls back to guest defaults when there is
 * none. The uid and username constructors query the member table and leave UID at 0 when no row
 * matches. A token built from the identity and credit fields binds the cookie together:
 * CalculateCredits rewrites it, and VerifyStatus recomputes it with the same concatenation to
 * reject altered cookies. Group and permission objects are fetched lazily through UserHandler and
 * kept on the instance, while the administrator and manager checks query on every access.
 */
namespace DalroNia.Kernel.Entity {
	/// <summary>
	/// 用户Entity
	/// </summary>
	public class User {
		/// <summary>
		/// 数据库连接
		/// </summary>
		private DalroNia.Provider.Connection _connection;

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="conn"></param>
		public User(DalroNia.Provider.Connection conn) {
			_connection = conn;
			// _personal must exist before Init runs, because the cookie path writes its properties
			// directly.
			_personal = new Personal();
			Init();
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="uid"></param>
		/// <param name="conn"></param>
		public User(int uid,DalroNia.Provider.Connection conn) {
			_connection = conn;
			_personal = new Personal();
			// _personal stays this blank instance when no member matches; otherwise InitByDataRow
			// replaces it.
			Init(uid);
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="username"></param>
		/// <param name="conn"></param>
		public User(string username,DalroNia.Provider.Connection conn) {
			_connection = conn;
			_personal = new Personal();
			Init(username);
		}

		private Group _group;
		public Group Group {
			get {
				if(_group == null) {
					// Resolved from the group id and Credit0 at first access and then kept, so
					// later changes to either field through the setters or CalculateCredits do not
					// refresh it.
					_group = DalroNia.Kernel.Handlers.UserHandler.GetGroup(_group_id,_credit0,_connection);
				}
				return _group;
			}
		}

		private int _uid;
		/// <summary>
		/// UID
		/// </summary>
		public int UID {
			get {
				return _uid;
			}
			set {
				_uid = value;
			}
		}

		private string _username;
		/// <summary>
		/// 用户名
		/// </summary>
		public string Username {
			get {
				return _username;
			}
			set {
				_username = value;
			}
		}

		private string _password;
		/// <summary>
		/// 密码
		/// </summary>
		public string Password {
			get {
				return _password;
			}
			set {
				_password = value;
			}
		}

		private int _group_id;
		/// <summary>
		/// 等级ID
		/// </summary>
		public int GroupId {
			get {
				return _group_id;
			}
			set {
				_group_id = value;
			}
		}

		/// <summary>
		/// 等级名称
		/// </summary>
		public string GroupName {
			get {
				return Group.Name;
			}
		}

		private int _credit0;
		/// <summary>
		/// 积分0
		/// </summary>
		public int Credit0 {
			get {
				return _credit0;
			}
			set {
				_credit0 = value;
			}
		}

		private int _credit1;
		/// <summary>
		/// 积分1
		/// </summary>
		public int Credit1 {
			get {
				return _credit1;
			}
			set {
				_credit1 = value;
			}
		}

		private System.DateTime _jointime;
		/// <summary>
		/// 注册时间
		/// </summary>
		public System.DateTime JoinTime {
			get {
				return _jointime;
			}
			set {
				_jointime = value;
			}
		}

		private bool _faded;
		/// <summary>
		/// 是否隐身登录
		/// </summary>
		public bool Faded {
			get {
				return _faded;
			}
			set {
				_faded = value;
			}
		}

		/// <summary>
		/// 初始化Cookie
		/// </summary>
		private void Init() {
			System.Web.HttpCookie cookie = DalroNia.Provider.CookieProvider.Get(DalroNia.Provider.CookieKey.UserKey);
			if(cookie != null) {
				// Any missing or malformed value makes int.Parse or DateTime.Parse throw, which
				// sends control to the catch block; NewMessages is the only numeric entry treated
				// as optional and defaulted to 0.
				try {
					_uid = int.Parse(cookie.Values["UID"]);
					_username = System.Web.HttpContext.Current.Server.UrlDecode(cookie.Values["Username"]);
					_group_id = int.Parse(cookie.Values["GroupId"]);
					_credit0 = int.Parse(cookie.Values["Credit0"]);
					_credit1 = int.Parse(cookie.Values["Credit1"]);
					_password = cookie.Values["Password"];
					_cookietoken = cookie.Values["Token"];
					_jointime = System.DateTime.Parse(System.Web.HttpContext.Current.Server.UrlDecode(cookie.Values["JoinTime"]));
					_faded = cookie.Values["Faded"] == DalroNia.Provider.Boolean.True;
					_new_messages = cookie.Values["NewMessages"] != null ? int.Parse(cookie.Values["NewMessages"]) : 0;
					_personal.Template = System.Web.HttpContext.Current.Server.UrlDecode(cookie.Values["Template"]);
					// A template name unknown to TemplateConfig falls back to the site default.
					if(TemplateConfig.GetTemplate(_personal.Template) == null)
						_personal.Template = DalroNia.Provider.Settings.Style.DefaultTemplate;
					_personal.DateFormat = System.Web.HttpContext.Current.Server.UrlDecode(cookie.Values["DateFormat"]);
					_personal.TimeFormat = System.Web.HttpContext.Current.Server.UrlDecode(cookie.Values["TimeFormat"]);
					_personal.TopicPageSize = int.Parse(cookie.Values["TopicPageSize"]);
					// Zero means no personal choice: a stored 0 gives the site TopicPageSize
					// setting, and the same rule follows for replies.
					if(_personal.TopicPageSize == 0)
						_personal.TopicPageSize = DalroNia.Provider.Settings.Style.TopicPageSize;
					_personal.ReplyPageSize = int.Parse(cookie.Values["ReplyPageSize"]);
					if(_personal.ReplyPageSize == 0)
						_personal.ReplyPageSize = DalroNia.Provider.Settings.Style.ReplyPageSize;
					_personal.TimeZone = int.Parse(cookie.Values["TimeZone"]);
					_personal.MessagePrompt = int.Parse(cookie.Values["MessagePrompt"]);
					_personal.MessageSound = cookie.Values["MessageSound"];
					_personal.FadedLogin = cookie.Values["FadedLogin"] == DalroNia.Provider.Boolean.True;
					_personal.ShowSignature = cookie.Values["ShowSignature"] == DalroNia.Provider.Boolean.True;
				}
				catch {
					// Dropping the unreadable cookie lets the next request take the guest branch
					// instead of failing on it again.
					DalroNia.Provider.CookieProvider.Remove(cookie);
					DalroNia.Kernel.Handlers.UtilityHandler.Prompt(DalroNia.Provider.Prompt.FailedInitDbCookie,null,"javascript:history.back(-1);","<<返回上一步",false);
				}
			}
			else {
				// Guest defaults. JoinTime is not set and stays DateTime.MinValue, so WaitToPost
				// sees an age of many years and returns false.
				_uid = 2;
				_username = DalroNia.Provider.Derivation.GuestUsername;
				_password = "";
				_credit0 = 0;
				_credit1 = 0;
				_cookietoken = "";
				_faded = false;
				// Group id 1 is what IsGuest tests, which lets VerifyStatus skip visitors without
				// a cookie.
				_group_id = 1;
				_personal.Template = DalroNia.Provider.Settings.Style.DefaultTemplate;
				_personal.DateFormat = DalroNia.Provider.Settings.Time.DateFormat;
				_personal.TimeFormat = DalroNia.Provider.Settings.Time.TimeFormat;
				_personal.TimeZone = DalroNia.Provider.Settings.Time.TimeZone;
				_personal.TopicPageSize = DalroNia.Provider.Settings.Style.TopicPageSize;
				_personal.ReplyPageSize = DalroNia.Provider.Settings.Style.ReplyPageSize;
				_new_messages = 0;
			}
		}

		/// <summary>
		/// 初始化用户
		/// </summary>
		private void Init(int uid) {
			System.Data.DataTable dt = DalroNia.Kernel.DALFactory.DataAccess.DataService.GetMemberById(uid,_connection);
			if(dt.Rows.Count < 1) {
				// UID 0 is the not-found marker read by Exists; the other fields keep their
				// defaults.
				_uid = 0;
				return;
			}
			InitByDataRow(dt.Rows[0]);
		}

		/// <summary>
		/// 初始化用户
		/// </summary>
		private void Init(string username) {
			username = DalroNia.Provider.Text.SqlEncode(username);
			System.Data.DataTable dt = DalroNia.Kernel.DALFactory.DataAccess.DataService.GetMemberByUsername(username,_connection);
			if(dt.Rows.Count < 1) {
				_uid = 0;
				return;
			}
			InitByDataRow(dt.Rows[0]);
		}

		/// <summary>
		/// 初始化用户
		/// </summary>
		private void InitByDataRow(System.Data.DataRow dr) {
			_uid = (int)dr["UID"];
			_username = dr["Username"].ToString();
			_group_id = (int)dr["GroupId"];
			_credit0 = (int)dr["Credit0"];
			_credit1 = (int)dr["Credit1"];
			_password = dr["Password"].ToString();
			// The token lives only in the cookie, so a database-loaded user carries none.
			_cookietoken = "";
			_faded = false;
			_jointime = (System.DateTime)dr["JoinTime"];
			// Personal settings are stored as XML; an empty column, or one that fails to
			// deserialize, yields a default Personal instead of an exception.
			if(dr["Personal"].ToString() != "") {
				try {
					_personal = (Personal)DalroNia.Provider.Serializer.XmlToObject(typeof(Personal),dr["Personal"].ToString());
				}
				catch {
					_personal = new Personal();
				}
			}
			else {
				_personal = new Personal();
			}
		}

		/// <summary>
		/// 验证用户信息是否正确 防止Cookie欺骗
		/// </summary>
		public void VerifyStatus() {
			// A guest without a user cookie has nothing to check.
			if(IsGuest && DalroNia.Provider.CookieProvider.Get(DalroNia.Provider.CookieKey.UserKey) == null)
				return;
			// The string joins group id, password, both credits, username, UID and join time in
			// the StandardDateTime format. It must stay in exactly the order used by
			// CalculateCredits, or every signed-in cookie would fail here.
			if(DalroNia.Provider.Text.Token(_group_id.ToString() + _password + _credit0.ToString() + _credit1.ToString() + _username + _uid.ToString() + _jointime.ToString(DalroNia.Provider.Format.StandardDateTime)) != _cookietoken) {
				// Removing the cookie makes the next request load as a guest.
				DalroNia.Provider.CookieProvider.Remove(DalroNia.Provider.CookieKey.UserKey);
				DalroNia.Kernel.Handlers.UtilityHandler.Prompt(DalroNia.Provider.Prompt.NotMatchCookieInfo,null,"javascript:history.back(-1);","<<返回上一步",true);
				return;
			}
		}

		private string _cookietoken;

		/// <summary>
		/// 统计用户积分 每一次都会更新COOKIE
		/// </summary>
		/// <param name="credit0"></param>
		/// <param name="credit1"></param>
		public void CalculateCredits(int credit0,int credit1) {
			System.Web.HttpCookie cookie = DalroNia.Provider.CookieProvider.Get(DalroNia.Provider.CookieKey.UserKey);
			// Without a cookie nothing changes, not even the in-memory credits.
			if(cookie == null)
				return;
			// Deltas are added. For example, a Credit0 of 120 with credit0 = -20 becomes 100.
			_credit0 += credit0;
			_credit1 += credit1;
			cookie.Values["Credit0"] = _credit0.ToString();
			cookie.Values["Credit1"] = _credit1.ToString();
			// The token is regenerated after the credit change so that VerifyStatus still matches
			// on the next request.
			cookie.Values["Token"] = _cookietoken = DalroNia.Provider.Text.Token(_group_id.ToString() + _password + _credit0.ToString() + _credit1.ToString() + _username + _uid.ToString() + _jointime.ToString(DalroNia.Provider.Format.StandardDateTime));
			// Browsers do not send the expiry back with a cookie. The stored Expires value, when
			// present and non-empty, is therefore parsed and reapplied before saving; without this
			// step the rewritten cookie would carry no expiry date of its own.
			if(cookie.Values["Expires"] != string.Empty) {
				if(cookie.Values["Expires"] != null)
					cookie.Expires = System.DateTime.Parse(cookie.Values["Expires"]);
			}
			DalroNia.Provider.CookieProvider.Save(cookie);
		}

		/// <summary>
		/// 保存个性设置 同时更新Cookie
		/// </summary>
		public void SavePersonal() {
			System.Web.HttpCookie cookie = DalroNia.Provider.CookieProvider.Get(DalroNia.Provider.CookieKey.UserKey);
			if(cookie == null)
				return;
			// These are the values Init reads back. DateFormat is URL-encoded to match the
			// UrlDecode there. The token is left alone because no personal setting is part of it.
			cookie.Values["ShowSignature"] = _personal.ShowSignature ? DalroNia.Provider.Boolean.True : DalroNia.Provider.Boolean.False;
			cookie.Values["Template"] = _personal.Template;
			cookie.Values["DateFormat"] = System.Web.HttpContext.Current.Server.UrlEncode(_personal.DateFormat);
			cookie.Values["TimeFormat"] = _personal.TimeFormat;
			cookie.Values["TimeZone"] = _personal.TimeZone.ToString();
			cookie.Values["TopicPageSize"] = _personal.TopicPageSize.ToString();
			cookie.Values["ReplyPageSize"] = _personal.ReplyPageSize.ToString();
			cookie.Values["MessagePrompt"] = _personal.MessagePrompt.ToString();
			cookie.Values["MessageSound"] = _personal.MessageSound;
			cookie.Values["FadedLogin"] = _personal.FadedLogin ? DalroNia.Provider.Boolean.True : DalroNia.Provider.Boolean.False;
			if(cookie.Values["Expires"] != string.Empty) {
				if(cookie.Values["Expires"] != null)
					cookie.Expires = System.DateTime.Parse(cookie.Values["Expires"]);
			}
			DalroNia.Provider.CookieProvider.Save(cookie);
			// The member row's Personal column receives the SQL-encoded string form of _personal.
			// This is the column InitByDataRow later deserializes for the uid and username
			// constructors.
			string sql = @"UPDATE [<@'@>Member] SET
			[Personal]='" + DalroNia.Provider.Text.SqlEncode(_personal.ToString()) + @"'
			WHERE [UID]=" + _uid.ToString();
			_connection.ExecuteNonQuery(sql);
		}

		private int _new_messages;
		/// <summary>
		/// 新消息总数
		/// </summary>
		public int NewMessages {
			get {
				return _new_messages;
			}
			set {
				_new_messages = value;
			}
		}

		/// <summary>
		/// 统计新消息 每次都会更新COOKIE
		/// </summary>
		/// <param name="conn"></param>
		public void SeekNewMessages(DalroNia.Provider.Connection conn) {
			System.Data.DataTable dt;
			// One table of messages sent in the last 45 days, for all recipients, is cached under
			// a single key and shared by every user; it is queried only on a cache miss.
			object cache = DalroNia.Provider.CacheProvider.Get(DalroNia.Provider.CacheKey.NewMessages);
			if(cache == null) {
				string sql = @"SELECT [Readed],[RecipientId] FROM [<@'@>Message] WHERE [SendTime] >= " + DalroNia.Kernel.DALFactory.DataAccess.DataService.DateVar(System.DateTime.Now.AddDays(-45).ToString("yyyy-MM-dd"));
				dt = conn.ExecuteQuery(sql);
				DalroNia.Provider.CacheProvider.Set(DalroNia.Provider.CacheKey.NewMessages,dt,null);
			}
			else {
				dt = cache as System.Data.DataTable;
			}
			// Counts this user's unread rows in the shared table. For example, three rows with
			// Readed=0 and RecipientId equal to UID give 3.
			int new_messages = dt.Select("[Readed]=0 AND [RecipientId]=" + _uid.ToString()).Length;
			// The cookie is rewritten only when the count differs from the value loaded from it.
			if(new_messages != _new_messages) {
				System.Web.HttpCookie cookie = DalroNia.Provider.CookieProvider.Get(DalroNia.Provider.CookieKey.UserKey);
				cookie.Values["NewMessages"] = new_messages.ToString();
				if(cookie.Values["Expires"] != string.Empty) {
					if(cookie.Values["Expires"] != null)
						cookie.Expires = System.DateTime.Parse(cookie.Values["Expires"]);
				}
				DalroNia.Provider.CookieProvider.Save(cookie);
			}
		}

		/// <summary>
		/// 管理员管理权限
		/// </summary>
		public ManagePermission ManagePermission {
			get {
				if(_managepermission == null) {
					// Loaded on first access and kept for the life of the instance.
					_managepermission = DalroNia.Kernel.Handlers.UserHandler.GetManagePermission(_uid,_connection);
				}
				return _managepermission;
			}
		}

		/// <summary>
		/// 验证用户是不是为管理员
		/// </summary>
		public bool IsAdministrator {
			get {
				System.Data.DataTable ds;
				ds = DalroNia.Kernel.Handlers.UserHandler.GetAdministratorList(_connection);
				// The administrator list is fetched on every access and filtered by UID. A
				// matching row with a null Expirty never expires; otherwise the row counts only
				// until that time passes.
				System.Data.DataRow[] drs = ds.Select("[UID]=" + _uid);
				if(drs.Length < 1)
					return false;
				else {
					if(drs[0]["Expirty"] is System.DBNull)
						return true;
					else {
						if((System.DateTime)drs[0]["Expirty"] < System.DateTime.Now)
							return false;
						else
							return true;
					}
				}
			}
		}

		/// <summary>
		/// 是否为指定版面的版主
		/// </summary>
		public bool ModeratorOf(int boardid) {
			return DalroNia.Kernel.Handlers.UserHandler.ModeratorOf(_uid,boardid,_connection);
		}

		/// <summary>
		/// 版主对应版面权限
		/// </summary>
		public ModeratorPermission GetModeratorPermission(int boardid) {
			// Only one board's permissions are cached. Asking for board 3, then 5, then 5 fetches
			// twice, and returning to 3 fetches again.
			if(_moderatorpermissions == null || _moderatorboardid != boardid) {
				_moderatorpermissions = DalroNia.Kernel.Handlers.UserHandler.GetModeratorPermission(_uid,boardid,_connection);
				_moderatorboardid = boardid;
			}
			return _moderatorpermissions;
		}

		/// <summary>
		/// 普通权限
		/// </summary>
		public NormalPermission NormalPermission {
			get {
				if(_groupppermissions == null) {
					// Managers take the Normal part of their management permissions, and everyone
					// else is resolved from group id and Credit0. The result is then kept, like
					// Group.
					if(!IsManager) {
						_groupppermissions = DalroNia.Kernel.Handlers.UserHandler.GetNormalPermission(_group_id,_credit0,_connection);
					}
					else {
						_groupppermissions = ManagePermission.Normal;
					}
				}
				return _groupppermissions;
			}
		}

		/// <summary>
		/// 注册用户验证是否为管理员或版主
		/// </summary>
		public bool IsManager {
			get {
				// Queried each time it is read, including on NormalPermission's first access.
				return DalroNia.Kernel.Handlers.UserHandler.IsManager(_uid,_connection);
			}
		}

		/// <summary>
		/// 是不是超级主持
		/// </summary>
		public bool IsSuperModerator {
			get {
				return _group_id == 4;
			}
		}

		/// <summary>
		/// 是否是版主
		/// </summary>
		public bool IsModerator {
			get {
				if(_group_id == 3)
					return true;
				else
					return false;
			}
		}

		/// <summary>
		/// 是不是普通会员
		/// </summary>
		public bool IsNormalMember {
			get {
				return _group_id == 2;
			}
		}

		/// <summary>
		/// 是不是管理员群组
		/// </summary>
		public bool IsAdmin {
			get {
				return _group_id == 5;
			}
		}

		/// <summary>
		/// 是不是游客群组
		/// </summary>
		public bool IsGuest {
			get {
				return _group_id == 1;
			}
		}

		/// <summary>
		/// 用户是否处于注册后几分钟之后才能发言的状态
		/// </summary>
		public bool WaitToPost {
			get {
				// The group test runs first and costs nothing, while IsAdministrator queries the
				// administrator list.
				if(IsAdmin)
					return false;
				if(IsAdministrator)
					return false;
				System.DateTime now = System.DateTime.Now;
				System.TimeSpan ts = now.Subtract(_jointime);
				// For example, with a 10-minute setting, a member who joined 4 minutes ago gets
				// true, and one who joined 10 or more minutes ago gets false.
				if(ts.TotalMinutes >= DalroNia.Provider.Settings.Access.WaitMinutesToPostAfterReg)
					return false;
				else
					return true;
			}
		}

		/// <summary>
		/// 是否有新消息 只有在新消息大于零并且不处于新消息页时返回真
		/// </summary>
		public bool HasNewMessage {
			get {
				// The URL test is case-insensitive, so any address containing newmessages
				// suppresses the prompt.
				if(_new_messages != 0 && DalroNia.Provider.Fetch.CurrentUrl.ToLower().IndexOf("newmessages") == -1)
					return true;
				return false;
			}
		}

		/// <summary>
		/// 是否使用消息音乐
		/// </summary>
		public bool UseMessageSound {
			get {
				return _personal.MessageSound != "";
			}
		}

		/// <summary>
		/// 用户是否存在数据库
		/// </summary>
		public bool Exists {
			get {
				// Only a failed uid or username lookup sets 0 here.
				if(_uid == 0)
					return false;
				return true;
			}
		}

		private Personal _personal;
		public Personal personal {
			get {
				return _personal;
			}
			set {
				_personal = value;
			}
		}
		private ModeratorPermission _moderatorpermissions;
		/// <summary>
		/// The board that the cached moderator permissions belong to; it is read together with
		/// _moderatorpermissions.
		/// </summary>
		private int _moderatorboardid;
		private ManagePermission _managepermission;
		private NormalPermission _groupppermissions;

		/// <summary>
		/// 版面权限
		/// </summary>
		private BoardPermission _boardpermission;
		/// <summary>
		/// Never filled by this class; callers assign it.
		/// </summary>
		public BoardPermission BoardPermission {
			get {
				return _boardpermission;
			}
			set {
				_boardpermission = value;
			}
		}
	}
}
