/*
 * Runs the admin pages for templates, trade and data over HTTP on one site that the fixture
 * installs on the sqlserver choice. The fixture opens an admin session in Admin and posts one
 * topic that the move test carries away. Some settings are written to files that the site watches,
 * so Eventually polls a page until the change shows. RolledFields scrapes the current name/value
 * pairs of a settings form, so that a Postback can send the whole form back with only a few values
 * changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace DalroNia.Tests
{
	/// <summary>A41 template list and files, A03 template zip, A42 tax, A43 credit rules, A44 credit types, A45 move topics, A46 recount, A47 run SQL, A48 remove cache.</summary>
	public class AdminFaciesTradeDataTests : IClassFixture<AdminFaciesTradeDataTests.Forum>
	{
		public class Forum : SiteFixture
		{
			public readonly CookieContainer Admin = new CookieContainer();

			protected override void Setup()
			{
				Site.Install("sqlserver", "风格论坛", "站长", "secret1");
				Site.Manage(Admin);
				Site.NewTopic(Admin, "待转移主题", "主题内容");
			}
		}

		readonly Site site;
		readonly CookieContainer admin;

		public AdminFaciesTradeDataTests(Forum forum)
		{
			site = forum.Site;
			admin = forum.Admin;
		}

		/// <summary>The page as it shows once the file the site watches has been seen to change (a few seconds at most).</summary>
		string Eventually(string page, string expected)
		{
			// Starts empty so the first pass always fetches the page.
			string html = "";
			// Up to 50 fetches with a 200 ms pause between them, not before the first, so about 10
			// seconds at most. The last page is returned even without a match, so the caller's
			// assertion fails on its text.
			for (int i = 0; i < 50 && !html.Contains(expected); i++)
			{
				if (i > 0)
					Thread.Sleep(200);
				html = site.Text(page, admin);
			}
			return html;
		}

		/// <summary>The admin page's fields that its code writes into the page itself (single-quoted inputs), as name, value pairs.</summary>
		List<string> RolledFields(string page, string names)
		{
			var fields = new List<string>();
			// names goes into the pattern's first group as a regular expression. Values are taken
			// as they appear in the HTML, without decoding, and cannot contain a single quote.
			foreach (Match m in Regex.Matches(site.Text(page, admin), "name='(" + names + ")' value='([^']*)'"))
				fields.AddRange(new[] { m.Groups[1].Value, m.Groups[2].Value });
			return fields;
		}

		[Fact]
		public void A41_TemplateListLeadsToItsFilesAndAnEditedFileChangesThePage()
		{
			string list = site.Text("/admin/facies.aspx", admin);
			Assert.Contains("默认风格", list);
			Assert.Contains("facies.aspx?action=files&amp;identifier=default", list);
			Assert.Contains("fn=footer.st", site.Text("/admin/facies.aspx?action=files&identifier=default", admin));

			string page = "/admin/facies.aspx?action=files&operation=edit&identifier=default&fn=footer.st";
			// The footer is read from disk, so the post can send a full copy with one paragraph
			// added before </body>.
			string footer = File.ReadAllText(Path.Combine(site.Root, "common/styles/default/footer.st"));
			// The edit page shows the file HTML-encoded inside its text box.
			Assert.Contains("&lt;/body&gt;", site.Text(page, admin));
			site.Postback(page, admin, "ctl01$content", footer.Replace("</body>", "<p>页脚已经改过</p>\n</body>"), "ctl01$save", "保存");
			// The home page picks up the edited template only once the site notices the file
			// change, hence Eventually.
			Assert.Contains("<p>页脚已经改过</p>", Eventually("/index.aspx", "页脚已经改过"));
		}

		[Fact]
		public void A41_FileCreatedOnceThenDeletedAndNoneOutsideTheTemplate()
		{
			string list = "/admin/facies.aspx?action=files&identifier=default", file = Path.Combine(site.Root, "common/styles/default/新文件.st");
			// The name is posted without an extension, and the file on disk gets .st. Posting
			// 新文件.st next is refused as an existing file, so both names map to the same file.
			site.Postback(list, admin, "ctl01$newtemplatefile", "新文件", "ctl01$btn", "新建");
			Assert.True(File.Exists(file));
			Assert.Contains("fn=新文件.st", site.Text(list, admin));
			Assert.Contains("指定文件已经存在。", site.Postback(list, admin, "ctl01$newtemplatefile", "新文件.st", "ctl01$btn", "新建"));

			using (HttpWebResponse res = site.Send("/admin/facies.aspx?action=files&operation=delete&identifier=default&fn=" + Uri.EscapeDataString("新文件.st"), admin))
				Assert.Equal(302, (int)res.StatusCode);
			Assert.False(File.Exists(file));

			// Paths that climb out of the template folder must neither show web.config nor delete
			// tax.config.
			Assert.DoesNotContain("appSettings", site.Text("/admin/facies.aspx?action=files&operation=edit&identifier=default&fn=../../../web.config", admin));
			site.Send("/admin/facies.aspx?action=files&operation=delete&identifier=default&fn=../../../Settings/tax.config", admin).Close();
			Assert.True(File.Exists(Path.Combine(site.Root, "Settings/tax.config")));
		}

		[Fact]
		public void A03_DownloadedZipHoldsTheTemplatesFiles()
		{
			byte[] zip;
			using (HttpWebResponse res = site.Send("/admin/download.aspx?type=template&identifier=default", admin))
			using (MemoryStream data = new MemoryStream())
			{
				Assert.Equal("attachment; filename=default.zip", res.Headers["Content-Disposition"]);
				res.GetResponseStream().CopyTo(data);
				zip = data.ToArray();
			}
			// The download begins with PK, the signature that begins a zip's entries.
			Assert.Equal("PK", Encoding.ASCII.GetString(zip, 0, 2));
			string names = Encoding.UTF8.GetString(zip); // entry names are stored as they are
			string folder = Path.Combine(site.Root, "common/styles/default");
			foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
				Assert.Contains(file.Substring(folder.Length + 1), names);
			// Paths that leave the template or language folder get no attachment header, so
			// nothing is downloaded.
			foreach (string outside in new[] { "template&identifier=../../Settings", "language&folder=../Settings" })
				using (HttpWebResponse res = site.Send("/admin/download.aspx?type=" + outside, admin))
					Assert.Null(res.Headers["Content-Disposition"]);
		}

		[Fact]
		public void A42_TaxSavedShowsOnTheTaxPage()
		{
			// EStage is set to 250 and THigherRate to 17, and the tax page rows below show those
			// two values.
			Assert.Contains("保存修改成功！", site.Postback("/admin/trade.aspx", admin, "ctl01$EStage", "250", "ctl01$THigherRate", "17", "ctl01$btn", "保存"));
			string page = site.Text("/tax_strategy.aspx", admin);
			Assert.Contains("<tr><td>转账</td><td>250</td><td>10%</td>", page);
			Assert.Contains("<tr><td>出售主题</td><td>100</td><td>17%</td>", page);
		}

		[Fact]
		public void A43_CreditRuleSavedShowsOnTheCreditStrategyPage()
		{
			string page = "/admin/trade.aspx?action=strategy";
			List<string> fields = RolledFields(page, "Credit\\d_\\d+");
			// 168 items are 84 name/value pairs, that is 12 × 7 fields.
			Assert.Equal(12 * 7 * 2, fields.Count);
			// CreditX_Y sets credit type X for rule Y. Credit1_0 = 7 shows as the second credit
			// column of the first rule, and Credit0_1 = 3 as the first column of the second rule,
			// as the rows checked below trace.
			fields.AddRange(new[] { "Credit1_0", "7", "Credit0_1", "3", "ctl01$btn", "保存" });
			site.Postback(page, admin, fields.ToArray());
			string rules = site.Text("/Kernel/CreditStrategy.aspx", admin);
			Assert.Contains("<tr><td>发表主题</td><td>2</td><td>7</td><td>0</td>", rules);
			Assert.Contains("<tr><td>发表回复</td><td>3</td><td>1</td><td>0</td>", rules);
		}

		[Fact]
		public void A44_CreditTypeSavedShowsOnTheCreditPages()
		{
			string page = "/admin/trade.aspx?action=creditsetting";
			List<string> fields = RolledFields(page, "(?:name|unit|rate)\\d");
			// Names, units and rates are sent back as they stand, and the extra pairs name and
			// enable credit type 2.
			fields.AddRange(new[] { "name2", "声望", "enabled2", "1", "ctl01$btn", "保存" });
			site.Postback(page, admin, fields.ToArray());
			// The new credit type shows third in the strategy page header, once the site has
			// reread the saved setting.
			Assert.Contains("<th>经验</th><th>金钱</th><th>声望</th><th>威望</th>", Eventually("/Kernel/CreditStrategy.aspx", "<th>声望</th>"));
			Assert.Contains(">声望</span>", site.Text("/admin/trade.aspx?action=strategy", admin));
		}

		[Fact]
		public void A45_DataMoveCarriesTopicsAndCountsToTheTargetBoard()
		{
			string page = "/admin/data.aspx?action=datamove";
			// Moving a board onto itself is refused before anything moves.
			Assert.Contains("目的版面和源版面不能相同！", site.Postback(page, admin, "source", "2", "target", "2", "ctl01$btn", "转移"));
			// The source count comes from dn_Board. It must be above 0, which holds thanks to the
			// topic the fixture posted.
			int topics = site.Int("select Topics from dn_Board where Id = 1"), before = site.Int("select Topics from dn_Board where Id = 2");
			Assert.True(topics > 0);
			Assert.Contains("操作完毕，<span class='t2'>" + topics + "</span>个主题", site.Postback(page, admin, "source", "1", "target", "2", "ctl01$btn", "转移"));
			Assert.Equal(0, site.Int("select count(*) from dn_Topic where BoardId = 1"));
			// The target's count grows by exactly the number of topics that were moved.
			Assert.Equal(before + topics, site.Int("select Topics from dn_Board where Id = 2"));
			Assert.Contains("待转移主题", site.Text("/board-2", admin));
		}

		[Fact]
		public void A46_DataFixRecountsBoardsAndForum()
		{
			// Both boards' counts are set to a false 99, so that the recount has something to
			// correct.
			site.Scalar("update dn_Board set Topics = @p0, Replies = @p0 where Id in (1, 2)", 99);
			string answer = site.Postback("/admin/data.aspx?action=datafix", admin, "ctl01$btn", "重新统计");
			int topics = site.Int("select count(*) from dn_Topic where Deleted = 0");
			Assert.Contains("主题数: " + topics + " 个", answer);
			Assert.Equal(site.Int("select count(*) from dn_Topic where BoardId = 2 and Deleted = 0"), site.Int("select Topics from dn_Board where Id = 2"));
			// No test in this class posts a reply, so the recounted replies of both boards add up
			// to 0.
			Assert.Equal(0, site.Int("select Replies from dn_Board where Id = 1") + site.Int("select Replies from dn_Board where Id = 2"));
			// The recount is also written to statistic.config.
			Assert.Contains("<Topics>" + topics + "</Topics>", File.ReadAllText(Path.Combine(site.Root, "Settings/statistic.config")));
			Assert.DoesNotContain("<td>99</td>", site.Text("/index.aspx"));
		}

		[Fact]
		public void A47_ExecuteSqlRunsTheStatement()
		{
			// The statement names the table as [<@'@>Board], not dn_Board, and it still changes
			// one row whose description the home page then shows.
			string answer = site.Postback("/admin/data.aspx?action=executesql", admin, "ctl01$sql", "update [<@'@>Board] set Description = '执行后的说明' where Id = 3", "ctl01$btn", "执行");
			Assert.Contains("执行完毕，1条记录受影响", answer);
			Assert.Contains("执行后的说明", site.Text("/index.aspx"));
			// This member is logged in but never entered the admin area through Manage, so the SQL
			// page answers with 代码：0000 instead of the form.
			CookieContainer noSession = new CookieContainer();
			site.Login(noSession, "站长", "secret1");
			Assert.Contains("代码：0000", site.Text("/admin/data.aspx?action=executesql", noSession));
		}

		[Fact]
		public void A48_RemoveCacheDropsTheChosenItems()
		{
			string page = "/admin/data.aspx?action=removecache";
			// Loading the home page makes sure the board list sits in the cache before the list is
			// read.
			site.Text("/index.aspx");
			Assert.Contains("value='$velsarix.forum.boardlist'", site.Text(page, admin));
			Assert.Contains("选定的1个缓存项已被删除", site.Postback(page, admin, "senditems", "$velsarix.forum.boardlist"));
			Assert.DoesNotContain("$velsarix.forum.boardlist", site.Text(page, admin));
			// With no item chosen, nothing is removed.
			Assert.Contains("没有缓存项被删除", site.Postback(page, admin, "senditems", null));
		}
	}
}
