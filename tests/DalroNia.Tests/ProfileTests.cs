/*
 * Checks a member's own settings pages (profile, security, permissions, personal settings, style
 * choice and the served style sheet) on one Access-installed site shared by the class. Setup
 * copies the default style folder to blue, adds a marker to blue's footer so pages drawn in it can
 * be told apart, registers blue in TemplateConfig.config, and requests the home page once with
 * templateid=blue, keeping that page and its cookies. Forms that change data need the
 * OperationToken drawn into the page, so tests first read the form, then post the token back with
 * the same cookies. The only password change is made to 会员甲; several tests rely on the
 * administrator's secret1.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace DalroNia.Tests
{
	/// <summary>F19 edit profile, F20 password and question, F21 permissions, F22 personal settings, F23 style, F24 style sheet: one installed site.</summary>
	public class ProfileTests : IClassFixture<ProfileTests.Forum>
	{
		/// <summary>An installed site with a second style "blue", members 会员甲 and 会员乙 (password pw1, the 10 credits a new member gets), and the administrator logged in.</summary>
		public class Forum : SiteFixture
		{
			public readonly CookieContainer Admin = new CookieContainer();
			/// <summary>
			/// Holds the cookies from the templateid=blue request; the style test keeps using this
			/// container to see the remembered choice.
			/// </summary>
			public readonly CookieContainer Blue = new CookieContainer();
			/// <summary>The first page the site drew after installation, asked for with ?templateid=blue.</summary>
			public string BlueHome { get; private set; }

			protected override void Setup()
			{
				Site.Install("access", "资料论坛", "站长", "secret1");
				string styles = Path.Combine(Site.Root, "common", "styles");
				Directory.CreateDirectory(Path.Combine(styles, "blue"));
				foreach (string file in Directory.GetFiles(Path.Combine(styles, "default")))
					File.Copy(file, Path.Combine(styles, "blue", Path.GetFileName(file)));
				// Every page drawn with blue carries this marker, and no page drawn with default
				// does.
				File.AppendAllText(Path.Combine(styles, "blue", "footer.st"), "<!-- BLUE STYLE -->");
				// Registers blue by inserting its entry just before the closing </Templates> tag.
				Site.Edit("Support/Configuration/TemplateConfig.config", "</Templates>",
					"<Template><Identifier>blue</Identifier><Name>蓝色风格</Name><Description>蓝色</Description></Template></Templates>");
				// the template list is read for the first time on a request that asks for a template by query
				BlueHome = Site.Text("/index.aspx?templateid=blue", Blue);
				foreach (string name in new[] { "会员甲", "会员乙" })
					Site.AddMember(name, "pw1");
				Site.Login(Admin, "站长", "secret1");
			}
		}

		readonly Forum forum;
		readonly Site site;

		public ProfileTests(Forum forum)
		{
			this.forum = forum;
			site = forum.Site;
		}

		static string Token(string page)
		{
			// Reads the hidden OperationToken field's value; only lowercase hex digits are
			// matched.
			return Regex.Match(page, "name=\"OperationToken\" value=\"([0-9a-f]+)\"").Groups[1].Value;
		}

		[Fact]
		public void F19_AlterChangesTheProfile()
		{
			string token = Token(site.Text("/alter.aspx", forum.Admin));
			// Sex=0 shows up as 女 on the profile, and the Chinese values are URL-escaped into the
			// body.
			string done = site.Text("/alter.aspx", forum.Admin, "OperationToken=" + token + "&Password=secret1&Email=zz%40x.cn&Sex=0"
				+ "&AvatarMode=select&Avatar=avatars%2F02.gif&Honor=" + Uri.EscapeDataString("老站长") + "&Signature=" + Uri.EscapeDataString("天天向上") + "&QQ=10001");
			Assert.Contains("个人资料修改成功！", done);
			string profile = site.Text("/info.profile.aspx?id=1", forum.Admin);
			Assert.Contains("<tr><th>性别</th><td>女</td></tr>", profile);
			Assert.Contains("<tr><th>签名</th><td>天天向上</td></tr>", profile);
			string form = site.Text("/alter.aspx", forum.Admin);
			Assert.Contains("name=\"QQ\" value=\"10001\"", form);
			Assert.Contains("name=\"Honor\" value=\"老站长\"", form);
		}

		string Upload(CookieContainer who, string password, string oldAvatar)
		{
			// Builds a multipart/form-data body by hand: each field is a part under the boundary,
			// the file part holds a minimal GIF header, and the final boundary ends with --.
			string boundary = "----avatar", body = "";
			// The token is read fresh on each call, so every upload posts a token from a page just
			// drawn for that member.
			foreach (string[] f in new[] { new[] { "OperationToken", Token(site.Text("/alter.aspx", who)) }, new[] { "Password", password }, new[] { "Sex", "1" }, new[] { "AvatarMode", "upload" }, new[] { "Avatar", oldAvatar } })
				body += "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f[0] + "\"\r\n\r\n" + f[1] + "\r\n";
			body += "--" + boundary + "\r\nContent-Disposition: form-data; name=\"AvatarFile\"; filename=\"a.gif\"\r\nContent-Type: image/gif\r\n\r\nGIF89a\r\n--" + boundary + "--\r\n";
			// Send takes the raw body with its boundary, and Read turns the response into text.
			return Site.Read(site.Send("/alter.aspx", who, System.Text.Encoding.UTF8.GetBytes(body), boundary));
		}

		[Fact]
		public void F19_AvatarsFollowTheGroupsBitsAndAnUploadDeletesOnlyTheMembersOwnOldOne()
		{
			// 中级会员 may use system and remote avatars (1 + 4) but not upload (2)
			site.AddMember("会员丙", "pw1");
			site.Scalar("update dn_Member set GroupId = 8 where Username = '会员丙'");
			var member = new CookieContainer();
			site.Login(member, "会员丙", "pw1");
			// A remote http address is accepted with AvatarMode=select; the upload that follows is
			// refused.
			Assert.Contains("个人资料修改成功！", site.Text("/alter.aspx", member, "OperationToken=" + Token(site.Text("/alter.aspx", member)) + "&Password=pw1&Sex=1&AvatarMode=select&Avatar=http%3A%2F%2Fimg.example%2Fa.gif"));
			Assert.Contains("您没有上传头像的权限。", Upload(member, "pw1", "avatars/01.gif"));

			// A file at avatars/upload/2.gif is not the administrator's own upload, yet the
			// administrator's upload names it as the old avatar, and it must still exist
			// afterwards.
			string other = Path.Combine(site.Root, "avatars", "upload", "2.gif");
			Directory.CreateDirectory(Path.GetDirectoryName(other));
			File.WriteAllText(other, "GIF89a");
			Assert.Contains("个人资料修改成功！", Upload(forum.Admin, "secret1", "avatars/upload/2.gif"));
			Assert.True(File.Exists(other));
		}

		[Fact]
		public void F19_AlterRefusesAWrongPasswordOrSex()
		{
			string token = Token(site.Text("/alter.aspx", forum.Admin));
			Assert.Contains("操作密码错误！", site.Text("/alter.aspx", forum.Admin, "OperationToken=" + token + "&Password=wrong&Sex=1&AvatarMode=select&Avatar=avatars%2F01.gif"));
			Assert.Contains("性别选择不正确。", site.Text("/alter.aspx", forum.Admin, "OperationToken=" + token + "&Password=secret1&Sex=x&AvatarMode=select&Avatar=avatars%2F01.gif"));
		}

		[Fact]
		public void F20_SecurityChangesThePasswordAndQuestion()
		{
			var member = new CookieContainer();
			site.Login(member, "会员甲", "pw1");
			string token = Token(site.Text("/Security.aspx", member));
			// The first change proves the current password pw1 and sets both a new password and a
			// security question.
			Assert.Contains("安全设置修改成功。", site.Text("/Security.aspx", member,
				"OperationToken=" + token + "&Password=pw1&NewPassword=pw2&NewQuestion=" + Uri.EscapeDataString("宠物") + "&NewAnswer=cat"));
			// still logged in, and the session knows the new password
			token = Token(site.Text("/Security.aspx", member));
			// Password=pw2 and Answer=cat are the values set by the first post, sent without
			// logging in again.
			Assert.Contains("安全设置修改成功。", site.Text("/Security.aspx", member,
				"OperationToken=" + token + "&Password=pw2&Answer=cat&NewQuestion=" + Uri.EscapeDataString("宠物") + "&NewAnswer=dog"));
			Assert.Contains("密码错误", site.Login(new CookieContainer(), "会员甲", "pw1"));
			Assert.Contains("登录成功", site.Login(new CookieContainer(), "会员甲", "pw2"));
			// The answer is stored as the MD5 of dog.
			Assert.Equal(Site.Md5("dog"), site.Scalar("select Answer from dn_Member where Username = '会员甲'"));
		}

		[Fact]
		public void F20_SecurityRefusesAWrongCurrentPassword()
		{
			string token = Token(site.Text("/Security.aspx", forum.Admin));
			Assert.Contains("旧密码填写错误。", site.Text("/Security.aspx", forum.Admin, "OperationToken=" + token + "&Password=wrong&NewPassword=x"));
			// OperationToken=0 is not a token the page gave out, so the post is refused as expired
			// even though the password is right; the stored password stays the MD5 of secret1.
			Assert.Contains("页面过期，请重新提交。", site.Text("/Security.aspx", forum.Admin, "OperationToken=0&Password=secret1&NewPassword=x"));
			Assert.Equal(Site.Md5("secret1"), site.Scalar("select Password from dn_Member where UID = 1"));
		}

		[Fact]
		public void F21_PermissionShowsTheGroupsPermissions()
		{
			// Flash in signatures is allowed for the administrator's group but not for 普通会员, as
			// the member's page shows below.
			Assert.Contains("<tr><th>签名中使用 Flash</th><td>允许</td></tr>", site.Text("/Permission.aspx", forum.Admin));
			var member = new CookieContainer();
			site.Login(member, "会员乙", "pw1");
			string page = site.Text("/Permission.aspx", member);
			Assert.Contains("用户组：普通会员", page);
			Assert.Contains("<tr><th>使用签名</th><td>允许</td></tr>", page);
			Assert.Contains("<tr><th>签名中使用 Flash</th><td>不允许</td></tr>", page);
		}

		[Fact]
		public void F19_AlterWantsALogin()
		{
			Assert.Contains("请先登录社区", site.Text("/alter.aspx"));
		}

		[Fact]
		public void F22_PersonaliseSavesTheSettings()
		{
			Assert.Contains("保存设定成功", site.Text("/personalise.aspx", forum.Admin,
				"template=default&topicPageSize=15&replyPageSize=25&dateFormat=yyyy-M-d&timeFormat=HH%3Amm&timeZone=8&messagePrompt=0&messageSound=&showSignature=yes"));
			string form = site.Text("/personalise.aspx", forum.Admin);
			Assert.Contains("name=\"topicPageSize\" size=\"4\" value=\"15\"", form);
			Assert.Contains("name=\"dateFormat\" value=\"yyyy-M-d\"", form);
			// The personal settings are saved as XML in dn_Member.Personal, not only shown back in
			// the form.
			Assert.Contains("<TopicPageSize>15</TopicPageSize>", (string)site.Scalar("select Personal from dn_Member where UID = 1"));
		}

		[Fact]
		public void F23_SkinRemembersTheChosenStyle()
		{
			Assert.Contains("<!-- BLUE STYLE -->", forum.BlueHome);
			Assert.Contains("<!-- BLUE STYLE -->", site.Text("/index.aspx", forum.Blue)); // the query's choice is kept in a cookie
			string form = site.Text("/Kernel/Skin.aspx", forum.Blue);
			Assert.Contains("<input type=\"radio\" name=\"style\" value=\"default\" />默认风格", form);
			// Choosing default through Skin.aspx drops the marker from 乙's later pages; choosing
			// blue brings it back, all through the same cookie container.
			site.Text("/Kernel/Skin.aspx", forum.Blue, "style=default&refurl=%2Findex.aspx");
			Assert.DoesNotContain("<!-- BLUE STYLE -->", site.Text("/index.aspx", forum.Blue));
			site.Text("/Kernel/Skin.aspx", forum.Blue, "style=blue&refurl=%2Findex.aspx");
			Assert.Contains("<!-- BLUE STYLE -->", site.Text("/index.aspx", forum.Blue));
		}

		[Fact]
		public void F24_StyleSheetIsServed()
		{
			Assert.Contains("/style.aspx?Url=style.css", site.Text("/index.aspx"));
			// style.aspx serves the sheet named by Url with a text/css content type.
			HttpWebResponse css = site.Send("/style.aspx?Url=style.css");
			Assert.StartsWith("text/css", css.ContentType);
			Assert.Contains("border-collapse", Site.Read(css));
		}
	}
}
