/*
 * Lists the forum managers in a repeater and applies the admin's edits to that list on submit.
 * Each row joins the manager table to its member record and is drawn by AdminRoll as a hidden id,
 * a delete checkbox and a date input. The add handler works in a fixed order: it removes checked
 * managers, rewrites every listed manager's expiry date, then adds a new manager by username.
 * Adding moves the member into group 4 and keeps the old group in rawgroupid, and removing puts
 * that old group back. It then drops the cached "ManagerList" entry.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DalroNia.Provider;
using DalroNia.Kernel;

namespace DalroNia.Admin
{
  public class Managers : BaseControl
  {
    protected Repeater adminlist;

    protected void Page_Load(object sender, EventArgs e)
    {
      BindAdmin();
    }
    
    private void BindAdmin()
    {
      // The join only keeps managers that have a matching member row. The post count is topics
      // plus replies minus deletes, so 10 topics, 5 replies and 2 deletes show as 7.
      adminlist.DataSource = conn.ExecuteQuery("select <@'@>manager.id, <@'@>manager.uid, <@'@>manager.username,<@'@>manager.expirty, <@'@>manager.addtime, <@'@>member.credit0, (<@'@>member.topics + <@'@>member.replies - <@'@>member.deletes) as post, <@'@>member.groupid from [<@'@>manager], <@'@>member where <@'@>member.uid=<@'@>manager.uid");
      adminlist.DataBind();
    }

    protected void add(object sender, EventArgs e) 
    {
      #region 先删除
      // These are the values of the checked "ids" boxes. They must pass IsNumericList before being
      // put into the IN lists below.
      string ids = Fetch.Post("ids");
      if(ids!="" && Text.IsNumericList(ids))
      {
        // This must run before the delete, because its subquery finds the members through the
        // manager rows. Each member goes back to rawgroupid unless their group is 5.
        conn.ExecuteNonQuery("update [<@'@>member] set groupid=rawgroupid where groupid<>5 and uid in (select uid from [<@'@>manager] where id in(" + ids + "))");
        conn.ExecuteNonQuery("DELETE from [<@'@>manager] WHERE Id in(" + ids + ")");
      }
      #endregion

      #region 更新管理员
      // Every listed row posts a hidden "id", so each row is updated, not only changed ones. Rows
      // deleted just above match no record, so their updates do nothing.
      ids = Fetch.Post("id");
			if (ids != "")
			{
        string[] idArray = ids.Split(',');

				string sql = "";
        foreach (string id in idArray)
        {
          if (!Text.IsNumeric(id))
            continue;

          sql = "update [<@'@>manager] set ";

          // The field name matches the input drawn in AdminRoll; for id 7 it is "expirty7". An
          // empty value writes NULL, which clears the expiry.
          string expirty  = Fetch.Post("expirty" + id);
          if (expirty != "")
          {
            sql = sql + " expirty='" + Text.SqlEncode(expirty) + "' ";
          }
          else
          {
            sql += " expirty=NULL";
          }
          sql = sql + " where id=" + id;

          conn.ExecuteNonQuery(sql);
        }
			}
      #endregion

      #region 增加新的管理员
      string newuser   = Fetch.Post("newusername");
      string newexpirty = Fetch.Post("newexpirty");

			if (newuser != "") 
			{
        Kernel.Entity.User newManager = new DalroNia.Kernel.Entity.User(newuser, conn);
        // A UID of 0 means no member has that username.
        if(newManager.UID==0)
        {
          Prompt("操作终止！用户不存在。");
        }
        // The same uid may not be added twice.
        if((int)conn.ExecuteScalar("select count(1) from [<@'@>manager] where uid=" + newManager.UID)>0)
        {
          Prompt("该用户已经在列表中！");
        }
        // An empty new expiry is written as a bare NULL; any other value is quoted.
        string sql = string.Format("insert into [<@'@>manager](uid, username, expirty) values ({0}, '{1}', {2})", newManager.UID, Text.SqlEncode(newManager.Username), (newexpirty == "") ? "NULL" : "'" + Text.SqlEncode(newexpirty) + "'");
        conn.ExecuteNonQuery(sql);

        // 更新用户的组信息
        sql = "update [<@'@>member] set groupid=4, rawgroupid=" + newManager.GroupId + " where groupid <> 4 and groupid<>5 and uid=" + newManager.UID;
        // The current group goes into rawgroupid so that removal can restore it. Members already
        // in group 4 or 5 are left alone, so their saved rawgroupid is not overwritten.
        conn.ExecuteNonQuery(sql);
      }
      #endregion

      // The cached manager list is dropped so the next read rebuilds it from the table.
      CacheProvider.Remove("ManagerList");
      Prompt("列表已经成功更新！", null, "返回查看," + Fetch.CurrentUrl, Fetch.CurrentUrl);
    }

    /// <summary>
    /// This runs on ItemCreated. When a postback rebuilds items without data binding, DataItem is
    /// null and the row is skipped.
    /// </summary>
    private void AdminRoll(object sender,System.Web.UI.WebControls.RepeaterItemEventArgs e) {
      DataRowView row = e.Item.DataItem as DataRowView;
			if (row == null)
				return;

      Span   box        = e.Item.FindControl("box")      as Span;
      Anchor username   = e.Item.FindControl("username") as Anchor;
      Span   expirty    = e.Item.FindControl("expirty")  as Span;
      Span   credit     = e.Item.FindControl("credit")   as Span;
      Span   post       = e.Item.FindControl("post")     as Span;
      Span   addtime    = e.Item.FindControl("addtime")  as Span;
      Anchor permission = e.Item.FindControl("permission") as Anchor;

      // The hidden input sends every row's Id for the expiry update. The checkbox sends only
      // checked Ids, for deletion.
      box.Text = "<input type='hidden' name='id' value='" + row["Id"] + "'  /><input type='checkbox' name='ids' value='" + row["Id"] + "' />";
      username.Text   = row["username"].ToString();
      username.Href   = "member.aspx?action=alter&uid=" + row["uid"];
      credit.Text = row["credit0"].ToString();
      post.Text   = row["post"].ToString();
      addtime.Text = ((DateTime)(row["addtime"])).ToString("yyyy-MM-dd");
      // A NULL expiry turns into an empty string, so the input is drawn without a value. Otherwise
      // the date is shown as yyyy-MM-dd.
      if(row["expirty"].ToString()=="")
        expirty.Text= string.Format("<input type='text' name='expirty{0}' onclick='calendar.setHook(this)' readonly='readonly' />", row["Id"].ToString());
      else
        expirty.Text= string.Format("<input type='text' name='expirty{0}' value='{1}' onclick='calendar.setHook(this)' readonly='readonly' />", row["Id"].ToString(), ((DateTime)(row["expirty"])).ToString("yyyy-MM-dd"));
      permission.Href = "member.aspx?action=managepermission&id=" + row["Id"];
    }
		#region Web 窗体设计器生成的代码
		/// <summary>
		/// InitializeComponent runs before base.OnInit, so Load and ItemCreated are hooked before
		/// those events fire.
		/// </summary>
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
      adminlist.ItemCreated += new RepeaterItemEventHandler(AdminRoll);
		}
		#endregion
  }
}
