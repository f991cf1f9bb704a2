/*
 * Runs the admin area's contents page through HTTP against one site that the fixture installs on
 * the sqlserver choice. The fixture adds the member 会员甲 and leaves the administrator's admin
 * session in a single Admin container that every test reuses. Each test changes content with
 * Postback, which sends name/value pairs to contents.aspx. It then checks the public pages and the
 * dn_ tables, and it reads the page's result span through Result. Rows that could block other
 * tests, the banned IP ranges, are deleted in finally blocks, so the site stays usable even after
 * an assertion fails.
 */
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using static DalroNia.Tests.Post;

namespace DalroNia.Tests
{
	/// <summary>The admin area's contents section (contents.aspx): A12 links, A13 advertise, A14 bulletins, A15 banned IPs,
	/// A16 purging messages, A17 and A18 the recycle bins of topics and replies that F06 fills.</summary>
	public class AdminContentsTests : IClassFixture<AdminContentsTests.Forum>
	{
		/// <summary>A site installed on the SQL Server choice; 站长 in the admin area, 会员甲 a member.</summary>
		public class Forum : SiteFixture
		{
			/// <summary>
			/// This container is filled once by Site.Manage in Setup. Every test posts with it, so
			/// they all act in one admin session.
			/// </summary>
			public readonly CookieContainer Admin = new CookieContainer();

			protected override void Setup()
			{
				Site.Install("sqlserver", "内容论坛", "站长", "secret1");
				Site.AddMember("会员甲", "pass1");
				Site.Manage(Admin);
			}
		}

		readonly Forum forum;
		readonly Site site;

		public AdminContentsTests(Forum forum)
		{
			this.forum = forum;
			site = forum.Site;
		}

		static string Result(string html)
		{
			// Takes the first result span. Without Singleline, a message that spans lines gives no
			// match, and the empty string is returned.
			return Regex.Match(html, "<span id=\"ctl01_result\">(.*?)</span>").Groups[1].Value;
		}

		[Fact]
		public void A12_LinkAddedShowsOnTheHomePage()
		{
			CookieContainer visitor = new CookieContainer(); // a visitor already online: his requests clear no cache
			site.Text("/index.aspx", visitor);
			// This second request is the baseline before the link exists.
			Assert.DoesNotContain("新的链接", site.Text("/index.aspx", visitor));
			site.Postback("/admin/contents.aspx?action=links", forum.Admin, "newtext", "新的链接", "newlogo", "images/new.gif", "newurl", "http://links.example/", "ctl01$btn", "提交");
			// The new link's Id is read from dn_Link, because the admin page names each row's url
			// input after its Id.
			Assert.Contains("<input type='text' name='url" + site.Int("select Id from dn_Link where [Text] = '新的链接'") + "' value='http://links.example/' />",
				site.Text("/admin/contents.aspx?action=links", forum.Admin));
			// The same visitor sees the link, so the admin's change itself refreshed the home
			// page's cached data.
			Assert.Contains("<a href=\"http://links.example/\" target=\"_blank\">新的链接</a>", site.Text("/index.aspx", visitor));
			Assert.Contains("src=\"../images/logo/dalronia.gif\"", site.Text("/admin/contents.aspx?action=links", forum.Admin));
			// The logo that the admin page points to must really be served, checked here through
			// its 200 status.
			using (HttpWebResponse logo = site.Send("/images/logo/dalronia.gif"))
				Assert.Equal(200, (int)logo.StatusCode);
		}

		[Fact]
		public void A13_AdvertiseAddedThenEditedShowsOnEachFloor()
		{
			int topic = site.NewTopic(forum.Admin, "带广告的主题", "一楼");
			// A topic with one reply gives two floors, so there are two places for an
			// advertisement between posts.
			Assert.Contains(ReplyPosted, site.Submit("/post.aspx?" + TopicKey + "=" + topic, forum.Admin, new[] { "content", "二楼" }));
			Assert.Contains("<div class=\"advertise\"></div>", site.Text("/topic-" + topic));
			site.Postback("/admin/contents.aspx?action=advertise", forum.Admin, "ctl01$ADDname", "帖间一号", "ADDcontent", "[b]it's 广告[/b]", "ctl01$btn", "提交");
			// One advertisement appears on each of the two floors. [b] turns into <b>, and the
			// apostrophe comes out as &#39;.
			Assert.Equal(2, Regex.Matches(site.Text("/topic-" + topic), "<div class=\"advertise\"><b>it&#39;s 广告</b></div>").Count);
			int id = site.Int("select Id from dn_Advertise where Name = '帖间一号'");
			Assert.Contains("<a href='contents.aspx?action=advertise&operation=edit&id=" + id + "'>帖间一号</a>", site.Text("/admin/contents.aspx?action=advertise", forum.Admin));

			string edit = "/admin/contents.aspx?action=advertise&operation=edit&id=" + id;
			// The edit form shows the raw BBCode, but HTML-encoded, inside the textarea.
			Assert.Contains("[b]it&#39;s 广告[/b]</textarea>", site.Text(edit, forum.Admin));
			site.Postback(edit, forum.Admin, "ctl01$EDname", "帖间二号", "EDcontent", "新的广告", "ctl01$edit", "保存");
			Assert.Equal("帖间二号", site.Scalar("select Name from dn_Advertise where Id = @p0", id));
			Assert.Equal("新的广告", site.Scalar("select Content from dn_Advertise where Id = @p0", id));
			CookieContainer visitor = new CookieContainer(); // already online: his requests clear no cache
			Assert.Contains("<div class=\"advertise\">新的广告</div>", site.Text("/topic-" + topic, visitor));
			// Posting the Id under ids deletes that advertisement, which the same online visitor
			// then no longer sees.
			site.Postback("/admin/contents.aspx?action=advertise", forum.Admin, "ids", id.ToString(), "ctl01$btn", "提交");
			Assert.DoesNotContain("新的广告", site.Text("/topic-" + topic, visitor));
		}

