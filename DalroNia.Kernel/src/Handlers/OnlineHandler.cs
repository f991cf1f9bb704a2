using System;
using System.Text;
using System.Web;
using DalroNia.Provider;
using DalroNia.Kernel.Entity;
using DalroNia.Kernel.DALFactory;
using static DalroNia.Kernel.DALFactory.DataAccess;

/// <summary>
/// User Handler Level
/// </summary>
namespace DalroNia.Kernel.Handlers
{
    /// <summary>
    /// 在线状态处理类
    /// </summary>
    public partial class OnlineHandler
    {
        /// <summary>
        /// Cached online timeout in minutes, shared by every caller in the process; it stays 0
        /// until UserTimeOut first reads the setting.
        /// </summary>
        private static int _userTimeOut;

        /// <summary>
        /// 获取用户在线超时时间
        /// </summary>
        /// <returns></returns>
        private static int UserTimeOut
        {
            get
            {
                // Any value below 1 counts as not loaded yet. If the setting itself is below 1, it
                // is re-read on every access, and UtilityHandler.Prompt is called with
                // OnlineState.ErrUserTimeOut each time.
                if (_userTimeOut < 1)
                {
                    _userTimeOut = Settings.Access.UserTimeOut;
                    if (_userTimeOut < 1)
                    { UtilityHandler.Prompt("OnlineState.ErrUserTimeOut"); }
                }
                return _userTimeOut;
            }
        }

        /// <summary>
        /// 跟踪记录用户请求
        /// </summary>
        /// <param name="user">用户信息</param>
        /// <param name="action">动作</param>
        /// <param name="boardid">论坛ID</param>
        /// <param name="conn">数据库连接</param>
        public static void TraceUserStatus(User user, string action, int boardid, Connection conn)
        {
            // The visit-span check runs on every call, before the cookie comparison below decides
            // whether any database work happens.
            UtilityHandler.CheckActionSpan(user, ActionSpanEnum.Visit);
            string thisfile = HttpContext.Current.Request.FilePath;
            // The page key pairs the request path with the user ID. For example, "/list.aspx" for
            // UID 5 becomes "/list.aspx?signid=5". After that it is passed through Text.Token and
            // compared with the value stored in the sign cookie.
            thisfile =  thisfile + "?signid=" + user.UID ;
            thisfile =DalroNia.Provider.Text.Token (thisfile);
            HttpCookie signCookie = CookieProvider.Get(_tag_cookie_sign);
            if (signCookie == null)
            { signCookie = CookieProvider.Set(_tag_cookie_sign); }
            // The online row is only refreshed when the page or user differs from the last traced
            // request. Reloading the same page as the same user skips both the timestamp check and
            // Refresh. The timestamp step runs first, so that this user's stale row is removed
            // before Refresh updates or inserts it.
            if (signCookie.Values[_tag_cookie_page] !=thisfile )
            {
                SetOnlineCacheTimestamp(user, conn);
                signCookie.Values[_tag_cookie_page] =thisfile ;
                signCookie.Expires = System.DateTime.Now.AddYears(1);
                CookieProvider.Save(signCookie);
                Refresh(user, action, boardid, conn);
            }
        }

        #region Private Static Methods
        /// <summary>
        /// 更换在线状态缓存套接字
        /// </summary>
        private static void SwitchOnlineCacheSocket()
        {
            // The old refresh time is moved into the socket value, and the refresh time is then
            // restamped to now. A new cookie has no previous time, so its socket value starts 120
            // minutes in the past.
            HttpCookie refreshCookie = CookieProvider.Get(_tag_cookie_refresh_tag);
            if (refreshCookie != null)
            { refreshCookie.Values[_tag_cookie_refresh_socket] = refreshCookie.Values[_tag_cookie_refresh_time]; }
            else
            {
                refreshCookie = CookieProvider.Set(_tag_cookie_refresh_tag);
                refreshCookie.Values[_tag_cookie_refresh_socket] = DateTime.Now.AddMinutes(-120).ToString(Constant.FORMAT_DATE_SIMPLE);
            }
            refreshCookie.Values[_tag_cookie_refresh_time] = DateTime.Now.ToString(Constant.FORMAT_DATE_SIMPLE);
            // The refresh cookie lasts one year, so the stored times survive browser restarts.
            refreshCookie.Expires = System.DateTime.Now.AddYears(1);
            CookieProvider.Save(refreshCookie);
        }

