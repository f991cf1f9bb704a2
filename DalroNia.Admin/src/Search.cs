/*
 * Searches non-deleted members by query-string criteria and applies bulk activate or delete
 * actions to the ticked rows. On each load, Page_Load first runs Operate for a postback.
 * InitializePageIndex then appends one condition per supplied criterion to _sqlFilter and stores
 * the same values in the pager, so page links repeat the search. Rows are listed only when
 * status=search is in the query string; RepeatUsers then reads one page with that filter, and Roll
 * fills each row.
 */
namespace DalroNia.Admin
{
	using DalroNia.Kernel;
	using DalroNia.Kernel.Handlers;
	using DalroNia.Provider;
	using System;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

	/// <summary>
	/// Search 的摘要说明。
	/// </summary>
	public class Search : DalroNia.Kernel.BaseControl
	{
		protected DalroNia.Provider.Pager pager;
		protected Repeater list;
		protected DalroNia.Provider.Span result;
		protected HtmlTableRow operaterow;
		
		/// <summary>
		/// Every criterion is appended to this base filter with " and ". The count query, the page
		/// query and its exclusion subquery all share it.
		/// </summary>
		private string _sqlFilter = " where deleted=0 ";

		public string Username, Ip, LastTime, CreditMin, CreditMax, Locked, Activated, Approved, CheckedUID, CheckedUsername, GroupList;

