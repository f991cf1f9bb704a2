/*
 * Handles a member's sign-out page, choosing one of four actions from the lowercased "action"
 * query value. Page_Load dispatches to a handler and then calls Finish. The handlers share the
 * page's conn and user, and they coordinate through a few cookies: "fade", the user key cookie,
 * and the "setAppellation" cache entry. Signout relies on the rememberMe field, which RemindMe
 * sets and RecordLogout then reads, so those two calls must run in that order.
 */
using System;
using System.Web;
using DalroNia.Kernel;
using DalroNia.Kernel.Entity;
using DalroNia.Provider;
using DalroNia.Kernel.Handlers;

public partial class _Abandon : BasePage
{
    private string action;
    private bool rememberMe;

    void Page_Load(object sender, EventArgs e)
    {
        // The value is lowercased before the switch, so "Quit" and "QUIT" both match "quit". An
        // empty value selects a plain sign-out.
        action = Fetch.Get("action").ToLower();

        switch (action)
        {
            // 取消退出登录
            case "reserve":
                Reserve();
                break;

            // 去除访问状态
            case "fade":
                Fade();
                break;

            // 清牌退出
            case "quit":
                Quit();
                break;

            // 注销
            case "":
                Signout();
                break;

            default:
                // An unknown action closes the connection before showing the error prompt.
                conn.Close();
                UtilityHandler.Prompt("无效的操作");
                break;
        }

        Finish();
    }

    /// <summary>
    /// 去除访问状态
    /// </summary>
    void Fade()
    {
        // If the "fade" cookie is missing, one is created. Either way, "last" and "last_LOGIN" are
        // stamped with the current time and the cookie is kept for one year.
        HttpCookie cookie = CookieProvider.Get("fade");
        if (cookie == null)
            cookie = CookieProvider.Set("fade");

        cookie.Values["last"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        cookie.Values["last_LOGIN"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        cookie.Expires = DateTime.Now.AddYears(1);

        CookieProvider.Save(cookie);

        conn.Close();

        UtilityHandler.Prompt("您已经成功转换成访问状态", "操作成功", "返回首页", "index.aspx", false);
    }

    /// <summary>
    /// 取消退出登陆
    /// </summary>
    void Reserve()
    {
        // Reserve is only meaningful while the "fade" cookie exists. Later in this method that
        // cookie is removed, which ends the faded state.
        if (CookieProvider.Get("fade") == null)
        {
            conn.Close();

            UtilityHandler.Prompt("您当前没有处于退出状态", null, "返回上一页", "javascript:history.back();", true);
        }

        // The current member is built from the open connection. Its UID is used to clear Faded and
        // refresh LastTime in the member table.
        User reserved = new User(conn);
        conn.ExecuteNonQuery("UPDATE [<@'@>Member] SET Faded = 0 WHERE UID = " + reserved.UID);

        conn.ExecuteNonQuery("UPDATE [<@'@>Member] SET LastTime = GETDATE() WHERE UID = " + reserved.UID);

        CookieProvider.Remove("fade");
        ClearAppellationCache();

        conn.Close();

        UtilityHandler.Prompt("已经取消退出状态", "操作成功", "返回上一页", "javascript:history.back();", false);
    }

    /// <summary>
    /// 清牌退出
    /// </summary>
    void Quit()
    {
        // Clears every login-related cookie and all session values, so nothing that identifies the
        // member is left in this browser.
        CookieProvider.Remove("setAppellation");
        CookieProvider.Remove("identify");
        CookieProvider.Remove("username");
        CookieProvider.Remove("password");
        CookieProvider.Remove("list");
        CookieProvider.Remove(CookieKey.UserKey);
        SessionProvider.RemoveAll();

        conn.Close();

        UtilityHandler.Prompt("成功清理掉您在此计算机留下的全部痕迹", "操作成功", "返回上一页", "javascript:history.back();", false);
    }

    /// <summary>
    /// 记住登录
    /// </summary>
    private void RemindMe()
    {
        HttpCookie cookie = CookieProvider.Get(CookieKey.UserKey);

        if (cookie == null)
        {
            conn.Close();

            UtilityHandler.Prompt("您还没有设定记住登录", null, "返回首页", "index.aspx", false);
        }

        // The loop body runs at most once because of the break. Any Faded value other than "0",
        // including a missing one, sets rememberMe to true and triggers the AllowFade permission
        // check.
        while ((rememberMe = cookie.Values["Faded"] != "0" ? true : false))
        {
            UserHandler.CheckAction(user.NormalPermission.AllowFade);
            break;
        }

        cookie.Values["Faded"] = rememberMe ? "1" : "0";

        // The expiry is applied only when the stored "Expires" value is neither empty nor null;
        // otherwise the cookie keeps its current Expires.
        if (cookie.Values["Expires"] != string.Empty)
        {
            if (cookie.Values["Expires"] != null)
            {
                cookie.Expires = DateTime.Parse(cookie.Values["Expires"]);
            }
        }

        CookieProvider.Save(cookie);
    }

    /// <summary>
    /// 保存退出方式
    /// </summary>
    void RecordLogout()
    {
        // Saves the rememberMe flag chosen in RemindMe as 1 or 0, so it has to run after RemindMe.
        conn.ExecuteNonQuery("UPDATE [<@'@>Member] SET Faded = " + (rememberMe ? 1 : 0) + " WHERE UID = " + user.UID.ToString());
        conn.Close();
    }

    /// <summary>
    /// 签退
    /// </summary>
    void Signout()
    {
        /// 追踪用户动态
        OnlineHandler.TraceUserStatus(user, "logout", -1, conn);

        // RemindMe sets rememberMe, which RecordLogout and the final prompt text both read.
        RemindMe();
        RecordLogout();
        ClearAppellationCache();

        conn.Close();

        UtilityHandler.Prompt("已成功开启记住功能" + (rememberMe ? "" : "(将不会作为上线开启)") + "，建议您使用\"保留登录时间\"的注销方式", null, "返回首页", "index.aspx", false);
    }

    void ClearAppellationCache()
    {
        CacheProvider.Remove("setAppellation");
    }

    protected override void OnInit(EventArgs e)
    {
        InitializeComponent();
        base.OnInit(e);
    }

    private void InitializeComponent()
    {
        this.Load += new EventHandler(Page_Load);
    }
}
