/*
 * Drives the forum's login, logout, registration and forgotten-password pages over HTTP against
 * one site, which the Forum fixture installs once on the access choice and every test in the class
 * shares. Each simulated visitor is its own CookieContainer, so a test can log one in while
 * another stays a guest. The tests that create members give them names no other test uses, so they
 * can share the database. Register and Forget post the pages' forms, and Field reads an input's
 * value out of a returned page so that the next post can send it back.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace DalroNia.Tests
{
	/// <summary>F15 login, F16 logout family, F17 register, F18 forgotten password: one installed site, a cookie container per member.</summary>
	public class AccountTests : IClassFixture<AccountTests.Forum>
	{
		public class Forum : SiteFixture
		{
			protected override void Setup()
			{
				// The administrator name and password given here are the ones the F15 tests log in
				// with.
				Site.Install("access", "账号论坛", "站长", "secret1");
			}
		}

		readonly Site site;

		public AccountTests(Forum forum)
		{
			site = forum.Site;
		}

		/// <summary>
		/// Every value is URL-escaped because the names are Chinese and a raw &amp; or = would
		/// split the form. Sex is always sent as 1.
		/// </summary>
		string Register(CookieContainer cookies, string name, string password, string email)
		{
			return site.Text("/register.aspx", cookies, "Sex=1&Username=" + Uri.EscapeDataString(name) + "&Pwd=" + Uri.EscapeDataString(password) + "&Email=" + Uri.EscapeDataString(email));
		}

		[Fact]
		public void F15_InstalledAdministratorLogsInAndPagesKnowHim()
		{
			CookieContainer admin = new CookieContainer();
			Assert.Contains("<h2>登录</h2>", site.Text("/login.aspx", admin));
			Assert.Contains("登录成功", site.Login(admin, "站长", "secret1"));
			// The home page names the logged-in administrator in a span, which shows that the
			// login cookie is read on later pages.
			Assert.Contains("<span title=\"Index\">站长</span>", site.Text("/index.aspx", admin));
			// A visitor who is already logged in gets other content from the login page, without
			// the login form's heading.
			string again = site.Text("/login.aspx", admin);
			Assert.Contains("登录到论坛", again);
			Assert.DoesNotContain("<h2>登录</h2>", again);
		}

		[Fact]
		public void F15_WrongPasswordGetsThePagesMessageAndNoLogin()
		{
			CookieContainer guest = new CookieContainer();
			Assert.Contains("密码错误", site.Login(guest, "站长", "wrong-one"));
			Assert.Contains("<h2>登录</h2>", site.Text("/login.aspx", guest));
		}

		[Fact]
		public void F15_AlteredLoginCookieIsRefused()
		{
			CookieContainer admin = new CookieContainer();
			site.Login(admin, "站长", "secret1");
			// The login cookie is read back for the site's own address, so that it can be altered
			// in place in the container.
			Cookie login = admin.GetCookies(new Uri("http://127.0.0.1:" + site.Port + "/"))["CV-Login"];
			// The cookie holds Credit0=0 as plain text. Raising it to 9999 without changing
			// anything else must make the site reject the whole cookie. If the text were not in
			// the cookie, Replace would change nothing and the assertion would fail.
			login.Value = login.Value.Replace("Credit0=0", "Credit0=9999");
			Assert.Contains("登录信息校验失败", site.Text("/index.aspx", admin));
		}

		[Fact]
		public void F17_RegisteredMemberGetsCreditsAndLogsIn()
		{
			CookieContainer newcomer = new CookieContainer();
			// A GET with only the username in the query string checks whether the name is free,
			// without registering it.
			Assert.Contains("用户名可以使用", site.Text("/register.aspx?username=" + Uri.EscapeDataString("新会员甲"), newcomer));
			Assert.Contains("IS_REGISTER_SUCCESS_ACTIVATE", Register(newcomer, "新会员甲", "secret12", "jia@forum.example"));
			// The new member starts with 10 in Credit0, read straight from the database.
			Assert.Equal(10L, Convert.ToInt64(site.Scalar("select Credit0 from dn_Member where Username = '新会员甲'")));
			Assert.Contains("CS_REGISTER_RETURN", site.Text("/register.aspx", newcomer));

			// A fresh container logs in with the new password, which proves the password was
			// stored and not only held in the registering visitor's session.
			CookieContainer later = new CookieContainer();
			Assert.Contains("登录成功", site.Login(later, "新会员甲", "secret12"));
			Assert.Contains("登录到论坛", site.Text("/login.aspx", later));
		}

		[Fact]
		public void F17_TakenOrReservedNameGetsThePagesMessage()
		{
			CookieContainer guest = new CookieContainer();
			// Each check below meets a different refusal: a name that is already taken, the
			// reserved name admin, and an email without an address form.
			Assert.Contains("用户名已被注册", site.Text("/register.aspx?username=" + Uri.EscapeDataString("站长"), guest));
			Assert.Contains("IE_USERNAME_EXISTS", Register(guest, "站长", "secret12", "x@forum.example"));
			Assert.Contains("CS_REGISTER_RESERVED", Register(guest, "admin", "secret12", "x@forum.example"));
			Assert.Contains("IE_REGISTER_EMAILERROR", Register(guest, "新会员丙", "secret12", "not-a-mail"));
		}

		[Fact]
		public void F16_LogoutEndsTheSession()
		{
			CookieContainer member = new CookieContainer();
			Register(member, "新会员乙", "secret12", "yi@forum.example");
			// The abandon actions depend on the state the previous step left, so their order
			// matters: reserve before fade reports that the member is not in the exit state; fade
			// switches to visiting; reserve undoes that; quit clears the cookies and brings the
			// login form back.
			Assert.Contains("您当前没有处于退出状态", site.Text("/abandon.aspx?action=reserve", member));
			Assert.Contains("您已经成功转换成访问状态", site.Text("/abandon.aspx?action=fade", member));
			Assert.Contains("已经取消退出状态", site.Text("/abandon.aspx?action=reserve", member));
			Assert.Contains("登录到论坛", site.Text("/login.aspx", member));
			Assert.Contains("成功清理掉您在此计算机留下的全部痕迹", site.Text("/abandon.aspx?action=quit", member));
			Assert.Contains("<h2>登录</h2>", site.Text("/login.aspx", member));
		}

		[Fact]
		public void F15_MemberWithALoginQuestionStaysLoggedInAsHeLoggedIn()
		{
			site.AddMember("提问会员", "secret12");
			// The answer is stored as Site.Md5 of the text, so the page must hash what the visitor
			// types before it compares.
			site.Scalar("update dn_Member set LoginQuestion = @p0, LoginAnswer = @p1 where Username = @p2", "生日", Site.Md5("五月"), "提问会员");
			CookieContainer member = new CookieContainer();
			// The form asks for a faded login, and the answer is appended last, so the same form
			// can be sent with a wrong answer and then with the right one.
			string form = "logintype=name&username=" + Uri.EscapeDataString("提问会员") + "&password=secret12&question=" + Uri.EscapeDataString("生日") + "&fadedlogin=1&answer=";
			Assert.Contains("问题答案错误", site.Text("/login.aspx", member, form + Uri.EscapeDataString("六月")));
			string done = site.Text("/login.aspx", member, form + Uri.EscapeDataString("五月"));
			Assert.Contains("登录成功", done);
			Assert.Contains("location.href='index.aspx'", done);
			Assert.Contains("<h2>测试版面1</h2>", site.Text("/board-1", member));
			Assert.Contains("登录到论坛", site.Text("/login.aspx", member));
			// The Faded=1 cookie shows that the faded-login choice survived the question step.
			Assert.Contains("Faded=1", member.GetCookieHeader(new Uri("http://127.0.0.1:" + site.Port + "/")));
		}

		/// <summary>Sends the forgotten-password page the member's name, then the given answer; returns the answer's page.</summary>
		string Forget(CookieContainer who, string name, string answer)
		{
			// The first step gives back a page with userid and token inputs, which the second step
			// must echo along with the answer.
			string step = site.Text("/Forget.aspx", who, "type=get&username=" + Uri.EscapeDataString(name));
			return site.Text("/Forget.aspx", who, "type=forget&userid=" + Field(step, "userid") + "&token=" + Field(step, "token") + "&answer=" + Uri.EscapeDataString(answer));
		}

		static string Field(string page, string name)
		{
			// The pattern only matches name then value in double quotes, in that order. When
			// nothing matches, Groups[1].Value is an empty string, so the next post simply carries
			// an empty field.
			return Regex.Match(page, "name=\"" + name + "\" value=\"([^\"]*)\"").Groups[1].Value;
		}

		[Fact]
		public void F18_ForgottenPasswordIsSetAgainThroughTheQuestionOrMailed()
		{
			CookieContainer member = new CookieContainer();
			Register(member, "新会员丁", "secret12", "ding@forum.example");
			// Quitting leaves the visitor logged out, so the forgotten-password pages treat him as
			// a guest.
			site.Text("/abandon.aspx?action=quit", member);
			site.Scalar("update dn_Member set Question = @p0, Answer = @p1 where Username = @p2", "宠物", Site.Md5("旺财"), "新会员丁");

			Assert.Contains("密码提示答案不正确", Forget(member, "新会员丁", "错的"));
			// The token from the get step is sent as logintoken. The site must call this
			// tampering, because only a correct answer hands out a logintoken.
			string get = site.Text("/Forget.aspx", member, "type=get&username=" + Uri.EscapeDataString("新会员丁"));
			Assert.Contains("指令被非法篡改", site.Text("/Forget.aspx", member, "type=reset&userid=" + Field(get, "userid") + "&logintoken=" + Field(get, "token") + "&password=newpass1&repassword=newpass1"));
			string reset = Forget(member, "新会员丁", "旺财");
			// The reset uses the logintoken field of the page that followed the right answer.
			string done = site.Text("/Forget.aspx", member, "type=reset&userid=" + Field(reset, "userid") + "&logintoken=" + Field(reset, "logintoken") + "&password=newpass1&repassword=newpass1");
			Assert.Contains("密码更改成功！", done);
			Assert.Contains("location.href='login.aspx'", done);
			// The old password must fail and the new one must work, each tried on a fresh
			// container.
			Assert.Contains("密码错误", site.Login(new CookieContainer(), "新会员丁", "secret12"));
			Assert.Contains("登录成功", site.Login(new CookieContainer(), "新会员丁", "newpass1"));

			// in mail mode the answer mails a new password; the question stays
			site.Edit("Settings/access.config", "<PasswordGetBackMode>0<", "<PasswordGetBackMode>1<");
			File.SetLastWriteTime(Path.Combine(site.Root, "web.config"), DateTime.Now); // the site restarts and reads the setting again
			site.Restarted();
			// The loop polls up to 60 times with a 500 ms pause before each try, about 30 seconds
			// in all, while the restarted site comes back. Each try uses fresh cookies.
			string sent = "";
			for (int i = 0; i < 60 && !sent.Contains("解密邮件发送成功"); i++)
			{
				Thread.Sleep(500);
				sent = Forget(new CookieContainer(), "新会员丁", "旺财");
			}
			Assert.Contains("解密邮件发送成功", sent);
			// mail.log is read from the folder above the site root.
			string mail = File.ReadAllText(Path.Combine(Path.GetDirectoryName(site.Root), "mail.log"));
			// With Singleline, the lazy .*? crosses the header lines up to the first blank line,
			// and the body runs to the ----- line. The body is base64 of UTF-8 text, and the first
			// mail to that address in the log is the one taken.
			string body = Encoding.UTF8.GetString(Convert.FromBase64String(Regex.Match(mail, "To: ding@forum.example\n.*?\n\n(.*?)\n-----", RegexOptions.Singleline).Groups[1].Value));
			// The new password is the word between <b> and </b> after the password label in the
			// mailed body.
			Assert.Contains("登录成功", site.Login(new CookieContainer(), "新会员丁", Regex.Match(body, "新密码是：<b>(\\w+)</b>").Groups[1].Value));
			Assert.Equal("宠物", site.Scalar("select Question from dn_Member where Username = '新会员丁'"));
		}
	}
}
