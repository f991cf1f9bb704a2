/*
 * Lists the moderators of one board, chosen by the boardid query value, and lets an administrator
 * add, remove and reorder them. Page_Load dispatches on the operation query value and defaults to
 * list. BindList fills the repeater, whose ItemCreated handler Roll renders each row, and fills
 * the board dropdown. Add and Remove also evict the cached moderator list. Add, Remove and ReOrder
 * each redirect once they have made their change.
 */
using System;
using System.Data;
using System.Web.UI.WebControls;
using DalroNia.Kernel;
using static DalroNia.Kernel.DALFactory.DataAccess;
using DalroNia.Kernel.Entity;
using DalroNia.Kernel.Handlers;
using DalroNia.Provider;

namespace DalroNia.Admin
{
	///<summary>
	/// Administers Forum moderators
	///</Summary>
	public class Moderator : BaseControl
	{
		protected Repeater moderatorlist;
		protected DropDownList Boards;
		protected TextBox Name;
		/// <summary>
		/// Board id from the query, or 0 when it is missing or non-numeric.
		/// </summary>
		private int bid;

		private void Roll(object sender, RepeaterItemEventArgs e)
		{
			DataRowView row = (DataRowView) e.Item.DataItem;
			if (row == null) return;

			Anchor remove = e.Item.FindControl("remove") as Anchor;
			Anchor name = e.Item.FindControl("name") as Anchor;
			Span boardname = e.Item.FindControl("boardname") as Span;
			Span expirty = e.Item.FindControl("expirty") as Span;
			Place order = e.Item.FindControl("order") as Place;
			Anchor permission = e.Item.FindControl("moderatorpermission") as Anchor;
			name.Text = row["Username"].ToString();
			name.Href = "member.aspx?action=alter&uid=" + row["uid"];
			boardname.Text = row["BoardName"].ToString();

			// An empty value, such as a database null, is shown as permanent; any other value is
			// formatted as year-month-day.
			if (row["Expirty"].ToString() == "")
				expirty.Text = "永久";
			else
				expirty.Text = ((System.DateTime) row["Expirty"]).ToString("yyyy-MM-dd");

			permission.Href = "?action=moderatorpermission&id=" + row["id"];
			remove.Href = "?action=moderator&operation=remove&moderatorid=" + row["id"];
			// Every row emits a hidden ids field and a sortids box under the same two names, so
			// ReOrder receives both as comma-separated lists in row order.
			order.InnerText = "<input type='hidden' name='ids' value='" + row["id"] + "' /><input type='text' style='width:25px;' name='sortids' value='" + row["sortid"] + "' alt='numeric' />";
		}

		private void Page_Load(object sender, EventArgs e) 
		{
			string operation = Fetch.Get("operation");
			string boardid = Fetch.Get("boardid");

			bid = Text.IsNumeric(boardid) ? int.Parse(boardid) : 0;
			if (operation == "") operation = "list";

			switch (operation) 
			{
				case "list":
					BindList();
					break;
				case "remove":
					Remove();
					break;
				default:
					Prompt("未指定操作！");
					break;
			}
		}

		///<summary>
		/// Binds the moderator list for a forum
		///</Summary>
		private void BindList() 
		{
			moderatorlist.DataSource = DataService.GetBoardModeratorListByBoardId(bid, conn);

			moderatorlist.DataBind();

			DataTable dt = DataService.GetBoardList(conn);
			foreach (DataRow row in dt.Rows) 
			{
				ListItem item;
				// Top-level boards (ParentId 0) are listed plainly and child boards are indented
				// with full-width spaces; the board matching bid is preselected.
				if ((int)row["ParentId"] == 0) item = new ListItem(row["BoardName"].ToString(), row["Id"].ToString());
				else item = new ListItem("　　" + row["BoardName"].ToString(), row["Id"].ToString());
				if ((int)row["Id"] == bid) item.Selected = true;
				Boards.Items.Add(item);
			}
		}
	
		///<summary>
		/// Removes Forum moderators
		///</Summary>
		private void Remove() 
		{
			string moderatorid = Fetch.Get("moderatorid");
			int id = Text.IsNumeric(moderatorid) ? int.Parse(moderatorid) : 0;

			// An id of 0 skips the delete, but the cache is still cleared and the redirect still
			// happens.
			if (id != 0) DataService.DeleteModerator(id, conn);
			CacheProvider.Remove("Cache_ModeratorList");

			Response.Redirect(Fetch.Referrer);

		}//End Remove

		///<summary>
		/// Add's Forum moderators
		///</Summary>
		protected void Add(object sender , EventArgs e) 
		{
			if (Name.Text == "")Prompt("请指定一个以上的版主的名称。");
			// Each line of the textbox is taken as one moderator name.
			string[] NameList = Name.Text.Split('\n');

			DataService.AddModerator(NameList, int.Parse(Boards.SelectedValue), Fetch.Post("expirty"), conn);
			CacheProvider.Remove("Cache_ModeratorList");

			Response.Redirect("structure.aspx?action=moderator&boardid=" + Boards.SelectedValue);
		}

		public void ReOrder(object sender, EventArgs e)
		{
			string ids = Fetch.Post("ids");
			string sortids = Fetch.Post("sortids");

			// Empty, non-numeric or mismatched lists are ignored with no message; for example, ids
			// "4,7" with sortids "2" split to lengths 2 and 1, and nothing is saved.
			if (ids == "" || sortids == "" || !Text.IsNumericList(ids) || !Text.IsNumericList(sortids))
				return;

			string[] ida = ids.Split(',');
			string[] sortida = sortids.Split(',');
			if (ida.Length != sortida.Length)
				return;

			DataService.ReOrderModerators(ida, sortida, conn);

			Response.Redirect(Fetch.CurrentUrl);
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Designer 支持所需的方法 - 不要使用代码编辑器修改
		///		此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(Page_Load);
			this.moderatorlist.ItemCreated += new RepeaterItemEventHandler(Roll);
		}
		#endregion
	}
}