		[Fact]
		public void A14_BulletinShowsOnTheHomePage()
		{
			site.Postback("/admin/contents.aspx?action=bulletins", forum.Admin, "bulletinText", "[b]今晚[/b]停机维护", "ctl01$btn", "保存");
			// The bulletin's BBCode is rendered on the home page, while the admin form keeps the
			// typed text.
			Assert.Contains("<div id=\"notice\"><strong>论坛公告：</strong><b>今晚</b>停机维护</div>", site.Text("/index.aspx"));
			Assert.Contains(">[b]今晚[/b]停机维护</textarea>", site.Text("/admin/contents.aspx?action=bulletins", forum.Admin));
		}

		[Fact]
		public void A15_BannedIpIsRefusedAtLoginUntilTheRangeIsRemoved()
		{
			try
			{
				site.Postback("/admin/contents.aspx?action=banned", forum.Admin, "newstart", "127.0.0.0", "newend", "127.0.0.255", "newremark", "本机", "ctl01$btn", "提交");
				int id = site.Int("select Id from dn_Banned where Remark = '本机'");
				Assert.Contains("<input type='text' name='end" + id + "' value='127.0.0.255' />", site.Text("/admin/contents.aspx?action=banned", forum.Admin));
				Assert.Contains("抱歉，因您违反论坛的可访问性规定，暂时被限制访问本论坛。", site.Login(new CookieContainer(), "会员甲", "pass1"));

				site.Postback("/admin/contents.aspx?action=banned", forum.Admin, "ids", id.ToString(), "ctl01$btn", "提交");
				// The count of 0 holds because tests in one class run one at a time and the other
				// test that bans a range deletes its own row.
				Assert.Equal(0, site.Int("select count(*) from dn_Banned"));
				Assert.Contains("登录成功", site.Login(new CookieContainer(), "会员甲", "pass1"));
			}
			finally
			{
				// Runs even when an assertion fails, so a leftover ban cannot lock every later
				// login out of the shared site.
				site.Scalar("delete from dn_Banned where Remark = @p0", "本机");
			}
		}

		[Fact]
		public void A12_A15_QuoteOrMarkupInAStoredFieldShowsAsTyped()
		{
			try
			{
				site.Postback("/admin/contents.aspx?action=links", forum.Admin, "newtext", "it's <b>链</b>", "newlogo", "images/a.gif", "newurl", "http://a.example/", "ctl01$btn", "提交");
				site.Postback("/admin/contents.aspx?action=banned", forum.Admin, "newstart", "10.0.0.1", "newend", "10.0.0.2", "newremark", "it's <b>禁</b>", "ctl01$btn", "提交");
				// Both stored values keep the quote and the tags as text, encoded as &#39; and
				// &lt; &gt;, inside single-quoted inputs.
				Assert.Contains("value='it&#39;s &lt;b&gt;链&lt;/b&gt;'", site.Text("/admin/contents.aspx?action=links", forum.Admin));
				Assert.Contains("value='it&#39;s &lt;b&gt;禁&lt;/b&gt;'", site.Text("/admin/contents.aspx?action=banned", forum.Admin));
			}
			finally
			{
				// Only the banned range is removed. The odd link stays, because it blocks nothing.
				site.Scalar("delete from dn_Banned where Remark = @p0", "it's <b>禁</b>");
			}
		}