		private bool InitializePageIndex()
		{
			string arg = string.Empty;

			CheckedUsername = " checked='checked'";

			arg = Fetch.Get("username", CheckGetEnum.MayBeEmpty);
			if (arg != string.Empty)
			{
				// single quote is inlegal character
				Username = arg.Replace("'", "");

				// A uid of 0 selects a partial username match. Any other uid value treats the
				// input as a uid and adds a filter only when it is numeric.
				if (Fetch.Get("uid") == "0") 
				{
					_sqlFilter += " and username like '%" + Username + "%' ";
					CheckedUsername = " checked='checked'";
					
					pager.SetItem("uid", "0");
				} 
				else 
				{
					if (Text.IsNumeric(arg))	// exact for uid but like for username, this will speed up searching
					{
						_sqlFilter += " and uid = " + arg + " ";
					}
					CheckedUID = " checked='checked'";
					
					pager.SetItem("uid", "1");
				}
				pager.SetItem("username", arg);
				Username = arg;
			}

			arg = Fetch.Get("groupid", CheckGetEnum.MayBeEmpty);
			if (arg != string.Empty && Text.IsNumeric(arg))
			{
				// single quote is inlegal character
				arg = arg.Replace("'", "");
				// define filter of sql clause
				_sqlFilter += " and groupid=" + arg;
				// save to pager
				pager.SetItem("groupid", arg);
			}

			// Each * in the ip becomes the SQL % wildcard, so "10.0.*" matches any last or join
			// address starting with "10.0.".
			arg = Fetch.Get("ip", CheckGetEnum.MayBeEmpty);
			if (arg != string.Empty)
			{
				// single quote is inlegal character
				arg = arg.Replace("'", "");
				// define filter of sql clause
				_sqlFilter += " and (lastip like '" + arg.Replace("*", "%") + "' or joinip like '" + arg.Replace("*", "%") + "')";
				// save to pager
				pager.SetItem("ip", arg);
				Ip = arg;
			}

			arg = Fetch.Get("lasttime", CheckGetEnum.MayBeEmpty);
			if (arg != string.Empty)
			{
				// single quote is inlegal character
				LastTime = arg.Replace("'", "");
				// define filter of sql clause
				DateTime lastTimeValue;
				// A value that does not parse adds no condition, but it is still kept in the pager
				// and shown back.
				if (DateTime.TryParse(arg, out lastTimeValue))
				{
					// The date is formatted with the invariant culture, so the text passed to
					// Db.DateVar does not depend on the server locale.
					_sqlFilter += " and lasttime < " + Db.DateVar(lastTimeValue.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
				}
				// save to pager
				pager.SetItem("lasttime", arg);
				LastTime = arg;
			}

			// between clause
			if (Fetch.Get("creditmin") != string.Empty && Fetch.Get("creditmax") != string.Empty) 
			{
				// get minimum credit
				string creditmin = Fetch.Get("creditmin", CheckGetEnum.NotAllowEmpty);
				// get maximum credit
				string creditmax = Fetch.Get("creditmax", CheckGetEnum.NotAllowEmpty);

				// single quote is inlegal character
				CreditMax = creditmax.Replace("'", "");
				CreditMin = creditmin.Replace("'", "");

				// creditmax & creditmin must be numeric
				if (Text.IsNumeric(creditmin) && Text.IsNumeric(creditmax))
				{
					// BETWEEN includes both ends, so min 10 and max 20 also match members with
					// exactly 10 or 20 credits.
					_sqlFilter += " and (credit0 between " + creditmin + " and " + creditmax + ") ";
				}

				// save creditmin & creditmax to pager
				pager.SetItem("creditmin", creditmin);
				pager.SetItem("creditmax", creditmax);
			}

			if (Fetch.Get("locked") == "1")
			{
				Locked = " checked='checked'";
				_sqlFilter += " and locked<>0 ";
				pager.SetItem("locked", "1");
			}

			// The activated and approved flags pick out members not yet activated or approved,
			// since they test the column for 0.
			if (Fetch.Get("activated") == "1")
			{
				Activated = " checked='checked'";
				_sqlFilter += " and activated=0 ";
				pager.SetItem("activated", "1");
			}

			if (Fetch.Get("approved") == "1")
			{
				Approved = " checked='checked'";
				_sqlFilter += " and approved=0 ";
				pager.SetItem("approved", "1");
			}

			// mark status
			pager.SetItem("status", "search");

			// calculate pager
			if (!pager.GetTotal() && Fetch.Get("status") == "search")
			{
				// The total is counted with the same filter, and only when pager.GetTotal()
				// returns false during a search.
				pager.Total = (int)conn.ExecuteScalar("select count(1) from [<@'@>member] " + _sqlFilter);
			}
			pager.Calculate();

			string[] groupTypes = ".,管理组,特殊组,会员组".Split(',');
			DataTable groups = conn.ExecuteQuery("SELECT id, type, groupname from [<@'@>group] order by type asc");
			GroupList = "";
			foreach (DataRow row in groups.Rows)
			{
                // The group with id 1 is left out of the drop-down. The option whose id equals the
                // groupid parameter is preselected.
                if (row["id"].ToString() != "1")
                {
                    bool selected = row["id"].ToString() == Fetch.Get("groupid");
                    // Index 0 of groupTypes is a placeholder, so types 1 to 3 give the bracketed
                    // type label.
                    GroupList += "<option value='" + row["id"].ToString() + "' " + (selected ? "selected" : "") + ">[" + groupTypes[(int)row["type"]] + "]  " + row["groupname"].ToString() + "</option>";
                }
			}

            // This is false when status is not search, which makes Page_Load hide the list and the
            // action row.
            return Fetch.Get("status") == "search";
		}
		/// <summary>
		/// 刷新用户列表
		/// </summary>
		private void RepeatUsers()
		{
			string sql = "select top " + pager.Per + " uid, username, sex, groupid, credit0, locked, unlocktime, activated, online, (topics + replies - deletes) as post, lastip, jointime, lasttime from [<@'@>member] " + _sqlFilter + " ";
			if (pager.CurrentPage > 1) 
			{
				// Paging skips the uids of earlier pages. With Per 20 on page 3, the subquery
				// excludes the first 40 uids in descending order and TOP takes the next 20. Both
				// parts sort by uid desc so that the excluded set is exactly the earlier pages.
				sql += " and uid not in (select top " + (pager.Per * (pager.CurrentPage - 1)) + " uid from [<@'@>member] " + _sqlFilter + " order by uid desc) ";
			}

			sql += " order by uid desc";

			list.DataSource = conn.ExecuteQuery(sql);
			list.DataBind();
		}
		/// <summary>
		/// roll handler
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Roll(object sender, RepeaterItemEventArgs e)
		{
			DataRowView row = e.Item.DataItem as DataRowView;

			if (row == null)
			{
				return;
			}

			Anchor name = e.Item.FindControl("name") as Anchor;
			Span box = e.Item.FindControl("box") as Span;
			Span sex = e.Item.FindControl("sex") as Span;
			Span level = e.Item.FindControl("level") as Span;
			Span status = e.Item.FindControl("status") as Span;
			Span post = e.Item.FindControl("post") as Span;
			Span credit = e.Item.FindControl("credit") as Span;
			Span lastip = e.Item.FindControl("lastip") as Span;
			Span lasttime = e.Item.FindControl("lasttime") as Span;
			Span jointime = e.Item.FindControl("jointime") as Span;

			// Members of group 5 get no checkbox, so they cannot be picked for the bulk actions.
			if ((int)row["groupid"] == 5)
			{
				box.Text = "-";
			}
			else
			{
				box.Text = "<input type='checkbox' name='primarykey'value='" + row["uid"] + "' />";
			}
			name.Text = Text.TextEncode(row["username"].ToString());
			name.Href = "member.aspx?action=alter&uid=" + row["uid"];
			sex.Text = (bool)row["sex"] ? "男" : "女";
			level.Text = UserHandler.GroupName((int)row["groupid"], (int)row["credit0"], conn);
			// Status is chosen in this order: locked, then not activated, then online or offline.
			if ((bool)row["locked"])
			{
				status.Text = "锁定";
				// Days left counts the partial day: an unlock 36 hours away gives Days 1, shown as
				// 2. An unlock time a day or more in the past gives 0.
				int day = Math.Max(((DateTime)row["unlocktime"]).Subtract(DateTime.Now).Days + 1, 0);
				status.Attributes.Add("title", day + "天后自动解除");
				status.Attributes.Add("class", "t1");
			}
			else if (!(bool)row["activated"])
			{
				status.Text = "未激活";
			}
			else
			{
				status.Text = (bool)row["online"] ? "在线" : "离线";
			}
			// post is the query's topics plus replies minus deletes.
			post.Text = row["post"].ToString();
			credit.Text = row["credit0"].ToString();
			lastip.Text = row["lastip"].ToString();
			lasttime.Text = ((DateTime)row["lasttime"]).ToString("g");
			jointime.Text = ((DateTime)row["jointime"]).ToString("d");
			(e.Item.FindControl("alter") as Anchor).Href = "member.aspx?action=alter&uid=" + row["uid"];
		}
		/// <summary>
		/// 只保留由数字组成的主键列表
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		private static string NumericList(string value)
		{
			// Each item is trimmed, and the result is "" if any item is not numeric. So "3, 7"
			// gives "3,7", but "3,x" gives "" and Operate changes nothing.
			if (string.IsNullOrEmpty(value))
			{
				return string.Empty;
			}
			string[] items = value.Split(',');
			for (int i = 0; i < items.Length; i++)
			{
				items[i] = items[i].Trim();
				if (!Text.IsNumeric(items[i]))
				{
					return string.Empty;
				}
			}
			return string.Join(",", items);
		}
		/// <summary>
		/// 操作当前用户列表
		/// </summary>
		private void Operate()
		{
			string primarykey = NumericList(Fetch.Post("primarykey"));

			if (primarykey != string.Empty)
			{
				int num = 0;
				if (Fetch.Post("option") == "activate")
				{
					// Only rows with activated=0 are updated, so num counts only members who are
					// newly activated.
					num = conn.ExecuteNonQuery("update [<@'@>member] set activated=1 where activated=0 and uid in (" + primarykey + ")");
				}
				else if (Fetch.Post("option") == "delete")
				{
					// Deletion sets the deleted flag, which the base filter excludes, takes the
					// members offline and drops their online rows. The members statistic then
					// drops by num and is saved.
					num = conn.ExecuteNonQuery("update [<@'@>member] set deleted=1, online=0 where uid in (" + primarykey + ")");
					conn.ExecuteNonQuery("delete from [<@'@>online] where uid in (" + primarykey + ")");
					// decrease members setting
					Settings.Statistic.Members -= num;
					Settings.Statistic.Save();
				}
				// An option other than activate or delete leaves num at 0 but still reports it.
				result.Text = "操作完毕, " + num + "行记录受影响。";
			}
			else
			{
				result.Text = "没有选中任何记录";
			}
		}
		/// <summary>
		/// handler of page_load event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (IsPostBack)
			{
				// Operate runs before the list is built, so the rows shown already reflect the
				// action.
				Operate();
			}
			if (InitializePageIndex())
			{
				RepeatUsers();
			}
			else 
			{
				list.Visible = operaterow.Visible = false;
			}
			Finish();
		}

		#region Web 窗体设计器生成的代码
		/// <summary>
		/// OnInit
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInit(EventArgs e)
		{
			//
			// 初始化页
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(Page_Load);
			this.list.ItemCreated += new RepeaterItemEventHandler(Roll);
		}
		#endregion
	}
}
