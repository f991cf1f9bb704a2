/*
 * Merges one user account into another from an admin form: reads the source and dest usernames,
 * prompts when either is empty or not found, then calls UtilityHandler.TransferUser and prompts
 * success with a link back to the current page.
 */
using System;
using DalroNia.Provider;
using DalroNia.Kernel;
using DalroNia.Kernel.Entity;
using DalroNia.Kernel.Handlers;

namespace DalroNia.Admin {
	public class Combine:BaseControl{
		private void Page_Load(object sender, EventArgs e) {
		}

		protected void Post(object sender,EventArgs e){
			string source=Fetch.Post("source");
			string dest=Fetch.Post("dest");
			if (source=="") Prompt("请输入源用户名");
			if (dest=="") Prompt("请输入目的用户名");
			User userSource=new User(source,conn);
			if (!userSource.Exists) Prompt("源用户不存在");
			User userDest=new User(dest,conn);
			if (!userDest.Exists) Prompt("目的用户不存在");

			// Source and target UIDs differ here, and the target keeps its existing username.
			UtilityHandler.TransferUser(userSource.UID,userDest.UID,userDest.Username,conn);
			Prompt("合并用户成功",null,"返回继续,"+Fetch.CurrentUrl);
		}

		#region Web 窗体设计器生成的代码
		protected override void OnInit(EventArgs e) {
			// CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent() {
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
