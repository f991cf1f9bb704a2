using System;
using System.IO;
using System.Net;
using System.Text;
using Xunit;

namespace DalroNia.Tests
{
	/// <summary>F12 members, F14 profile, F33 credit rules, F34 tax rules, F35 levels, F36 help: one installed site.</summary>
	public class MemberListTests : IClassFixture<MemberListTests.Forum>
	{
		/// <summary>An installed site with 25 more members (joined in 2001), and the administrator's login cookies.</summary>
		public class Forum : IDisposable
		{
			public readonly Site Site = new Site();
			public readonly CookieContainer Admin = new CookieContainer();

			public Forum()
			{
				try
				{
					Site.Install("access", "测试论坛", "站长", "secret1");
					for (int i = 1; i <= 25; i++)
						Site.Scalar(string.Format("insert into dn_Member (Username, Password, Email, JoinIp, JoinTime) values ('会员{0:00}', 'x', 'm{0}@x', '127.0.0.1', '2001-01-{0:00} 10:00:00')", i));
					Request("/login.aspx", Admin, "username=" + Uri.EscapeDataString("站长") + "&password=secret1");
				}
				catch
				{
					Site.Dispose(); // xunit disposes no fixture whose constructor threw
					throw;
				}
			}

			public string Request(string path, CookieContainer cookies, string form = null)
			{
				HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + Site.Port + path);
				req.CookieContainer = cookies;
				req.AllowAutoRedirect = false;
				req.Timeout = 120000;
				if (form != null)
				{
					byte[] body = Encoding.UTF8.GetBytes(form);
					req.Method = "POST";
					req.ContentType = "application/x-www-form-urlencoded";
					using (Stream s = req.GetRequestStream())
						s.Write(body, 0, body.Length);
				}
				HttpWebResponse res;
				try { res = (HttpWebResponse)req.GetResponse(); }
				catch (WebException e) when (e.Response != null) { res = (HttpWebResponse)e.Response; }
				using (res)
				using (StreamReader reader = new StreamReader(res.GetResponseStream()))
					return reader.ReadToEnd();
			}

			public void Dispose()
			{
				Site.Dispose();
			}
		}

		readonly Forum forum;

		public MemberListTests(Forum forum)
		{
			this.forum = forum;
		}

		string AsAdmin(string path)
		{
			return forum.Request(path, forum.Admin);
		}

		string AsGuest(string path)
		{
			return forum.Request(path, new CookieContainer());
		}

		[Fact]
		public void Members()
		{
			string first = AsAdmin("/Members.aspx");
			Assert.Contains("<a href=\"/info.profile.aspx?id=1\">站长</a>", first);
			Assert.Contains("共 27 条，第 1/2 页", first);
			Assert.DoesNotContain("会员01", first);

			// the second page leaves out the 20 members of the first (TOP ... NOT IN (SELECT TOP ...))
			string second = AsAdmin("/Members.aspx?page=2");
			Assert.Contains("会员01", second);
			Assert.Contains("会员07", second);
			Assert.DoesNotContain("会员08", second);
			Assert.DoesNotContain("站长", second.Substring(second.IndexOf("<table")));
		}

		[Fact]
		public void MembersSearchesByName()
		{
			string page = AsAdmin("/Members.aspx?Name=" + Uri.EscapeDataString("会员1"));
			Assert.Contains("共 10 条", page);
			Assert.Contains("会员19", page);
			Assert.DoesNotContain("会员20", page);
		}

		[Fact]
		public void MembersAreHiddenFromGuests()
		{
			Assert.Contains("抱歉，您的组没有进行次操作的权限", AsGuest("/Members.aspx"));
		}

		[Fact]
		public void Profile()
		{
			string page = AsAdmin("/info.profile.aspx?id=1");
			Assert.Contains("站长 的个人空间", page);
			Assert.Contains("<tr><th>用户组</th><td>管理员</td></tr>", page);
			Assert.Contains("<tr><th>等级</th><td>0级</td></tr>", page);
			Assert.Contains("注册 IP", page); // the administrator may see IPs
		}

		[Fact]
		public void ProfileOfAMissingMember()
		{
			Assert.Contains("对不起，您所浏览的用户不存在！", AsAdmin("/info.profile.aspx?id=999"));
			Assert.Contains("参数无效！", AsAdmin("/info.profile.aspx?id=abc"));
		}

		[Fact]
		public void Level()
		{
			string page = AsAdmin("/level.aspx");
			Assert.Contains("<tr><td>0级</td><td>0</td><td>0</td></tr>", page);
			Assert.Contains("<tr><td>25级</td><td>25</td><td>15000</td></tr>", page);
		}

		[Fact]
		public void LevelWantsALogin()
		{
			Assert.Contains("请先登录社区", AsGuest("/level.aspx"));
		}

		[Fact]
		public void Help()
		{
			string page = AsGuest("/help.aspx");
			Assert.Contains("<h2>使用帮助</h2>", page);
			Assert.Contains("<tr><td>1级</td><td>1</td><td>25</td></tr>", page);
			Assert.Contains("<h2>关于论坛</h2>", AsGuest("/help.aspx?page=about"));
			Assert.Contains("您所查看的帮助主题不存在。", AsGuest("/help.aspx?page=nothing"));
		}

		[Fact]
		public void CreditStrategy()
		{
			string page = AsAdmin("/Kernel/CreditStrategy.aspx");
			Assert.Contains("<th>经验</th><th>金钱</th>", page);
			Assert.Contains("<tr><td>发表主题</td><td>2</td><td>2</td>", page);
		}

		[Fact]
		public void TaxStrategy()
		{
			string page = AsAdmin("/tax_strategy.aspx");
			Assert.Contains("<tr><td>转账</td><td>100</td><td>10%</td><td>5%</td><td>0</td><td>0</td></tr>", page);
		}
	}
}
