/*
 * Runs the admin member pages over HTTP on one site that the fixture installs on the sqlserver
 * choice. The fixture adds thirteen members with the password pass1, and the tests act on members
 * of their own, so one test's changes do not show in another. Uid reads a member's UID by name,
 * and Member logs a member in on fresh cookies to see what that member is allowed to do. Most
 * tests change something through the admin pages and then check it on a public page or in the dn_
 * tables.
 */
using System.Net;
using Xunit;

namespace DalroNia.Tests
{
	/// <summary>A19–A32 admin members, groups, ranks, managers and medals (member.aspx, extenssion.aspx), on the SQL Server choice.</summary>
	public class AdminMemberTests : IClassFixture<AdminMemberTests.Forum>
	{
		public class Forum : SiteFixture
		{
			public readonly CookieContainer Admin = new CookieContainer();

			protected override void Setup()
			{
				Site.Install("sqlserver", "管理论坛", "站长", "secret1");
				foreach (string name in new[] { "待激活", "待删除", "已删除", "资料甲", "合并源", "合并目标", "改名前", "组员甲", "组员乙", "候选版主", "权限版主", "受勋甲", "受勋乙" })
					Site.AddMember(name, "pass1");
				Site.Manage(Admin);
			}
		}

		const string Page = "/admin/member.aspx?action=";
		/// <summary>
		/// The text a page shows when the visitor's group lacks the permission. The permission
		/// tests check that it is absent before a change and present after it.
		/// </summary>
		const string Refused = "抱歉，您的组没有进行次操作的权限";
		readonly Site site;
		readonly CookieContainer admin;

		public AdminMemberTests(Forum forum)
		{
			site = forum.Site;
			admin = forum.Admin;
		}

		int Uid(string name)
		{
			// The name goes straight into the SQL, which works only for names without a quote.
			return site.Int("select UID from dn_Member where Username = '" + name + "'");
		}

		CookieContainer Member(string name)
		{
			CookieContainer who = new CookieContainer();
			site.Login(who, name, "pass1");
			return who;
		}

		[Fact]
		public void A19_SearchListsMembersAndActivatesOrDeletesThem()
		{
			// The member is made inactive in the database, so that the search with activated=1
			// lists him.
			site.Scalar("update dn_Member set Activated = 0 where Username = @p0", "待激活");
			string inactive = Page + "search&status=search&activated=1";
			Assert.Contains(">待激活</a>", site.Text(inactive, admin));
			// primarykey carries the UID and option carries the action. One row should change.
			Assert.Contains("操作完毕, 1行记录受影响。", site.Postback(inactive, admin, "primarykey", Uid("待激活").ToString(), "option", "activate"));
			Assert.Equal(1, site.Int("select count(*) from dn_Member where Username = '待激活' and Activated = 1"));

			string byName = Page + "search&status=search&uid=0&username=" + WebUtility.UrlEncode("待删除");
			// Without primarykey, no row is chosen and the page says so.
			Assert.Contains("没有选中任何记录", site.Postback(byName, admin, "option", "delete"));
			string answer = site.Postback(byName, admin, "primarykey", Uid("待删除").ToString(), "option", "delete");
			Assert.Contains("操作完毕, 1行记录受影响。", answer);
			Assert.DoesNotContain(">待删除</a>", answer);
		}

		[Fact]
		public void A21_DeletedMemberIsListedAndRestored()
		{
			site.Scalar("update dn_Member set Deleted = 1 where Username = @p0", "已删除");
			string list = site.Text(Page + "deleted", admin);
			Assert.Contains(">已删除</a>", list);
			// The page's total must equal the number of deleted members in the table.
			Assert.Contains("共 " + site.Int("select count(*) from dn_Member where Deleted = 1") + " 条", list);
			string answer = site.Postback(Page + "deleted", admin, "primarykey", Uid("已删除").ToString(), "option", "restore");
			Assert.Contains("操作完毕, 1行记录受影响。", answer);
			Assert.DoesNotContain(">已删除</a>", answer);
			Assert.Contains(">已删除</a>", site.Text(Page + "search&status=search&uid=0&username=" + WebUtility.UrlEncode("已删除"), admin));
		}

		[Fact]
		public void A20_AlteredMemberShowsOnTheProfile()
		{
			int uid = Uid("资料甲");
			// Setting Credit0 to 600 also moves the member into the group that the profile then
			// shows, as the checks below expect.
			site.Postback(Page + "alter&uid=" + uid, admin, "ctl01$Credit0", "600", "ctl01$Signature", "管理员改的签名", "ctl01$btn", "保存");
			string profile = site.Text("/info.profile.aspx?id=" + uid, admin);
			Assert.Contains("<tr><th>经验</th><td>600 点</td></tr>", profile);
			Assert.Contains("<tr><th>用户组</th><td>中级会员</td></tr>", profile);
			Assert.Contains("<tr><th>签名</th><td>管理员改的签名</td></tr>", profile);
		}

