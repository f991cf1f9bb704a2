/*
 * Admin list of members flagged deleted=1, paged by the Pager control, with a postback that
 * restores checked members. On postback Page_Load runs Operate first, then counts the filtered
 * rows, sets up the pager and binds the current page. Because of that order, restored members drop
 * out of the list in the same response. Roll fills each row as the repeater creates it.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;

using DalroNia.Provider;
using DalroNia.Kernel;
using DalroNia.Kernel.Entity;
using DalroNia.Kernel.Handlers;

namespace DalroNia.Admin
{
	public class Deleted : BaseControl
	{
		protected Repeater				list;
		protected Pager					pager;
		protected Span					result;
		/// <summary>
		/// Shared by the count, the page query and its skip subquery, so the total and the pages
		/// describe the same rows.
		/// </summary>
		private string					_sqlFilter;

		public Deleted()
		{
			_sqlFilter = " where deleted=1 ";
		}

		private void RepeatUsers()
		{
			string TSql = "select top " + pager.Per + " uid, username, sex, groupid, credit0, locked, unlocktime, activated, online, (topics + replies - deletes) as post, lastip, jointime, lasttime from [<@'@>member] " + _sqlFilter + " ";
			if(pager.CurrentPage > 1)
			{
				// Paging skips the first Per times (page minus one) uids in the same descending
				// order. With Per 20 on page 3, the subquery takes the top 40 and the outer query
				// returns the next 20.
				TSql += " and uid not in (select top " + (pager.Per * (pager.CurrentPage - 1)) + " uid from [<@'@>member] " + _sqlFilter + " order by uid desc) ";
			}
			TSql += " order by uid desc";
			list.DataSource = conn.ExecuteQuery(TSql);
			list.DataBind();
		}

		private void Roll(object sender, RepeaterItemEventArgs e)
		{
			DataRowView dv = e.Item.DataItem as DataRowView;
			if(dv == null)
				return;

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
			Anchor alter = e.Item.FindControl("alter") as Anchor;

			// Rows whose groupid is 5 get a dash instead of a checkbox, so they can't be selected
			// for restore.
			if((int)dv["groupid"] == 5)
				box.Text = "-";
			else
				box.Text = "<input type='checkbox' name='primarykey'value='" + dv["uid"] + "' />";
			name.Text = Text.TextEncode(dv["username"].ToString());
			name.Href = "member.aspx?action=alter&uid=" + dv["uid"];
			sex.Text = (bool)dv["sex"]?"男":"女";
			level.Text = UserHandler.GroupName((int)dv["groupid"], (int)dv["credit0"], conn);
			if((bool)dv["locked"])
			{
				status.Text = "锁定";
				// Days left is the whole-day difference plus one, floored at 0. An unlock time 2.5
				// days ahead gives 3, and one two days past gives 0.
				int c = Math.Max(((DateTime)dv["unlocktime"]).Subtract(DateTime.Now).Days + 1, 0);
				status.Attributes.Add("title", c + "天后自动解除");
				status.Attributes.Add("class", "t1");
			}
			else if(!(bool)dv["activated"])
			{
				status.Text = "未激活";
			}
			else  
			{
				status.Text = (bool)dv["online"]?"在线":"离线";
			}
			post.Text = dv["post"].ToString();
			credit.Text = dv["credit0"].ToString();
			lastip.Text = dv["lastip"].ToString();
			lasttime.Text = ((DateTime) dv["lasttime"]).ToString("g");
			jointime.Text = ((DateTime) dv["jointime"]).ToString("d");
			alter.Href = "member.aspx?action=alter&uid=" + dv["uid"];
		}

		private void Operate()
		{
			string KeyValue = Fetch.Post("primarykey");
			if(KeyValue != string.Empty && Text.IsNumericList(KeyValue))
			{
				int affected = 0;
				// Only the restore option changes anything. Each restored row adds one to the
				// saved member statistic, and any other option reports 0 rows.
				if (Fetch.Post("option") == "restore")
				{
					affected = conn.ExecuteNonQuery("update [<@'@>member] set deleted=0 where uid in (" + KeyValue + ")");
					Settings.Statistic.Members += affected;
					Settings.Statistic.Save();
				}
				result.Text = "操作完毕, " + affected + "行记录受影响。";
			}
			else
			{
				result.Text = "没有选中任何记录";
			}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			if(IsPostBack)
			{
				Operate();
			}
			pager.Total = (int)conn.ExecuteScalar("select count(1) from [<@'@>member] " + _sqlFilter);
			pager.Calculate();
			RepeatUsers();
			Finish();
		}

		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.Load += new EventHandler(this.Page_Load);
			list.ItemCreated += new RepeaterItemEventHandler(Roll);
		}
	}
}
