/*
 * Gates the management session. A GET shows the password form to administrators. Any other method
 * checks the posted password against the administrator table, logs failures, stores the login time
 * and address, sets a "maintenance" cookie holding a token, and redirects to the processing step.
 * A login is required before any of this is wired.
 */
using System;
using System.Data;
using System.Web;
using DalroNia.Kernel;
using static DalroNia.Kernel.DALFactory.DataAccess;
using DalroNia.Kernel.Entity;
using DalroNia.Kernel.Handlers;
using DalroNia.Provider;

public class _Manage : Main
{
    protected override void OnInit(EventArgs e)
    {
        UtilityHandler.RequireLogin();

        InitializeComponent();
        base.OnInit(e);
    }

    private void InitializeComponent()
    {
        this.Load += new EventHandler(Page_Load);
    }

    private void Page_Load(object Sender, EventArgs e)
    {
        // Every method other than GET, such as POST, is treated as a password submission.
        if(!IsGet)
        {
            Validate();
        }
        else
        {
            // Either administrator flag is enough to see the form.
            if(user.IsAdministrator ||
               user.IsAdmin)
            {
                Using("manage");

                AddStep("管理会话", "#");
                Output();

                return;
            }

            Prompt("非常抱歉，你所在用户组无法使用此权限", null, "index.aspx", null, true);
        }
    }

    private void Validate()
    {
        string	Password	=	Post("password");

        // The loop returns on its first pass, so it acts as an if: an empty password prompts and
        // stops.
        while(Password == "")
        {
            Prompt("Please input your password");

            return;
        }

        if (SessionProvider.Get("Captcha") != null) Verify(); // 此表单不显示验证码，会话中无码时不核对

        DataTable Dt = UserHandler.GetAdministratorList(conn);
        // The current user must have a row in the administrator list; if not, a failure is logged
        // and processing stops.
        DataRow[] Drs = Dt.Select("UID=" + user.UID);

        if (Drs.Length < 1)
        {
            UtilityHandler.Log("无效的安全密匙", user.UID, user.Username, true, conn);
            Prompt("The operation wasn't successful. Please check the password.");
            return;
        }

        // The stored value is compared with the MD5 of the posted password.
        if (!Text.ComparePassword(Drs[0]["Password"].ToString(), Text.MD5(Password)))
        {
            UtilityHandler.Log("无效的用户密匙", user.UID, user.Username, true, conn);
            Prompt("The operation wasn't successful. Please check the password.");
            return;
        }

        // Single quotes in the address are doubled for the SQL literal, and a null address is
        // stored as empty.
        conn.ExecuteNonQuery("UPDATE [<@'@>Member] SET LastTime = " + DataService.Now() + ", LastIp = '" + (Fetch.UserIp ?? "").Replace("'", "''") + "' WHERE UID = " + user.UID);

        HttpCookie Cookie = CookieProvider.Set("maintenance");

        // The cookie holds a Token of the URL-encoded username followed by the UID, which ties it
        // to this account.
        Cookie.Values["password"] = Text.Token(Server.UrlEncode(user.Username + user.UID));
        CookieProvider.Save(Cookie);
        // The connection is closed before Redirect(url), which ends the request.
        conn.Close();
        Response.Redirect("manage.aspx?act=process");
    }
}
