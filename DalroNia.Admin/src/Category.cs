using System;
using System.Web.UI.WebControls;
using DalroNia.Kernel;
using static DalroNia.Kernel.DALFactory.DataAccess;
using DalroNia.Kernel.Handlers;
using DalroNia.Provider;

namespace DalroNia.Admin
{
	/// <summary>
	/// Admin page for board categories: adding, inline editing in the grid and deleting.
	/// </summary>
	public class Category : BaseControl
	{
		protected Panel AddPanel;
		protected DataGrid dg;

		protected TextBox Name;
		protected TextBox Desc;
		protected TextBox Columns;
		protected CheckBox Horizontal;
		protected CheckBox visible;

		public void Page_Load(object sender, System.EventArgs e) 
		{
			// "add" shows the add form and "list" shows the grid. Any other value leaves both
			// panels as the markup declares them.
			string operation = Fetch.Get("operation");

			if (operation=="add") {
				AddPanel.Visible = true;
				dg.Visible = false;
			}
			if (operation=="list") {			
				AddPanel.Visible = false;
				dg.Visible = true;
			}			

			// Binding only on the first request keeps the grid's edit state and posted values
			// across postbacks.
			if (!IsPostBack) 
			{
				Bind();
			}

		}

		/// <summary>
		/// Fill the category dg using its own container
		/// </summary>
		private void Bind() 
		{
			dg.DataSource = DataService.GetCategoryList("", "SortId, Id", conn);
			dg.DataBind();
		}

		/// <summary>
		/// Clears the input controls
		/// </summary>
		private void Clear() 
		{
			Name.Text = "";
			Desc.Text = "";
		}

		public void Save(object sender , System.EventArgs e) 
		{
			// Columns must parse as an integer. Empty or non-numeric input throws before anything
			// is saved.
			DataService.AddCategory(Name.Text, Desc.Text, Horizontal.Checked, visible.Checked, int.Parse(Columns.Text), conn);
			// After every change the structure cache is rewritten and both cache keys are dropped,
			// so board and category lists pick up the change.
			UtilityHandler.RewriteBoardStructureCache(conn);
			Clear();

			AddPanel.Visible = false;
			dg.Visible = true;
			Bind();
			CacheProvider.Remove("BoardList");
			CacheProvider.Remove("Categories");
		}

		///<Summary>
		/// Edit's the selected row on the Category grid
		///</Summary>
		protected void onedit(object sender , DataGridCommandEventArgs e) 
		{
			AddPanel.Visible = false;
			dg.Visible = true;
			dg.EditItemIndex = e.Item.ItemIndex;
			Bind();
		}

		///<Summary>
		/// Remove's the editing state of the selected category
		///</Summary>
		protected void oncancel(object sender , DataGridCommandEventArgs e) 
		{
			dg.EditItemIndex = -1;
			Bind();
		}

		///<summary>
		/// Updates a category using the values from the grid's input controls
		///</Summary>
		protected void onupdate(object sender , DataGridCommandEventArgs e) 
		{
			// The cell and control indexes follow the grid's column order: name, description, sort
			// id, horizontal, columns, visible. Reordering the columns means changing these
			// indexes too.
			int Id = (int) dg.DataKeys[e.Item.ItemIndex];
			string Name = ((TextBox) e.Item.Cells[0].Controls[1]).Text;
			string Desc = ((TextBox) e.Item.Cells[1].Controls[1]).Text;
			int SortId = int.Parse(((TextBox) e.Item.Cells[2].Controls[1]).Text);
			bool Hor = ((CheckBox) e.Item.Cells[3].Controls[1]).Checked;
			int columns = int.Parse(((TextBox) e.Item.Cells[4].Controls[1]).Text);
			bool vis = ((CheckBox) e.Item.Cells[5].Controls[1]).Checked;

			DataService.UpdateCategory(Id, Name, Desc, Hor, vis, SortId, columns, conn);
			UtilityHandler.RewriteBoardStructureCache(conn);
			
			dg.EditItemIndex = -1;
			Bind();
			CacheProvider.Remove("BoardList");
			CacheProvider.Remove("Categories");
		}

		/// <summary>
		/// Deletes a category if there is no board in the cat, otherwise it 
		/// prompts the user to delete the boards under the cat
		/// </summary>
		protected void ondelete(object sender , DataGridCommandEventArgs e) 
		{
			int Id = (int) dg.DataKeys[e.Item.ItemIndex];
			int numBoards = DataService.GetCategoryBoards(Id, conn);

			// A category that still holds boards is not deleted. The board count is shown in the
			// prompt instead.
			if (numBoards > 0){
				Prompt("无法删除该分类，该分类有 <font color='#ac0000'><b>" + numBoards + "</b></font> 个版面，请删除版面后再删除该分类！");
			}
			else {
				DataService.DeleteCategory(Id, conn);
				UtilityHandler.RewriteBoardStructureCache(conn);
				
				
				CacheProvider.Remove("BoardList");
				CacheProvider.Remove("Categories");
				// Redirecting leaves the postback behind, so refreshing the page does not repeat
				// the delete.
				Response.Redirect("structure.aspx?action=category");
			}
		}

		/*************
		// JavaScript where necessary
		*************/

		protected void ItemDataBound(object sender, DataGridItemEventArgs e) 
		{
			// Cell 7 is taken to hold the delete button. Declining the confirm cancels its
			// postback.
			e.Item.Cells[7].Attributes.Add("onclick", "return confirm('确定要删除吗？');");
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
		}
		#endregion
	}
}
