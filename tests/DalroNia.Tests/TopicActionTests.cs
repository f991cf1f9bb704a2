/*
 * Checks editing, deleting, voting, attachment download and search against one installed site that
 * all tests share through the class fixture. Setup edits two settings files in the site copy,
 * installs the site, then logs in the administrator and two added members, each in a
 * CookieContainer of its own. Most tests create their own topics, act through the pages with
 * Site's helpers, and check both the page's answer and the database rows. The database and
 * sessions are shared, so tests find ids by their own titles and compare counters read before and
 * after, not fixed values.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using static DalroNia.Tests.Post;

namespace DalroNia.Tests
{
	/// <summary>F05 edit, F06 delete, F09 vote, F10 attachment download, F11 search: one installed site, three members logged in.</summary>
	public class TopicActionTests : IClassFixture<TopicActionTests.Forum>
	{
		/// <summary>An installed site (searches 60 seconds apart, attachment links protected); 站长 and the members 会员甲, 会员乙 logged in.</summary>
		public class Forum : SiteFixture
		{
			public readonly CookieContainer Admin = new CookieContainer(), A = new CookieContainer(), B = new CookieContainer();

			protected override void Setup()
			{
				// A 60-second search span, which F11_SearchFormInsideTheSpanIsRefused runs into.
				Site.Edit("Settings/access.config", "<SearchSpan>0</SearchSpan>", "<SearchSpan>60</SearchSpan>");
				// With attachment links protected, F10_DownloadAnAttachment expects a download
				// with a foreign referrer to be refused.
				Site.Edit("Settings/attach.config", "<ProtectAttachLinks>false</ProtectAttachLinks>", "<ProtectAttachLinks>true</ProtectAttachLinks>");
				Site.Install("access", "操作论坛", "站长", "secret1");
				Assert.Contains("登录成功", Site.Login(Admin, "站长", "secret1"));
				// Both members get the same password and AddMember's default credits.
				foreach (var m in new[] { new { Who = A, Name = "会员甲" }, new { Who = B, Name = "会员乙" } })
				{
					Site.AddMember(m.Name, "secret2");
					Assert.Contains("登录成功", Site.Login(m.Who, m.Name, "secret2"));
				}
			}
		}

		readonly Forum forum;
		readonly Site site;

		public TopicActionTests(Forum forum)
		{
			this.forum = forum;
			site = forum.Site;
		}

		/// <summary>
		/// Returns the first message div's inner text, or "" when there is none, because a failed
		/// Match gives an empty group value.
		/// </summary>
		internal static string Message(string html)
		{
			return Regex.Match(html, "<div class=\"message\">(.*?)</div>", RegexOptions.Singleline).Groups[1].Value;
		}

		[Fact]
		public void F05_EditAPost()
		{
			int id = site.NewTopic(forum.A, "待编辑主题", "原来的内容");
			// The topic's lowest dn_Reply id is taken as its opening post, which Modify.aspx edits
			// by id.
			int post = site.Int("select min(Id) from dn_Reply where TopicId = " + id);
			string answer = site.Submit("/Modify.aspx?id=" + post, forum.A, new[] { "title", "编辑后的主题", "content", "it's 编辑后的内容" });
			Assert.Contains("Topic.aspx?id=" + id + "&replyid=" + post, answer);
			Assert.Equal("编辑后的主题", site.Scalar("select Title from dn_Topic where Id = " + id));
			Assert.Equal("it's 编辑后的内容", site.Scalar("select Body from dn_Reply where Id = " + post));
			// The apostrophe is stored as typed but shown HTML-encoded on the topic page.
			Assert.Contains("it&#39;s 编辑后的内容", site.Text("/topic-" + id, forum.A));
		}

		[Fact]
		public void F05_EditingAnotherMembersPostIsRefused()
		{
			int id = site.NewTopic(forum.A, "甲的主题", "甲的内容");
			int post = site.Int("select min(Id) from dn_Reply where TopicId = " + id);
			Assert.Equal("对不起，你在该版块没有编辑权限；", Message(site.Text("/Modify.aspx?id=" + post, forum.B)));
		}

		[Fact]
		public void F05_EditingAfterTheReeditLimitIsRefused()
		{
			int id = site.NewTopic(forum.A, "旧主题", "旧内容");
			int post = site.Int("select min(Id) from dn_Reply where TopicId = " + id);
			// Backdates the post 25 hours in SQLite local time, past the 24-hour edit window.
			site.Scalar("update dn_Reply set IssueTime = datetime('now', 'localtime', '-25 hours') where Id = @p0", post);
			Assert.StartsWith("注意：Forum 配置为帖子发表 24 小时内不允许编辑", Message(site.Text("/Modify.aspx?id=" + post, forum.A)));
		}

		[Fact]
		public void F06_DeleteATopic()
		{
			// Read before posting. After the delete, Credit0 must be back at this value, so any
			// credit the topic earned is taken back.
			int credit = site.Int("select Credit0 from dn_Member where Username = '会员甲'");
			int id = site.NewTopic(forum.A, "要删除的主题", "要删除的内容");
			// Read after posting, so each expected value after the delete is exactly one less.
			int topics = site.Int("select Topics from dn_Member where Username = '会员甲'"), boardTopics = site.Int("select Topics from dn_Board where Id = 1");
			Assert.Contains(">要删除的主题</a>", site.Text("/board-1", forum.Admin));

			string answer = site.Submit("/delete.aspx?postid=" + id, forum.Admin, new[] { "sndtome", "true" });
			Assert.Equal("删除成功，在此操作中共删除主题1个及回复0个！", Message(answer));
			// The row is marked Deleted = 1 rather than removed, yet the board list no longer
			// shows it.
			Assert.Equal(1, site.Int("select Deleted from dn_Topic where Id = " + id));
			Assert.DoesNotContain(">要删除的主题</a>", site.Text("/board-1", forum.Admin));
			Assert.Equal(topics - 1, site.Int("select Topics from dn_Member where Username = '会员甲'"));
			Assert.Equal(boardTopics - 1, site.Int("select Topics from dn_Board where Id = 1"));
			Assert.Equal(credit, site.Int("select Credit0 from dn_Member where Username = '会员甲'"));
		}

		[Fact]
		public void F06_DeleteAReply()
		{
			int id = site.NewTopic(forum.Admin, "有回复的主题", "主题内容");
			Assert.Contains(ReplyPosted, site.Submit("/post.aspx?" + TopicKey + "=" + id, forum.B, new[] { "content", "要删除的回复" }));
			int reply = site.Int("select max(Id) from dn_Reply where TopicId = " + id);
			Assert.Contains("要删除的回复", site.Text("/topic-" + id, forum.Admin));

			// A reply is deleted by passing its id under the boardname key. Only the form's hidden
			// fields are posted.
			Assert.Equal("删除成功", Message(site.Submit("/delete.aspx?boardname=" + reply, forum.Admin, new string[0])));
			Assert.Equal(1, site.Int("select Deleted from dn_Reply where Id = " + reply));
			// Replies drops back to 0 because the deleted reply was the only one.
			Assert.Equal(0, site.Int("select Replies from dn_Topic where Id = " + id));
			Assert.DoesNotContain("要删除的回复", site.Text("/topic-" + id, forum.Admin));
		}

		[Fact]
		public void F06_MemberMayNotDeleteATopic()
		{
			int id = site.NewTopic(forum.A, "甲不能删", "内容");
			// A plain member is refused as soon as the page is fetched, and the row stays
			// undeleted.
			Assert.Equal("您不是主版主，不允许删除此版面的内容！", Message(site.Text("/delete.aspx?postid=" + id, forum.A)));
			Assert.Equal(0, site.Int("select Deleted from dn_Topic where Id = " + id));
		}

		[Fact]
		public void F09_VoteAndVoters()
		{
			// The extra fields set the poll: two options separated by a newline, at most one
			// choice, expiry 0.
			int id = site.NewTopic(forum.Admin, "投票的主题", "请投票\n" + VoteTag, "m_votehidden_label1", "红\n绿", "m_max_label1", "1", "m_expired_label1", "0");
			int vote = site.Int("select Id from dn_Vote where TopicId = " + id);
			// Each voter posts the topic page's own form, so voteid comes from the page. vote
			// carries the option index.
			Assert.Equal("Voting success.", Message(site.Submit("/topic-" + id, forum.B, new[] { "vote", "0" })));
			Assert.Equal("Voting success.", Message(site.Submit("/topic-" + id, forum.A, new[] { "vote", "1" })));
			// Tickets holds one count per option, in order. B chose 0 and A chose 1, giving "1,1",
			// and 1 of 2 shows as 50.00%.
			Assert.Equal("1,1", site.Scalar("select Tickets from dn_Vote where Id = " + vote));
			Assert.Contains("绿</label> 1 票（50.00%）", site.Text("/topic-" + id, forum.A));
			string voters = site.Text("/vote.aspx?verify=verify&view=" + vote, forum.Admin);
			Assert.Contains(">会员甲</a>", voters);
			Assert.Contains(">会员乙</a>", voters);

			// the second voter, not only the first, is known again
			Assert.Equal("You have already voted, and may not vote again.", Message(site.Submit("/topic-" + id, forum.A, new[] { "vote", "0" })));
			Assert.Equal("1,1", site.Scalar("select Tickets from dn_Vote where Id = " + vote));

			var c = new CookieContainer();
			// A member whose name holds markup votes, and the voters list must show that name
			// HTML-escaped.
			site.AddMember("<i>丙</i>", "secret2");
			site.Login(c, "<i>丙</i>", "secret2");
			site.Submit("/topic-" + id, c, new[] { "vote", "0" });
			Assert.Contains(">&lt;i&gt;丙&lt;/i&gt;</a>", site.Text("/vote.aspx?verify=verify&view=" + vote, forum.Admin));
		}

		[Fact]
		public void F10_DownloadAnAttachment()
		{
			Assert.Contains(TopicPosted, site.Submit("/post.aspx?" + BoardKey + "=1", forum.Admin, new[] { "title", "有附件的主题", "content", "见附件" },
				"下载.txt", Encoding.UTF8.GetBytes("下载的内容")));
			int attach = site.Int("select Id from dn_Attach where AttachName = '下载.txt'");
			string page = "http://127.0.0.1:" + site.Port + "/topic-" + site.Int("select TopicId from dn_Attach where Id = " + attach);

			// A referrer of the topic page's absolute URL returns the file's bytes and counts one
			// download.
			Assert.Equal("下载的内容", site.Text("/attach.aspx?AttId=" + attach, forum.A, referrer: page));
			Assert.Equal(1, site.Int("select Downloads from dn_Attach where Id = " + attach));
			// A referrer from another host gets Invalid and leaves Downloads at 1.
			Assert.Equal("Invalid", Message(site.Text("/attach.aspx?AttId=" + attach, forum.A, referrer: "http://elsewhere.example/")));
			Assert.Equal(1, site.Int("select Downloads from dn_Attach where Id = " + attach));
		}

		[Fact]
		public void F11_SearchByKeywordAndAuthor()
		{
			int id = site.NewTopic(forum.B, "独一无二的标题", "藏在正文里的词");
			string link = "<a href=\"/topic-" + id + "\">独一无二的标题</a>";
			// Several searches run in a row despite the 60-second span: CookieContainer refuses
			// the span cookie's '$' name, so these requests never send it back.
			Assert.Contains(link, site.Text("/search.aspx?keyword=" + Uri.EscapeDataString("一无二"), forum.A));
			string body = "/search.aspx?keyword=" + Uri.EscapeDataString("正文里") + "&field=";
			Assert.Contains(link, site.Text(body + "content", forum.A));
			// With field=title, a word found only in the body matches nothing.
			Assert.Equal("没有找到匹配的记录", Message(site.Text(body + "title", forum.A)));
			Assert.Contains(link, site.Text("/search.aspx?user=" + Uri.EscapeDataString("会员乙"), forum.A));
			Assert.Equal("没有找到匹配的记录", Message(site.Text("/search.aspx?keyword=" + Uri.EscapeDataString("一无二") + "&user=" + Uri.EscapeDataString("会员甲"), forum.A)));
		}

		[Fact]
		public void F11_SecondPageOfTitleAndBodySearchStartsWithTheNextRecord()
		{
			int first = site.NewTopic(forum.B, "翻页的词", "正文");
			// A recursive CTE adds 20 more topics with the same title, so 21 share the keyword and
			// the results run past one page.
			site.Scalar("with recursive n(i) as (select 1 union all select i + 1 from n where i < 20) insert into dn_Topic (BoardId, Title, AuthorId, AuthorName, LastReplyTime) select 1, '翻页的词', 1, '站长', '2000-01-01' from n");
			// Gives each added topic a dn_Reply row. Id > first skips the posted topic, which
			// already has one.
			site.Scalar("insert into dn_Reply (TopicId, Body, AuthorId, AuthorName) select Id, '', 1, '站长' from dn_Topic where Title = '翻页的词' and Id > @p0", first);
			string search = "/search.aspx?page=2&keyword=" + Uri.EscapeDataString("翻页的词"), link = "<a href=\"/topic-" + first + "\">";
			Assert.Contains(link, site.Text(search, forum.A));
			Assert.Contains(link, site.Text(search + "&field=content", forum.A));
		}

		[Fact]
		public void F11_SearchFormInsideTheSpanIsRefused()
		{
			// the span's cookie name begins with '$', which CookieContainer refuses: it is carried back by hand
			string cookie = forum.B.GetCookieHeader(new Uri("http://127.0.0.1:" + site.Port + "/"));
			string[] first = GetWithCookie("/search.aspx", cookie);
			Assert.Contains("<form method=\"get\" action=\"/search.aspx\">", first[0]);
			// Keeps only the span cookie's name=value pair, up to its first semicolon.
			string span = Regex.Match(first[1], @"\$velsarix\.sys\.actionspan=[^;]*").Value;
			Assert.Equal("两次搜索的间隔不能小于 60 秒！", Message(GetWithCookie("/search.aspx", cookie + "; " + span)[0]));
		}

		string[] GetWithCookie(string path, string cookie)
		{
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + site.Port + path);
			// The Cookie header is set by hand, with no CookieContainer, so a '$' name goes
			// through. An error status makes GetResponse throw.
			req.Headers["Cookie"] = cookie;
			using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
			using (StreamReader reader = new StreamReader(res.GetResponseStream()))
				return new[] { reader.ReadToEnd(), res.Headers["Set-Cookie"] };
		}
	}
}
