/*
 * Checks that each admin settings section, once saved through setting.aspx, changes what the
 * public pages do. Every test goes through Save, which opens a management session and posts the
 * section's form with a submit button added, then reads the front end or the database through the
 * shared Site. xUnit gives all tests of the class one Forum fixture, so a saved setting stays in
 * force for the tests that run after it. Tests that change shared switches or the admin password
 * set them back at their end.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using static DalroNia.Tests.Post;

namespace DalroNia.Tests
{
	/// <summary>A05-A11 settings (setting.aspx?action=...): each saved section is what the front end then does.</summary>
	public class AdminSettingsTests : IClassFixture<AdminSettingsTests.Forum>
	{
		public class Forum : SiteFixture
		{
			/// <summary>
			/// Installs a SQL Server site whose administrator 站长 has the password secret1, which
			/// A11 changes and then restores.
			/// </summary>
			protected override void Setup()
			{
				Site.Install("sqlserver", "设置论坛", "站长", "secret1");
			}
		}

		readonly Site site;

		public AdminSettingsTests(Forum forum)
		{
			site = forum.Site;
		}

		/// <summary>Opens the management session and saves the section's form with the given fields changed.</summary>
		string Save(CookieContainer admin, string action, params string[] fields)
		{
			site.Manage(admin);
			// Two more slots hold the submit button's name and caption, so A08's four strings
			// become six.
			string[] all = new string[fields.Length + 2];
			fields.CopyTo(all, 0);
			all[fields.Length] = "ctl01$btn";
			// The caption depends on the action: 修改 for reset and 保存 for every other section.
			all[fields.Length + 1] = action == "reset" ? "修改" : "保存";
			return site.Postback("/admin/setting.aspx?action=" + action, admin, all);
		}

		[Fact]
		public void A05_ClosedRegistrationIsRefusedByTheRegisterPage()
		{
			// With EnabledRegistration cleared, the register page answers with CP_REGISTER_HEAD
			// both to a plain visit and to a full registration post, and no member row is created
			// for closed1.
			Assert.Contains("保存修改成功！", Save(new CookieContainer(), "access", "ctl01$EnabledRegistration", null));
			Assert.Contains("CP_REGISTER_HEAD", site.Text("/register.aspx"));
			Assert.Contains("CP_REGISTER_HEAD", site.Text("/register.aspx", null, "Sex=1&Username=closed1&Pwd=secret12&Email=c@forum.example"));
			Assert.Equal(0, site.Int("select count(*) from dn_Member where Username = 'closed1'"));
		}

		[Fact]
		public void A06_ProtectedAttachmentIsServedOnlyFromTheForumsPages()
		{
			CookieContainer admin = new CookieContainer();
			Assert.Contains("保存修改成功！", Save(admin, "attach", "ctl01$ProtectAttachLinks", "on"));
			// The admin posts a topic with a text attachment into board 1, and that attachment's
			// row id builds the download link.
			Assert.Contains(TopicPosted, site.Submit("/post.aspx?" + BoardKey + "=1", admin, new[] { "title", "附件主题", "content", "正文" },
				"保护.txt", Encoding.UTF8.GetBytes("受保护的内容")));
			string link = "/attach.aspx?AttId=" + site.Int("select Id from dn_Attach where AttachName = '保护.txt'");
			// Without the fourth argument of Text the link does not return the file; with the
			// board page's address there, the same request returns exactly the uploaded text.
			Assert.DoesNotContain("受保护的内容", site.Text(link, admin));
			Assert.Equal("受保护的内容", site.Text(link, admin, null, "http://127.0.0.1:" + site.Port + "/board-1"));
		}

		[Fact]
		public void A07_FriendLinksLeaveTheHomePage()
		{
			Assert.Contains("<h3>友情链接</h3>", site.Text("/index.aspx"));
			Assert.Contains("保存修改成功！", Save(new CookieContainer(), "style", "ctl01$ShowFriendLink", null));
			Assert.DoesNotContain("<h3>友情链接</h3>", site.Text("/index.aspx"));
		}

		[Fact]
		public void A08_BoardShowsTimesInTheChosenFormat()
		{
			CookieContainer admin = new CookieContainer();
			Assert.Contains("保存修改成功！", Save(admin, "time", "ctl01$DateFormat", "yyyy年MM月dd日", "ctl01$TimeFormat", "HH:mm:ss"));
			site.NewTopic(admin, "时间主题", "正文");
			// The date is compared as the saved pattern renders it, while the time is matched as
			// any three two-digit groups, since seconds pass between posting and reading the
			// board.
			Assert.Matches(DateTime.Now.ToString("yyyy年MM月dd日") + @" \d\d:\d\d:\d\d</td>", site.Text("/board-1"));
		}

		[Fact]
		public void A09_FormsShowTheCodeAndRefuseAWrongOrMissingOne()
		{
			Assert.DoesNotContain("name=\"captcha\"", site.Text("/login.aspx"));
			CookieContainer admin = new CookieContainer(), guest = new CookieContainer();
			string field = "验证码：<input type=\"text\" name=\"captcha\" /> <img src=\"/captcha.aspx\"";
			// Registration is switched on first, because A05 may already have closed it in the
			// shared fixture.
			Assert.Contains("保存修改成功！", Save(admin, "access", "ctl01$EnabledRegistration", "on"));
			Assert.Contains("保存修改成功！", Save(admin, "verifier", "ctl01$EnabledCode$0", "1", "ctl01$Width", "80")); // 注册 alone
			// Only the register page shows the captcha field after the first switch; login shows
			// it only after the second.
			Assert.Contains(field, site.Text("/register.aspx", guest));
			Assert.DoesNotContain("name=\"captcha\"", site.Text("/login.aspx", guest));
			Assert.Contains("保存修改成功！", Save(admin, "verifier", "ctl01$EnabledCode$1", "2"));
			Assert.Contains(field, site.Text("/login.aspx", guest));
			// The image is decoded with System.Drawing, and its pixel width must equal the Width
			// of 80 saved earlier.
			using (HttpWebResponse image = site.Send("/captcha.aspx", guest))
			using (Bitmap code = new Bitmap(image.GetResponseStream()))
				Assert.Equal(80, code.Width);

			// This guest has loaded an image, so the wrong code 0000 is refused as a wrong entry.
			Assert.Contains("验证码输入错误！", site.Text("/login.aspx", guest, "logintype=name&username=" + Uri.EscapeDataString("站长") + "&password=secret1&captcha=0000"));
			// A fresh image is fetched before the register attempt so this refusal also follows a
			// loaded image; the response is closed at once because only the request matters.
			site.Send("/captcha.aspx", guest).Close();
			Assert.Contains("验证码输入错误！", site.Text("/register.aspx", guest, "Sex=1&Username=coded1&Pwd=secret12&Email=c@forum.example&captcha=0000"));
			Assert.Equal(0, site.Int("select count(*) from dn_Member where Username = 'coded1'"));
			Assert.Contains("验证码输入错误！", site.Login(new CookieContainer(), "站长", "secret1")); // the image never loaded
			Assert.Contains("保存修改成功！", Save(admin, "verifier", "ctl01$EnabledCode$2", "4"));
			// With the third switch on, the admin's post, sent without ever loading an image, is
			// refused with 验证判断失效.
			Assert.Contains("验证判断失效", site.Submit("/post.aspx?" + BoardKey + "=1", admin, new[] { "title", "无码主题", "content", "正文" }));
			Assert.Contains("保存修改成功！", Save(admin, "verifier", "ctl01$EnabledCode$0", null, "ctl01$EnabledCode$1", null, "ctl01$EnabledCode$2", null)); // the other tests post without loading the image
		}

		[Fact]
		public void A10_ActivationMailGoesOutFromTheServiceAddress()
		{
			CookieContainer admin = new CookieContainer();
			// Sets the sender address, then opens registration with ActivateMode 1, under which
			// the next registration is answered with IS_REGISTER_SUCCESS_INACTIVATE.
			Assert.Contains("保存修改成功！", Save(admin, "service", "ctl01$ServiceMail", "service@forum.example"));
			Assert.Contains("保存修改成功！", Save(admin, "access", "ctl01$EnabledRegistration", "on", "ctl01$ActivateMode", "1"));
			Assert.Contains("IS_REGISTER_SUCCESS_INACTIVATE", site.Text("/register.aspx", null, "Sex=1&Username=mailed1&Pwd=secret12&Email=mailed@forum.example"));
			// The mail log is read from the directory above the site root.
			string mail = File.ReadAllText(Path.Combine(Path.GetDirectoryName(site.Root), "mail.log"));
			Assert.Contains("From: service@forum.example", mail);
			Assert.Contains("To: mailed@forum.example", mail);

			// the mailed link activates the member; a wrong key does not
			string body = Encoding.UTF8.GetString(Convert.FromBase64String(Regex.Match(mail, "To: mailed@forum.example\n.*?\n\n(.*?)\n-----", RegexOptions.Singleline).Groups[1].Value));
			// Only the path and query of the first activate.aspx URL are kept, so the request goes
			// to the test server through Text.
			string link = new Uri(Regex.Match(body, "http://[^<\\s]*activate\\.aspx[^<\\s]*").Value).PathAndQuery;
			// Inserting a 0 after key= spoils the key, and the member must stay inactive.
			Assert.Contains("激活码错误", site.Text(link.Replace("key=", "key=0")));
			Assert.Equal(0, site.Int("select count(*) from dn_Member where Username = 'mailed1' and Activated = 1"));
			Assert.Contains("<a href=\"login.aspx\">登录论坛</a>", site.Text(link));
			Assert.Equal(1, site.Int("select count(*) from dn_Member where Username = 'mailed1' and Activated = 1"));

			// with the mail server down the member is registered all the same, and the page says so
			Assert.Contains("保存修改成功！", Save(admin, "service", "ctl01$SmtpServerAddress", "127.0.0.1:1"));
			Assert.Contains("注册成功，但激活邮件发送失败", site.Text("/register.aspx", null, "Sex=1&Username=mailed2&Pwd=secret12&Email=mailed2@forum.example"));
		}

		[Fact]
		public void A11_ResetPasswordIsAskedAtTheNextManagementSession()
		{
			CookieContainer admin = new CookieContainer();
			// A second administrator row with UID 2 shows that the reset changes only the
			// signed-in administrator's password.
			site.Scalar("insert into dn_Administrator (UID, Username, Password) values (2, '副站长', 'kept')");
			Assert.Contains("旧密码不正确", Save(admin, "reset", "oldpassword", "wrong1", "newpassword", "newpass9", "confirmpassword", "newpass9"));
			Assert.Contains("新密码和确认密码不一致", Save(admin, "reset", "oldpassword", "secret1", "newpassword", "newpass9", "confirmpassword", "other9"));
			Assert.Contains("重置密码成功！", Save(admin, "reset", "oldpassword", "secret1", "newpassword", "newpass9", "confirmpassword", "newpass9"));
			Assert.Equal("kept", site.Scalar("select Password from dn_Administrator where UID = 2"));

			CookieContainer next = new CookieContainer();
			site.Login(next, "站长", "secret1");
			// The front-end login still uses secret1; manage.aspx then refuses secret1 and accepts
			// newpass9, after which the frame opens.
			Assert.Contains("Please check the password", site.Text("/manage.aspx", next, "password=secret1"));
			site.Text("/manage.aspx", next, "password=newpass9");
			Assert.Contains("<h1>论坛管理</h1>", site.Text("/admin/frame.aspx", next));
			// Postback is called directly because Save would first open a management session for
			// this container.
			Assert.Contains("重置密码成功！", site.Postback("/admin/setting.aspx?action=reset", next,
				"oldpassword", "newpass9", "newpassword", "secret1", "confirmpassword", "secret1", "ctl01$btn", "修改")); // the other tests enter with secret1
		}
	}
}