		[Fact]
		public void A22_CombineMovesTheSourcesTopicsToTheTarget()
		{
			int topic = site.NewTopic(Member("合并源"), "合并前的主题", "内容");
			// An unknown source name is refused before anything is merged.
			Assert.Contains("源用户不存在", site.Postback(Page + "combine", admin, "source", "无此人", "dest", "合并目标", "ctl01$btn", "合并"));
			Assert.Contains("合并用户成功", site.Postback(Page + "combine", admin, "source", "合并源", "dest", "合并目标", "ctl01$btn", "合并"));
			// The topic's AuthorId now holds the target's UID.
			Assert.Equal(Uid("合并目标"), site.Int("select AuthorId from dn_Topic where Id = " + topic));
			Assert.Contains("合并目标", site.Text("/Topic.aspx?id=" + topic, admin));
		}

		[Fact]
		public void A23_RenamedMemberShowsTheNewNameOnTheProfile()
		{
			int uid = Uid("改名前");
			// Renaming onto an existing name is refused. The UID stays the same through the rename
			// that follows.
			Assert.Contains("目的用户已经存在", site.Postback(Page + "rename", admin, "source", "改名前", "dest", "站长", "ctl01$btn", "改名"));
			Assert.Contains("用户更名成功", site.Postback(Page + "rename", admin, "source", "改名前", "dest", "改名后", "ctl01$btn", "改名"));
			Assert.Contains("<tr><th>用户名</th><td>改名后</td></tr>", site.Text("/info.profile.aspx?id=" + uid, admin));
		}

		[Fact]
		public void A24_GroupAddedRenamedAndDeletedShowsOnItsMembersProfile()
		{
			string add = Page + "groups&operation=addgroup";
			// Adding the same group name a second time is refused.
			Assert.Contains("添加用户组成功！", site.Postback(add, admin, "ctl01$name", "贵宾甲", "grouptype", "2", "ctl01$btn", "添加"));
			Assert.Contains("已经存在", site.Postback(add, admin, "ctl01$name", "贵宾甲", "grouptype", "2", "ctl01$btn", "添加"));
			string id = site.Int("select Id from dn_Group where GroupName = '贵宾甲'").ToString();
			int uid = Uid("组员甲");
			// The member is moved into the new group directly in the database.
			site.Scalar("update dn_Member set GroupId = @p0 where UID = @p1", int.Parse(id), uid);
			string profile = "/info.profile.aspx?id=" + uid;
			Assert.Contains("<tr><th>用户组</th><td>贵宾甲</td></tr>", site.Text(profile, admin));

			// The groups form names each field after the group's Id, as in groupname plus the Id.
			site.Postback(Page + "groups", admin, "id", id, "groupname" + id, "贵宾乙", "lowestcredit" + id, "0", "stars" + id, "1", "avatar" + id, "", "ctl01$btn3", "保存修改并删除选中的组");
			Assert.Contains("<tr><th>用户组</th><td>贵宾乙</td></tr>", site.Text(profile, admin));
			// Deleting the group drops its member back to 普通会员.
			site.Postback(Page + "groups", admin, "ids", id, "ctl01$btn3", "保存修改并删除选中的组");
			Assert.Contains("<tr><th>用户组</th><td>普通会员</td></tr>", site.Text(profile, admin));
		}

		[Fact]
		public void A25_GroupPermissionWithdrawnRefusesThePageToItsMembers()
		{
			CookieContainer member = Member("组员乙");
			Assert.DoesNotContain(Refused, site.Text("/online.aspx", member));
			// Saving group 2's permissions with AllowViewOnlineList given as null takes the
			// permission away from 组员乙, as the refusal afterwards shows.
			Assert.Contains("保存修改成功！", site.Postback(Page + "normalpermission&groupid=2", admin, "ctl01$AllowViewOnlineList", null, "ctl01$btn", "保存"));
			Assert.Contains(Refused, site.Text("/online.aspx", member));
		}

		[Fact]
		public void A26_CutlineTakesAGroupOffTheLegend()
		{
			Assert.Contains(">贵宾</span>", site.Text("/index.aspx"));
			// Saving the row of group 6 with only its avatar and order takes 贵宾 off the home page
			// legend.
			site.Postback(Page + "cutline", admin, "id", "6", "avatar6", "", "order6", "1", "ctl01$btn", "保存");
			Assert.DoesNotContain(">贵宾</span>", site.Text("/index.aspx"));
		}

		[Fact]
		public void A27_LevelAddedShowsOnTheLevelsPage()
		{
			// A post count that is not a number is refused before the level list is saved.
			Assert.Contains("发帖数必须是数字！", site.Postback(Page + "level", admin, "newname", "传奇", "newpost", "很多", "newstar", "9", "ctl01$btn", "保存"));
			Assert.Contains("等级列表已经成功更新！", site.Postback(Page + "level", admin, "newname", "传奇", "newpost", "88888", "newstar", "9", "ctl01$btn", "保存"));
			Assert.Contains("传奇", site.Text("/level.aspx", admin));
		}