        /// <summary>
        /// 刷新在线缓存
        /// </summary>
        /// <param name="user">用户</param>
        /// <param name="conn">连接</param>
        private static void SetOnlineCacheTimestamp(User user, Connection conn)
        {
            // Guests have no per-user online row to purge here, so only members go through this
            // timestamp bookkeeping.
            if (user.IsGuest)
            { return; }

            HttpCookie refreshCookie = CookieProvider.Get(_tag_cookie_refresh_tag);
            if (refreshCookie != null)
            {
                // The stored refresh time must be in a form DateTime.Parse accepts, because it is
                // written with Constant.FORMAT_DATE_SIMPLE.
                DateTime refreshTime = DateTime.Parse(refreshCookie.Values[_tag_cookie_refresh_time]);
                //根据容计时器计算出超时时间
                TimeSpan timeSpan = DateTime.Now.Subtract(refreshTime);
                // Elapsed time is truncated to whole minutes, so less than one minute since the
                // last stamp yields 0 and nothing happens.
                int timeCounter = (int)timeSpan.TotalMinutes;
                if (timeCounter > 0)
                {
                    // Only this user's row is removed, and only when its ActiveTime is more than
                    // UserTimeOut minutes old by the database clock.
                    conn.ExecuteNonQuery("Delete From [<@'@>Online] Where " + DataService.DateDiff("N", "ActiveTime", DataService.Now()) + ">" + UserTimeOut + " And UID=" + user.UID );
                    // The stamp advances by the whole minutes counted rather than jumping to now.
                    // A stamp of 10:00 checked at 10:03:40 becomes 10:03, which keeps the partial
                    // minute for the next check.
                    refreshCookie.Values[_tag_cookie_refresh_time] = refreshTime.AddMinutes(timeCounter).ToString(Constant.FORMAT_DATE_SIMPLE);
                }
            }
            else
            {
                refreshCookie = CookieProvider.Set(_tag_cookie_refresh_tag);
                refreshCookie.Values[_tag_cookie_refresh_time] = DateTime.Now.ToString(Constant.FORMAT_DATE_SIMPLE);
            }
            CookieProvider.Save(refreshCookie);
        }

        /// <summary>
        /// 检查在线状态缓存有效期
        /// </summary>
        /// <param name="conn">连接</param>
        private static void CheckOnlineCacheTimestamp(Connection conn)
        {
            // 删除过期的在线用户
            conn.ExecuteNonQuery("Delete From [<@'@>Online] Where " + DataService.DateDiff("N", "ActiveTime", DataService.Now()) + ">" + UserTimeOut + " And UID>0" );

            // 删除过期的游客
            conn.ExecuteNonQuery("Delete From [<@'@>Online] Where " + DataService.DateDiff("N", "ActiveTime", DataService.Now()) + ">" + UserTimeOut );
        }

        /// <summary>
        /// 超时处理
        /// </summary>
        /// <param name="uid">用户ID</param>
        /// <param name="signCookie">COOKIE</param>
        /// <param name="conn">连接</param>
        private static void RecieveDestory(int uid, HttpCookie signCookie, Connection conn)
        {
            // UIDs 1 and 2 are excluded from this delete. For other UIDs, only a member row with
            // Activated=0 is removed.
            if (uid != 1 && uid != 2)
            {
                conn.ExecuteNonQuery("DELETE FROM [<@'@>Member] WHERE Activated=0 And UID=" + uid);
            }

            // After the online row is deleted, the sign cookie and the stored session key are also
            // cleared. The next request then has no sign cookie and takes the insert path in
            // Refresh. The connection is closed here, so the caller must not use it afterwards.
            conn.ExecuteNonQuery("Delete From [<@'@>Online] Where SessionId='" + SqlQuote(signCookie.Values[_tag_cookie_value]) + "'");
            CookieProvider.Remove(signCookie);
            SessionProvider.Remove(_tag_cookie_session);
            conn.Close();
        }

