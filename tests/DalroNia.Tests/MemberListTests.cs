/*
 * Checks the member list, profile, level table, help pages and credit and tax rule pages of one
 * Access-installed site, which the class fixture builds once and every test shares. Setup installs
 * the site, adds 会员01 to 会员25 with join days taken from the digits in their names, and logs the
 * administrator into a cookie container. Each test reads pages through AsAdmin with those cookies,
 * except F36_Help, which reads them without any.
 */
using System;
using System.Net;
using Xunit;

namespace DalroNia.Tests
{
	/// <summary>F12 members, F14 profile, F33 credit rules, F34 tax rules, F35 levels, F36 help: one installed site.</summary>
	public class MemberListTests : IClassFixture<MemberListTests.Forum>
	{
		/// <summary>An installed site with 25 more members (joined in 2001), and the administrator's login cookies.</summary>
		public class Forum : SiteFixture
		{
			/// <summary>
			/// Filled by the login in Setup; AsAdmin sends it with each request, so pages are drawn
			/// for the administrator.
			/// </summary>
			public readonly CookieContainer Admin = new CookieContainer();

			protected override void Setup()
			{
				Site.Install("access", "测试论坛", "站长", "secret1");
				// The format pads the number to two digits (会员01 … 会员25), which the day in the
				// update below depends on.
				for (int i = 1; i <= 25; i++)
					Site.AddMember(string.Format("会员{0:00}", i), "x");
				// substr(Username, 3) starts at the third character, the two digits after 会员, so
				// 会员07 gets JoinTime 2001-01-07 10:00:00.
				Site.Scalar("update dn_Member set JoinTime = '2001-01-' || substr(Username, 3) || ' 10:00:00' where Username like '会员%'");
				Site.Login(Admin, "站长", "secret1");
			}
		}

		readonly Forum forum;

		public MemberListTests(Forum forum)
		{
			this.forum = forum;
		}

		string AsAdmin(string path)
		{
			return forum.Site.Text(path, forum.Admin);
		}

		[Fact]
		public void F12_Members()
		{
			string first = AsAdmin("/Members.aspx");
			Assert.Contains("<a href=\"/info.profile.aspx?id=1\">站长</a>", first);
			// With 27 rows at 20 a page, page two holds 27 − 20 = 7 rows.
			Assert.Contains("共 27 条，第 1/2 页", first);
			Assert.DoesNotContain("会员01", first);

			// the second page leaves out the 20 members of the first (TOP ... NOT IN (SELECT TOP ...))
			string second = AsAdmin("/Members.aspx?page=2");
			// Those seven are 会员01 to 会员07, the earliest join days, while 会员08 and later fall on
			// the first page.
			Assert.Contains("会员01", second);
			Assert.Contains("会员07", second);
			Assert.DoesNotContain("会员08", second);
			// Only the text from the first <table on is searched, so a 站长 drawn above the list
			// does not fail the check.
			Assert.DoesNotContain("站长", second.Substring(second.IndexOf("<table")));
		}

		[Fact]
		public void F12_MembersSearchesByName()
		{
			string page = AsAdmin("/Members.aspx?Name=" + Uri.EscapeDataString("会员1"));
			// 会员1 matches 会员10 to 会员19, which is 10 names; 会员01 does not contain it, and neither
			// does 会员20.
			Assert.Contains("共 10 条", page);
			Assert.Contains("会员19", page);
			Assert.DoesNotContain("会员20", page);
		}

		[Fact]
		public void F12_MembersWhoPostedLately()
		{
			// datetime('now', 'localtime') makes 会员01's last visit current, while 会员02's stays in
			// 2001; Chat=more must list only the first.
			forum.Site.Scalar("update dn_Member set Topics = 1, LastTime = datetime('now', 'localtime') where Username = '会员01'");
			forum.Site.Scalar("update dn_Member set Topics = 1, LastTime = '2001-01-02 10:00:00' where Username = '会员02'");
			string page = AsAdmin("/Members.aspx?Chat=more");
			Assert.Contains("会员01", page);
			Assert.DoesNotContain("会员02", page);
		}

		[Fact]
		public void F14_Profile()
		{
			string page = AsAdmin("/info.profile.aspx?id=1");
			Assert.Contains("站长 的个人空间", page);
			Assert.Contains("<tr><th>用户组</th><td>管理员</td></tr>", page);
			Assert.Contains("<tr><th>等级</th><td>0级</td></tr>", page);
			Assert.Contains("注册 IP", page); // the administrator may see IPs
		}

		[Fact]
		public void F14_ProfileOfAMissingMember()
		{
			Assert.Contains("对不起，您所浏览的用户不存在！", AsAdmin("/info.profile.aspx?id=999"));
		}

		[Fact]
		public void F35_Level()
		{
			string page = AsAdmin("/level.aspx");
			Assert.Contains("<tr><td>0级</td><td>0</td><td>0</td></tr>", page);
			Assert.Contains("<tr><td>25级</td><td>25</td><td>15000</td></tr>", page);
		}

		[Fact]
		public void F36_Help()
		{
			// Read without cookies, so the help page is checked as a guest sees it.
			string page = forum.Site.Text("/help.aspx");
			Assert.Contains("<h2>使用帮助</h2>", page);
			Assert.Contains("<tr><td>1级</td><td>1</td><td>25</td></tr>", page);
			Assert.Contains("<h2>关于论坛</h2>", forum.Site.Text("/help.aspx?page=about"));
			Assert.Contains("您所查看的帮助主题不存在。", forum.Site.Text("/help.aspx?page=nothing"));
		}

		[Fact]
		public void F33_CreditStrategy()
		{
			string page = AsAdmin("/Kernel/CreditStrategy.aspx");
			Assert.Contains("<th>经验</th><th>金钱</th>", page);
			Assert.Contains("<tr><td>发表主题</td><td>2</td><td>2</td>", page);
		}

		[Fact]
		public void F34_TaxStrategy()
		{
			string page = AsAdmin("/tax_strategy.aspx");
			Assert.Contains("<tr><td>转账</td><td>100</td><td>10%</td><td>5%</td><td>0</td><td>0</td></tr>", page);
		}
	}
}
