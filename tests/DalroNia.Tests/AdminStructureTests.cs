/*
 * Drives the structure section of the admin pages (categories, boards, restrictions, permits,
 * moderators and subjects) and checks each change from the front end, as a visitor or a logged-in
 * member sees it. The SQL Server class shares one Forum fixture among its tests, holding a
 * management session for 站长 and three logged-in members, so every change stays in force for later
 * tests. The restriction and permit tests each take a board of their own (4, 5 or 6), and the
 * category tests use fresh names. AddCategoryAndBoard is also called by the Access class, which
 * installs its own site to run the same pages on the other data choice.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;
using static DalroNia.Tests.Post;
using static DalroNia.Tests.TopicActionTests;

namespace DalroNia.Tests
{
	/// <summary>A33–A40 the structure section (structure.aspx?action=...), each change seen on the front end; the SQL Server choice.</summary>
	public class AdminStructureTests : IClassFixture<AdminStructureTests.Forum>
	{
		/// <summary>An installed site with three more boards (4 限制版面, 5 许可版面, 6 组许可版面); 站长 in the management session, 会员甲, 会员乙, 会员丙 logged in.</summary>
		public class Forum : SiteFixture
		{
			/// <summary>
			/// One cookie container per identity, filled in Setup and reused by every test, so
			/// their sessions must stay valid across the class.
			/// </summary>
			public readonly CookieContainer Admin = new CookieContainer(), A = new CookieContainer(), B = new CookieContainer(), C = new CookieContainer();

			protected override void Setup()
			{
				Site.Install("sqlserver", "结构论坛", "站长", "secret1");
				// Each name is passed once as @p0 and fills both BoardName and Description; all
				// three boards go into category 1.
				foreach (string board in new[] { "限制版面", "许可版面", "组许可版面" })
					Site.Scalar("insert into dn_Board (CategoryId, BoardName, Description) values (1, @p0, @p0)", board);
				Site.Manage(Admin);
				// Each member gets the password secret2 and logs in on its own container; a failed
				// login throws here, before any test runs.
				foreach (var m in new[] { new { Who = A, Name = "会员甲" }, new { Who = B, Name = "会员乙" }, new { Who = C, Name = "会员丙" } })
				{
					Site.AddMember(m.Name, "secret2");
					Assert.Contains("登录成功", Site.Login(m.Who, m.Name, "secret2"));
				}
			}
		}

		readonly Forum forum;
		readonly Site site;

		public AdminStructureTests(Forum forum)
		{
			this.forum = forum;
			site = forum.Site;
		}

		/// <summary>Adds a category (more: its other fields) and a board in it through the admin pages; returns the home page.</summary>
		internal static string AddCategoryAndBoard(Site site, CookieContainer admin, string category, string board, params string[] more)
		{
			// The extra fields are appended after the submit button pair, so callers pass them as
			// name and value pairs like the fixed ones.
			site.Postback("/admin/structure.aspx?action=category&operation=add", admin, new[] { "ctl01$Name", category, "ctl01$Desc", category + "简介", "ctl01$btn", "添加" }.Concat(more).ToArray());
			// The new category's id is read back by name, so within one site each caller must use
			// a category name not used before.
			int id = Convert.ToInt32(site.Scalar("select Id from dn_Category where CategoryName = @p0", category));
			string answer = site.Postback("/admin/structure.aspx?action=board&operation=add", admin, "ctl01$Name", board, "ctl01$CategoryId", id.ToString(), "Desc", board + "简介", "ctl01$btn", "保存");
			// A successful board save answers with the board list address; anything else fails
			// here, before the home page is read.
			Assert.Contains("action=board&operation=list", answer);
			return site.Text("/index.aspx");
		}

		[Fact]
		public void A33_A34_CategoryAndBoardAddedShowOnTheHomePage()
		{
			string home = AddCategoryAndBoard(site, forum.Admin, "新分类", "新版面");
			Assert.Contains(">新分类</a>", home);
			Assert.Contains(">新版面</a><br />新版面简介", home);
		}

		[Fact]
		public void A33_HorizontalCategoryRowIsFilledToItsColumns()
		{
			string home = AddCategoryAndBoard(site, forum.Admin, "横排分类", "横排版面", "ctl01$Horizontal", "on", "ctl01$Columns", "4");
			// With four columns and one board, the row holds that board's cell followed by three
			// empty &nbsp; cells, 1 + 3 = 4.
			Assert.Contains(">横排版面</a> (0/0)</td><td>&nbsp;</td><td>&nbsp;</td><td>&nbsp;</td></tr>", home);
		}

		[Fact]
		public void A33_CategoryEditedInTheGridAndACategoryWithBoardsIsNotDeleted()
		{
			// Posting the first row's edit control as __EVENTTARGET puts that grid row in edit
			// mode, which renders a name box for it.
			string editing = site.Postback("/admin/structure.aspx?action=category", forum.Admin, "__EVENTTARGET", "ctl01$dg$ctl01$ctl00");
			Assert.Contains("name=\"ctl01$dg$ctl01$name\"", editing);

			// The first row's other control deletes; the category still holds boards, so the
			// delete is refused and category 1 stays.
			string answer = site.Postback("/admin/structure.aspx?action=category", forum.Admin, "__EVENTTARGET", "ctl01$dg$ctl01$ctl01");
			Assert.StartsWith("无法删除该分类，该分类有 <font color='#ac0000'><b>", Message(answer));
			Assert.Equal(1, site.Int("select count(*) from dn_Category where Id = 1"));
		}

		[Fact]
		public void A34_BoardEditedReorderedAndRemovedOnTheHomePage()
		{
			// Board 2 is renamed, and its installed name must be gone from the home page.
			Assert.Contains("action=board&operation=list", site.Postback("/admin/structure.aspx?action=board&operation=modify&boardid=2", forum.Admin, "ctl01$Name", "改名版面", "ctl01$btn", "保存"));
			string home = site.Text("/index.aspx");
			Assert.Contains(">改名版面</a>", home);
			Assert.DoesNotContain(">测试版面2</a>", home);

			// ids and sortids pair up by position: board 2 gets 9 and board 3 gets 5, so board 3
			// must now come before board 2 on the home page.
			site.Postback("/admin/structure.aspx?action=board", forum.Admin, "ids", "2,3", "sortids", "9,5", "ctl01$reorder", "保存排序");
			home = site.Text("/index.aspx");
			Assert.True(home.IndexOf("/board-3\"") < home.IndexOf("/board-2\""), home);

			// Removal by GET redirects to the board list; the response is disposed because only
			// its Location header is read.
			using (HttpWebResponse res = site.Send("/admin/structure.aspx?action=board&operation=remove&boardid=3", forum.Admin))
				Assert.EndsWith("structure.aspx?action=board&operation=list", res.Headers["Location"]);
			Assert.DoesNotContain("/board-3\"", site.Text("/index.aspx"));
		}

		[Fact]
		public void A34_BoardWithTopicsIsNotRemoved()
		{
			// A topic is added first so the board has content; removing board 1 must then be
			// refused and the board stays on the home page.
			site.NewTopic(forum.A, "留下的主题", "内容");
			string answer = site.Text("/admin/structure.aspx?action=board&operation=remove&boardid=1", forum.Admin);
			Assert.StartsWith("不能删除该版面，该版面有 <font color='#ac0000'><b>", Message(answer));
			Assert.Contains(">测试版面1</a>", site.Text("/index.aspx"));
		}

		[Fact]
		public void A35_RestrictionRequiringLoginTurnsVisitorsAway()
		{
			// A visitor without a cookie container reaches board 4 before RequireLogin is saved
			// and gets the login message after, while 会员甲 still enters.
			Assert.Contains("<title>限制版面", site.Text("/board-4"));
			string answer = site.Postback("/admin/structure.aspx?action=restrict&boardid=4", forum.Admin, "ctl01$RequireLogin", "on", "ctl01$btn", "保存");
			Assert.Equal("保存修改成功！", Message(answer));
			Assert.Equal("请先登录社区，如果你没有社区的帐号，请注册。", Message(site.Text("/board-4")));
			Assert.Contains("<title>限制版面", site.Text("/board-4", forum.A));
		}

		[Fact]
		public void A36_OnlyThePermitHolderEntersABoardKeptToPermits()
		{
			Assert.Contains("<title>许可版面", site.Text("/board-5", forum.A));
			Assert.Contains("<title>许可版面", site.Text("/board-5", forum.B));

			// Saving permit type 0 with no holders shuts 会员甲 out until he is added as a permit
			// holder; 会员乙, never added, stays out.
			site.Postback("/admin/structure.aspx?action=permission&boardid=5", forum.Admin, "ctl01$permittype", "0", "ctl01$btn", "删除选中并保存访问方式");
			Assert.Equal("版面不存在或已被隐藏。", Message(site.Text("/board-5", forum.A)));
			site.Postback("/admin/structure.aspx?action=permission&operation=add&boardid=5", forum.Admin, "ctl01$Name", "会员甲", "ctl01$save", "添加");
			Assert.Contains(">会员甲</span>", site.Text("/admin/structure.aspx?action=permission&boardid=5", forum.Admin));

			Assert.Contains("<title>许可版面", site.Text("/board-5", forum.A));
			Assert.Equal("版面不存在或已被隐藏。", Message(site.Text("/board-5", forum.B)));
		}

		[Fact]
		public void A37_GroupPermitEditedDeniesTheGroupAccess()
		{
			string page = site.Text("/admin/structure.aspx?action=permission&operation=add&boardid=6", forum.Admin);
			// The group checkboxes are named by position, so the name of the one whose value is 2
			// is read from the rendered page instead of being written out.
			string members = Regex.Match(page, "name=\"(ctl01\\$grouplist\\$\\d+)\" value=\"2\"").Groups[1].Value;
			// Name is sent empty so the permit added is the group's; its id is then read from
			// dn_Permit by board and group.
			site.Postback("/admin/structure.aspx?action=permission&operation=add&boardid=6", forum.Admin, members, "2", "ctl01$Name", "", "ctl01$save", "添加");
			int permit = site.Int("select Id from dn_Permit where BoardId = 6 and GroupId = 2");
			Assert.Contains("<title>组许可版面", site.Text("/board-6", forum.A));

			// Clearing AllowAccess on that permit turns 会员甲 away from board 6 with the group
			// message, where before he could enter.
			string answer = site.Postback("/admin/structure.aspx?action=boardpermission&id=" + permit, forum.Admin, "ctl01$AllowAccess", null, "ctl01$btn", "保存");
			Assert.Equal("保存修改成功！", Message(answer));
			Assert.Equal("抱歉，您的组没有进行次操作的权限", Message(site.Text("/board-6", forum.A)));
		}

		[Fact]
		public void A38_AppointedModeratorIsListedAndMayDeleteInHisBoard()
		{
			// 会员乙's topic; 会员甲 is refused its deletion until he is appointed moderator of board 1.
			int id = site.NewTopic(forum.B, "乙的主题", "乙的内容");
			Assert.Equal("您不是主版主，不允许删除此版面的内容！", Message(site.Text("/delete.aspx?postid=" + id, forum.A)));

			// An empty name is refused before any appointment is made.
			Assert.Equal("请指定一个以上的版主的名称。", Message(site.Postback("/admin/structure.aspx?action=moderator&boardid=1", forum.Admin, "ctl01$Name", "", "ctl01$btn", "任命")));
			site.Postback("/admin/structure.aspx?action=moderator&boardid=1", forum.Admin, "ctl01$Name", "会员甲", "ctl01$Boards", "1", "ctl01$btn", "任命");
			Assert.Contains(">会员甲</a>", site.Text("/admin/structure.aspx?action=moderator&boardid=1", forum.Admin));

			Assert.Matches("版主：[^<]*会员甲", site.Text("/board-1", forum.A));
			// The delete is posted with sndtome set; the topic row is kept and marked Deleted = 1.
			Assert.Equal("删除成功，在此操作中共删除主题1个及回复0个！", Message(site.Submit("/delete.aspx?postid=" + id, forum.A, new[] { "sndtome", "true" })));
			Assert.Equal(1, site.Int("select Deleted from dn_Topic where Id = " + id));
		}

		[Fact]
		public void A39_ModeratorWithoutTheRightToDeleteIsRefused()
		{
			int id = site.NewTopic(forum.B, "丙不能删", "内容");
			site.Postback("/admin/structure.aspx?action=moderator&boardid=1", forum.Admin, "ctl01$Name", "会员丙", "ctl01$Boards", "1", "ctl01$btn", "任命");
			// The moderator row is found by username; in this class only this test appoints 会员丙,
			// so the lookup finds his board 1 row.
			int moderator = Convert.ToInt32(site.Scalar("select Id from dn_Moderator where Username = @p0", "会员丙"));

			// Clearing AllowDeleteTopics leaves 会员丙 a moderator who is refused the delete, and the
			// topic keeps Deleted = 0.
			string answer = site.Postback("/admin/structure.aspx?action=moderatorpermission&id=" + moderator, forum.Admin, "ctl01$AllowDeleteTopics", null, "ctl01$btn", "保存");
			Assert.Equal("保存修改成功！", Message(answer));
			Assert.Contains("您没有权限删除此版面的主题。", Message(site.Text("/delete.aspx?postid=" + id, forum.C)));
			Assert.Equal(0, site.Int("select Deleted from dn_Topic where Id = " + id));
		}

		[Fact]
		public void A40_SubjectIsOfferedByTheEditorAndRenamed()
		{
			string editor = "/post.aspx?" + BoardKey + "=1";
			// The new subject appears in the post editor as an option keyed by its id; renaming
			// keeps the id, so the same option and the board page's subject link show the new
			// name.
			site.Postback("/admin/structure.aspx?action=subject&boardid=1", forum.Admin, "ctl01$Boards", "1", "ctl01$Name", "求助", "ctl01$Desc", "求助的主题", "ctl01$btn", "添加");
			int subject = Convert.ToInt32(site.Scalar("select Id from dn_Subject where SubjectName = @p0", "求助"));
			Assert.Contains("<option value=\"" + subject + "\">求助</option>", site.Text(editor, forum.A));

			site.Postback("/admin/structure.aspx?action=subject&operation=modify&subjectid=" + subject, forum.Admin, "ctl01$ModifyName", "提问", "ctl01$modify", "保存");
			Assert.Contains("<option value=\"" + subject + "\">提问</option>", site.Text(editor, forum.A));
			Assert.Contains("subjectid=" + subject + "\">提问</a>", site.Text("/board-1", forum.A));
		}
	}

	/// <summary>A33, A34, A38 on the Access choice: its data layer's category, board and moderator SQL.</summary>
	public class AdminStructureAccessTests : IClassFixture<AdminStructureAccessTests.Forum>
	{
		public class Forum : SiteFixture
		{
			public readonly CookieContainer Admin = new CookieContainer();

			protected override void Setup()
			{
				// Installs the Access choice with one member to appoint, and opens the management
				// session once for the test.
				Site.Install("access", "结构论坛", "站长", "secret1");
				Site.AddMember("会员甲", "secret2");
				Site.Manage(Admin);
			}
		}

		readonly Forum forum;

		public AdminStructureAccessTests(Forum forum)
		{
			this.forum = forum;
		}

		[Fact]
		public void A33_A34_A38_BoardAddedShowsOnTheHomePageWithItsAppointedModerator()
		{
			Site site = forum.Site;
			// The shared helper adds the category and board through the same admin pages, here on
			// Access; the board's id is then read back by name for the appointment.
			Assert.Contains(">新版面</a>", AdminStructureTests.AddCategoryAndBoard(site, forum.Admin, "新分类", "新版面"));
			int board = Convert.ToInt32(site.Scalar("select Id from dn_Board where BoardName = @p0", "新版面"));
			site.Postback("/admin/structure.aspx?action=moderator&boardid=" + board, forum.Admin, "ctl01$Name", "会员甲", "ctl01$Boards", board.ToString(), "ctl01$btn", "任命");
			// The appointed moderator must show both in the home page's board row and on the board
			// page.
			Assert.Contains("<td>会员甲</td>", site.Text("/index.aspx"));
			Assert.Contains("版主：会员甲", site.Text("/board-" + board));
		}
	}
}
