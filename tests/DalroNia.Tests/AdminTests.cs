/*
 * Checks entry to the admin area and its shared pages on an Access site: the password step at
 * manage.aspx, the refusals for a wrong password, a member without an administrator row and a
 * forged maintenance cookie, logout, a saved basic setting and the prompt page's handling of its
 * query. All tests share one fixture, so each uses its own cookie container.
 */
using System;
using System.Net;
using Xunit;

namespace DalroNia.Tests
{
	/// <summary>F37 management session, A01 frame and header, A02 logout, A49 admin prompt page.</summary>
	public class AdminTests : IClassFixture<AdminTests.Forum>
	{
		public class Forum : SiteFixture
		{
			protected override void Setup()
			{
				// 站长 is the administrator; 会员甲 is a plain member used for the refusals.
				Site.Install("access", "管理论坛", "站长", "secret1");
				Site.AddMember("会员甲", "pass1");
			}
		}

		readonly Site site;

		public AdminTests(Forum forum)
		{
			site = forum.Site;
		}

		[Fact]
		public void F37_AdministratorEntersTheAdminArea()
		{
			CookieContainer admin = new CookieContainer();
			// Manage returns a page pointing to manage.aspx?act=process, which asks for the
			// password before the frame opens.
			Assert.Contains("manage.aspx?act=process", site.Manage(admin));
			Assert.Contains("<input type=\"password\" name=\"password\" />", site.Text("/manage.aspx?act=process", admin));
			string frame = site.Text("/admin/frame.aspx", admin);
			Assert.Contains("<h1>论坛管理</h1>", frame);
			Assert.Contains("href=\"logout.aspx\"", frame);
		}

		[Fact]
		public void F37_WrongPasswordAndMemberWithoutAdministratorRowAreRefused()
		{
			CookieContainer admin = new CookieContainer();
			site.Login(admin, "站长", "secret1");
			// After a wrong password the frame refuses with code 0000.
			Assert.Contains("Please check the password", site.Text("/manage.aspx", admin, "password=wrong"));
			Assert.Contains("代码：0000", site.Text("/admin/frame.aspx", admin));

			CookieContainer member = new CookieContainer();
			site.Login(member, "会员甲", "pass1");
			// The member is stopped at manage.aspx, a posted password still fails, and the
			// settings page and the frame each refuse with their own message.
			Assert.Contains("你所在用户组无法使用此权限", site.Text("/manage.aspx", member));
			Assert.Contains("Please check the password", site.Text("/manage.aspx", member, "password=pass1"));
			Assert.Contains("代码：8001", site.Text("/admin/setting.aspx", member));
			Assert.Contains("你不具备管理员身分!", site.Text("/admin/frame.aspx", member)); // the header control's own check comes first
			// Both log actions are counted together, and the test expects two system rows between
			// them.
			Assert.Equal(2, site.Int("select count(*) from dn_Log where ForSystem = 1 and Action in ('无效的用户密匙', '无效的安全密匙')"));
		}

		[Fact]
		public void A04_BasisSavedShowsOnTheFrontEnd()
		{
			CookieContainer admin = new CookieContainer();
			site.Manage(admin);
			string answer = site.Postback("/admin/setting.aspx?action=basis", admin, "ctl01$ForumName", "改名论坛", "ctl01$CopyRight", "版权所有 2026", "ctl01$ICP", "备案 123 号", "ctl01$btn", "保存");
			Assert.Contains("保存修改成功！", answer);
			Assert.Contains("<div id=\"footer\"><a href=\"/Default.aspx\">改名论坛</a> 版权所有 2026 备案 123 号</div>", site.Text("/index.aspx"));
		}

		[Fact]
		public void A01_RequestWithoutTheSessionOrWithAForgedOneGetsAdminMainsRefusal()
		{
			CookieContainer admin = new CookieContainer();
			site.Login(admin, "站长", "secret1");
			// The forged cookie is added for the site's root address, so it goes with the admin
			// requests that follow.
			admin.Add(new Uri("http://127.0.0.1:" + site.Port + "/"), new Cookie("maintenance", "password=forged"));
			// The first request answers EE06 and the next identical one 0000, so the two
			// assertions must stay in this order.
			Assert.Contains("代码：EE06", site.Text("/admin/frame.aspx", admin));
			Assert.Contains("代码：0000", site.Text("/admin/frame.aspx", admin));
		}

		[Fact]
		public void A02_LogoutEndsTheSession()
		{
			CookieContainer admin = new CookieContainer();
			site.Manage(admin);
			// Status and Location are read before the response is disposed; afterwards the same
			// container is refused by the frame.
			using (HttpWebResponse res = site.Send("/admin/logout.aspx", admin))
			{
				Assert.Equal(302, (int)res.StatusCode);
				Assert.EndsWith("/index.aspx", res.Headers["Location"]);
			}
			Assert.Contains("代码：0000", site.Text("/admin/frame.aspx", admin));
		}

		[Fact]
		public void A49_PromptPageShowsMessageLinksAndJump()
		{
			CookieContainer admin = new CookieContainer();
			site.Manage(admin);
			// links gives text and address separated by a comma; an autojump to a relative page
			// becomes a 3-second meta refresh, and showback adds history.back().
			string page = site.Text("/admin/prompt.aspx?title=" + Uri.EscapeDataString("保存") + "&message=" + Uri.EscapeDataString("已保存")
				+ "&links=" + Uri.EscapeDataString("返回,setting.aspx") + "&autojump=setting.aspx&showback=1", admin);
			Assert.Contains("<title>保存</title>", page);
			Assert.Contains("已保存", page);
			Assert.Contains("<a href='setting.aspx'>返回</a>", page);
			Assert.Contains("<meta http-equiv='refresh' content='3; url=setting.aspx'>", page);
			Assert.Contains("history.back()", page);

			page = site.Text("/admin/prompt.aspx?title=" + Uri.EscapeDataString("<b>题</b>") + "&message=" + Uri.EscapeDataString("<b>讯</b>")
				+ "&links=" + Uri.EscapeDataString("<i>回</i>,a.aspx?x=1&y=2,_blank") + "&autojump=" + Uri.EscapeDataString("http://other.example/"), admin);
			Assert.Contains("<title>&lt;b&gt;题&lt;/b&gt;</title>", page);
			Assert.Contains("<div class=\"message\">&lt;b&gt;讯&lt;/b&gt;</div>", page);
			Assert.Contains("<a href='a.aspx?x=1&amp;y=2' target='_blank'>&lt;i&gt;回&lt;/i&gt;</a>", page);
			Assert.Contains("<!-- no jump -->", page);
		}
	}
}
