/*
 * Serves user, group and permission lookups and user actions for the forum. The group,
 * administrator, manager and moderator tables go through a get-or-load cache keyed by fixed
 * strings, and the permission helpers filter those tables with DataTable.Select. CheckLogin
 * validates a Member row and passes it to SaveLogin, which writes the CV-Login cookie with a Token
 * from Text.Token over group, password, credits, name, UID and join time. ResetPassword rebuilds
 * that Token, so both must join the fields in the same order. The friend, idol and name-based
 * message methods check input, and on failure close the connection and call UtilityHandler.Prompt.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Xml;
using DalroNia.Kernel.Entity;
using DalroNia.Provider;
 
using static DalroNia.Kernel.DALFactory.DataAccess;

namespace DalroNia.Kernel.Handlers
{
    /// <summary>
    /// 用户处理器
    /// </summary>
    public class UserHandler
    {
        /// <summary>
        /// 获取用户组列表
        /// </summary>
        public static DataTable GetGroupList(Connection conn)
        {
            DataTable dt;
            // A null from CacheProvider.Get means nothing is cached, so the list is loaded from
            // DataService and stored under the same key. Later calls cast the cached object back
            // to DataTable until that key is removed.
            object cache = CacheProvider.Get("Cache_UserGroupList");
            if (null == cache)
            {
                dt = DataService.GetGroupList(conn);
                CacheProvider.Set("Cache_UserGroupList", dt, null);
            }
            else
            {
                dt = (DataTable)cache;
            }
            return dt;
        }
        /// <summary>
        /// 获取管理员列表
        /// </summary>
        public static DataTable GetAdministratorList(Connection conn)
        {
            DataTable administratorlist;
            object cache = CacheProvider.Get("Cache_AdministratorList");
            if (null == cache)
            {
                // Rows with UID 0 are left out and the rest are ordered by UID. The whole row,
                // Password column included, is cached under Cache_AdministratorList.
                administratorlist = conn.ExecuteQuery("SELECT Id,UID,Username,Password,Permission,Expirty,Logins,LastTime,LastIp,AddTime FROM [<@'@>Administrator] WHERE UID != 0 ORDER BY UID");
                CacheProvider.Set("Cache_AdministratorList", administratorlist, null);
            }
            else
            {
                administratorlist = (DataTable)cache;
            }
            return administratorlist;
        }
        /// <summary>
        /// 获管理员列表
        /// </summary>
        public static DataTable GetManagerList(Connection conn)
        {
            DataTable managerlist;
            object cache = CacheProvider.Get("Cache_ManagerList");
            if (null == cache)
            {
                // Only UID, AddTime, Expirty and Permission are loaded. GetManagePermission reads
                // Permission and IsManager reads Expirty from this cached table.
                managerlist = conn.ExecuteQuery("SELECT UID,AddTime,Expirty,Permission FROM [<@'@>Manager] WHERE UID != 0 ORDER BY UID");
                CacheProvider.Set("Cache_ManagerList", managerlist, null);
            }
            else
            {
                managerlist = (DataTable)cache;
            }
            return managerlist;
        }
        /// <summary>
        /// 获取版主列表
        /// </summary>
        public static DataTable GetModeratorList(Connection conn)
        {
            DataTable moderatorlist;
            object cache = CacheProvider.Get("Cache_ModeratorList");
            if (null == cache)
            {
                // Unlike the administrator and manager lists, UID 0 is not filtered out here.
                // ModeratorOf and GetModeratorPermission look up rows by the UID and BoardId pair.
                moderatorlist = conn.ExecuteQuery("SELECT UID,BoardId,Username,Permission FROM [<@'@>Moderator] ORDER BY UID,BoardId");
                CacheProvider.Set("Cache_ModeratorList", moderatorlist, null);
            }
            else
            {
                moderatorlist = (DataTable)cache;
            }
            return moderatorlist;
        }
        /// <summary>
        /// 获取用户组
        /// </summary>
        public static Group GetGroup(int groupid, int credit, Connection conn)
        {
            Group group;
            DataTable dt = GetGroupList(conn);
            if (dt == null)
            {
                return null;
            }
            DataRow[] dr;
            // For groupid 2 with a real credit, the group comes from the credit bands. Any other
            // groupid, or the value -10000 passed by the id-only overload and by the fallback,
            // uses a plain id lookup.
            if (groupid == 2 && credit != -10000)
            {
                // Takes every band whose LowestCredit is at or below the credit, highest first, so
                // dr[0] is the top band reached. Example: bands at 0, 100 and 500 with credit 250
                // give rows 100 then 0, and the 100 band is used.
                dr = dt.Select("LowestCredit <= " + credit, "LowestCredit desc");
            }
            else
            {
                dr = dt.Select("id=" + groupid);
            }
            // No match, whether an unknown id or a credit below every band, falls back to a direct
            // lookup of the row with id 2.
            if (dr.Length <= 0)
            {
                return GetGroup(2, -10000, conn);
            }
            group = new Group();
            group.Initialize(dr[0]);
            return group;
        }
        /// <summary>
        /// 按编号获取用户组（不按积分换算）
        /// </summary>
        public static Group GetGroup(int groupid, GroupDomain domain, Connection conn)
        {
            // The domain argument is not read. Passing -10000 forces the id-based branch of
            // GetGroup even when groupid is 2.
            return GetGroup(groupid, -10000, conn);
        }
        /// <summary>
        /// 获取用户组名称
        /// </summary>
        public static string GroupName(int groupid, int credit, Connection conn)
        {
            // Follows the same credit rules as GetGroup, so for groupid 2 the name is that of the
            // credit band reached, not of row 2 itself.
            return GetGroup(groupid, credit, conn).Name;
        }
        /// <summary>
        /// 检查用户IP是否已被禁止
        /// </summary>
        public static bool DeniedIp(Connection conn)
        {
            // Text.Ip2Int turns the client address from Fetch.UserIp into a number, so DataService
            // can compare it as a long.
            long ip = Text.Ip2Int(Fetch.UserIp);
            return DataService.DeniedIp(ip, conn);
        }
        /// <summary>
        /// 检查登陆，并获取用户个性化设置
        /// </summary>
        public static void CheckLogin(bool useduid, string id, string password, string question, string answer, int savedays, string template, int fadedlogin, Connection conn)
        {
            // Checks run in a fixed order: IP ban, account exists, temporary lock, password,
            // approval, exact username, security question. Each failure closes the connection,
            // removes CV-Login_UID and prompts.
            if (DeniedIp(conn))
            {
                conn.Close();
                CookieProvider.Remove("CV-Login_UID");
                UtilityHandler.Prompt("抱歉，因您违反论坛的可访问性规定，暂时被限制访问本论坛。");
            }
            string wherestring = "SELECT * FROM [<@'@>Member] WHERE ";
            if (useduid)
            {
                int uidvalue;
                // A non-numeric id leaves uidvalue at 0, so the query then looks for UID 0.
                int.TryParse(id, out uidvalue);
                wherestring = wherestring + "UID = " + uidvalue.ToString();
            }
            else
            {
                // The name is escaped by Text.SqlEncode and quoted before being added to the SQL
                // text.
                wherestring = wherestring + "Username = '" + Text.SqlEncode(id) + "'";
            }
            DataTable dt = conn.ExecuteQuery(wherestring);
            if (dt.Rows.Count < 1)
            {
                conn.Close();
                CookieProvider.Remove("CV-Login_UID");
                UtilityHandler.Prompt("抱歉，用户名不存在<br />请返回重试。", "microcool", "返回上一页", "javascript:history.back();", true);
            }
            DataRow dr = dt.Rows[0];
            // A lock only blocks while UnlockTime is later than today. A locked row with a null or
            // past UnlockTime passes this check.
            if ((bool)dr["Locked"] && !(dr["UnlockTime"] is System.DBNull) && (DateTime)dr["UnlockTime"] > DateTime.Today)
            {
                string timebanned = ((DateTime)dr["UnlockTime"]).ToString("yyyy年M月d日");
                conn.Close();
                CookieProvider.Remove("CV-Login_UID");
                UtilityHandler.Prompt("抱歉，该帐号暂时被限制登录至" + timebanned);
            }
            // Text.ComparePassword gets the stored Password column first and the supplied password
            // second.
            if (!Text.ComparePassword((string)dr["Password"], password))
            {
                conn.Close();
                CookieProvider.Remove("CV-Login_UID");
                UtilityHandler.Prompt("密码错误", "microcool", "返回上一页", "javascript:history.back();", true);
            }
            if (!(bool)dr["Approved"])
            {
                conn.Close();
                CookieProvider.Remove("CV-Login_UID");
                UtilityHandler.Prompt("您已经被论坛管理员锁定，暂时无法登录。<br />如有疑问，请联系论坛管理员。", "microcool", "返回上一页", "javascript:history.back();", true);
            }
            // C# != compares ordinally, so the typed name must match the stored Username exactly,
            // even when the query matched the row.
            if (!useduid && (string)dr["Username"] != id)
            {
                conn.Close();
                CookieProvider.Remove("CV-Login_UID");
                UtilityHandler.Prompt("抱歉，用户名不存在<br />请返回重试。");
            }
            // The question is only enforced when the stored LoginQuestion is non-empty. Both
            // question and answer must then match exactly.
            if (dr["LoginQuestion"].ToString() != "")
            {
                if (question != dr["LoginQuestion"].ToString() || answer != dr["LoginAnswer"].ToString())
                {
                    conn.Close();
                    CookieProvider.Remove("CV-Login_UID");
                    UtilityHandler.Prompt("问题答案错误");
                }
            }
            int uid = (int)dr["UID"];
            Personal person = null;
            // Settings are stored as XML in the Personal column. XML that fails to deserialize
            // falls back to a default Personal, so bad settings never block a login.
            if (dr["Personal"].ToString() != "")
            {
                try
                {
                    person = (Personal)Serializer.XmlToObject(typeof(Personal), dr["Personal"].ToString());
                }
                catch
                {
                    person = new Personal();
                }
            }
            else
            {
                person = new Personal();
            }
            // An empty template keeps the saved one.
            if (template != "")
            {
                person.Template = template;
            }
            // fadedlogin has three states: 2 keeps the saved flag, 1 turns it on, and any other
            // value turns it off.
            if (fadedlogin != 2)
            {
                person.FadedLogin = fadedlogin == 1;
            }
            // The password passed on is the one the caller supplied, not the stored column, so the
            // cookie Token is built from the entered value.
            SaveLogin(uid, dr["Username"].ToString(), (int)dr["Groupid"], (int)dr["Credit0"], (int)dr["Credit1"], password, (DateTime)dr["Jointime"], person, savedays);
            // LastTime is read before the UPDATE below changes it. Moving that UPDATE first would
            // always give a gap under 24 hours and no login credits would be awarded.
            TimeSpan ts = DateTime.Now.Subtract((DateTime)dr["LastTime"]);
            // Credits are awarded when at least 24 hours have passed. Example: a last visit 30
            // hours ago gives 30 and is awarded, while 23.5 is not.
            if (!(ts.TotalHours < 24.0))
            {
                CalculateCredits(uid, Action.Login, conn);
            }
            conn.ExecuteNonQuery("UPDATE [<@'@>Member] SET LastTime = " + DataService.Now() + ", lastip = '" + Text.SqlEncode(Fetch.UserIp) + "' WHERE uid = " + uid.ToString());
            CacheProvider.Remove("Cache_UserGroup_");
        }
        /// <summary>
        /// 保存登录
        /// </summary>
        /// <param name="uid">用户ID</param>
        /// <param name="username">用户名</param>
        /// <param name="groupid">组ID</param>
        /// <param name="credit0">积分</param>
        /// <param name="credit1">金钱</param>
        /// <param name="password">密码</param>
        /// <param name="jointime">加入时间</param>
        /// <param name="personal">个性化设置</param>
        /// <param name="savedays">config保存天数</param>
        public static void SaveLogin(int uid, string username, int groupid, int credit0, int credit1, string password, DateTime jointime, Personal personal, int savedays)
        {
            // An existing CV-Login cookie is reused. Values this method does not set, such as
            // LastListVisitTime and a stored Expires, are kept.
            HttpCookie Cookie = CookieProvider.Get("CV-Login");
            if (Cookie == null)
            {
                Cookie = CookieProvider.Set("CV-Login");
            }
            Cookie.Values["UID"] = uid.ToString();
            Cookie.Values["username"] = HttpContext.Current.Server.UrlEncode(username.Trim());
            Cookie.Values["groupid"] = groupid.ToString();
            Cookie.Values["Credit0"] = credit0.ToString();
            Cookie.Values["Credit1"] = credit1.ToString();
            // Fields are joined without separators in this order: group, password, credit0,
            // credit1, username, uid, join time. Only the HH:mm:ss part of jointime is used.
            // ResetPassword repeats this order.
            Cookie.Values["Token"] = Text.Token(string.Concat(new string[] { groupid.ToString(), password, credit0.ToString(), credit1.ToString(), username, uid.ToString(), jointime.ToString("HH:mm:ss") }));
            Cookie.Values["Password"] = password;
            Cookie.Values["JoinTime"] = jointime.ToString("yyyy-MM-dd HH:mm:ss");
            Cookie.Values["Faded"] = personal.FadedLogin ? "1" : "0";
            // Empty template and time or date formats fall back to the site Settings before URL
            // encoding.
            Cookie.Values["Template"] = HttpContext.Current.Server.UrlEncode((personal.Template == "") ? Settings.Style.DefaultTemplate : personal.Template);
            Cookie.Values["TimeFormat"] = HttpContext.Current.Server.UrlEncode((personal.TimeFormat == "") ? Settings.Time.TimeFormat : personal.TimeFormat);
            Cookie.Values["DateFormat"] = HttpContext.Current.Server.UrlEncode((personal.DateFormat == "") ? Settings.Time.DateFormat : personal.DateFormat);
            // A page size of 0 means the site's default page size is stored.
            Cookie.Values["TopicPageSize"] = ((personal.TopicPageSize != 0) ? personal.TopicPageSize.ToString() : Settings.Style.TopicPageSize.ToString());
            Cookie.Values["ReplyPageSize"] = ((personal.ReplyPageSize != 0) ? personal.ReplyPageSize.ToString() : Settings.Style.ReplyPageSize.ToString());
            // A TimeZone of 9999 is replaced by the site's time zone setting.
            Cookie.Values["TimeZone"] = ((personal.TimeZone != 9999) ? personal.TimeZone.ToString() : Settings.Time.TimeZone.ToString());
            Cookie.Values["MessagePrompt"] = personal.MessagePrompt.ToString();
            Cookie.Values["MessageSound"] = personal.MessageSound;
            Cookie.Values["FadedLogin"] = personal.FadedLogin ? "1" : "0";
            Cookie.Values["ShowSignature"] = personal.ShowSignature ? "1" : "0";
            // A positive savedays makes the cookie last until midnight that many days ahead and
            // also stores that moment in Expires. Example: savedays 30 gives today at 00:00 plus
            // 30 days.
            if (savedays > 0)
            {
                Cookie.Expires = DateTime.Today.AddDays(savedays);
                Cookie.Values["Expires"] = DateTime.Today.AddDays(savedays).ToString("yyyy-MM-dd HH:mm:ss");
            }
            else if ((Cookie.Values["Expires"] != string.Empty) && (Cookie.Values["Expires"] != null))
            {
                Cookie.Expires = DateTime.Parse(Cookie.Values["Expires"]);
            }
            CookieProvider.Save(Cookie);
        }
        /// <summary>
        /// 重置密码
        /// </summary>
        public static void ResetPassword(User user, string password)
        {
            HttpCookie Cookie = CookieProvider.Get("CV-Login");
            if (Cookie == null)
            {
                UtilityHandler.Prompt("本论坛使用 Cookie 记录保持用户登录状态，请开启 Cookie 后重试。");
            }
            // Only Token and Password are replaced. The Token is rebuilt from the user's current
            // group, credits, name, UID and join time in the same order as SaveLogin.
            Cookie.Values["Token"] = Text.Token(string.Concat(new string[] { user.GroupId.ToString(), password, user.Credit0.ToString(), user.Credit1.ToString(), user.Username, user.UID.ToString(), user.JoinTime.ToString("HH:mm:ss") }));
            Cookie.Values["Password"] = password;
            CookieProvider.Save(Cookie);
        }
        /// <summary>
        /// 获取上次列表访问时间
        /// </summary>
        public static DateTime GetListVisitTime()
        {
            HttpCookie Cookie = CookieProvider.Get("CV-Login");
            // With no cookie or an empty value, the time two hours ago is returned. A missing key
            // gives null and reaches the same fallback at the end.
            if ((Cookie == null) || (Cookie.Values["LastListVisitTime"] == string.Empty))
            {
                return DateTime.Now.AddMinutes(-120.0);
            }
            if (Cookie.Values["LastListVisitTime"] != null)
            {
                // A stored value goes through DateTime.Parse, which throws FormatException if the
                // text is not a date.
                return DateTime.Parse(Cookie.Values["LastListVisitTime"]);
            }
            return DateTime.Now.AddMinutes(-120.0);
        }
        /// <summary>
        /// 计算操作的效验值，比如修改用户权限，需要用户密码的效验值做验证。
        /// </summary>
        public static string OperationToken(User user, string operattion)
        {
            // Binds the token to the operation name, the current session ID and the user's UID,
            // group and join time. The same operation gives a different token in another session.
            return Text.Token(string.Concat(new string[] { operattion, HttpContext.Current.Session.SessionID, user.UID.ToString(), user.GroupId.ToString(), user.JoinTime.ToString("HH:mm:ss") }));
        }
        /// <summary>
        /// 添加好友
        /// </summary>
        public static void AddFriend(User user, int fid, string desc, Connection conn)
        {
            int count;
            // Order matters: guest, self-add, target exists, and duplicate are each checked before
            // the INSERT, each with its own prompt.
            if (user.IsGuest)
            {
                conn.Close();
                UtilityHandler.Prompt("您尚未登录", null, "返回上一页", "javascript:history.back();", true);
            }
            if (user.UID == fid)
            {
                conn.Close();
                UtilityHandler.Prompt("自己不能添加自己为好友");
            }
            string sql = "SELECT COUNT(*) FROM [<@'@>Member] WHERE uid =" + fid.ToString();
            // ExecuteScalar's COUNT(*) result is cast straight to int. Zero means no Member row
            // has that uid.
            count = (int)conn.ExecuteScalar(sql);
            if (count == 0)
            {
                conn.Close();
                UtilityHandler.Prompt("指定的用户不存在");
            }
            // A pair that already exists is rejected, so each (UID, FriendId) pair is inserted at
            // most once by this method.
            sql = "SELECT COUNT(*) FROM [<@'@>Friend] WHERE UID =" + user.UID.ToString() + " AND FriendId =" + fid.ToString();
            count = (int)conn.ExecuteScalar(sql);
            if (count != 0)
            {
                conn.Close();
                UtilityHandler.Prompt("用户已存在");
                return;
            }
            string[] strArray = new string[7];
            strArray[0] = "INSERT INTO [<@'@>Friend] (UID, FriendId, AddTime, Description) VALUES (";
            strArray[1] = user.UID.ToString();
            strArray[2] = ",";
            strArray[3] = fid.ToString();
            // GETDATE() sets AddTime on the database server. The description is escaped by
            // Text.SqlEncode before going into the quotes.
            strArray[4] = ",GETDATE(),'";
            strArray[5] = Text.SqlEncode(desc);
            strArray[6] = "')";
            sql = string.Concat(strArray);
            conn.ExecuteNonQuery(sql);
        }
        /// <summary>
        /// 添加偶像
        /// </summary>
        public static void AddIdol(User user, int idolid, string desc, Connection conn)
        {
            string sql;
            if (user.IsGuest)
            {
                conn.Close();
                UtilityHandler.Prompt("您尚未登录", null, "返回上一页", "javascript:history.back();", true);
            }
            if (user.UID == idolid)
            {
                conn.Close();
                UtilityHandler.Prompt("自己不能添加自己为偶像");
            }
            sql = "SELECT COUNT(*) FROM [<@'@>Member] WHERE uid = " + idolid.ToString();
            if (((int)conn.ExecuteScalar(sql)) == 0)
            {
                conn.Close();
                UtilityHandler.Prompt("指定的用户不存在");
            }
            // Adoration rows are keyed by the follower in IdolaterId and the followed user in
            // IdolId. An existing pair stops the insert.
            sql = "SELECT COUNT(*) FROM [<@'@>Adoration] WHERE IdolaterId = " + user.UID.ToString() + " AND IdolId = " + idolid.ToString();
            if (((int)conn.ExecuteScalar(sql)) != 0)
            {
                conn.Close();
                UtilityHandler.Prompt("用户已存在");
                return;
            }
            // Builds the same shape of INSERT as AddFriend, with server time from GETDATE() and an
            // escaped description.
            sql = "INSERT INTO [<@'@>Adoration] (IdolaterId, IdolId, AddTime, IdolsDescription) VALUES (" + user.UID.ToString() + "," + idolid.ToString() + ",GETDATE(),'" + Text.SqlEncode(desc) + "')";
            conn.ExecuteNonQuery(sql);
        }
        /// <summary>
        /// 发短信
        /// </summary>
        public static void SendMessage(User user, string recipient, string title, string body, Connection conn)
        {
            User u;
            string sql;
            // Self-sending is detected by comparing usernames, since the recipient comes in as a
            // name.
            if (user.Username == recipient)
            {
                conn.Close();
                UtilityHandler.Prompt("不能给自己发送短信");
            }
            // The recipient is loaded by name; User.Exists reports whether such a member was
            // found.
            u = new User(recipient, conn);
            if (!u.Exists)
            {
                conn.Close();
                UtilityHandler.Prompt("指定的用户不存在，信短已被取消");
            }
            // Every text field, sender and recipient names included, goes through Text.SqlEncode.
            // SendTime comes from GETDATE().
            sql = string.Format("INSERT INTO [<@'@>Message] (SenderId, SenderName, RecipientId, RecipientName, Title, SendTime, Body) VALUES ({0},'{1}',{2},'{3}','{4}',GETDATE(),'{5}')", new object[] { user.UID, Text.SqlEncode(user.Username), u.UID, Text.SqlEncode(u.Username), Text.SqlEncode(title), Text.SqlEncode(body) });
            conn.ExecuteNonQuery(sql);
            // Removing CacheKey.NewMessages makes the cached new-message data reload on next use.
            CacheProvider.Remove(CacheKey.NewMessages);
        }
        /// <summary>
        /// 发短信
        /// </summary>
        public static void SendMessage(User user, int uid, string title, string body, Connection conn)
        {
            // Unlike the name-based overload, self-sending and unknown recipients return silently,
            // with no prompt and no insert.
            if (user.UID == uid)
            {
                return;
            }
            User u = new User(uid, conn);
            if (!u.Exists)
            {
                return;
            }
            string sql = string.Format("INSERT INTO [<@'@>Message] (SenderId, SenderName, RecipientId, RecipientName, Title, SendTime, Body) VALUES ({0},'{1}',{2},'{3}','{4}',GETDATE(),'{5}')", new object[] { user.UID, Text.SqlEncode(user.Username), u.UID, Text.SqlEncode(u.Username), Text.SqlEncode(title), Text.SqlEncode(body) });
            conn.ExecuteNonQuery(sql);
            CacheProvider.Remove(CacheKey.NewMessages);
        }
        /// <summary>
        /// 管理员发短信
        /// </summary>
        public static void SendMessage(int uid, string title, string body, Connection conn)
        {
            User u = new User(uid, conn);
            if (!u.Exists)
            {
                return;
            }
            // System messages use SenderId 0 and the fixed sender name shown here in place of a
            // real user.
            string sql = string.Format("INSERT INTO [<@'@>Message] (SenderId, SenderName, RecipientId, RecipientName, Title, SendTime, Body) VALUES ({0},'{1}',{2},'{3}','{4}',GETDATE(),'{5}')", new object[] { 0, "系统消息", u.UID, Text.SqlEncode(u.Username), Text.SqlEncode(title), Text.SqlEncode(body) });
            conn.ExecuteNonQuery(sql);
            CacheProvider.Remove(CacheKey.NewMessages);
        }
        /// <summary>
        /// 修改用户积分
        /// </summary>
        /// <param name="uid">用户ID</param>
        /// <param name="action">操作代码</param>
        public static void CalculateCredits(int uid, Action action, Connection conn)
        {
            // Creditsolution.config is loaded from disk on every call. Setting XmlResolver to null
            // stops external entities or DTDs from being fetched while loading.
            string path = Fetch.MapPath("/config/Creditsolution.config");
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(path);
            // The Action's numeric value picks the root's child node by position, so the node
            // order in the config must follow the Action values.
            XmlNode creditsactionnode = doc.DocumentElement.ChildNodes[(int)action];
            string sql = "UPDATE [<@'@>Member] SET ";
            // Child 0 is skipped, and child n changes column Credit(n-1). Example: children [x, 5,
            // 2] for uid 7 give "SET Credit0 = Credit0 + 5,Credit1 = Credit1 + 2 WHERE uid = 7".
            for (int num = 1; num < creditsactionnode.ChildNodes.Count; num++)
            {
                sql = sql + ((num == 1) ? "" : ",") + "Credit" + (num - 1).ToString() + " = Credit" + (num - 1).ToString() + " + " + creditsactionnode.ChildNodes[num].InnerText;
            }
            sql = sql + " WHERE uid = " + uid.ToString();
            conn.ExecuteNonQuery(sql);
            // When the User built from conn alone has this uid, its in-memory credits also change
            // by the first two amounts. int.Parse needs those two children to be integers.
            User user = new User(conn);
            if (uid == user.UID)
            {
                user.CalculateCredits(int.Parse(creditsactionnode.ChildNodes[1].InnerText), int.Parse(creditsactionnode.ChildNodes[2].InnerText));
            }
        }
        /// <summary>
        /// 修改用户积分
        /// </summary>
        /// <param name="uids">用户ID</param>
        /// <param name="action">操作代码</param>
        public static void CalculateCredits(string uids, Action action, Connection conn)
        {
            string path = Fetch.MapPath("/config/Creditsolution.config");
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(path);
            // Builds the same SET clause as the single-user overload, but changes no in-memory
            // User afterwards.
            XmlNode creditsactionnode = doc.DocumentElement.ChildNodes[(int)action];
            string sql = "UPDATE [<@'@>Member] SET ";
            for (int num = 1; num < creditsactionnode.ChildNodes.Count; num++)
            {
                sql = sql + ((num == 1) ? "" : ",") + "Credit" + (num - 1).ToString() + " = Credit" + (num - 1).ToString() + " + " + creditsactionnode.ChildNodes[num].InnerText;
            }
            List<string> idlist = new List<string>();
            // A null list is treated as empty, and parts that are not integers are dropped.
            // Example: "3, 5,x,9" gives IN (3,5,9). If no part parses, the clause becomes IN ().
            foreach (string part in (uids ?? "").Split(','))
            {
                int value;
                if (int.TryParse(part.Trim(), out value))
                {
                    idlist.Add(value.ToString());
                }
            }
            sql = sql + " WHERE uid IN (" + string.Join(",", idlist) + ")";
            conn.ExecuteNonQuery(sql);
        }
        /// <summary>
        /// 检查用户是否版主
        /// </summary>
        public static bool ModeratorOf(int uid, int boardid, Connection conn)
        {
            DataRow[] dr = null;
            DataTable dt = GetModeratorList(conn);
            if (dt == null)
            {
                return false;
            }
            // Filters the cached moderator table on both UID and board id. Any matching row makes
            // the user a moderator of that board.
            dr = dt.Select(string.Concat(new object[] { "UID=", uid, " AND boardid=", boardid }));
            if (dr == null || dr.Length == 0)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 获取版主权限设置
        /// </summary>
        public static ModeratorPermission GetModeratorPermission(int uid, int boardid, Connection conn)
        {
            DataRow[] dr = null;
            DataTable dt = GetModeratorList(conn);
            if (dt == null)
            {
                return null;
            }
            dr = dt.Select(string.Concat(new object[] { "UID=", uid, " AND boardid=", boardid }));
            if (dr == null || dr.Length == 0)
            {
                return null;
            }
            // An empty permission column, which includes DBNull because its ToString is empty,
            // gives a default ModeratorPermission. Non-empty text is deserialized from XML.
            if (dr[0]["permission"].ToString() != "")
            {
                return (ModeratorPermission)Serializer.XmlToObject(typeof(ModeratorPermission), dr[0]["permission"].ToString());
            }
            return new ModeratorPermission();
        }
        /// <summary>
        /// 获取管理组权限设置
        /// </summary>
        public static ManagePermission GetManagePermission(int uid, Connection conn)
        {
            DataTable dt = GetManagerList(conn);
            if (dt == null)
            {
                return null;
            }
            // Looks only at UID in the cached manager table; Expirty is not checked here, unlike
            // IsManager.
            DataRow[] dr = dt.Select("UID=" + uid);
            if (dr == null || dr.Length == 0)
            {
                return null;
            }
            if (dr[0]["permission"].ToString() != "")
            {
                return (ManagePermission)Serializer.XmlToObject(typeof(ManagePermission), dr[0]["permission"].ToString());
            }
            return new ManagePermission();
        }
        /// <summary>
        /// 获用户组的常规权限
        /// </summary>
        public static NormalPermission GetNormalPermission(int groupid, int credit0, Connection conn)
        {
            // A null group, which only happens when the group list is null, gives a default
            // NormalPermission.
            Group group = GetGroup(groupid, credit0, conn);
            if (group == null)
            {
                return new NormalPermission();
            }
            return group.Permission;
        }
        /// <summary>
        /// 获用户组的版块权限
        /// </summary>
        public static BoardPermission GetBoardPermission(int groupid, int credit0, int boardid, Connection conn)
        {
            Group group = GetGroup(groupid, credit0, conn);
            DataTable dt = UtilityHandler.GetPermitList(conn);
            // group.Id is the group GetGroup chose, so for groupid 2 it is the id of the credit
            // band, not 2.
            DataRow[] dr = dt.Select("groupid=" + group.Id + " AND boardid=" + boardid);
            if (dr.Length < 1)
            {
                return null;
            }
            // A DBNull Expirty gives an empty string and counts as no expiry. A past Expirty
            // returns null, the same as no permit row.
            if (dr[0]["Expirty"].ToString() != "")
            {
                if ((DateTime)dr[0]["Expirty"] < DateTime.Now)
                {
                    return null;
                }
            }
            if (dr[0]["permission"].ToString() != "")
            {
                return (BoardPermission)Serializer.XmlToObject(typeof(BoardPermission), dr[0]["permission"].ToString());
            }
            return new BoardPermission();
        }
        /// <summary>
        /// 获用户的版块权限（对管理组有效）
        /// </summary>
        public static BoardPermission GetBoardPermission(int uid, int boardid, Connection conn)
        {
            // Looks up permit rows by user instead of group, with the same expiry and XML rules as
            // the group overload.
            DataRow[] dr = UtilityHandler.GetPermitList(conn).Select("UID=" + uid + " AND boardid=" + boardid);
            if (dr.Length < 1)
            {
                return null;
            }
            if (dr[0]["Expirty"].ToString() != "")
            {
                if ((DateTime)dr[0]["Expirty"] < DateTime.Now)
                {
                    return null;
                }
            }
            if (dr[0]["permission"].ToString() != "")
            {
                return (BoardPermission)Serializer.XmlToObject(typeof(BoardPermission), dr[0]["permission"].ToString());
            }
            return new BoardPermission();
        }
        /// <summary>
        /// 检查用户是否属于指定管理组(第三方调用)
        /// </summary>
        public static bool IsManager(int uid, Connection conn)
        {
            DataRow[] dr = GetManagerList(conn).Select("UID=" + uid);
            if (dr.Length < 1)
            {
                return false;
            }
            // A null Expirty means the manager never expires. Otherwise the user counts as a
            // manager only until that moment.
            if (dr[0]["Expirty"] is System.DBNull)
            {
                return true;
            }
            if (((DateTime)dr[0]["Expirty"]) < DateTime.Now)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 获取用户等级
        /// </summary>
        /// <param name="post">帖子数</param>
        public static Level GetLevel(int post, Connection conn)
        {
            DataTable dt = UtilityHandler.GetLevelList(conn);
            Level level = new Level();
            // Picks the level with the highest post threshold at or below the user's post count.
            // Example: thresholds 0, 50 and 200 with 120 posts select the 50 level.
            DataRow[] dr = dt.Select("post<=" + post, "post desc");
            if (dr.Length >= 1)
            {
                level.Initialize(dr[0]);
            }
            else
            {
                // With no threshold low enough, a placeholder level named "no level" with zero
                // stars and posts is returned.
                level.Name = "无等级";
                level.Star = 0;
                level.Post = 0;
            }
            return level;
        }
        /// <summary>
        /// 检查并产生操作限制提示
        /// </summary>
        /// <param name="allow"></param>
        public static void CheckAction(bool allow)
        {
            // Nothing happens when allow is true; only a denied action produces the no-permission
            // prompt.
            if (!allow)
            {
                UtilityHandler.Prompt("抱歉，您的组没有进行次操作的权限");
            }
        }
    }
}
