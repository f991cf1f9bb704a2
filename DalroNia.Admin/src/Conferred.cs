/*
 * Lists every conferred medal joined with its medal's name and description. The repeater's
 * ItemCreated handler fills each row, and Submit deletes the checked rows by id and reloads the
 * page.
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

namespace DalroNia.Admin
{
	public class Conferred : BaseControl
	{
		protected	Repeater				list;

		private void Page_Load(object sender, EventArgs e)
		{
			BindList();
		}

		private void BindList()
		{
			list.DataSource = conn.ExecuteQuery("select c.id, c.username, c.uid, c.expirty, m.Name, m.Description from [<@'@>Conferred] c inner join [<@'@>Medal] m on c.medalid=m.id ");
			list.DataBind();	
		}

		private void Roll(object sender, RepeaterItemEventArgs e)
		{
			// ItemCreated also fires when rows are rebuilt on postback without data, so rows with
			// no DataItem are skipped.
			DataRowView dv = (DataRowView) e.Item.DataItem;
			if(dv == null)
				return;
			Span box = e.Item.FindControl("box") as Span;
			Anchor username = e.Item.FindControl("username") as Anchor;
			Span name = e.Item.FindControl("name") as Span;
			Span desc = e.Item.FindControl("desc") as Span;
			Span expirty = e.Item.FindControl("expirty") as Span;

			// Each checkbox posts its id under the shared name ids, which Submit reads back as one
			// list.
			box.Text = "<input type='checkbox' name='ids' value='" + dv["Id"] + "' />";
			name.Text = dv["Name"].ToString();
			username.Text = dv["Username"].ToString();
			username.Href = "member.aspx?action=alter&uid=" + dv["uid"];
			desc.Text = dv["Description"].ToString();
			// A NULL expiry reads as an empty string and is shown as permanent.
			if(dv["expirty"].ToString() == "")
				expirty.Text = "永久";
			else expirty.Text = ((DateTime)dv["expirty"]).ToString("yyyy-MM-dd HH:mm");
		}

		protected void Submit(object sender, EventArgs e)
		{
			string ids = Fetch.Post("ids");
			// The id list must pass Text.IsNumericList before it goes into the IN clause; with
			// nothing checked, no delete runs.
			if(ids != "" && Text.IsNumericList(ids))
				conn.ExecuteNonQuery("delete from [<@'@>conferred] where id in(" + ids + ")");
			Response.Redirect(Fetch.CurrentUrl);
		}

		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		private void InitializeComponent()
		{
			this.Load += new EventHandler(Page_Load);
			list.ItemCreated += new RepeaterItemEventHandler(Roll);
		}
	}
}
