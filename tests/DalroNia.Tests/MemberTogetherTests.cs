/*
 * Exercises what two logged-in members do to each other (messages, friends, follows, favourites,
 * transfers and credit exchange) on one site installed with the SQL Server choice and shared by
 * the whole class. The fixture logs 会员甲 and 会员乙 into separate cookie containers and keeps their
 * UIDs, which the tests use to build profile links and dn_Member queries. Pages are reached either
 * directly through site.Text and site.Submit or through Follow, which also proves that the link is
 * shown. Balances are read before and after each money test rather than assumed, because every
 * test works on the same rows.
 */
using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Xunit;
using static DalroNia.Tests.Post;

namespace DalroNia.Tests
{
	/// <summary>F25 messages, F26 friends, F27 follow and favourite, F28 favourites, F29 appreciations, F30 transfer, F31 exchange, F32 records: two members on one site installed on the SQL Server choice.</summary>
	public class MemberTogetherTests : IClassFixture<MemberTogetherTests.Forum>
	{
		/// <summary>An installed site (SQL Server choice); 会员甲 (100 金钱) and 会员乙 (no 金钱) logged in, password pw1.</summary>
		public class Forum : SiteFixture
		{
			/// <summary>
			/// One container per member: every request made with it carries that member's session.
			/// </summary>
			public readonly CookieContainer A = new CookieContainer(), B = new CookieContainer();
			/// <summary>
			/// Read from dn_Member in Setup, then used in profile links, friend requests and
			/// balance queries.
			/// </summary>
			public int UidA, UidB;

			protected override void Setup()
			{
				Site.Install("sqlserver", "会员论坛", "站长", "secret1");
				// 会员甲 is the member with money, so every transfer and exchange below is sent from
				// A.
				Site.AddMember("会员甲", "pw1", 10, 100);
				Site.AddMember("会员乙", "pw1");
				// Checking the login answer here makes a failed login stop Setup instead of
				// showing up later as a wrong page.
				Assert.Contains("登录成功", Site.Login(A, "会员甲", "pw1"));
				Assert.Contains("登录成功", Site.Login(B, "会员乙", "pw1"));
				UidA = Site.Int("select UID from dn_Member where Username = '会员甲'");
				UidB = Site.Int("select UID from dn_Member where Username = '会员乙'");
			}
		}

		readonly Forum forum;
		readonly Site site;

		public MemberTogetherTests(Forum forum)
		{
			this.forum = forum;
			site = forum.Site;
		}

		/// <summary>The header a member sees once the online trace has counted the new messages (it counts when the page changes).</summary>
		string Header(CookieContainer who)
		{
			// Three requests in this order (online, index, online) give the trace a page change
			// before the header that is returned, so a single read could show a stale count.
			site.Text("/online.aspx", who);
			site.Text("/index.aspx", who);
			return site.Text("/online.aspx", who);
		}

		/// <summary>Follows the link that a page shows under the given text; returns what it answers.</summary>
		string Follow(string page, CookieContainer who, string text)
		{
			string html = site.Text(page, who);
			// text goes into the pattern unescaped, so it must hold no regex special characters;
			// the assertion's message is the whole page when no link matches.
			Match link = Regex.Match(html, "<a href=\"([^\"]*)\">" + text + "</a>");
			Assert.True(link.Success, html);
			// The href is HTML-encoded in the page (for example &amp; in a query), so it is
			// decoded before it is requested.
			return site.Text(HttpUtility.HtmlDecode(link.Groups[1].Value), who);
		}

