/*
 * Drives the moderator actions of operate.aspx and move.aspx on a site installed with the SQL
 * Server choice and shared by the class. The administrator, a moderator of board 1 and a plain
 * member each hold their own login cookies. Each test makes fresh topics with site.NewTopic, posts
 * actions through Operate, and compares the answers after Message has reduced them. Checks read
 * the database as well (Replies, Topics, BoardId, Locked, Credit0), so a success message without
 * its effect still fails. RestartTests, a separate class on its own Access site, closes the forum
 * through its settings file and reopens it through restart.aspx.
 */
using System;
using System.Net;
using Xunit;
using static DalroNia.Tests.Post;
using static DalroNia.Tests.TopicActionTests;

namespace DalroNia.Tests
{
	/// <summary>F07 move, F08 moderator actions: a site on the SQL Server choice; 版主 moderates board 1, 会员 is a plain member.</summary>
	public class ModerationTests : IClassFixture<ModerationTests.Forum>
	{
		public class Forum : SiteFixture
		{
			public readonly CookieContainer Admin = new CookieContainer(), Moderator = new CookieContainer(), Member = new CookieContainer();

			protected override void Setup()
			{
				Site.Install("sqlserver", "版务论坛", "站长", "secret1");
				Site.AddMember("版主", "secret2");
				Site.AddMember("会员", "secret2");
				// before any page caches the moderator list
				AddModerator(Site, "版主", 1);
				Assert.Contains("登录成功", Site.Login(Admin, "站长", "secret1"));
				Assert.Contains("登录成功", Site.Login(Moderator, "版主", "secret2"));
				Assert.Contains("登录成功", Site.Login(Member, "会员", "secret2"));
			}
		}

		/// <summary>Appoints a member moderator of a board in the installer's table, as the admin area would.</summary>
		static void AddModerator(Site site, string name, int boardId)
		{
			// The insert selects from dn_Member, so UID and Username are copied from the member's
			// row and an unknown name inserts nothing; @p0 is the board and @p1 the name, in
			// argument order.
			site.Scalar("insert into dn_Moderator (UID, Username, BoardId) select UID, Username, @p0 from dn_Member where Username = @p1", boardId, name);
		}

		readonly Forum forum;
		readonly Site site;

		public ModerationTests(Forum forum)
		{
			this.forum = forum;
			site = forum.Site;
		}

		string Operate(CookieContainer who, string action, int topic)
		{
			// The body names board 1 and the single topic; the last argument is the board-1
			// address on this site's port, and the answer is reduced by Message.
			return Message(site.Text("/operate.aspx?action=" + action, who, "boardid=1&topicids=" + topic, "http://127.0.0.1:" + site.Port + "/board-1"));
		}

		[Fact]
		public void F08_ModeratorTopsAndLocksATopicAndTheBoardShowsIt()
		{
			int id = site.NewTopic(forum.Member, "要置顶的主题", "内容");
			string reply = "/post.aspx?" + TopicKey + "=" + id, form = site.Text(reply, forum.Member); // opened before the lock
			// The moderator's board page draws a selection box for the new topic.
			Assert.Contains("<input type=\"checkbox\" name=\"topicids\" value=\"" + id + "\" />", site.Text("/board-1", forum.Moderator));

			Assert.Equal("操作成功：共 1 个主题已置顶。", Operate(forum.Moderator, "top", id));
			Assert.Equal("操作成功：共 1 个主题已锁定。", Operate(forum.Moderator, "lock", id));
			// Submitting the form opened before the lock is refused, as is a quick reply posted to
			// the topic page, and Replies stays 0.
			Assert.Equal("This topic is locked.", Message(site.Submit(reply, forum.Member, new[] { "content", "锁定后的回复" }, html: form)));
			Assert.Equal("This topic is locked.", Message(site.Submit("/topic-" + id, forum.Member, new[] { "content", "锁定后的快速回复" })));
			Assert.Equal(0, site.Int("select Replies from dn_Topic where Id = " + id));
			Assert.Contains("<tr><td>[置顶] [锁定] <a href=\"/topic-" + id + "\">要置顶的主题</a>", site.Text("/board-1", forum.Member));
			// Even opening the reply form after the lock is refused.
			Assert.Equal("This topic is locked.", Message(site.Text("/post.aspx?" + TopicKey + "=" + id, forum.Member)));
			Assert.Contains("<h2>[锁定] 要置顶的主题</h2>", site.Text("/topic-" + id, forum.Member));
		}

