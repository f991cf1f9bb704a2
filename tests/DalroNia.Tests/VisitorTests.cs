/*
 * Tests one installed forum site as a visitor, through an xUnit class fixture that sets the site
 * up once for the whole class. The Forum fixture installs the site and inserts two topics on board
 * 1, one of them topped. Each test fetches pages over HTTP with Site.Text and checks the returned
 * HTML, or reads the database through Site.Scalar and Site.Int. All tests share one site and
 * database, so a change one test makes, such as the group permission in F13, stays for the rest.
 * xUnit promises no order for tests within a class.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

namespace DalroNia.Tests
{
	/// <summary>F01 home, F02 board, F13 online, F39 prompt pages, F40 friendly URLs: a visitor on one installed site.</summary>
	public class VisitorTests : IClassFixture<VisitorTests.Forum>
	{
		/// <summary>An installed site whose first board holds a topic and a topped topic, as posting leaves them.</summary>
		public class Forum : SiteFixture
		{
			/// <summary>
			/// Runs once for the fixture. Only the second insert sets Topped to 1, so F02 has one
			/// topped topic to check the ordering against.
			/// </summary>
			protected override void Setup()
			{
				Site.Install("access", "访客论坛", "站长", "secret1");
				Site.Scalar("insert into dn_Topic (BoardId, Title, Body, AuthorId, AuthorName) values (1, '版面主题', '内容', 1, '站长')");
				Site.Scalar("insert into dn_Topic (BoardId, Title, Body, AuthorId, AuthorName, Topped) values (1, '置顶主题', '内容', 1, '站长', 1)");
			}
		}

		readonly Site site;

		public VisitorTests(Forum forum)
		{
			site = forum.Site;
		}

		[Fact]
		public void F01_HomeShowsTheForumItsBoardsAndTheVisitorOnline()
		{
			string home = site.Text("/");
			Assert.Contains("访客论坛", home);
			Assert.Contains("默认测试区", home);
			foreach (string board in new[] { "测试版面1", "测试版面2", "测试版面3" })
				Assert.Contains(board, home);
			// The regex accepts any guest count of 1 or more, so extra sessions from earlier tests
			// do not break the match.
			Assert.Matches("其中会员 0 人，游客 [1-9][0-9]* 人", home);
			Assert.Contains(">DalroNia 官方</a>", home);
		}

		[Fact]
		public void F02_BoardListsItsTopicsToppedFirst()
		{
			string board = site.Text("/Board.aspx?boardid=1");
			Assert.Contains("<h2>测试版面1</h2>", board);
			Assert.Contains("class=\"pager\"", board);
			int topped = board.IndexOf("置顶主题");
			// The check topped > 0 also fails when IndexOf returns -1. The topped title must
			// appear before the plain one.
			Assert.True(topped > 0 && topped < board.IndexOf("版面主题"));
			// Both topics were inserted on board 1 only, so board 2 must not list them.
			Assert.DoesNotContain("版面主题", site.Text("/Board.aspx?boardid=2"));
		}

		[Fact]
		public void F13_OnlineListsTheVisitorOnceGuestsMayViewIt()
		{
			Assert.Contains("抱歉，您的组没有进行次操作的权限", site.Text("/online.aspx"));

			// Flips AllowViewOnlineList inside group 1's permission text. The change stays in the
			// database for every later test.
			site.Scalar("update dn_Group set Permission = replace(Permission, '<AllowViewOnlineList>false', '<AllowViewOnlineList>true') where Id = 1");
			File.SetLastWriteTime(Path.Combine(site.Root, "web.config"), DateTime.Now); // the site restarts and reads the groups again
			site.Restarted();
			string online = "";
			// Polls up to 60 times, 500 ms apart (about 30 seconds), until the restarted site
			// serves the online heading.
			for (int i = 0; i < 60 && !online.Contains("<h2>在线用户</h2>"); i++)
			{
				Thread.Sleep(500);
				online = site.Text("/online.aspx");
			}
			Assert.Contains("<tr><td>游客</td><td>游客</td><td>WhereIs</td>", online);
		}

		[Fact]
		public void F13_TheOnlineRecordFollowsItsVisitorFromPageToPage()
		{
			Uri uri = new Uri("http://127.0.0.1:" + site.Port + "/");
			CookieContainer guest = new CookieContainer(), reopened = new CookieContainer(), admin = new CookieContainer();
			site.Text("/board-1", guest);
			site.Text("/index.aspx", guest);
			// Only the onlinesign cookie is carried over into the fresh container.
			reopened.Add(uri, guest.GetCookies(uri)["onlinesign"]); // the browser opened again: the session cookie is gone
			site.Text("/board-1", reopened);
			// After the reopened visit, no dn_Online row may remain under the first session id.
			Assert.Equal(0, site.Int("select count(*) from dn_Online where SessionId = '" + guest.GetCookies(uri)["ASP.NET_SessionId"].Value + "'"));

			site.Login(admin, "站长", "secret1");
			site.Text("/board-1", admin);
			// Backdates the refresh stamp by two minutes, so the next page's Action is expected to
			// be stored.
			admin.Add(uri, new Cookie("onlinerefresh", "time=" + DateTime.Now.AddMinutes(-2).ToString("yyyy-MM-dd HH:mm:ss"))); // last refreshed two minutes ago
			site.Text("/index.aspx", admin);
			Assert.Equal("Index", site.Scalar("select Action from dn_Online where SessionId = '" + admin.GetCookies(uri)["ASP.NET_SessionId"].Value + "'"));
		}

		[Fact]
		public void F39_BadBoardIdGetsThePromptPage()
		{
			Assert.Contains("<div class=\"message\">版面不存在或已被隐藏。</div>", site.Text("/Board.aspx?boardid=999"));
			Assert.Contains("<div class=\"message\">参数无效！</div>", site.Text("/Board.aspx?boardid=abc"));
			string prompt = site.Text("/prompt.aspx?message=" + Uri.EscapeDataString("操作成功") + "&links=" + Uri.EscapeDataString("返回首页,index.aspx") + "&showback=true");
			Assert.Contains("<div class=\"message\">操作成功</div>", prompt);
			Assert.Contains("<a href=\"index.aspx\">返回首页</a>", prompt);
		}

		[Fact]
		public void F39_PagesKeepTheirHeaderAfterAPrompt()
		{
			// A prompt page is shown first, and board 2 must still get its own title afterwards.
			site.Text("/Board.aspx?boardid=999");
			Assert.Contains("<title>测试版面2 - 访客论坛</title>", site.Text("/Board.aspx?boardid=2"));
		}

		[Fact]
		public void F40_FriendlyAddressReachesItsPage()
		{
			// The home page links boards in the /board-N form.
			Assert.Contains("<a href=\"/board-2\">测试版面2</a>", site.Text("/"));
			Assert.Contains("<h2>测试版面2</h2>", site.Text("/board-2"));
		}
	}
}