		[Fact]
		public void F25_AMessageSentIsInTheOthersInboxAndCounted()
		{
			Assert.Contains("短消息 (0)", Header(forum.B));
			Assert.Contains("Message_SendSuccessful", site.Submit("/message.aspx?AC=GetUser", forum.A, new[] { "RecipientUsername", "会员乙", "Title", "周末爬山", "Content", "周六早上八点山脚见" }));
			// The unread count goes from 0 to 1 once 甲's message arrives.
			Assert.Contains("短消息 (1)", Header(forum.B));
			string inbox = site.Text("/message.aspx", forum.B);
			Assert.Contains(">周末爬山</a></td>", inbox);
			Assert.Contains("<td>未读</td>", inbox);
			// max(Id) takes the newest message with this title.
			int id = site.Int("select max(Id) from dn_Message where Title = '周末爬山'");
			Assert.Contains("周六早上八点山脚见", site.Text("/message.aspx?AC=GetTopicByID&TopicID=" + id, forum.B));
			// Once 乙 has opened the message, 甲's sent box shows it as read and 乙's count drops
			// back to 0.
			Assert.Contains("<td>已读</td>", site.Text("/message.aspx?AC=ShowSentMsg", forum.A));
			Assert.Contains("短消息 (0)", Header(forum.B));
			Assert.Contains("value=\"Re:周末爬山\"", site.Text("/message.aspx?AC=ReplyMsg&MsgID=" + id, forum.B));
			// the inbox's delete form removes it
			site.Submit("/message.aspx", forum.B, new[] { "MsgIDs", id.ToString() });
			Assert.Equal(0, site.Int("select count(*) from dn_Message where Id = " + id));
		}

		[Fact]
		public void F25_AMessageToAnUnknownMemberIsRefused()
		{
			Assert.Contains("指定的用户不存在，信短已被取消", site.Submit("/message.aspx?AC=GetUser", forum.A, new[] { "RecipientUsername", "无此会员", "Title", "t", "Content", "c" }));
			Assert.Contains("不能给自己发送短信", site.Submit("/message.aspx?AC=GetUser", forum.A, new[] { "RecipientUsername", "会员甲", "Title", "t", "Content", "c" }));
		}

		[Fact]
		public void F26_F27_AFriendAddedIsListed()
		{
			// 乙 follows the 加为好友 link on 甲's profile; repeating the same request by URL shows a
			// duplicate is refused, and adding one's own UID is refused too.
			Assert.Contains("已成功发送好友请求", Follow("/info.profile.aspx?id=" + forum.UidA, forum.B, "加为好友"));
			Assert.Contains("用户已存在", site.Text("/collect.aspx?action=addfriend&friend=" + forum.UidA, forum.B));
			Assert.Contains("自己不能添加自己为好友", site.Text("/collect.aspx?action=addfriend&friend=" + forum.UidB, forum.B));
			string friends = site.Text("/friend.aspx", forum.B);
			Assert.Contains("<a href=\"/info.profile.aspx?id=" + forum.UidA + "\">会员甲</a>", friends);
			// The friend shows only on the requester's list, not on 甲's.
			Assert.DoesNotContain("会员甲", site.Text("/friend.aspx", forum.A));
			// Posting the friend's UID as qfriends removes that friend from 乙's list.
			site.Submit("/friend.aspx", forum.B, new[] { "qfriends", forum.UidA.ToString() });
			Assert.DoesNotContain("会员甲", site.Text("/friend.aspx", forum.B));
		}

