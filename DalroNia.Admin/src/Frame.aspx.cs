using System;

namespace DalroNia.Admin
{
	/// <summary>
	/// 本页面类实现管理个人主框架无任何操作。
	/// </summary>	
    public class Frame : DalroNia.Kernel.AdminMain
	{
        #region Form Code
        public void Page_Load(object sender, EventArgs e)
		{}
		#endregion

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
			// CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
			// 不要使用代码编辑器修改它。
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