		[Fact]
		public void A16_PurgeRemovesTheChosenKindOlderThanTheChosenDays()
		{
			CookieContainer member = new CookieContainer();
			site.Login(member, "会员甲", "pass1");
			// Three messages go to 会员甲, and he opens two of them. That gives old and read, old and
			// unread, and new and read.
			foreach (string title in new[] { "旧而已读", "旧而未读", "新而已读" })
				site.Submit("/message.aspx?AC=GetUser", forum.Admin, new[] { "RecipientUsername", "会员甲", "Title", title, "Content", "内容" });
			foreach (string title in new[] { "旧而已读", "新而已读" })
				site.Text("/message.aspx?AC=GetTopicByID&TopicID=" + site.Int("select Id from dn_Message where Title = '" + title + "'"), member);
			// SendTime of the two titles starting with 旧 is moved back 10 days, past the 7-day
			// limit posted below.
			site.Scalar("update dn_Message set SendTime = datetime('now', 'localtime', '-10 days') where Title like @p0", "旧%");

			// Purging read messages older than 7 days hits only 旧而已读: 旧而未读 is old but unread, and
			// 新而已读 is read but new. One deletion is therefore expected.
			string answer = site.Postback("/admin/contents.aspx?action=access", forum.Admin, "ctl01$days", "7", "ctl01$items", "2");
			Assert.Equal("操作完成，1条短信被删除。", Result(answer));
			Assert.Equal(0, site.Int("select count(*) from dn_Message where Title = '旧而已读'"));
			Assert.Equal(2, site.Int("select count(*) from dn_Message where Title in ('旧而未读', '新而已读')"));
		}

		[Fact]
		public void A17_RestoredTopicIsBackOnItsBoard()
		{
			int id = site.NewTopic(forum.Admin, "回收再还原", "主题内容");
			// The board count is taken after the topic was posted, so a delete followed by a
			// restore should leave it unchanged.
			int boardTopics = site.Int("select Topics from dn_Board where Id = 1");
			site.Submit("/delete.aspx?postid=" + id, forum.Admin, new string[0]);
			Assert.DoesNotContain(">回收再还原</a>", site.Text("/board-1"));
			string bin = site.Text("/admin/contents.aspx?action=deletedtopics", forum.Admin);
			// The recycle bin links to topic.aspx with id, the query key that the topic page
			// reads.
			Assert.Contains("<a href=\"../topic.aspx?id=" + id + "\"", bin); // the topic page reads id
			Assert.Contains("member.aspx?action=alter&amp;uid=1", bin);

			// option 1 restores the topic chosen by primarykey.
			string answer = site.Postback("/admin/contents.aspx?action=deletedtopics", forum.Admin, "primarykey", id.ToString(), "option", "1");
			Assert.Equal(" 操作完毕， 1个主题和相关0篇回帖被还原到论坛中。", Result(answer));
			Assert.Contains(">回收再还原</a>", site.Text("/board-1"));
			Assert.Equal(boardTopics, site.Int("select Topics from dn_Board where Id = 1"));
		}

		[Fact]
		public void A17_PurgedTopicLosesItsRepliesAttachmentsAndFiles()
		{
			Assert.Contains(TopicPosted, site.Submit("/post.aspx?" + BoardKey + "=1", forum.Admin, new[] { "title", "彻底删除", "content", "见附件" },
				"清除.txt", Encoding.UTF8.GetBytes("附件内容")));
			int id = site.Int("select max(Id) from dn_Topic where Title = '彻底删除'");
			// The attachment's path is read before the purge, because the purge removes the
			// dn_Attach row that holds it.
			string file = Path.Combine(site.Root, "uploads", (string)site.Scalar("select AttachPath from dn_Attach where TopicId = @p0", id));
			site.Submit("/delete.aspx?postid=" + id, forum.Admin, new string[0]);

			// option 2 removes the topic for good, rather than restoring it.
			string answer = site.Postback("/admin/contents.aspx?action=deletedtopics", forum.Admin, "primarykey", id.ToString(), "option", "2");
			Assert.Equal("操作完毕，1个主题及相关1篇回复、1个附件被彻底删除", Result(answer));
			// Adding the two counts checks that neither the topic row nor any reply row is left.
			Assert.Equal(0, site.Int("select count(*) from dn_Topic where Id = " + id) + site.Int("select count(*) from dn_Reply where TopicId = " + id));
			Assert.False(File.Exists(file));
		}

		[Fact]
		public void A18_RestoredReplyIsBackInItsTopic()
		{
			int id = site.NewTopic(forum.Admin, "回复回收", "主题内容");
			Assert.Contains(ReplyPosted, site.Submit("/post.aspx?" + TopicKey + "=" + id, forum.Admin, new[] { "content", "回收的回复<i>" }));
			int reply = site.Int("select max(Id) from dn_Reply where TopicId = " + id);
			// The reply is deleted through delete.aspx with its Id under boardname.
			site.Submit("/delete.aspx?boardname=" + reply, forum.Admin, new string[0]);
			Assert.DoesNotContain("回收的回复", site.Text("/topic-" + id, forum.Admin));
			// The reply's <i> shows encoded in the bin, not as markup.
			Assert.Contains(">回收的回复&lt;i&gt;</a>", site.Text("/admin/contents.aspx?action=deletedreplies", forum.Admin));

			string answer = site.Postback("/admin/contents.aspx?action=deletedreplies", forum.Admin, "primarykey", reply.ToString(), "option", "1");
			Assert.Equal("操作完毕，1个回帖已被还原到论坛中。", Result(answer));
			Assert.Contains("回收的回复", site.Text("/topic-" + id, forum.Admin));
			// After the restore, the topic's Replies count is back at 1, the one reply posted.
			Assert.Equal(1, site.Int("select Replies from dn_Topic where Id = " + id));
		}
	}
}