        /// <summary>
        /// 刷新用户状态(加入到在线表)
        /// </summary>
        /// <param name="user"></param>
        /// <param name="action"></param>
        /// <param name="boardid"></param>
        /// <param name="conn"></param>
        private static void Refresh(User user, string action, int boardid, Connection conn)
        {
            // Both the insert value and the UPDATE's WHERE clause read this session key, so it is
            // filled from the ASP.NET session ID before either is built.
            if (SessionProvider.Get(_tag_cookie_session ) == null)
                // ASP.NET SESSIONID 为空
            {
                SessionProvider.Set(_tag_cookie_session, HttpContext.Current.Session.SessionID);
            }

            string sqlCache;
            HttpCookie signCookie = CookieProvider.Get(_tag_cookie_sign);
            // A missing sign cookie means a fresh visit. The refresh cookie is rotated and expired
            // rows are purged before the new row is inserted.
            if (signCookie == null)
            {
                signCookie = CookieProvider.Set(_tag_cookie_sign);
                signCookie.Values[_tag_cookie_value] = SessionProvider.Get(_tag_cookie_session).ToString();
                SwitchOnlineCacheSocket();
                CheckOnlineCacheTimestamp(conn);

                // Text values are escaped through SqlQuote, and the action is escaped with
                // Text.SqlEncode. Numeric fields are appended directly.
                StringBuilder sbe = new StringBuilder();
                sbe.Append("INSERT INTO [<@'@>Online](SessionId,UID,Username,GroupId,Ip,BoardId,Action,ActiveTime,Agent,Faded) VALUES('");
                sbe.Append(SqlQuote(signCookie.Values[_tag_cookie_value]) + "',");
                sbe.Append(user.UID + ",'");
                sbe.Append(SqlQuote(user.Username) + "',");
                sbe.Append(user.GroupId + ",'");
                sbe.Append(SqlQuote(Fetch.UserIp) + "',");
                sbe.Append(boardid + ",'");
                sbe.Append(DalroNia.Provider.Text.SqlEncode(action) + "',");
                sbe.Append(DataService.Now() + ",'");
                sbe.Append(SqlQuote(Fetch.UserBrowser) + "',");
                sbe.Append((user.Faded ? "1" : "0") + ")");
                sqlCache = sbe.ToString();

                // The cookie value "*" marks a sign cookie created for a member. The member is
                // then logged in again using the stored login question, answer and hidden flag,
                // with empty strings used when no member row is found.
                if (!user.IsGuest)
                {
                    signCookie.Values[_tag_cookie_value] = "*";
                    user.VerifyStatus();
                    // 会员已凭 Cookie 登录：沿用其登录提问与隐身状态
                    System.Data.DataRow[] member = DataService.GetMemberById(user.UID, conn).Select();
                    string question = member.Length > 0 ? member[0]["LoginQuestion"].ToString() : "";
                    string answer = member.Length > 0 ? member[0]["LoginAnswer"].ToString() : "";
                    UserHandler.CheckLogin(false, user.Username, user.Password, question, answer, -1, user.personal.Template, user.Faded ? 1 : 0, conn);
                }
                // The cached "onlines" entry is dropped so that it is rebuilt with the new row.
                CacheProvider.Remove("onlines");
            }
            else
            {
                // A sign cookie already exists, so the current row is updated in place, matched by
                // the session ID stored in the session.
                StringBuilder sb = new StringBuilder();
                sb.Append("UPDATE [<@'@>Online] SET UID=");
                sb.Append(user.UID + ",Username='");
                sb.Append(SqlQuote(user.Username) + "',GroupId=");
                sb.Append(user.GroupId + ",BoardId=");
                sb.Append(boardid + ",Action='");
                sb.Append(DalroNia.Provider.Text.SqlEncode(action) + "',Faded=");
                sb.Append((user.Faded ? "1" : "0") + ",ActiveTime=");
                sb.Append(DataService.Now() + " WHERE SessionId='");
                sb.Append(SqlQuote(SessionProvider.Get(_tag_cookie_session)) + "'");
                sqlCache = sb.ToString();

                if (!user.IsGuest)
                {
                    user.SeekNewMessages(conn);
                }
                else if (signCookie.Values[_tag_cookie_value] == "*")
                // 游客判断
                {
                    signCookie.Values[_tag_cookie_value] = "0";
                    conn.ExecuteNonQuery(" Delete from [<@'@>Online] where SessionId='" + signCookie.Values[_tag_cookie_value] + "'");
                }
            }
            // The cookie is saved before the main statement runs, so cookie changes are kept even
            // if the session is torn down below.
            CookieProvider.Save(signCookie);

            int affectRows = 0;
            // Any exception from the statement is treated the same as zero affected rows.
            try
            {
                affectRows = conn.ExecuteNonQuery(sqlCache);
            }
            catch
            {
                affectRows = 0; 
            }
            // Zero rows means the insert failed or the update found no row. For example, if the
            // row was purged after timing out, the update matches nothing and the whole online
            // session is torn down.
            if (affectRows==0)
            {
                RecieveDestory(user.UID, signCookie, conn);
            }
        }

        /// <summary>
        /// Turns the value into a string and doubles each single quote, so "O'Neil" becomes
        /// "O''Neil" inside a quoted SQL literal.
        /// </summary>
        private static string SqlQuote(object value)
        {
            string text = Convert.ToString(value);
            return text == null ? string.Empty : text.Replace("'", "''");
        }
        #endregion private methods
    }
}