		[Fact]
		public void F08_DeletedTopicsLeaveTheCountsAndTheAdministratorsEliteCreditsTheAuthor()
		{
			int deleted = site.NewTopic(forum.Member, "要删除的主题", "内容"), elite = site.NewTopic(forum.Member, "要加精的主题", "内容");
			string home = site.Text("/index.aspx");
			// The board's topic count and the author's Credit0 are read before the actions, so
			// each check compares against a live value.
			int topics = site.Int("select Topics from dn_Board where Id = 1"), credits = site.Int("select Credit0 from dn_Member where Username = '会员'");

			Assert.Equal("操作成功：共 1 个主题已删除。", Operate(forum.Moderator, "delete", deleted));
			Assert.Equal(topics - 1, site.Int("select Topics from dn_Board where Id = 1"));
			// The home page's statistics line also drops by one, compared with the page read
			// before the delete.
			Assert.Equal(Topics(home) - 1, Topics(site.Text("/index.aspx")));

			Assert.Equal("操作成功：共 1 个主题已设为精华。", Operate(forum.Admin, "elite", elite));
			// An elite set by the administrator adds 5 to the author's Credit0.
			Assert.Equal(credits + 5, site.Int("select Credit0 from dn_Member where Username = '会员'"));
		}

		[Fact]
		public void F08_ModeratorRemovesMovedTopicsOfHisOwnBoardOnly()
		{
			int mine = site.NewTopic(forum.Member, "本版的转移主题", "内容"), other = site.NewTopic(forum.Member, "别版的转移主题", "内容");
			// Both topics get Type = 1; the case moves other (@p0) to board 2 and keeps mine on
			// board 1.
			site.Scalar("update dn_Topic set Type = 1, BoardId = case Id when @p0 then 2 else 1 end where Id in (@p0, @p1)", other, mine);
			// Both move requests come from the moderator of board 1; their answers are not
			// checked, only the rows afterwards.
			site.Text("/operate.aspx?action=move&boardid=1&pid=2&topicid=" + other, forum.Moderator);
			site.Text("/operate.aspx?action=move&boardid=1&topicid=" + mine, forum.Moderator);
			// max(Id) over the two ids equals other only while other's row still exists, so the
			// request about board 2's topic left it in place.
			Assert.Equal(other, site.Int("select max(Id) from dn_Topic where Id in (" + mine + "," + other + ")"));
		}

		/// <summary>The forum's topics as the home page's statistics line counts them ("主题 3 个").</summary>
		static int Topics(string home)
		{
			// Takes the digits after "，主题 "; a page without that line leaves the group empty,
			// int.Parse throws, and the test fails.
			return int.Parse(System.Text.RegularExpressions.Regex.Match(home, "，主题 (\\d+) 个").Groups[1].Value);
		}

		[Fact]
		public void F08_MemberWhoIsNoModeratorAndModeratorOnTheAdministratorsTopicAreRefused()
		{
			int mine = site.NewTopic(forum.Member, "会员的主题", "内容"), admins = site.NewTopic(forum.Admin, "站长的主题", "内容");
			// The moderator controls are not drawn for a plain member.
			Assert.DoesNotContain("版主操作", site.Text("/board-1", forum.Member));
			Assert.Equal("您没有管理该版面的权限。", Operate(forum.Member, "lock", mine));
			Assert.Equal("您没有操作管理员主题的权限。", Operate(forum.Moderator, "lock", admins));
			// Neither refused lock set Locked on either topic.
			Assert.Equal(0, site.Int("select count(*) from dn_Topic where Locked <> 0 and Id in (" + mine + "," + admins + ")"));
		}

