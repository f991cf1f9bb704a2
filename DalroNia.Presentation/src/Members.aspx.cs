/*
 * Lists forum members with filtering, sorting and paging. On load it records the visitor's
 * location, then BuildQuery turns request values into a WHERE suffix and an ORDER BY clause.
 * CountMembers sizes the pager from those, and LoadMembers fetches one page and hands it to the
 * template. _where and _order are shared state, so BuildQuery must run before the other two. Every
 * chosen option is also stored on the pager, so its links carry the filters.
 */
using System;
using System.Data;
using DalroNia.Kernel;
using static DalroNia.Kernel.DALFactory.DataAccess;
using DalroNia.Kernel.Entity;
using DalroNia.Kernel.Handlers;
using DalroNia.Provider;
using static DalroNia.Provider.Settings;
namespace DalroNia.Presentation
{
	public class _Members : Main
	{
		/// <summary>
		/// Holds extra conditions, each starting with " AND", so they can follow "WHERE UID&gt;0"
		/// directly.
		/// </summary>
		private string _where;

		private string _order;

		private Pager _pager;

		public _Members()
		{
			_where = "";
			_order = "";
			_pager = new Pager();
		}

		private void OnPageLoad(object sender, EventArgs e)
		{
			OnlineHandler.TraceUserStatus(user, "/Members.aspx", -1, conn);
			Using("Forum.js");
			AddStep("ASKMEMBERS", "/Members.aspx");
			Set("OnlineDAL", new BoardStruct().ToString());
			BuildQuery();
			CountMembers();
			LoadMembers();
			FixHeaders();
			Output();
		}

		private void FixHeaders()
		{
			Set("TextBirth", Get("TextBirth").Replace("</td>", "</th>"));
			Set("TextGender", Get("TextGender").Replace("</td>", "</th>"));
			Set("TextLocation", Get("TextLocation").Replace("</td>", "</th>"));
			string text = Get("TextJoin");
			// The break makes the body run at most once, so this acts as an if: the closing cell
			// tag is removed from TextJoin only when IsSafety passes.
			while(Text.IsSafety(text))
			{
				Set("TextJoin", text.Replace("</td>", ""));
				break;
			}
		}

		private void BuildQuery()
		{
			string chat = Get("Chat");
			// "more" keeps members with at least one topic or reply whose LastTime falls within
			// the last day up to now.
			if (chat == "more")
			{
				_where = string.Concat(new string[]
				{
					_where,
					" AND (a.Topics+a.Replies <> 0) AND (a.LastTime >=",
					DataService.DateAdd("d", -1, DataService.Now()),
					" AND a.LastTime <= ",
					DataService.Now(),
					" OR a.LastTime = ",
					DataService.Now(),
					")"
				});
				_pager.SetItem("Chat", "more");
			}
			else if (chat == "none")
			{
				_where += " AND (a.Topics+a.Replies=0)";
				_pager.SetItem("Chat", "none");
			}
			else
			{
				_where += "";
			}

			string name = Get("Name");
			if (name != "" && Text.IsSafety(name))
			{
				_where = _where + " AND (a.Username LIKE '%" + SqlEncode(name) + "%')";
				// The pager copy of the name has apostrophes stripped, while the query uses
				// SqlEncode.
				_pager.SetItem("Name", name.Replace("'", ""));
			}

			switch (Get("orderby"))
			{
			case "LastLogin":
				_order = " ORDER BY LastTime DESC";
				_pager.SetItem("Order", "LastLogin");
				break;
			case "ChatId":
				_order = " ORDER BY Topics+Replies DESC";
				_pager.SetItem("Order", "ChatId");
				break;
			case "NowFemale":
				_order = " ORDER BY UID DESC";
				_pager.SetItem("Order", "NowFemale");
				break;
			case "NowMale":
				_order = " ORDER BY UID ASC";
				_pager.SetItem("Order", "NowMale");
				break;
			case "MinId":
				_order = " ORDER BY UID DESC";
				_pager.SetItem("Order", "MinId");
				break;
			case "UserId":
				_order = " ORDER BY UID ASC";
				_pager.SetItem("Order", "UserId");
				break;
			case "WeekAdd":
				_order = " ORDER BY JoinTime DESC";
				_pager.SetItem("Order", "WeekAdd");
				break;
			case "MinAdd":
				_order = " ORDER BY JoinTime ASC";
				_pager.SetItem("Order", "MinAdd");
				break;
			default:
				_order = " ORDER BY JoinTime DESC";
				_pager.SetItem("Order", "UserAdd");
				break;
			}

			// The final direction is set here, overriding the one from the switch. For example,
			// orderby=MinAdd gives "JoinTime ASC", but without Sort=asc it becomes "JoinTime
			// DESC". This means some switch cases differ only in their pager label.
			if (Get("Sort") == "asc")
			{
				_order = _order.Replace("DESC", "ASC");
				_pager.SetItem("Sort", "asc");
				return;
			}
			_order = _order.Replace("ASC", "DESC");
			_pager.SetItem("Sort", "desc");
		}

		private void CountMembers()
		{
			// The count query runs only when GetTotal returns false.
			if (!_pager.GetTotal())
			{
				_pager.Total = (int)conn.ExecuteScalar("SELECT COUNT(UID) FROM [<@'@>Member] AS a WHERE UID>0" + _where);
			}

			_pager.Per = Style.MemberPageSize;
			_pager.Calculate();
			Set("NodeList", _pager.ToString());
		}

		private void LoadMembers()
		{
			int perPage = _pager.Per;
			string sql = "SELECT TOP " + perPage.ToString() + " a.UID,JoinIp,a.Username,Email,LastTime,Sex,GroupId,Credit0,Credit1,JoinTime,Signature,Avatar,Online,OnlineTotal,Topics,Replies,Elites,Logins,Deletes,Locked,UnlockTime,Activated FROM [<@'@>Member] AS a WHERE UID>0" + _where;
			// Paging works by exclusion: it drops the UIDs of the first PreviousRecords rows in
			// the same filter and order, then takes the next Per rows. For example, with
			// PreviousRecords 40 and Per 20 it returns rows 41 to 60.
			if (_pager.CurrentPage > 1)
			{
				sql = string.Concat(new string[]
				{
					sql,
					" AND UID NOT IN (SELECT TOP ",
					_pager.PreviousRecords.ToString(),
					" UID FROM [<@'@>Member] AS a WHERE UID>0",
					_where,
					_order,
					") "
				});
			}
			sql += _order;
			DataTable dataTable = conn.ExecuteQuery(sql);
			SimpleMember[] array = new SimpleMember[dataTable.Rows.Count];
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = new SimpleMember(dataTable.Rows[i], conn);
			}

			Set("member", array);
		}

		protected override void OnInit(EventArgs e)
		{
			// The permission check runs before the Load handler is attached.
			CheckAction(user.NormalPermission.AllowViewUserList);
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			Load += OnPageLoad;
		}
	}
}
