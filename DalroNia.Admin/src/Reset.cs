/*
 * Changes the signed-in administrator's password. Modify checks that the new and confirm fields
 * match, and compares the MD5 of the old password with the stored hash. It then writes the MD5 of
 * the new password and drops the cached "AdministratorList" so the change is read back.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DalroNia.Provider;
using DalroNia.Kernel;

namespace DalroNia.Admin
{
  public class Reset : BaseControl
  {
    private void Page_Load(object sender, System.EventArgs e)
    {
    }

    protected void Modify(object sender, EventArgs e)
    {
      if(Fetch.Post("newpassword") != Fetch.Post("confirmpassword"))
      {
        Prompt("新密码和确认密码不一致");
      }
      // The stored password is an MD5 hash, so the typed old password is hashed before comparing.
      if(Text.MD5(Fetch.Post("oldpassword")) != administrator.Password)
      {
        Prompt("旧密码不正确");
      }
      conn.ExecuteNonQuery("update [<@'@>administrator] set [password]='" + Text.MD5(Fetch.Post("newpassword")) + "' where [uid]=" + administrator.UID);
      // The cached administrator list would still hold the old hash until it is removed here.
      CacheProvider.Remove("AdministratorList");
      Prompt("重置密码成功！",null,"返回上一页," + Fetch.CurrentUrl,null);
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
		}
		#endregion
  }
 }
