/*
 * Lets an administrator list, add, modify, delete and reorder forum boards, choosing which of
 * these to do from the "operation" query value, which defaults to "list". Page_Load shows either
 * the edit panel or the list. For add and modify it fills the category dropdown and a client-side
 * array of top-level boards through Bind, and for modify it also loads the board's stored values.
 * Save, ReOrder and remove write to the data service, then rebuild the board structure cache and
 * redirect back to the list. Roll formats each repeater row and relies on rows arriving grouped by
 * category, tracked in _currentCategory.
 */
namespace DalroNia.Admin
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Data;
	using System.Text;
	using System.Text.RegularExpressions;

	using DalroNia;
	using DalroNia.Provider;
	using DalroNia.Kernel;
	using DalroNia.Kernel.Entity;
	using DalroNia.Kernel.Handlers;
	using DalroNia.Kernel.DALFactory;

	public class Board : BaseControl
	{
		protected DropDownList CategoryId;
		protected Panel AddPanel, list;
		protected TextBox Name,Icon,Columns;
		protected CheckBox Hidden,Horizontal;
		protected Repeater incategory;

		/// <summary>
		/// Script text built by Bind, one line per top-level board in the form boards[n] = new
		/// Array('name', id, categoryId);.
		/// </summary>
		public string BoardArray;

		/// <summary>
		/// Script text for modify that calls InitSubList with the board's category and
		/// SelectSubList with its parent, for example "InitSubList(3);\nSelectSubList(7);" for
		/// category 3 and parent 7.
		/// </summary>
		public string InitModify;

		/// <summary>
		/// Category of the last row Roll formatted, so that a category heading appears only where
		/// the category changes.
		/// </summary>
		private int _currentCategory;

		/// <summary>
		/// Description and announcement text, exposed as public strings rather than controls
		/// because Save reads them from the posted "Desc" and "Announcement" fields.
		/// </summary>
		public string DescText;

		public string AnnouncementText;

		public Board()
		{
			// Starting at -1 makes the first row whose category id is not -1 count as a new
			// category and show its heading.
			_currentCategory = -1;
		}

		public void Page_Load(object sender, EventArgs e)
		{
			// Changing the category rebuilds the parent-board choices on the client from the
			// BoardArray data.
			CategoryId.Attributes.Add("onchange", "javascript:InitSubList(this.options[this.selectedIndex].value)");
			
			string operation = Fetch.Get("operation");
			if (operation == "")
			{
				operation = "list";
			}
	
			if (operation == "add")
			{
				AddPanel.Visible = true;
				list.Visible = false;
				if (!IsPostBack)
				{
					// Only on the first request: the dropdown items are kept in view state on
					// postback, so binding again would add every item a second time.
					Bind();
				}

			}

			if (operation == "list")
			{
				AddPanel.Visible = false;
				list.Visible = true;
				BindList();
			}

			if (operation == "remove")
			{
				// int.Parse throws if "boardid" is missing or not a number.
				int id = int.Parse(Fetch.Get("boardid"));
				IDataReader reader = DataAccess.DataService.GetBoardById(id , conn);
				if (reader.Read())
				{
					int topics = (int)reader["Topics"];
					int replys = (int)reader["Replies"];

					// Only boards with no topics and no replies pass this check; otherwise the
					// reader is closed and a message with both counts is shown.
					if (topics != 0 || replys != 0)
					{
						reader.Close();
						string message = "不能删除该版面，该版面有 <font color='#ac0000'><b>" + topics + "</b></font> 个主题和 <font color='#ac0000'><b>" + replys + "</b></font> 个回复，请将主题和回复删除或转移到其它版面后再执行该操作"; 
						Prompt(message , "删除版面失败" , "转移主题和回复到其它版面,#|批量删除主题和回?#", null , true);
					}
				}
				reader.Close();
				DataAccess.DataService.DeleteBoard(id , conn);
				// The board structure cache is rebuilt after every change to boards so that it
				// matches the database.
				UtilityHandler.RewriteBoardStructureCache(conn);
				Response.Redirect("structure.aspx?action=board&operation=list");
			}

			if (operation == "modify")
			{
				if (!IsPostBack)
				{
					// Bind must run before the category lookup below, because FindByValue searches
					// items that Bind adds.
					Bind();
				}
				list.Visible = false;
				AddPanel.Visible = true;

				int id = int.Parse(Fetch.Get("boardid"));
				IDataReader reader = DataAccess.DataService.GetBoardById(id , conn);
				if (!reader.Read())
				{
					reader.Close();
					return ;
				}
								
				Name.Text = reader["BoardName"].ToString();
				// If no item has this category id, FindByValue returns null, IndexOf gives -1, and
				// setting SelectedIndex to -1 clears the selection.
				CategoryId.SelectedIndex = CategoryId.Items.IndexOf(CategoryId.Items.FindByValue(reader["CategoryId"].ToString()));
				Icon.Text = reader["Icon"].ToString();
				DescText = reader["Description"].ToString();
				AnnouncementText = reader["Announcement"].ToString();
				Hidden.Checked = (bool)reader["Hidden"];
				Horizontal.Checked = (bool)reader["ChildHorizontal"];
				Columns.Text = reader["ChildColumns"].ToString();
				InitModify = "InitSubList(" + reader["CategoryId"].ToString() + ");\nSelectSubList(" + reader["ParentId"].ToString() + ");";
				
				reader.Close();
			}
		}

		private void Bind()
		{
			// The first item has an empty value, and it is the item selected until the user picks
			// a category; int.Parse in Save throws on that empty value.
			DataTable dt = DataAccess.DataService.GetCategoryList("", "SortId asc", conn);

			CategoryId.Items.Add(new ListItem("---请选择分类---", ""));

			foreach (DataRow dr in dt.Rows)
				CategoryId.Items.Add(new ListItem(dr["CategoryName"].ToString(), dr["Id"].ToString()));

			// Only boards with ParentId 0 are loaded, ordered by SortId, because only top-level
			// boards can be chosen as parents. For example, a board named News with id 5 in
			// category 2, first in order, gives boards[0] = new Array('News', 5, 2);.
			DataTable dt1 = DataAccess.DataService.GetSimpleBoardList("ParentId=0", "SortId" , conn);
			StringBuilder strArray = new StringBuilder();
			int index = 0;
			foreach(DataRow dr1 in dt1.Rows)
			{
				strArray.AppendFormat("boards[{0}] = ", index++);
				strArray.AppendFormat("new Array('{0}', {1}, {2});\r\n" , Text.TextEncode(dr1["BoardName"].ToString()) , dr1["Id"] , dr1["CategoryId"]);
			}
			BoardArray = strArray.ToString();
		}


		private void BindList()
		{
			incategory.DataSource = DataAccess.DataService.GetBoardList(conn);
			incategory.DataBind();
		}

		private void Clear()
		{
			Name.Text = "";
			DescText = "";
			AnnouncementText = "";
			Hidden.Checked = false;
		}

		public void Save(object sender, EventArgs e)
		{
			if (Fetch.Get("operation") == "add")
			{
				// The parent id, description and announcement come from posted form fields, not
				// server controls. int.Parse throws on an empty or non-numeric category, parent id
				// or column count.
				DataAccess.DataService.AddBoard(Name.Text , int.Parse(CategoryId.SelectedValue) , int.Parse(Fetch.Post("parentid")) , Fetch.Post("Desc") , Icon.Text , Fetch.Post("Announcement") , Hidden.Checked , Horizontal.Checked , int.Parse(Columns.Text) , conn);
				Clear();
			}

			if (Fetch.Get("operation") == "modify")
			{
				DataAccess.DataService.ModifyBoard(int.Parse(Fetch.Get("boardid")) , Name.Text , int.Parse(CategoryId.SelectedValue) , int.Parse(Fetch.Post("parentid")) , Fetch.Post("Desc") , Icon.Text , Fetch.Post("Announcement") , Hidden.Checked , Horizontal.Checked , int.Parse(Columns.Text) , conn);
				Clear();
			}

			// Both cached lists are dropped before the structure cache is rebuilt, so later reads
			// load them again from the database.
			CacheProvider.Remove("BoardList");
			CacheProvider.Remove("Categories");
			UtilityHandler.RewriteBoardStructureCache(conn);
			Response.Redirect("structure.aspx?action=board&operation=list");
		}

		/// <summary>
		/// Runs for each repeater item as it is created. DataItem is set only while data is bound;
		/// for items rebuilt from view state it is null, and the method returns early.
		/// </summary>
		private void Roll(object sender, RepeaterItemEventArgs e)
		{
			DataRowView dv=(DataRowView)e.Item.DataItem;
			if (dv == null)
				return;

			// Rows without a category id are skipped, so they get no links, labels or sort box.
			if (dv["categoryid"] is DBNull)
				return;

			Anchor alter = (e.Item.FindControl("alter") as Anchor);
			Anchor remove = (e.Item.FindControl("remove") as Anchor);

			HtmlTableRow	cat = (e.Item.FindControl("cat") as HtmlTableRow);
			HtmlTableCell	indent = (e.Item.FindControl("indent") as HtmlTableCell);
			Label			boardname = (e.Item.FindControl("boardname") as Label);
			Label			topics = (e.Item.FindControl("topics") as Label);
			Label			posts = (e.Item.FindControl("posts") as Label);
			Anchor moderator = (e.Item.FindControl("moderator") as Anchor);
			Anchor permit = (e.Item.FindControl("permit") as Anchor);
			Anchor subject = (e.Item.FindControl("subject") as Anchor);
            Anchor restrict = (e.Item.FindControl("restrict") as Anchor);

			Place	   sortids = (e.Item.FindControl("sortids") as Place);

			alter.Href		= "?action=board&operation=modify&boardid=" + dv["id"];
			remove.Href		= "?action=board&operation=remove&boardid=" + dv["id"];
			moderator.Href	= "?action=moderator&boardid=" + dv["id"];
			restrict.Href	= "?action=restrict&boardid=" + dv["id"];
			permit.Href	= "?action=permission&boardid=" + dv["id"];
			subject.Href	= "?action=subject&boardid=" + dv["id"];

			// Grouping depends on rows arriving sorted by category: for categories 1, 1, 2 the
			// heading shows on the first and third rows only.
			if ((int)dv["categoryid"] != _currentCategory)
			{
				if (cat != null)
				{
					cat.Visible = true;
					cat.Cells[0].InnerHtml = "<b>" + HttpUtility.HtmlEncode(dv["categoryname"].ToString()) + "</b>";
				}
				_currentCategory = (int)dv["categoryid"];
			}

			// Top-level boards (parentid below 1) get 10px of indent and child boards get 40px, so
			// children sit visibly under their parents.
			indent.Attributes.Add("style", "padding-left:" + (((int)dv["parentid"] < 1) ? 10 : 40) + "px");

			// The name is HTML-encoded first, and only then wrapped in italic (child board) and
			// grey (hidden board) markup, so the added tags stay as markup.
			boardname.Text = HttpUtility.HtmlEncode((string)dv["boardname"]);
			if ((int)dv["parentid"] > 0)
			{
				boardname.Text = "<i>" + boardname.Text + "</i>";
			}
			if ((bool)dv["hidden"])
			{
				boardname.Text = "<font color='#555555'>" + boardname.Text + "</font>";
			}

			topics.Text		= dv["topics"].ToString();
			posts.Text		= dv["replies"].ToString();

			// Each row emits a hidden "ids" input and a "sortids" text box. ReOrder pairs them by
			// position after the posted values are split on commas.
			sortids.InnerText = "<input type='hidden' name='ids' value='" + dv["id"] + "' /><input type='text' style='width:25px;' name='sortids' value='" + dv["bsortid"] + "' alt='numeric'/>";
		}

		public void ReOrder(object sender, EventArgs e)
		{
			string ids = Fetch.Post("ids");
			string sortids = Fetch.Post("sortids");

			// Nothing is changed when either list is empty.
			if (ids == "" || sortids == "")
				return;

			string[] boardIds = ids.Split(',');
			string[] boardSortIds = sortids.Split(',');

			// Unequal counts mean ids and sort values cannot be paired, so the request is dropped
			// without writing.
			if (boardIds.Length != boardSortIds.Length)
				return;

			DataAccess.DataService.ReOrderBoards(boardIds , boardSortIds , conn);
			UtilityHandler.RewriteBoardStructureCache(conn);

			Response.Redirect("structure.aspx?action=board&operation=list");
		}

		override protected void OnInit(EventArgs e)
		{
			// Event handlers are attached before base.OnInit, so they are in place when the Load
			// and item-created events fire.
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{
			Load += new EventHandler(Page_Load);
			incategory.ItemCreated += new RepeaterItemEventHandler(Roll);
		}
	}
}