		[Fact]
		public void F07_ModeratorMovesATopicToAnotherBoard()
		{
			int id = site.NewTopic(forum.Member, "要移动的主题", "内容");
			int from = site.Int("select Topics from dn_Board where Id = 1"), to = site.Int("select Topics from dn_Board where Id = 2");

			// Moving a topic to the board it is already on is refused.
			Assert.Equal("请选择另一个目标版面。", Message(site.Submit("/move.aspx?topicids=" + id, forum.Moderator, new[] { "targetid", "1" })));
			Assert.Equal("主题移动成功！", Message(site.Submit("/move.aspx?topicids=" + id, forum.Moderator, new[] { "targetid", "2" })));
			Assert.Equal(2, site.Int("select BoardId from dn_Topic where Id = " + id));
			// The source board loses one topic and the target gains one.
			Assert.Equal(from - 1, site.Int("select Topics from dn_Board where Id = 1"));
			Assert.Equal(to + 1, site.Int("select Topics from dn_Board where Id = 2"));
			Assert.Contains(">要移动的主题</a>", site.Text("/board-2", forum.Member));
			Assert.DoesNotContain(">要移动的主题</a>", site.Text("/board-1", forum.Member));
		}

		[Fact]
		public void F07_MemberWhoIsNoModeratorMayNotMove()
		{
			int id = site.NewTopic(forum.Member, "不能移动的主题", "内容");
			// A plain member is refused as soon as the move form is opened, and the topic stays on
			// board 1.
			Assert.Equal("您不是该版面的版主，不能移动主题。", Message(site.Text("/move.aspx?topicids=" + id, forum.Member)));
			Assert.Equal(1, site.Int("select BoardId from dn_Topic where Id = " + id));
		}
	}

	/// <summary>F38 reopen the forum after service-down: a site on the Access choice.</summary>
	public class RestartTests : IClassFixture<RestartTests.Forum>
	{
		public class Forum : SiteFixture
		{
			protected override void Setup()
			{
				Site.Install("access", "停站论坛", "站长", "secret1");
			}
		}

		readonly Site site;

		public RestartTests(Forum forum)
		{
			site = forum.Site;
		}

		[Fact]
		public void F38_AdministratorReopensTheClosedForum()
		{
			// Turns the service-down flag on in the settings file.
			site.Edit("Settings/basis.config", "<ServiceDown>false</ServiceDown>", "<ServiceDown>true</ServiceDown>");
			site.Edit("web.config", "</configuration>", "</configuration>"); // the site restarts and reads its settings again
			site.Restarted();
			Assert.Contains("论坛正在维护，请稍后访问。", site.Text("/index.aspx"));

			Assert.Contains("<form method=\"post\" action=\"/restart.aspx\">", site.Text("/restart.aspx"));
			// A wrong password is refused, and the forum stays closed.
			Assert.Equal("wrong_password", Message(site.Text("/restart.aspx", null, "username=" + Uri.EscapeDataString("站长") + "&password=wrong")));
			Assert.Contains("论坛正在维护，请稍后访问。", site.Text("/index.aspx"));
			// The administrator's password reopens the forum, which also writes ServiceDown false
			// back to the file.
			Assert.Equal("option_succeed", Message(site.Text("/restart.aspx", null, "username=" + Uri.EscapeDataString("站长") + "&password=secret1")));
			Assert.DoesNotContain("论坛正在维护", site.Text("/index.aspx"));
			Assert.Contains("<ServiceDown>false</ServiceDown>", System.IO.File.ReadAllText(System.IO.Path.Combine(site.Root, "Settings/basis.config")));
		}
	}
}
