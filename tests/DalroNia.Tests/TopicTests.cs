using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace DalroNia.Tests
{
	/// <summary>F02 quick new topic, F03 read and buy a topic, F04 post a topic or a reply: one installed site, two members logged in.</summary>
	public class TopicTests : IClassFixture<TopicTests.Forum>
	{
		// the page's own query keys, action key and values, vote tag and "multiple" value, as _Post.cs writes them
		const string BoardKey = "\u93c2\u7248\u57cc", TopicKey = "\u93c2\u6408\u7edd";
		const string VoteTag = "\u60d6\u5a34m_vote=1;1;0;\u5a34", Multiple = "\u7035\u94bd";
		const string TopicPosted = "\u93cb\u52eb\u7561\u934f\u72bb\u66d8\u93c6\u20ac\u935a\u5c7e\u574e\u6d42";
		const string ReplyPosted = "\u93cb\u52eb\u7561\u934f\u72bb\u66d8\u935a\u5c7c\u59f8\u67de\u20ac\u637c\u59dd\u9353";

		/// <summary>An installed site; the administrator 站长 and the member 买家 (1 经验, 100 金钱) logged in through the login page.</summary>
		public class Forum : IDisposable
		{
			public readonly Site Site = new Site();
			public readonly CookieContainer Admin = new CookieContainer(), Buyer = new CookieContainer();

			public Forum()
			{
				try
				{
					Site.Install("access", "主题论坛", "站长", "secret1");
					Site.Scalar("insert into dn_Member (Username, Password, Email, JoinIp, Credit0, Credit1) values ('买家', '" + Md5("secret2") + "', 'b@x', '127.0.0.1', 1, 100)"); // 普通会员 from 1 经验
					Login(Admin, "站长", "secret1");
					Login(Buyer, "买家", "secret2");
				}
				catch
				{
					Site.Dispose();
					throw;
				}
			}

			void Login(CookieContainer who, string name, string password)
			{
				string answer = Send("/login.aspx", who, Encoding.UTF8.GetBytes("logintype=name&username=" + Uri.EscapeDataString(name) + "&password=" + password), null);
				Assert.True(answer.Contains("登录成功"), answer);
			}

			static string Md5(string s)
			{
				using (var md5 = System.Security.Cryptography.MD5.Create())
					return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(s))).Replace("-", "").ToLower();
			}

			/// <summary>GET when body is null, else POST it (url-encoded, or multipart with the given boundary).</summary>
			public string Send(string path, CookieContainer cookies, byte[] body, string boundary)
			{
				HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + Site.Port + path);
				req.CookieContainer = cookies;
				req.AllowAutoRedirect = false;
				req.Timeout = 120000;
				if (body != null)
				{
					req.Method = "POST";
					req.ContentType = boundary == null ? "application/x-www-form-urlencoded" : "multipart/form-data; boundary=" + boundary;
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

			/// <summary>Fills in the editor form a page shows (its hidden fields kept, the given ones set) and sends it where the form says.</summary>
			public string PostEditor(string page, CookieContainer who, string[] fields, string fileName = null, byte[] file = null)
			{
				string html = Send(page, who, null, null);
				Match form = Regex.Match(html, "<form method=\"post\" action=\"([^\"]*)\" enctype=\"multipart/form-data\"[^>]*>(.*?)</form>", RegexOptions.Singleline);
				Assert.True(form.Success, html);
				var values = new Dictionary<string, string>();
				foreach (Match m in Regex.Matches(form.Groups[2].Value, "<input type=\"hidden\" name=\"([^\"]*)\" value=\"([^\"]*)\" />"))
					values[m.Groups[1].Value] = HttpUtility.HtmlDecode(m.Groups[2].Value);
				for (int i = 0; i < fields.Length; i += 2)
					values[fields[i]] = fields[i + 1];
				string boundary = "----dalronia" + Guid.NewGuid().ToString("N");
				var body = new StringBuilder();
				foreach (var kv in values)
					body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + kv.Key + "\"\r\n\r\n" + kv.Value + "\r\n");
				var data = new MemoryStream();
				byte[] head = Encoding.UTF8.GetBytes(body.ToString());
				data.Write(head, 0, head.Length);
				if (fileName != null)
				{
					byte[] part = Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"m_attach_1\"; filename=\"" + fileName + "\"\r\nContent-Type: text/plain\r\n\r\n");
					data.Write(part, 0, part.Length);
					data.Write(file, 0, file.Length);
					data.Write(new byte[] { 13, 10 }, 0, 2);
				}
				byte[] end = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
				data.Write(end, 0, end.Length);
				return Send(HttpUtility.HtmlDecode(form.Groups[1].Value), who, data.ToArray(), boundary);
			}

			/// <summary>Posts a new topic in the first board through the post page; returns its id.</summary>
			public int NewTopic(CookieContainer who, string title, string content, params string[] more)
			{
				var fields = new List<string> { "title", title, "content", content };
				fields.AddRange(more);
				Assert.Contains(TopicPosted, PostEditor("/post.aspx?" + BoardKey + "=1", who, fields.ToArray()));
				return Int("select max(Id) from dn_Topic where Title = '" + title + "'");
			}

			public int Int(string sql)
			{
				return Convert.ToInt32(Site.Scalar(sql));
			}

			public void Dispose()
			{
				Site.Dispose();
			}
		}

		readonly Forum forum;

		public TopicTests(Forum forum)
		{
			this.forum = forum;
		}

		/// <summary>A counter of Settings.Statistic as the site saved it.</summary>
		int Statistic(string name)
		{
			string saved = File.ReadAllText(Path.Combine(forum.Site.Root, "Settings", "statistic.config"));
			return int.Parse(Regex.Match(saved, "<" + name + ">(\\d+)</" + name + ">").Groups[1].Value);
		}

		[Fact]
		public void F04_TopicWithAPollAndAnAttachmentIsReadBack()
		{
			int credit0 = forum.Int("select Credit0 from dn_Member where UID = 1"), topics = Statistic("Topics");
			string answer = forum.PostEditor("/post.aspx?" + BoardKey + "=1", forum.Admin, new[] {
				"title", "投票主题", "content", "主题正文\n" + VoteTag, "price", "0", "require", "0", "iconid", "3",
				"m_votehidden_label1", "选项甲\n选项乙", "m_max_label1", "1", "m_expired_label1", "7", "m_multiple_label1", Multiple },
				"说明.txt", Encoding.UTF8.GetBytes("附件内容"));
			Assert.Contains(TopicPosted, answer);
			int id = forum.Int("select max(Id) from dn_Topic where Title = '投票主题'");

			string topic = forum.Send("/topic-" + id, forum.Admin, null, null);
			Assert.Contains("<h2>投票主题</h2>", topic);
			Assert.Contains("主题正文", topic);
			int vote = forum.Int("select Id from dn_Vote where TopicId = " + id);
			Assert.Contains("<input type=\"hidden\" name=\"voteid\" value=\"" + vote + "\" />", topic);
			Assert.Contains("<input type=\"checkbox\" name=\"vote\" value=\"1\" /> 选项乙", topic);
			Assert.Equal(7, forum.Int("select Expirty from dn_Vote where Id = " + vote));

			Assert.Equal(id, forum.Int("select TopicId from dn_Attach where AttachName = '说明.txt'"));
			string saved = (string)forum.Site.Scalar("select AttachPath from dn_Attach where AttachName = '说明.txt'");
			Assert.Equal("附件内容", File.ReadAllText(Path.Combine(forum.Site.Root, "uploads", saved)));
			Assert.Equal(credit0 + 2, forum.Int("select Credit0 from dn_Member where UID = 1"));
			Assert.Equal(topics + 1, Statistic("Topics"));
			Assert.Equal(3, forum.Int("select IconId from dn_Topic where Id = " + id));
		}

		[Fact]
		public void F04_ReplyQuotesAPost()
		{
			int id = forum.NewTopic(forum.Admin, "引用主题", "被引用的话");
			int first = forum.Int("select min(Id) from dn_Reply where TopicId = " + id);
			string page = "/post.aspx?" + TopicKey + "=" + id + "&quote=" + first;
			string html = forum.Send(page, forum.Admin, null, null);
			string quote = HttpUtility.HtmlDecode(Regex.Match(html, "<textarea name=\"content\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline).Groups[1].Value);
			int replies = Statistic("Replies");
			Assert.StartsWith("[quote=站长 ", quote);
			Assert.Contains("被引用的话[/quote]", quote);

			Assert.Contains(ReplyPosted, forum.PostEditor(page, forum.Admin, new[] { "content", quote + "回复正文" }));
			string topic = forum.Send("/topic-" + id, forum.Admin, null, null);
			Assert.Contains("<blockquote class=\"quote\">被引用的话</blockquote><br />回复正文", topic);
			Assert.Contains("2 楼", topic);
			Assert.Equal(1, forum.Int("select Replies from dn_Topic where Id = " + id));
			Assert.Equal(replies + 1, Statistic("Replies"));
		}

		[Fact]
		public void F02_QuickNewTopicFromTheBoardPageGoesToThePostPage()
		{
			string board = forum.Send("/board-1", forum.Admin, null, null);
			Assert.Contains("<h3>快速发表主题</h3>", board);
			Assert.Contains("action=\"/post.aspx?" + BoardKey + "=1\"", board);
			Assert.Contains(TopicPosted, forum.PostEditor("/board-1", forum.Admin, new[] { "title", "快速主题", "content", "快速内容" }));
			Assert.Contains(">快速主题</a>", forum.Send("/board-1", forum.Admin, null, null));
		}

		[Fact]
		public void F04_EmptyTitleIsRefused()
		{
			string answer = forum.PostEditor("/post.aspx?" + BoardKey + "=1", forum.Admin, new[] { "title", "", "content", "没有标题" });
			Assert.Contains("<div class=\"message\">标题不能为空。</div>", answer);
			Assert.Equal(0, forum.Int("select count(*) from dn_Reply where Body = '没有标题'"));
		}

		[Fact]
		public void F04_FormWithAnotherTokenIsRefused()
		{
			string answer = forum.PostEditor("/post.aspx?" + BoardKey + "=1", forum.Admin, new[] { "title", "伪造", "content", "伪造", "uploadToken", "0" });
			Assert.Contains("<div class=\"message\">非法提交</div>", answer);
		}

		[Fact]
		public void F03_AuthorViewShowsOnlyTheAuthorsPosts()
		{
			int id = forum.NewTopic(forum.Admin, "楼主主题", "楼主的话");
			Assert.Contains(ReplyPosted, forum.PostEditor("/topic-" + id, forum.Buyer, new[] { "content", "路人的话" }));
			Assert.Contains("路人的话", forum.Send("/topic-" + id, forum.Admin, null, null));
			string author = forum.Send("/Topic.aspx?id=" + id + "&view=author", forum.Admin, null, null);
			Assert.Contains("楼主的话", author);
			Assert.DoesNotContain("路人的话", author);
		}

		[Fact]
		public void F03_BuyingAPricedTopicMovesCredits()
		{
			int id = forum.NewTopic(forum.Admin, "收费主题", "收费内容", "price", "40");
			int buyer = forum.Int("select UID from dn_Member where Username = '买家'");
			int buyerCredit = forum.Int("select Credit1 from dn_Member where UID = " + buyer), sellerCredit = forum.Int("select Credit1 from dn_Member where UID = 1");

			string prompt = forum.Send("/topic-" + id, forum.Buyer, null, null);
			Assert.DoesNotContain("收费内容", prompt);
			string buy = Regex.Match(prompt, "<a href=\"(Topic\\.aspx\\?id=" + id + "&amp;isBuy=\\w+)\">购买此主题</a>").Groups[1].Value;
			Assert.NotEqual("", buy);
			string bought = forum.Send("/" + HttpUtility.HtmlDecode(buy), forum.Buyer, null, null);
			Assert.True(bought.Contains("收费内容"), bought);

			Assert.Equal(buyerCredit - 40, forum.Int("select Credit1 from dn_Member where UID = " + buyer));
			Assert.Equal(sellerCredit + 38, forum.Int("select Credit1 from dn_Member where UID = 1")); // 5% tax
			Assert.Equal(1, forum.Int("select count(*) from dn_Transaction where ItemId = " + id + " and BuyerId = " + buyer + " and Tax = 2"));
			Assert.Contains("收费内容", forum.Send("/topic-" + id, forum.Buyer, null, null));
		}
	}
}
