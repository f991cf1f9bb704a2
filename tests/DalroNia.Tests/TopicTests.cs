/*
 * Checks posting topics and replies, the board and home pages after a post, and reading and buying
 * a topic, against one installed site shared through the class fixture. Setup installs the site
 * and adds two members. It denies one of them replies in board 1 with a dn_Permit row, then logs
 * in three users, each in a CookieContainer of its own. Tests drive the pages through Site's
 * helpers, then check the answers, the database rows and the counters saved in
 * Settings/statistic.config. Counters are read before and after each action, so earlier tests do
 * not upset the expected values.
 */
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;
using static DalroNia.Tests.Post;

namespace DalroNia.Tests
{
	/// <summary>F01 home and F02 board after posting, F02 quick new topic, F03 read and buy a topic, F04 post a topic or a reply: one installed site, two members logged in.</summary>
	public class TopicTests : IClassFixture<TopicTests.Forum>
	{
		/// <summary>An installed site; the administrator 站长, the member 买家 (1 经验, 100 金钱) and 楼主 (board 1 permits topics, not replies) logged in through the login page.</summary>
		public class Forum : SiteFixture
		{
			public readonly CookieContainer Admin = new CookieContainer(), Buyer = new CookieContainer(), Starter = new CookieContainer();

			protected override void Setup()
			{
				Site.Install("access", "主题论坛", "站长", "secret1");
				Site.AddMember("买家", "secret2", 1, 100); // 普通会员 from 1 经验
				Site.AddMember("楼主", "secret2");
				// A permit for 楼主 alone in board 1 whose XML denies new replies. New topics stay
				// allowed, as F02_F04 shows.
				Site.Scalar("insert into dn_Permit (UID, BoardId, Permission) select UID, 1, '<BoardPermission><AllowNewReply>false</AllowNewReply></BoardPermission>' from dn_Member where Username = '楼主'");
				Assert.Contains("登录成功", Site.Login(Starter, "楼主", "secret2"));
				Assert.Contains("登录成功", Site.Login(Admin, "站长", "secret1"));
				Assert.Contains("登录成功", Site.Login(Buyer, "买家", "secret2"));
			}
		}

		readonly Forum forum;
		readonly Site site;

		public TopicTests(Forum forum)
		{
			this.forum = forum;
			site = forum.Site;
		}

		/// <summary>A counter of Settings.Statistic as the site saved it.</summary>
		int Statistic(string name)
		{
			// Reads the saved file on each call, so the value is what the site last wrote.
			// int.Parse throws when the tag is missing.
			string saved = File.ReadAllText(Path.Combine(site.Root, "Settings", "statistic.config"));
			return int.Parse(Regex.Match(saved, "<" + name + ">(\\d+)</" + name + ">").Groups[1].Value);
		}

		[Fact]
		public void F04_TopicWithAPollAndAnAttachmentIsReadBack()
		{
			int credit0 = site.Int("select Credit0 from dn_Member where UID = 1"), topics = Statistic("Topics");
			// The extra fields set the poll (two options, at most one choice, 7 days, the Multiple
			// value), price and require 0, and icon 3. The file goes as a multipart part.
			string answer = site.Submit("/post.aspx?" + BoardKey + "=1", forum.Admin, new[] {
				"title", "投票主题", "content", "主题正文\n" + VoteTag, "price", "0", "require", "0", "iconid", "3",
				"m_votehidden_label1", "选项甲\n选项乙", "m_max_label1", "1", "m_expired_label1", "7", "m_multiple_label1", Multiple },
				"说明.txt", Encoding.UTF8.GetBytes("附件内容"));
			Assert.Contains(TopicPosted, answer);
			int id = site.Int("select max(Id) from dn_Topic where Title = '投票主题'");

			string topic = site.Text("/topic-" + id, forum.Admin);
			Assert.Contains("<h2>投票主题</h2>", topic);
			Assert.Contains("主题正文", topic);
			int vote = site.Int("select Id from dn_Vote where TopicId = " + id);
			// The vote form names the dn_Vote row, and option index 1 shows as a checkbox.
			Assert.Contains("<input type=\"hidden\" name=\"voteid\" value=\"" + vote + "\" />", topic);
			Assert.Contains("<input type=\"checkbox\" name=\"vote\" value=\"1\" /> 选项乙", topic);
			// Expirty is the column's own name; it keeps the 7 posted.
			Assert.Equal(7, site.Int("select Expirty from dn_Vote where Id = " + vote));

			Assert.Equal(id, site.Int("select TopicId from dn_Attach where AttachName = '说明.txt'"));
			Assert.Contains("<a href=\"/attach.aspx?AttId=" + site.Int("select Id from dn_Attach where AttachName = '说明.txt'") + "\">说明.txt</a>", topic);
			string saved = (string)site.Scalar("select AttachPath from dn_Attach where AttachName = '说明.txt'");
			Assert.EndsWith(".attach", saved); // a type the forum does not know is not kept under its own extension
			// The file's bytes sit under uploads/ at the path the row saved.
			Assert.Equal("附件内容", File.ReadAllText(Path.Combine(site.Root, "uploads", saved)));
			// This post raised the administrator's Credit0 by 2 and the saved topic counter by 1.
			Assert.Equal(credit0 + 2, site.Int("select Credit0 from dn_Member where UID = 1"));
			Assert.Equal(topics + 1, Statistic("Topics"));
			Assert.Equal(3, site.Int("select IconId from dn_Topic where Id = " + id));
		}

