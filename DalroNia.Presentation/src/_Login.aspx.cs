/*
 * Serves the forum login page. A GET from a signed-in user gets a prompt pointing to the board
 * list, and a guest gets the login template with the referrer as the return page. A POST reads the
 * form fields, MD5-hashes the password and secure code, and passes everything to
 * UserHandler.CheckLogin with the page's connection. It then shows a success prompt that goes to
 * the posted URL or to index.aspx.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.SessionState;
using System.Data.SqlClient;
using DalroNia.Kernel.Handlers;
using DalroNia.Provider;

public class _Login : DalroNia.Kernel.Main
{
	#region Override Methods

	protected override void OnInit(EventArgs e)
	{
		// Page_Load is attached here, before base.OnInit runs.
		Load += Page_Load;

		base.OnInit(e);
	}

	#endregion

	private void Page_Load(object sender, System.EventArgs e)
	{
		if (IsGet)
		{
			if (!user.IsGuest)
			{
				Prompt("登录到论坛", null, "~/c/b/Default.aspx", "~/", true);
			}
			else
			{
				Using(DalroNia.Kernel.LoginPage.Via.File);
				Set(DalroNia.Kernel.LoginPage.Via.MessageTemplates, DalroNia.Kernel.TemplateConfig.Instance.Templates);
				Set(DalroNia.Kernel.LoginPage.Via.PageBack, Fetch.Referrer);
				AddStep("首页", "~/");
				// Bit 2 of EnabledCode turns on the login verify code: 3 & 2 gives true, 1 & 2
				// gives false.
				Set(DalroNia.Kernel.LoginPage.Via.RequireVerifyCode, (Settings.Verifier.EnabledCode & 2) != 0);
				Output();
			}
		}
		else
		{
			// This tests the same bit as the GET branch, so the code is only checked when the form
			// asked for it.
			if ((Settings.Verifier.EnabledCode & 2) != 0) Verify();
			string url = Url(Post(DalroNia.Kernel.LoginPage.Via.Url));
			bool byUserId = false;
			string username = SqlEncode(Post(DalroNia.Kernel.LoginPage.Via.Login.UserName));
			if (Post(DalroNia.Kernel.LoginPage.Via.Login.LoginType) == DalroNia.Kernel.LoginPage.Via.Login.ByUserId)
			{
				if (!DalroNia.Provider.Text.IsNumeric(username))
					Prompt("用户编号必须为数字");
				byUserId = true;
			}
			int times;
			// An empty Times field becomes -1.
			if (Post(DalroNia.Kernel.LoginPage.Via.Login.Times) != "")
				times = int.Parse(Post(DalroNia.Kernel.LoginPage.Via.Login.Times));
			else
				times = -1;
			string loginStyle = Post(DalroNia.Kernel.LoginPage.Via.Login.Style);
			// An empty LoginFailTimes field defaults to 2.
			int loginfailtimes = Post(DalroNia.Kernel.LoginPage.Via.Login.LoginFailTimes) != "" ? int.Parse(Post(DalroNia.Kernel.LoginPage.Via.Login.LoginFailTimes)) : 2;

			UserHandler.CheckLogin(byUserId, username, DalroNia.Provider.Text.MD5(Post(DalroNia.Kernel.LoginPage.Via.Login.Password)), Post(DalroNia.Kernel.LoginPage.Via.Login.Question), DalroNia.Provider.Text.MD5(Post(DalroNia.Kernel.LoginPage.Via.Login.SecureCode)), times, loginStyle, loginfailtimes, conn);
			Prompt("登录成功", DalroNia.Kernel.LoginPage.Via.Redirect, (url != "" ? TextEncode(url) + "<br /><br />" + url + "<br />" : "") + string.Concat("<br /><br />", "此信息由系统直接转入指定页面", "<br /><br />"), url != "" ? url : "index.aspx", false);
		}
	}
}