		[Fact]
		public void F27_F28_AFavouriteIsListed()
		{
			// The uploaded 收藏.txt gives the topic an attachment, which is why 甲 later finds a 收藏附件
			// link on it.
			Assert.Contains(TopicPosted, site.Submit("/post.aspx?" + BoardKey + "=1", forum.B, new[] { "title", "值得收藏的主题", "content", "好内容" },
				"收藏.txt", Encoding.UTF8.GetBytes("附件")));
			int topic = site.Int("select max(Id) from dn_Topic where Title = '值得收藏的主题'");
			Assert.Contains("添加收藏成功！", Follow("/topic-" + topic, forum.A, "收藏主题"));
			Assert.Contains("添加收藏成功！", Follow("/topic-" + topic, forum.A, "收藏附件"));
			// Adding the same topic again by URL hits the duplicate check, and target 99999 names
			// no topic.
			Assert.Contains("此内容很早之前你已收藏啦!", site.Text("/collect.aspx?action=fav&target=" + topic, forum.A));
			Assert.Contains("不存在！", site.Text("/collect.aspx?action=fav&target=99999", forum.A));
			Assert.Contains("添加收藏成功！", Follow("/board-1", forum.A, "收藏版面"));
			string topics = site.Text("/favourite/Default.aspx", forum.A);
			Assert.Contains("<a href=\"/Topic.aspx?id=" + topic + "\">值得收藏的主题</a>", topics);
			Assert.Contains("<a href=\"/Board.aspx?boardid=1\">", site.Text("/favourite/Default.aspx?type=1", forum.A));
			Assert.DoesNotContain("值得收藏的主题", site.Text("/favourite/Default.aspx", forum.B));
			// Posting a dn_Favourite Id as sel deletes that favourite; afterwards the title is
			// gone from 甲's list.
			site.Submit("/favourite/Default.aspx", forum.A, new[] { "sel", site.Int("select Id from dn_Favourite where Item = 1 and ItemId = " + topic).ToString() });
			Assert.DoesNotContain("值得收藏的主题", site.Text("/favourite/Default.aspx", forum.A));
		}

		[Fact]
		public void F29_AFollowIsAnAppreciationBothSidesSeeAndHide()
		{
			// 甲's follow of 乙 is stored as an appreciation: 乙 sees it on adoration.aspx as
			// received, and 甲 sees it under whiich=sended as sent.
			Assert.Contains("已成功添加关注", Follow("/info.profile.aspx?id=" + forum.UidB, forum.A, "关注"));
			Assert.Contains("<a href=\"/info.profile.aspx?id=" + forum.UidA + "\">会员甲</a>", site.Text("/adoration.aspx", forum.B));
			Assert.Contains("<a href=\"/info.profile.aspx?id=" + forum.UidB + "\">会员乙</a>", site.Text("/adoration.aspx?whiich=sended", forum.A));
			// max(Id) takes the newest appreciation; after 乙 hides it, 甲's sent view still shows
			// it, so each side hides only its own view.
			site.Submit("/adoration.aspx", forum.B, new[] { "received[]", site.Int("select max(Id) from dn_Adoration").ToString() });
			Assert.DoesNotContain("会员甲", site.Text("/adoration.aspx", forum.B));
			Assert.Contains("会员乙", site.Text("/adoration.aspx?whiich=sended", forum.A));
			// An unknown _action value is answered with an error instead of being ignored.
			Assert.Contains("无效的操作", site.Text("/adoration.aspx", forum.A, "_action=9"));
		}

		/// <summary>会员甲's and 会员乙's 金钱 (Credit1).</summary>
		int[] Money()
		{
			// Index 0 is 甲 (the sender in every money test) and index 1 is 乙.
			return new[] { site.Int("select Credit1 from dn_Member where UID = " + forum.UidA), site.Int("select Credit1 from dn_Member where UID = " + forum.UidB) };
		}

		[Fact]
		public void F30_F32_ATransferMovesCreditsLessTheTaxAndIsRecorded()
		{
			int[] before = Money();
			// 20 is below the stage of 100: 5% tax, paid by the sender
			Assert.Contains("已转账 20元金钱 给 会员乙，缴纳税款 1元，转账已完成。",
				site.Submit("/transfer.aspx", forum.A, new[] { "username", "会员乙", "para", "Credit1", "money", "20", "password", "pw1" }));
			int[] after = Money();
			// The sender pays the 20 plus the 1 tax, 21 in all, while the receiver gets the full
			// 20.
			Assert.Equal(before[0] - 21, after[0]);
			Assert.Equal(before[1] + 20, after[1]);
			Assert.Contains("<td>*会员甲 转账 20元金钱 给 会员乙*</td><td>会员甲</td><td>会员乙</td><td>20</td><td>1</td>", site.Text("/record.aspx?sort=transferout", forum.A));
			Assert.Contains("<td>*会员甲 转账 20元金钱 给 会员乙*</td>", site.Text("/record.aspx?sort=transferin", forum.B));
			// The record shows under transferout for 甲 and transferin for 乙, but not under
			// transferin for 甲.
			Assert.DoesNotContain("转账 20元", site.Text("/record.aspx?sort=transferin", forum.A));
		}