		[Fact]
		public void F04_ReplyQuotesAPost()
		{
			int id = site.NewTopic(forum.Admin, "引用主题", "被引用的话");
			int first = site.Int("select min(Id) from dn_Reply where TopicId = " + id);
			string page = "/post.aspx?" + TopicKey + "=" + id + "&quote=" + first;
			string html = site.Text(page, forum.Admin);
			// The reply page comes with the quoted post already in its content textarea, which is
			// HTML-decoded here.
			string quote = HttpUtility.HtmlDecode(Regex.Match(html, "<textarea name=\"content\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline).Groups[1].Value);
			int replies = Statistic("Replies");
			Assert.StartsWith("[quote=站长 ", quote);
			Assert.Contains("被引用的话[/quote]", quote);

			Assert.Contains(ReplyPosted, site.Submit(page, forum.Admin, new[] { "content", quote + "回复正文" }));
			string topic = site.Text("/topic-" + id, forum.Admin);
			// The [quote] markup renders as a blockquote, a line break, then the new text, and the
			// reply is floor 2.
			Assert.Contains("<blockquote class=\"quote\">被引用的话</blockquote><br />回复正文", topic);
			Assert.Contains("2 楼", topic);
			Assert.Equal(1, site.Int("select Replies from dn_Topic where Id = " + id));
			Assert.Equal(replies + 1, Statistic("Replies"));

			int other = site.NewTopic(forum.Admin, "另一主题", "别处的话");
			// Asking to quote a post from another topic is refused.
			Assert.Contains("<div class=\"message\">The post to quote was not found.</div>", site.Text("/post.aspx?" + TopicKey + "=" + other + "&quote=" + first, forum.Buyer));
		}

		[Fact]
		public void F02_QuickNewTopicFromTheBoardPageShowsOnTheBoardAndHome()
		{
			site.Text("/", forum.Admin); // the home page and the board list are cached before the post
			string board = site.Text("/board-1", forum.Admin);
			Assert.Contains("<h3>快速发表主题</h3>", board);
			// The quick form posts to Board.aspx with the board id, not to the /board-1 address it
			// came from.
			Assert.Contains("action=\"/Board.aspx?boardid=1\"", board);
			string answer = site.Submit("/board-1", forum.Admin, new[] { "title", "快速主题", "content", "快速内容" });
			Assert.Contains("<div class=\"message\">发表主题成功！</div>", answer);
			int id = site.Int("select max(Id) from dn_Topic where Title = '快速主题'");
			Assert.Contains("<a href=\"/topic-" + id + "\">查看新主题</a>", answer);
			board = site.Text("/board-1", forum.Admin);
			Assert.Contains(">快速主题</a>", board);
			// The total shown on the board must match the Topics column after the post.
			Assert.Contains("共 " + site.Int("select Topics from dn_Board where Id = 1") + " 条", board);
			Assert.Contains("<td><a href=\"/topic-" + id + "\">快速主题</a>", site.Text("/", forum.Admin));
		}

		[Fact]
		public void F03_VoteTagOfNoPossibleVoteShowsNothing()
		{
			// 99999999999 is larger than any Int32 (max 2147483647), so it names no vote. Only the
			// text around the tag is shown.
			int id = site.NewTopic(forum.Admin, "大号投票", "正文[VOTE=99999999999]");
			Assert.Contains("<div>正文</div>", site.Text("/topic-" + id, forum.Admin));
		}

		[Fact]
		public void F02_F04_NewTopicsFollowTheTopicPermitAndTheBoardClosedAfterTheFormOpened()
		{
			site.NewTopic(forum.Admin, "许可之后", "内容"); // a post drops the cached permits
			// 楼主's permit denies only replies, so the quick topic form on board 1 still posts.
			Assert.Contains("<div class=\"message\">发表主题成功！</div>", site.Submit("/board-1", forum.Starter, new[] { "title", "楼主的快速主题", "content", "内容" }));

			// Both forms are fetched while board 3 is open. The Submit calls below reuse this
			// html, so they post forms opened before the board closed.
			string post = "/post.aspx?" + BoardKey + "=3", quick = site.Text("/board-3", forum.Buyer), form = site.Text(post, forum.Starter);
			// Closes board 3 to new topics by writing its Restrict XML straight into the database.
			site.Scalar("update dn_Board set Restrict = '<Restrict><DisallowNewTopic>true</DisallowNewTopic></Restrict>' where Id = 3");
			site.NewTopic(forum.Admin, "关版之后", "内容");
			Assert.Contains("<div class=\"message\">本版面不允许发表新主题。</div>", site.Submit("/board-3", forum.Buyer, new[] { "title", "关版后", "content", "内容" }, html: quick));
			// The full post page must not report success either, and no topic with that title is
			// stored by either path.
			Assert.DoesNotContain(TopicPosted, site.Submit(post, forum.Starter, new[] { "title", "关版后", "content", "内容" }, html: form));
			Assert.Equal(0, site.Int("select count(*) from dn_Topic where Title = '关版后'"));
		}

		[Fact]
		public void F04_EmptyTitleIsRefused()
		{
			string answer = site.Submit("/post.aspx?" + BoardKey + "=1", forum.Admin, new[] { "title", "", "content", "没有标题" });
			Assert.Contains("<div class=\"message\">标题不能为空。</div>", answer);
			// A refused post writes nothing: no reply row carries its body.
			Assert.Equal(0, site.Int("select count(*) from dn_Reply where Body = '没有标题'"));
		}

		[Fact]
		public void F04_FormWithAnotherTokenIsRefused()
		{
			// Replaces the form's hidden uploadToken with 0, which the page refuses.
			string answer = site.Submit("/post.aspx?" + BoardKey + "=1", forum.Admin, new[] { "title", "伪造", "content", "伪造", "uploadToken", "0" });
			Assert.Contains("<div class=\"message\">非法提交</div>", answer);
		}

		[Fact]
		public void F03_QuickReplyOnTheTopicPageAndAuthorView()
		{
			int id = site.NewTopic(forum.Admin, "楼主主题", "楼主的话");
			Assert.Contains("<form method=\"post\" action=\"/topic-" + id + "\"", site.Text("/topic-" + id, forum.Buyer));
			string answer = site.Submit("/topic-" + id, forum.Buyer, new[] { "content", "路人的话" });
			// The answer links to the new reply with its id as the anchor.
			Assert.Contains("Topic.aspx?id=" + id + "#" + site.Int("select max(Id) from dn_Reply where TopicId = " + id), answer);
			Assert.Equal(1, site.Int("select Replies from dn_Topic where Id = " + id));
			Assert.Contains("路人的话", site.Text("/topic-" + id, forum.Admin));
			// view=author lists only the starter's posts, so the other member's reply is left out.
			string author = site.Text("/Topic.aspx?id=" + id + "&view=author", forum.Admin);
			Assert.Contains("楼主的话", author);
			Assert.DoesNotContain("路人的话", author);
		}

		[Fact]
		public void F03_BuyingAPricedTopicMovesCredits()
		{
			int id = site.NewTopic(forum.Admin, "收费主题", "收费内容", "price", "40");
			int buyer = site.Int("select UID from dn_Member where Username = '买家'");
			int buyerCredit = site.Int("select Credit1 from dn_Member where UID = " + buyer), sellerCredit = site.Int("select Credit1 from dn_Member where UID = 1");

			string page = "http://127.0.0.1:" + site.Port + "/topic-" + id;
			string prompt = site.Text("/topic-" + id, forum.Buyer);
			Assert.DoesNotContain("收费内容", prompt);
			Assert.Contains("<a href=\"info.profile.aspx?id=1\">", prompt);
			// The purchase link is taken from the prompt. Its isBuy value is whatever word
			// characters the page put there.
			string buy = Regex.Match(prompt, "<a href=\"(/topic-" + id + "\\?isBuy=\\w+)\">购买此主题</a>").Groups[1].Value;
			Assert.NotEqual("", buy);
			// Following the link with a foreign referrer shows no content and moves no credit.
			Assert.DoesNotContain("收费内容", site.Text(buy, forum.Buyer, referrer: "http://elsewhere.example/"));
			Assert.Equal(buyerCredit, site.Int("select Credit1 from dn_Member where UID = " + buyer));
			string bought = site.Text(buy, forum.Buyer, referrer: page);
			Assert.True(bought.Contains("收费内容"), bought);

			// The buyer pays the full 40. The seller gets 40 − 2 = 38, and dn_Transaction records
			// the 2 kept back.
			Assert.Equal(buyerCredit - 40, site.Int("select Credit1 from dn_Member where UID = " + buyer));
			Assert.Equal(sellerCredit + 38, site.Int("select Credit1 from dn_Member where UID = 1")); // 5% tax
			Assert.Equal(1, site.Int("select count(*) from dn_Transaction where ItemId = " + id + " and BuyerId = " + buyer + " and Tax = 2"));
			// Once bought, the topic shows its content on a plain visit too.
			Assert.Contains("收费内容", site.Text("/topic-" + id, forum.Buyer));
		}
	}
}
