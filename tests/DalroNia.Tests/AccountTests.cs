/*
 * These tests drive the account pages of one installed Access-choice site over HTTP, and each
 * simulated visitor gets a CookieContainer of its own so that sessions stay apart. All tests in
 * the class share that site and its database, so each test registers member names no other test
 * uses. Assertions check page text, and through Site.Scalar they also check the database rows
 * behind it.
 */
using System;
using System.IO;
using System.Net;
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
				Site.Install("access", "账号论坛", "站长", "secret1");
			}
		}

		readonly Site site;

		public AccountTests(Forum forum)
		{
			site = forum.Site;
		}

		/// <summary>
		/// This posts the registration form url-encoded, escaping every value so that Chinese names
		/// and the at-sign in the email survive. It returns the page text whether registration
		/// succeeded or not.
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
			Assert.Contains("<span title=\"Index\">站长</span>", site.Text("/index.aspx", admin));
			// Once logged in, the login page shows the signed-in view instead of the form heading,
			// which is how the test knows the cookie carries the session.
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
			// The cookie is looked up under the site's base URI, because CookieContainer files
			// cookies by host and path. A freshly installed administrator's cookie holds
			// Credit0=0.
			Cookie login = admin.GetCookies(new Uri("http://127.0.0.1:" + site.Port + "/"))["CV-Login"];
			// The credit is raised inside the cookie only. The site is expected to notice the
			// edited value and answer with its verification-failure message instead of trusting
			// it.
			login.Value = login.Value.Replace("Credit0=0", "Credit0=9999");
			Assert.Contains("登录信息校验失败", site.Text("/index.aspx", admin));
		}

		[Fact]
		public void F17_RegisteredMemberGetsCreditsAndLogsIn()
		{
			CookieContainer newcomer = new CookieContainer();
			// A GET with ?username= only checks whether the name is available, before anything is
			// posted.
			Assert.Contains("用户名可以使用", site.Text("/register.aspx?username=" + Uri.EscapeDataString("新会员甲"), newcomer));
			Assert.Contains("IS_REGISTER_SUCCESS_ACTIVATE", Register(newcomer, "新会员甲", "secret12", "jia@forum.example"));
			// A new member starts with 10 in Credit0. Convert.ToInt64 accepts whatever numeric
			// type SQLite hands back.
			Assert.Equal(10L, Convert.ToInt64(site.Scalar("select Credit0 from dn_Member where Username = '新会员甲'")));
			Assert.Contains("CS_REGISTER_RETURN", site.Text("/register.aspx", newcomer));

			// A fresh container proves that the stored password works, independently of the
			// cookies left by registration.
			CookieContainer later = new CookieContainer();
			Assert.Contains("登录成功", site.Login(later, "新会员甲", "secret12"));
			Assert.Contains("登录到论坛", site.Text("/login.aspx", later));
		}

		[Fact]
		public void F17_TakenOrReservedNameGetsThePagesMessage()
		{
			CookieContainer guest = new CookieContainer();
			// The name set up by the installer is already taken. The following posts each trip a
			// different rejection: the existing name, a reserved name, and a malformed email.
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
			// The order matters. Reserve before fade says the member is not in that state. Fade
			// switches to visitor mode and reserve undoes it, so the login page still shows the
			// member. Only quit clears the cookies and brings the form back.
			Assert.Contains("您当前没有处于退出状态", site.Text("/abandon.aspx?action=reserve", member));
			Assert.Contains("您已经成功转换成访问状态", site.Text("/abandon.aspx?action=fade", member));
			Assert.Contains("已经取消退出状态", site.Text("/abandon.aspx?action=reserve", member));
			Assert.Contains("登录到论坛", site.Text("/login.aspx", member));
			Assert.Contains("成功清理掉您在此计算机留下的全部痕迹", site.Text("/abandon.aspx?action=quit", member));
			Assert.Contains("<h2>登录</h2>", site.Text("/login.aspx", member));
		}

		[Fact]
		public void F18_ForgottenPasswordMailArrivesAtTheSmtpServer()
		{
			CookieContainer member = new CookieContainer();
			Register(member, "新会员丁", "secret12", "ding@forum.example");
			site.Text("/abandon.aspx?action=quit", member);
			// Registration set no question or answer, so they are written directly into the
			// database. The answer is stored as the lowercase MD5 hex that Site.Md5 produces.
			site.Scalar("update dn_Member set Question = '宠物', Answer = '" + Site.Md5("旺财") + "' where Username = '新会员丁'");

			string step = site.Text("/Forget.aspx", member, "type=get&username=" + Uri.EscapeDataString("新会员丁"));
			// The token and user id are scraped from the hidden fields of the first step's page.
			// Both must go along with every answer that follows.
			string token = System.Text.RegularExpressions.Regex.Match(step, "name=\"token\" value=\"([^\"]*)\"").Groups[1].Value;
			string uid = System.Text.RegularExpressions.Regex.Match(step, "name=\"userid\" value=\"([^\"]*)\"").Groups[1].Value;
			Assert.Contains("密码提示答案不正确", site.Text("/Forget.aspx", member, "type=forget&userid=" + uid + "&token=" + token + "&answer=" + Uri.EscapeDataString("错的")));
			Assert.Contains("解密邮件发送成功", site.Text("/Forget.aspx", member, "type=forget&userid=" + uid + "&token=" + token + "&answer=" + Uri.EscapeDataString("旺财")));
			// mail.log is read from the run directory one level above Root, and must name the
			// member's email as the recipient.
			Assert.Contains("To: ding@forum.example", File.ReadAllText(Path.Combine(Path.GetDirectoryName(site.Root), "mail.log")));
		}
	}
}