		[Fact]
		public void F30_ATransferLargerThanTheBalanceOrWithAWrongPasswordIsRefused()
		{
			int[] before = Money();
			// One more than the balance is refused, and the message quotes the current balance.
			Assert.Contains("元，但您现有的金钱 " + before[0] + "元",
				site.Submit("/transfer.aspx", forum.A, new[] { "username", "会员乙", "para", "Credit1", "money", (before[0] + 1).ToString(), "password", "pw1" }));
			Assert.Contains("操作密码错误！", site.Submit("/transfer.aspx", forum.A, new[] { "username", "会员乙", "para", "Credit1", "money", "1", "password", "wrong" }));
			Assert.Contains("不能给自己转账。", site.Submit("/transfer.aspx", forum.A, new[] { "username", "会员甲", "para", "Credit1", "money", "1", "password", "pw1" }));
			// None of the three refused transfers moves money; Assert.Equal compares the two
			// arrays element by element.
			Assert.Equal(before, Money());
		}

		[Fact]
		public void F31_ExchangeTurnsOneCreditIntoAnother()
		{
			int credit0 = site.Int("select Credit0 from dn_Member where UID = " + forum.UidA), credit1 = Money()[0];
			// 5 金钱 turn into 5 点经验, so Credit0 rises by 5 and Credit1 falls by 5.
			Assert.Contains("成功转换币种5元金钱到5点经验", site.Submit("/action.exchange.aspx", forum.A, new[] { "source", "Credit1", "target", "Credit0", "amount", "5", "pwd", "pw1" }));
			Assert.Equal(credit0 + 5, site.Int("select Credit0 from dn_Member where UID = " + forum.UidA));
			Assert.Equal(credit1 - 5, Money()[0]);
			// 100000 is more than 甲 holds, so the exchange is refused.
			Assert.Contains("您的数量不足够进行转换", site.Submit("/action.exchange.aspx", forum.A, new[] { "source", "Credit1", "target", "Credit0", "amount", "100000", "pwd", "pw1" }));

			// 魅力 worth 4 金钱: an amount whose worth passes the int range is refused too
			site.Edit("Settings/credits.config", "<Name>魅力</Name><Unit>点</Unit><Rate>1<", "<Name>魅力</Name><Unit>点</Unit><Rate>4<");
			site.Scalar("update dn_Member set Credit2 = 10 where UID = " + forum.UidA);
			// Up to 20 tries 250 ms apart (about 5 s) exchange 1 魅力 until the answer reports 4 金钱,
			// so the check below runs only once the new rate is in use; each try spends 1 of the
			// 10 Credit2 set above.
			for (int i = 0; i < 20 && !site.Submit("/action.exchange.aspx", forum.A, new[] { "source", "Credit2", "target", "Credit1", "amount", "1", "pwd", "pw1" }).Contains("到4元金钱"); i++)
				Thread.Sleep(250); // the credits are read again once the file has changed
			// 1000000000 魅力 at rate 4 is worth 4000000000, which is above int's maximum of
			// 2147483647.
			Assert.Contains("您的数量不足够进行转换", site.Submit("/action.exchange.aspx", forum.A, new[] { "source", "Credit2", "target", "Credit1", "amount", "1000000000", "pwd", "pw1" }));
		}
	}
}