		[Fact]
		public void A28_ManagerAddedIsASuperModerator()
		{
			// An unknown user is refused. An existing one is added as a manager and shows as 超级版主
			// on his profile.
			Assert.Contains("操作终止！用户不存在。", site.Postback(Page + "managers", admin, "newusername", "无此人", "ctl01$btn", "保存"));
			Assert.Contains("列表已经成功更新！", site.Postback(Page + "managers", admin, "newusername", "候选版主", "ctl01$btn", "保存"));
			string list = site.Text(Page + "managers", admin);
			Assert.Contains(">候选版主</a>", list);
			Assert.Contains("<tr><th>用户组</th><td>超级版主</td></tr>", site.Text("/info.profile.aspx?id=" + Uid("候选版主"), admin));

			// the expiry field calls calendar.setHook, which the member section's script holds
			Assert.Contains("onclick='calendar.setHook(this)'", list);
			Assert.Contains("<script type=\"text/javascript\" src=\"calendar.js\"></script>", list);
			Assert.Contains("var calendar = {", site.Text("/admin/calendar.js"));
		}

		[Fact]
		public void A29_ManagerPermissionWithdrawnRefusesThePage()
		{
			site.Postback(Page + "managers", admin, "newusername", "权限版主", "ctl01$btn", "保存");
			CookieContainer manager = Member("权限版主");
			Assert.DoesNotContain(Refused, site.Text("/online.aspx", manager));
			int id = site.Int("select Id from dn_Manager where Username = '权限版主'");
			// The manager's own permissions are addressed by his dn_Manager Id, not by his UID.
			Assert.Contains("保存修改成功！", site.Postback(Page + "managepermission&id=" + id, admin, "ctl01$AllowViewOnlineList", null, "ctl01$btn", "保存"));
			Assert.Contains(Refused, site.Text("/online.aspx", manager));
		}

		[Fact]
		public void A30_MedalAddedIsListedOnBothHostPages()
		{
			Assert.Contains("勋章列表已经成功更新！", site.Postback(Page + "medal", admin, "newname", "新星", "newdesc", "it's <b>新人</b>", "newicon", "", "ctl01$btn", "保存"));
			// The same medal name posted to extenssion.aspx is refused, so both pages work on one
			// medal list.
			Assert.Contains("已经存在同名勋章！", site.Postback("/admin/extenssion.aspx", admin, "newname", "新星", "ctl01$btn", "保存"));
			string list = site.Text("/admin/extenssion.aspx", admin);
			Assert.Contains("value='新星'", list);
			// The description keeps its quote and tags as text, encoded as &#39; and &lt; &gt;.
			Assert.Contains("value='it&#39;s &lt;b&gt;新人&lt;/b&gt;'", list);
		}

		[Fact]
		public void A31_ConferredMedalIsListed()
		{
			site.Scalar("insert into dn_Medal (Name, Description) values (@p0, @p1)", "元老", "老会员");
			int medal = site.Int("select Id from dn_Medal where Name = '元老'");
			// One text box confers the medal on several members, one name per line, split by CRLF.
			Assert.Contains("授予勋章成功！", site.Postback(Page + "confer&medalid=" + medal, admin, "ctl01$Name", "受勋甲\r\n受勋乙", "ctl01$btn", "授予"));
			string list = site.Text(Page + "conferred", admin);
			Assert.Matches(">受勋甲</a></td><td><span[^>]*>元老</span>", list);
			Assert.Matches(">受勋乙</a></td><td><span[^>]*>元老</span>", list);
		}

		[Fact]
		public void A32_ConferredMedalIsRevoked()
		{
			site.Scalar("insert into dn_Medal (Name) values (@p0)", "过期勋章");
			// The conferral for UID 1, 站长, is inserted directly, so only the revoke goes through
			// the page.
			site.Scalar("insert into dn_Conferred (UID, Username, MedalId) values (@p0, @p1, @p2)", 1, "站长", site.Int("select Id from dn_Medal where Name = '过期勋章'"));
			Assert.Contains(">过期勋章</span>", site.Text(Page + "conferred", admin));
			// The conferral's Id is found through its medal's name, since ids takes dn_Conferred
			// Ids.
			string id = site.Int("select c.Id from dn_Conferred c inner join dn_Medal m on c.MedalId = m.Id where m.Name = '过期勋章'").ToString();
			site.Postback(Page + "conferred", admin, "ids", id, "ctl01$btn", "收回选中的勋章");
			Assert.DoesNotContain(">过期勋章</span>", site.Text(Page + "conferred", admin));
		}
	}
}
