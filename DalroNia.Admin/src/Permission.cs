/*
 * Manages the members and groups granted access to one board, given by the boardid query value,
 * and that board's Specified setting, which is edited through permittype. Page_Load reads the
 * board's Specified flag and name on every request, then runs Add or List according to the
 * operation query value, with list as the default. Save inserts permit rows for the entered
 * usernames and the checked groups. Delete removes the checked permit rows and also stores the
 * radio choice. One Roll handler renders the rows of both repeaters.
 */
using System;
using System.Data;
using System.Web.UI.WebControls;
using DalroNia.Kernel;
using static DalroNia.Kernel.DALFactory.DataAccess;
using DalroNia.Provider;

namespace DalroNia.Admin
{
	public class Permission : BaseControl
	{
		protected Anchor permitlist;
		protected Anchor addpermit;
		protected TextBox Name;
		protected RadioButtonList permittype;
		protected Panel add;
		protected Panel list;
		protected Repeater userlist;
		protected Repeater group;
		protected CheckBoxList grouplist;

		private int bid;
		public string boardname;

		/// <summary>
		/// Captions indexed by the group's type column: 0 maps to the placeholder, 1 to 3 to names,
		/// and any value outside 0 to 3 throws on lookup.
		/// </summary>
		private string[] groupTypes = ".,管理组,特殊组,会员组".Split(',');

		private void Page_Load(object sender, EventArgs e) 
		{
			string boardId = Fetch.Get("boardid");
			bid = Text.IsNumeric(boardId) ? int.Parse(boardId) : 0;

			permitlist.Href = "?action=permission&operation=list&boardid=" + bid;
			addpermit.Href = "?action=permission&operation=add&boardid=" + bid;

			IDataReader dr;
			dr = conn.ExecuteReader("select Specified, BoardName from [<@'@>board] where id=" + bid);
			if (dr.Read()) 
			{
				// Index 1 stands for a true Specified flag and index 0 for false; Delete writes
				// the selected value back.
				permittype.SelectedIndex = ((bool)dr["Specified"]) ? 1 : 0;
				boardname = dr["BoardName"].ToString();
			}
			dr.Close();


			string operation = Fetch.Get("operation");
			if (operation == "") operation = "list";
			switch (operation) 
			{
				case "add":
					Add();
					break;
				case "list":
					List();
					break;
			}
		}

		private void Add() 
		{
			if (!IsPostBack)
			{
				add.Visible = true;
				
				DataTable dt;
				dt = conn.ExecuteQuery("SELECT id, type, groupname from [<@'@>group] order by type asc");

				// This leading item has an empty value, which Save skips, so it never becomes a
				// permit.
				ListItem item = new ListItem();
				item.Text = "不选择任何组";
				item.Value = "";
				grouplist.Items.Add(item);

				foreach(DataRow dr in dt.Rows)
				{
					item = new ListItem();
					item.Text = "[" + groupTypes[(int)dr["type"]] + "]  " + dr["groupname"].ToString();
					item.Value = dr["id"].ToString();
					grouplist.Items.Add(item);
				}
			}
		}

		private void List() 
		{
			list.Visible = true;
			// Both queries alias their columns to xid, name, id and expirty, so Roll renders
			// member rows and group rows alike.
			userlist.DataSource = conn.ExecuteQuery("select u.uid as xid, u.username as name, p.id, p.expirty from [<@'@>member] u, <@'@>permit p where p.uid = u.uid and p.uid <> 0 and boardid = " + bid);
			userlist.DataBind();
			group.DataSource = conn.ExecuteQuery("select g.id as xid, g.groupname as name, p.id, p.expirty from [<@'@>group] g, <@'@>permit p where p.groupid = g.id and p.groupid <> 0 and boardid = " + bid);
			group.DataBind();
		}

		protected void Delete(object sender , EventArgs e) 
		{
			string ids = Fetch.Post("ids");
			if (ids != "" && Text.IsNumericList(ids))
				conn.ExecuteNonQuery("delete from [<@'@>permit] where id in (" + ids + ")");

			// Runs whether or not any ids were posted, so this button also saves the permission
			// type.
			conn.ExecuteNonQuery("update [<@'@>board] set Specified=" + permittype.SelectedValue + " Where Id = " + bid);
			CacheProvider.Remove("BoardList");
			CacheProvider.Remove("Categories");
			Response.Redirect(Fetch.CurrentUrl);
		}

		protected void Save(object sender , EventArgs e) 
		{
			// Names are taken one per line, with quotes doubled, and joined into an IN list: "amy"
			// and "o'neil" on two lines become 'amy', 'o''neil'.
			string userNames = "'" + Name.Text.Trim().Replace("'", "''").Replace("\r\n", "', '") + "'";
			DataTable dt = conn.ExecuteQuery("SELECT UID from [<@'@>Member] WHERE Username in(" + userNames + ")");
			
			foreach(DataRow dr in dt.Rows)
			{
				// A permit is inserted only when this member has none on the board, so a name
				// entered twice still adds one row.
				int n = (int)conn.ExecuteScalar("SELECT Count(1) from [<@'@>Permit] WHERE BoardId=" + bid + " AND UID=" + dr["UID"]);
				if(n==0)
					conn.ExecuteNonQuery("insert into [<@'@>Permit](UID, BoardId, Expirty) VALUES(" + dr["UID"] + ", " + bid + ", " + ((Fetch.Post("expirty") == "") ? "NULL" : Quote(Fetch.Post("expirty"))) + ")");
			}

			foreach (ListItem item in grouplist.Items) 
			{
				if (item.Value != "" && item.Selected) 
				{
					int n = (int)conn.ExecuteScalar("SELECT Count(1) from [<@'@>Permit] WHERE BoardId=" + bid + " AND GroupId=" + item.Value);
					if(n==0)
						conn.ExecuteNonQuery("insert into [<@'@>Permit](GroupId, BoardId, Expirty) VALUES(" + item.Value + ", " + bid + ", " + ((Fetch.Post("expirty") == "") ? "NULL" : Quote(Fetch.Post("expirty"))) + ")");
				}
			}

			CacheProvider.Remove("$velsarix.providers.fileupload.filepermit");
			Response.Redirect("structure.aspx?action=permission&operation=list&boardid=" + bid);
		}

		private static string Quote(string value)
		{
			// Null becomes an empty quoted string; it's becomes 'it''s'.
			return "'" + (value ?? "").Replace("'", "''") + "'";
		}

		private void Roll(object sender, RepeaterItemEventArgs e)
		{
			DataRowView row = (DataRowView) e.Item.DataItem;
			if (row == null) return;

			Span box = e.Item.FindControl("box") as Span;
			Span name = e.Item.FindControl("name") as Span;
			Span expirty = e.Item.FindControl("expirty") as Span;
			Anchor permission = e.Item.FindControl("permission") as Anchor;
			
			// Every checkbox shares the name ids and carries the permit id, so Delete receives the
			// checked ids as one list.
			box.Text = "<input name='ids' type='checkbox' value='" + row["id"] + "' />";
			name.Text = row["name"].ToString();
			expirty.Text = row["expirty"].ToString();
			if (expirty.Text == "")
				expirty.Text = "永久";

			permission.Href = "structure.aspx?action=boardpermission&id=" + row["id"];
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
			userlist.ItemCreated += new RepeaterItemEventHandler(Roll);
			group.ItemCreated += new RepeaterItemEventHandler(Roll);
		}
		#endregion
	}
}
