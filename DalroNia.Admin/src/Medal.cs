/*
 * Shows every medal as a row of editable text inputs and saves the edits on submit. Roll draws
 * each row's fields with names built from the medal Id. Submit reads those same names back in
 * three steps: it deletes checked medals, rewrites name, description and icon for each posted id,
 * then inserts a new medal if a name was given. Page_Load binds the list on each request.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DalroNia.Provider;
using DalroNia.Kernel;
using DalroNia.Kernel.Entity;

namespace DalroNia.Admin
{
  public class Medal : BaseControl
  {
    protected Repeater list;

    private void Roll(object sender, System.Web.UI.WebControls.RepeaterItemEventArgs e)
		{
			// DataItem is null when a postback rebuilds items without data binding, and the null
			// check then skips the row.
			System.Data.DataRowView view = (System.Data.DataRowView)e.Item.DataItem;
			if (view==null)
				return;

			Span   box    = e.Item.FindControl("box") as Span;
      Span   name   = e.Item.FindControl("name") as Span;
      Span   desc   = e.Item.FindControl("desc") as Span;
      Span   icon   = e.Item.FindControl("icon") as Span;
      Anchor op     = e.Item.FindControl("op") as Anchor;

      // This links to the confer action for this medal's Id.
      op.Href = "?action=confer&medalid=" + view["Id"];
      box.Text   = "<input type='hidden' name='id' value='" + view["Id"] + "' /><input type='checkbox' name='ids' value='" + view["Id"] + "' />";
      // Values are HTML-encoded so quotes cannot break the value attribute. The field names
      // name{Id}, desc{Id} and icon{Id} are the keys Submit reads.
      name.Text  = string.Format("<input type='text' id='name{0}' name='name{0}' value='{1}' />", view["Id"].ToString(), Text.HtmlEncode(view["Name"].ToString()));
      desc.Text  = string.Format("<input type='text' id='desc{0}' name='desc{0}' value='{1}' size='40' />", view["Id"].ToString(), Text.HtmlEncode(view["Description"].ToString()));
      icon.Text  = string.Format("<input type='text' id='icon{0}' name='icon{0}' value='{1}' size='40' />", view["Id"].ToString(), Text.HtmlEncode(view["Icon"].ToString()));
		}

    private void Page_Load(object sender, EventArgs e)
    {
      BindList();
    }

    private void BindList()
    {
      list.DataSource = conn.ExecuteQuery("select * from [<@'@>Medal]");
      list.DataBind();
    }

    protected void Submit(object sender, EventArgs e)
    {
      #region 删除选中的勋章
      // These are the checked boxes; the list must pass IsNumericList before it goes into the IN
      // clause.
      string ids = Fetch.Post("ids");
      if(ids!="" && Text.IsNumericList(ids))
      {
        conn.ExecuteNonQuery("delete from [<@'@>medal] where id in(" + ids + ")");
      }
      #endregion

      #region 先修改勋章
      // Each row's hidden "id" is posted, so all medals are rewritten. Ids deleted just above
      // match no row.
      ids = Fetch.Post("id");
			if (ids != "")
			{
        string[] idArray = ids.Split(',');

				string sql = "";
        foreach (string id in idArray)
        {
          if (!Text.IsNumeric(id))
            continue;

          sql = "update [<@'@>medal] set ";
          
          // For id 3, the values are read from "name3", "desc3" and "icon3", as drawn in Roll.
          sql = sql + " name='" + Text.SqlEncode(Fetch.Post("name" + id)) + "', ";
          sql = sql + " description='" + Text.SqlEncode(Fetch.Post("desc" + id)) + "', ";
          sql = sql + " icon='" + Text.SqlEncode(Fetch.Post("icon" + id)) + "' ";
          
          sql = sql + " where id=" + id;

          conn.ExecuteNonQuery(sql);
        }
			}
      #endregion

      #region 增加新勋章
      string newname = Fetch.Post("newname");
      string newdesc = Fetch.Post("newdesc");
      string newicon = Fetch.Post("newicon");

			if (newname != "") 
			{
        // Duplicates are found by exact name equality in SQL.
        if ((int)conn.ExecuteScalar("select count(1) from [<@'@>medal] where name='" + Text.SqlEncode(newname) + "'") > 0)
        {
          Prompt("已经存在同名勋章！");
        }

        string sql = string.Format("insert into [<@'@>medal](name, description, icon) values ('{0}', '{1}', '{2}')", 
          Text.SqlEncode(newname),
          Text.SqlEncode(newdesc),
          Text.SqlEncode(newicon));
        conn.ExecuteNonQuery(sql);
			}
			#endregion

      Prompt("勋章列表已经成功更新！", null, "返回查看," + Fetch.CurrentUrl, Fetch.CurrentUrl);
    }

		#region Web 窗体设计器生成的代码
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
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
      this.Load += new System.EventHandler(this.Page_Load);
      list.ItemCreated += new System.Web.UI.WebControls.RepeaterItemEventHandler(Roll);
		}
		#endregion
	}
}
