using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace DalroNia.Tests
{
	/// <summary>F19 edit profile, F20 password and question, F21 permissions, F22 personal settings, F23 style, F24 style sheet: one installed site.</summary>
	public class ProfileTests : IClassFixture<ProfileTests.Forum>
	{
		/// <summary>An installed site with a second style "blue", members 会员甲 and 会员乙 (password pw1, the 10 credits a new member gets), and the administrator logged in.</summary>
		public class Forum : IDisposable
		{
			public readonly Site Site = new Site();
			public readonly CookieContainer Admin = new CookieContainer();
			public readonly CookieContainer Blue = new CookieContainer();
			/// <summary>The first page the site drew after installation, asked for with ?templateid=blue.</summary>
			public readonly string BlueHome;

			public Forum()
			{
				Site.Install("access", "资料论坛", "站长", "secret1");
				string styles = Path.Combine(Site.Root, "common", "styles");
				Directory.CreateDirectory(Path.Combine(styles, "blue"));
				foreach (string file in Directory.GetFiles(Path.Combine(styles, "default")))
					File.Copy(file, Path.Combine(styles, "blue", Path.GetFileName(file)));
				File.AppendAllText(Path.Combine(styles, "blue", "footer.st"), "<!-- BLUE STYLE -->");
				string config = Path.Combine(Site.Root, "Support", "Configuration", "TemplateConfig.config");
				File.WriteAllText(config, File.ReadAllText(config).Replace("</Templates>",
					"<Template><Identifier>blue</Identifier><Name>蓝色风格</Name><Description>蓝色</Description></Template></Templates>"));
				// the template list is read for the first time on a request that asks for a template by query
				BlueHome = Request("/index.aspx?templateid=blue", Blue);
				foreach (string name in new[] { "会员甲", "会员乙" })
					Site.Scalar("insert into dn_Member (Username, Password, Email, JoinIp, Credit0) values ('" + name + "', '" + Md5("pw1") + "', 'm@x', '127.0.0.1', 10)");
				Login("站长", "secret1", Admin);
			}

			public static string Md5(string text)
			{
				using (var md5 = System.Security.Cryptography.MD5.Create())
					return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLower();
			}

			public string Login(string username, string password, CookieContainer cookies)
			{
				return Request("/login.aspx", cookies, "username=" + Uri.EscapeDataString(username) + "&password=" + Uri.EscapeDataString(password));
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
					return res.ContentType + "\n" + reader.ReadToEnd();
			}

			public void Dispose()
			{
				Site.Dispose();
			}
		}

		readonly Forum forum;

		public ProfileTests(Forum forum)
		{
			this.forum = forum;
		}

		static string Token(string page)
		{
			return Regex.Match(page, "name=\"OperationToken\" value=\"([0-9a-f]+)\"").Groups[1].Value;
		}

		[Fact]
		public void F19_AlterChangesTheProfile()
		{
			string token = Token(forum.Request("/alter.aspx", forum.Admin));
			string done = forum.Request("/alter.aspx", forum.Admin, "OperationToken=" + token + "&Password=secret1&Email=zz%40x.cn&Sex=0"
				+ "&AvatarMode=select&Avatar=avatars%2F02.gif&Honor=" + Uri.EscapeDataString("老站长") + "&Signature=" + Uri.EscapeDataString("天天向上") + "&QQ=10001");
			Assert.Contains("个人资料修改成功！", done);
			string profile = forum.Request("/info.profile.aspx?id=1", forum.Admin);
			Assert.Contains("<tr><th>性别</th><td>女</td></tr>", profile);
			Assert.Contains("<tr><th>签名</th><td>天天向上</td></tr>", profile);
			string form = forum.Request("/alter.aspx", forum.Admin);
			Assert.Contains("name=\"QQ\" value=\"10001\"", form);
			Assert.Contains("name=\"Honor\" value=\"老站长\"", form);
		}

		[Fact]
		public void F19_AlterRefusesAWrongPasswordOrSex()
		{
			string token = Token(forum.Request("/alter.aspx", forum.Admin));
			Assert.Contains("操作密码错误！", forum.Request("/alter.aspx", forum.Admin, "OperationToken=" + token + "&Password=wrong&Sex=1&AvatarMode=select&Avatar=avatars%2F01.gif"));
			Assert.Contains("性别选择不正确。", forum.Request("/alter.aspx", forum.Admin, "OperationToken=" + token + "&Password=secret1&Sex=x&AvatarMode=select&Avatar=avatars%2F01.gif"));
		}

		[Fact]
		public void F20_SecurityChangesThePasswordAndQuestion()
		{
			var member = new CookieContainer();
			forum.Login("会员甲", "pw1", member);
			string token = Token(forum.Request("/Security.aspx", member));
			Assert.Contains("安全设置修改成功。", forum.Request("/Security.aspx", member,
				"OperationToken=" + token + "&Password=pw1&NewPassword=pw2&NewQuestion=" + Uri.EscapeDataString("宠物") + "&NewAnswer=cat"));
			// still logged in, and the session knows the new password
			token = Token(forum.Request("/Security.aspx", member));
			Assert.Contains("安全设置修改成功。", forum.Request("/Security.aspx", member,
				"OperationToken=" + token + "&Password=pw2&Answer=cat&NewQuestion=" + Uri.EscapeDataString("宠物") + "&NewAnswer=dog"));
			Assert.Contains("密码错误", forum.Login("会员甲", "pw1", new CookieContainer()));
			Assert.Contains("登录成功", forum.Login("会员甲", "pw2", new CookieContainer()));
			Assert.Equal(Forum.Md5("dog"), forum.Site.Scalar("select Answer from dn_Member where Username = '会员甲'"));
		}

		[Fact]
		public void F20_SecurityRefusesAWrongCurrentPassword()
		{
			string token = Token(forum.Request("/Security.aspx", forum.Admin));
			Assert.Contains("旧密码填写错误。", forum.Request("/Security.aspx", forum.Admin, "OperationToken=" + token + "&Password=wrong&NewPassword=x"));
			Assert.Contains("页面过期，请重新提交。", forum.Request("/Security.aspx", forum.Admin, "OperationToken=0&Password=secret1&NewPassword=x"));
			Assert.Equal(Forum.Md5("secret1"), forum.Site.Scalar("select Password from dn_Member where UID = 1"));
		}

		[Fact]
		public void F21_PermissionShowsTheGroupsPermissions()
		{
			Assert.Contains("<tr><th>签名中使用 Flash</th><td>允许</td></tr>", forum.Request("/Permission.aspx", forum.Admin));
			var member = new CookieContainer();
			forum.Login("会员乙", "pw1", member);
			string page = forum.Request("/Permission.aspx", member);
			Assert.Contains("用户组：普通会员", page);
			Assert.Contains("<tr><th>使用签名</th><td>允许</td></tr>", page);
			Assert.Contains("<tr><th>签名中使用 Flash</th><td>不允许</td></tr>", page);
		}

		[Fact]
		public void F19_to_F22_WantALogin()
		{
			foreach (string page in new[] { "/alter.aspx", "/Security.aspx", "/Permission.aspx", "/personalise.aspx" })
				Assert.Contains("请先登录社区", forum.Request(page, new CookieContainer()));
		}

		[Fact]
		public void F22_PersonaliseSavesTheSettings()
		{
			Assert.Contains("保存设定成功", forum.Request("/personalise.aspx", forum.Admin,
				"template=default&topicPageSize=15&replyPageSize=25&dateFormat=yyyy-M-d&timeFormat=HH%3Amm&timeZone=8&messagePrompt=0&messageSound=&showSignature=yes"));
			string form = forum.Request("/personalise.aspx", forum.Admin);
			Assert.Contains("name=\"topicPageSize\" size=\"4\" value=\"15\"", form);
			Assert.Contains("name=\"dateFormat\" value=\"yyyy-M-d\"", form);
			Assert.Contains("<TopicPageSize>15</TopicPageSize>", (string)forum.Site.Scalar("select Personal from dn_Member where UID = 1"));
		}

		[Fact]
		public void F23_SkinRemembersTheChosenStyle()
		{
			Assert.Contains("<!-- BLUE STYLE -->", forum.BlueHome);
			Assert.Contains("<!-- BLUE STYLE -->", forum.Request("/index.aspx", forum.Blue)); // the query's choice is kept in a cookie
			string form = forum.Request("/Kernel/Skin.aspx", forum.Blue);
			Assert.Contains("<input type=\"radio\" name=\"style\" value=\"default\" />默认风格", form);
			forum.Request("/Kernel/Skin.aspx", forum.Blue, "style=default&refurl=%2Findex.aspx");
			Assert.DoesNotContain("<!-- BLUE STYLE -->", forum.Request("/index.aspx", forum.Blue));
			forum.Request("/Kernel/Skin.aspx", forum.Blue, "style=blue&refurl=%2Findex.aspx");
			Assert.Contains("<!-- BLUE STYLE -->", forum.Request("/index.aspx", forum.Blue));
		}

		[Fact]
		public void F24_StyleSheetIsServed()
		{
			Assert.Contains("/style.aspx?Url=style.css", forum.Request("/index.aspx", new CookieContainer()));
			string css = forum.Request("/style.aspx?Url=style.css", new CookieContainer());
			Assert.StartsWith("text/css", css);
			Assert.Contains("border-collapse", css);
		}
	}
}
