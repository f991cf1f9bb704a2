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
	/// <summary>F05 edit, F06 delete, F09 vote, F10 attachment download, F11 search: one installed site, three members logged in.</summary>
	public class TopicActionTests : IClassFixture<TopicActionTests.Forum>
	{
		// the post page's query key for a board, the poll tag and the page's answers to a new topic and a reply, as _Post.cs writes them
		const string BoardKey = "\u93c2\u7248\u57cc", VoteTag = "\u60d6\u5a34m_vote=1;1;0;\u5a34";
		const string TopicPosted = "\u93cb\u52eb\u7561\u934f\u72bb\u66d8\u93c6\u20ac\u935a\u5c7e\u574e\u6d42";
		const string ReplyPosted = "\u93cb\u52eb\u7561\u934f\u72bb\u66d8\u935a\u5c7c\u59f8\u67de\u20ac\u637c\u59dd\u9353";

		/// <summary>An installed site (searches 60 seconds apart, attachment links protected); 站长 and the members 会员甲, 会员乙 logged in.</summary>
		public class Forum : IDisposable
		{
			public readonly Site Site = new Site();
			public readonly CookieContainer Admin = new CookieContainer(), A = new CookieContainer(), B = new CookieContainer();

			public Forum()
			{
				Edit("access.config", "<SearchSpan>0</SearchSpan>", "<SearchSpan>60</SearchSpan>");
				Edit("attach.config", "<ProtectAttachLinks>false</ProtectAttachLinks>", "<ProtectAttachLinks>true</ProtectAttachLinks>");
				Site.Install("access", "操作论坛", "站长", "secret1");
				Login(Admin, "站长", "secret1");
				foreach (var m in new[] { new { Who = A, Name = "会员甲" }, new { Who = B, Name = "会员乙" } })
				{
					Site.Scalar("insert into dn_Member (Username, Password, Email, JoinIp, Credit0) values ('" + m.Name + "', '" + Md5("secret2") + "', 'm@x', '127.0.0.1', 10)");
					Login(m.Who, m.Name, "secret2");
				}
			}

			void Edit(string config, string from, string to)
			{
				string path = Path.Combine(Site.Root, "Settings", config);
				File.WriteAllText(path, File.ReadAllText(path).Replace(from, to));
			}

			void Login(CookieContainer who, string name, string password)
			{
				Assert.Contains("登录成功", Send("/login.aspx", who, "logintype=name&username=" + Uri.EscapeDataString(name) + "&password=" + password));
			}

			static string Md5(string s)
			{
				using (var md5 = System.Security.Cryptography.MD5.Create())
					return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(s))).Replace("-", "").ToLower();
			}

			/// <summary>GET when body is null, else POST it url-encoded; the site's own address as referrer.</summary>
			public string Send(string path, CookieContainer who, string body = null)
			{
				return Send(path, who, body == null ? null : Encoding.UTF8.GetBytes(body), null, "http://127.0.0.1:" + Site.Port + "/");
			}

			public string Send(string path, CookieContainer who, byte[] body, string boundary, string referrer)
			{
				HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + Site.Port + path);
				req.CookieContainer = who;
				req.AllowAutoRedirect = false;
				req.Timeout = 120000;
				req.Referer = referrer;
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

			/// <summary>Fills in the first post form of a page (its hidden fields kept, the given ones set) and sends it where it says.</summary>
			public string Submit(string page, CookieContainer who, string[] fields, string fileName = null, byte[] file = null)
			{
				string html = Send(page, who);
				Match form = Regex.Match(html, "<form method=\"post\" action=\"([^\"]*)\"( enctype=\"multipart/form-data\")?[^>]*>(.*?)</form>", RegexOptions.Singleline);
				Assert.True(form.Success, html);
				var values = new Dictionary<string, string>();
				foreach (Match m in Regex.Matches(form.Groups[3].Value, "<input type=\"hidden\" name=\"([^\"]*)\" value=\"([^\"]*)\" />"))
					values[m.Groups[1].Value] = HttpUtility.HtmlDecode(m.Groups[2].Value);
				for (int i = 0; i < fields.Length; i += 2)
					values[fields[i]] = fields[i + 1];
				string action = HttpUtility.HtmlDecode(form.Groups[1].Value), site = "http://127.0.0.1:" + Site.Port + page;
				if (form.Groups[2].Value == "")
				{
					var body = new List<string>();
					foreach (var kv in values)
						body.Add(HttpUtility.UrlEncode(kv.Key) + "=" + HttpUtility.UrlEncode(kv.Value));
					return Send(action, who, Encoding.UTF8.GetBytes(string.Join("&", body)), null, site);
				}
				string boundary = "----dalronia" + Guid.NewGuid().ToString("N");
				var data = new MemoryStream();
				var text = new StringBuilder();
				foreach (var kv in values)
					text.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + kv.Key + "\"\r\n\r\n" + kv.Value + "\r\n");
				if (fileName != null)
					text.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"m_attach_1\"; filename=\"" + fileName + "\"\r\nContent-Type: text/plain\r\n\r\n");
				byte[] head = Encoding.UTF8.GetBytes(text.ToString());
				data.Write(head, 0, head.Length);
				if (fileName != null)
					data.Write(file, 0, file.Length);
				byte[] end = Encoding.UTF8.GetBytes((fileName != null ? "\r\n" : "") + "--" + boundary + "--\r\n");
				data.Write(end, 0, end.Length);
				return Send(action, who, data.ToArray(), boundary, site);
			}

			/// <summary>Posts a new topic in board 1 through the post page; returns its id.</summary>
			public int NewTopic(CookieContainer who, string title, string content, params string[] more)
			{
				var fields = new List<string> { "title", title, "content", content };
				fields.AddRange(more);
				Assert.Contains(TopicPosted, Submit("/post.aspx?" + BoardKey + "=1", who, fields.ToArray()));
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

		public TopicActionTests(Forum forum)
		{
			this.forum = forum;
		}

		static string Message(string html)
		{
			return Regex.Match(html, "<div class=\"message\">(.*?)</div>", RegexOptions.Singleline).Groups[1].Value;
		}

		[Fact]
		public void F05_EditAPost()
		{
			int id = forum.NewTopic(forum.A, "待编辑主题", "原来的内容");
			int post = forum.Int("select min(Id) from dn_Reply where TopicId = " + id);
			string answer = forum.Submit("/Modify.aspx?id=" + post, forum.A, new[] { "title", "编辑后的主题", "content", "编辑后的内容" });
			Assert.Contains("Topic.aspx?id=" + id + "&replyid=" + post, answer);
			Assert.Equal("编辑后的主题", forum.Site.Scalar("select Title from dn_Topic where Id = " + id));
			Assert.Equal("编辑后的内容", forum.Site.Scalar("select Body from dn_Reply where Id = " + post));
			Assert.Contains("编辑后的内容", forum.Send("/topic-" + id, forum.A));
		}

		[Fact]
		public void F05_EditingAnotherMembersPostIsRefused()
		{
			int id = forum.NewTopic(forum.A, "甲的主题", "甲的内容");
			int post = forum.Int("select min(Id) from dn_Reply where TopicId = " + id);
			Assert.Equal("对不起，你在该版块没有编辑权限；", Message(forum.Send("/Modify.aspx?id=" + post, forum.B)));
		}

		[Fact]
		public void F05_EditingAfterTheReeditLimitIsRefused()
		{
			int id = forum.NewTopic(forum.A, "旧主题", "旧内容");
			int post = forum.Int("select min(Id) from dn_Reply where TopicId = " + id);
			forum.Site.Scalar("update dn_Reply set IssueTime = datetime('now', 'localtime', '-25 hours') where Id = " + post);
			Assert.StartsWith("注意：Forum 配置为帖子发表 24 小时内不允许编辑", Message(forum.Send("/Modify.aspx?id=" + post, forum.A)));
		}

		[Fact]
		public void F06_DeleteATopic()
		{
			int credit = forum.Int("select Credit0 from dn_Member where Username = '会员甲'");
			int id = forum.NewTopic(forum.A, "要删除的主题", "要删除的内容");
			int topics = forum.Int("select Topics from dn_Member where Username = '会员甲'"), boardTopics = forum.Int("select Topics from dn_Board where Id = 1");
			Assert.Contains(">要删除的主题</a>", forum.Send("/board-1", forum.Admin));

			string answer = forum.Submit("/delete.aspx?postid=" + id, forum.Admin, new[] { "sndtome", "true" });
			Assert.Equal("删除成功，在此操作中共删除主题1个及回复0个！", Message(answer));
			Assert.Equal(1, forum.Int("select Deleted from dn_Topic where Id = " + id));
			Assert.DoesNotContain(">要删除的主题</a>", forum.Send("/board-1", forum.Admin));
			Assert.Equal(topics - 1, forum.Int("select Topics from dn_Member where Username = '会员甲'"));
			Assert.Equal(boardTopics - 1, forum.Int("select Topics from dn_Board where Id = 1"));
			Assert.Equal(credit, forum.Int("select Credit0 from dn_Member where Username = '会员甲'"));
		}

		[Fact]
		public void F06_DeleteAReply()
		{
			int id = forum.NewTopic(forum.Admin, "有回复的主题", "主题内容");
			Assert.Contains(ReplyPosted, forum.Submit("/topic-" + id, forum.B, new[] { "content", "要删除的回复" }));
			int reply = forum.Int("select max(Id) from dn_Reply where TopicId = " + id);
			Assert.Contains("要删除的回复", forum.Send("/topic-" + id, forum.Admin));

			Assert.Equal("删除成功", Message(forum.Submit("/delete.aspx?boardname=" + reply, forum.Admin, new string[0])));
			Assert.Equal(1, forum.Int("select Deleted from dn_Reply where Id = " + reply));
			Assert.Equal(0, forum.Int("select Replies from dn_Topic where Id = " + id));
			Assert.DoesNotContain("要删除的回复", forum.Send("/topic-" + id, forum.Admin));
		}

		[Fact]
		public void F06_MemberMayNotDeleteATopic()
		{
			int id = forum.NewTopic(forum.A, "甲不能删", "内容");
			Assert.Equal("您不是主版主，不允许删除此版面的内容！", Message(forum.Send("/delete.aspx?postid=" + id, forum.A)));
			Assert.Equal(0, forum.Int("select Deleted from dn_Topic where Id = " + id));
		}

		[Fact]
		public void F09_VoteAndVoters()
		{
			int id = forum.NewTopic(forum.Admin, "投票的主题", "请投票\n" + VoteTag, "m_votehidden_label1", "红\n绿", "m_max_label1", "1", "m_expired_label1", "0");
			int vote = forum.Int("select Id from dn_Vote where TopicId = " + id);
			Assert.Equal("Voting success.", Message(forum.Submit("/topic-" + id, forum.B, new[] { "vote", "0" })));
			Assert.Equal("Voting success.", Message(forum.Submit("/topic-" + id, forum.A, new[] { "vote", "1" })));
			Assert.Equal("1,1", forum.Site.Scalar("select Tickets from dn_Vote where Id = " + vote));
			Assert.Contains("绿</label> 1 票（50.00%）", forum.Send("/topic-" + id, forum.A));
			string voters = forum.Send("/vote.aspx?verify=verify&view=" + vote, forum.Admin);
			Assert.Contains(">会员甲</a>", voters);
			Assert.Contains(">会员乙</a>", voters);

			// the second voter, not only the first, is known again
			Assert.Equal("You have already voted, and may not vote again.", Message(forum.Submit("/topic-" + id, forum.A, new[] { "vote", "0" })));
			Assert.Equal("1,1", forum.Site.Scalar("select Tickets from dn_Vote where Id = " + vote));
		}

		[Fact]
		public void F10_DownloadAnAttachment()
		{
			Assert.Contains(TopicPosted, forum.Submit("/post.aspx?" + BoardKey + "=1", forum.Admin, new[] { "title", "有附件的主题", "content", "见附件" },
				"下载.txt", Encoding.UTF8.GetBytes("下载的内容")));
			int attach = forum.Int("select Id from dn_Attach where AttachName = '下载.txt'");
			string page = "http://127.0.0.1:" + forum.Site.Port + "/topic-" + forum.Int("select TopicId from dn_Attach where Id = " + attach);

			Assert.Equal("下载的内容", forum.Send("/attach.aspx?AttId=" + attach, forum.A, null, null, page));
			Assert.Equal(1, forum.Int("select Downloads from dn_Attach where Id = " + attach));
			Assert.Equal("Invalid", Message(forum.Send("/attach.aspx?AttId=" + attach, forum.A, null, null, "http://elsewhere.example/")));
			Assert.Equal(1, forum.Int("select Downloads from dn_Attach where Id = " + attach));
		}

		[Fact]
		public void F11_SearchByKeywordAndAuthor()
		{
			int id = forum.NewTopic(forum.B, "独一无二的标题", "内容");
			string link = "<a href=\"/topic-" + id + "\">独一无二的标题</a>";
			Assert.Contains(link, forum.Send("/search.aspx?keyword=" + Uri.EscapeDataString("一无二"), forum.A));
			Assert.Contains(link, forum.Send("/search.aspx?user=" + Uri.EscapeDataString("会员乙"), forum.A));
			Assert.Equal("没有找到匹配的记录", Message(forum.Send("/search.aspx?keyword=" + Uri.EscapeDataString("一无二") + "&user=" + Uri.EscapeDataString("会员甲"), forum.A)));
		}

		[Fact]
		public void F11_SearchFormInsideTheSpanIsRefused()
		{
			// the span's cookie name begins with '$', which CookieContainer refuses: it is carried back by hand
			string cookie = forum.B.GetCookieHeader(new Uri("http://127.0.0.1:" + forum.Site.Port + "/"));
			string[] first = GetWithCookie("/search.aspx", cookie);
			Assert.Contains("<form method=\"get\" action=\"/search.aspx\">", first[0]);
			string span = Regex.Match(first[1], @"\$velsarix\.sys\.actionspan=[^;]*").Value;
			Assert.Equal("两次搜索的间隔不能小于 60 秒！", Message(GetWithCookie("/search.aspx", cookie + "; " + span)[0]));
		}

		string[] GetWithCookie(string path, string cookie)
		{
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + forum.Site.Port + path);
			req.Headers["Cookie"] = cookie;
			using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
			using (StreamReader reader = new StreamReader(res.GetResponseStream()))
				return new[] { reader.ReadToEnd(), res.Headers["Set-Cookie"] };
		}
	}
}
