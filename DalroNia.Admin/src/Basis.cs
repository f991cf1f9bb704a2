/*
 * Admin control for the site's basic settings. On first load it copies Settings.Basis into text
 * boxes, a checkbox and a public string. Save copies them back and calls Settings.Basis.Save.
 * Every value is a string or a checkbox state, so Save does no parsing and cannot fail on number
 * format. The service-down reason goes out through ReasonOfServiceDownText and comes back from the
 * posted field ReasonOfServiceDown.
 */
namespace DalroNia.Admin
{
	using System;
	using DalroNia.Kernel;
	using DalroNia.Provider;
	using System.Web.UI.WebControls;

	/// <summary>
	/// Basis 的摘要说明。
	/// </summary>
	public class Basis : BaseControl
	{
		/// <summary>
		/// 页面装载时过程
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void Page_Load(object sender, System.EventArgs e)
		{
			// Skipped on postback so that user edits are not replaced before Save reads them.
			if (!IsPostBack) 
			{
				SerialNumber.Text = Settings.Basis.SerialNumber;
				ForumName.Text = Settings.Basis.ForumName;
				CompanyName.Text = Settings.Basis.CompanyName;
                CopyRight.Text = Settings.Basis.CopyRight;  
                ICP.Text = Settings.Basis.ICP;
				Prefix.Text = Settings.Basis.Prefix;
				Token.Text = Settings.Basis.Token;
				ServiceDown.Checked = Settings.Basis.ServiceDown;
				ReasonOfServiceDownText = Settings.Basis.ReasonOfServiceDown;
			}
		}

		/// <summary>
		/// Filled only on first load; Save reads the posted form field instead of this string.
		/// </summary>
		public string ReasonOfServiceDownText;

		/// <summary>
		/// 保存用户设置
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void Save(object sender, System.EventArgs e)
		{
			Settings.Basis.SerialNumber = SerialNumber.Text;
			Settings.Basis.ForumName = ForumName.Text;
			Settings.Basis.CompanyName = CompanyName.Text;
			Settings.Basis.CopyRight = CopyRight.Text;
			Settings.Basis.ICP = ICP.Text;
			Settings.Basis.Prefix = Prefix.Text;
			Settings.Basis.Token = Token.Text;
			Settings.Basis.ServiceDown = ServiceDown.Checked;
			Settings.Basis.ReasonOfServiceDown = Fetch.Post("ReasonOfServiceDown");

			// Called after all assignments, so the stored settings reflect this submission as a
			// whole.
			Settings.Basis.Save();
			Prompt("保存修改成功！", null, "返回查看," + Fetch.CurrentUrl);
		}

		#region Web 窗体设计器生成的代码
		protected TextBox SerialNumber;
		protected TextBox ForumName;
		protected TextBox CompanyName;
		protected TextBox CopyRight;
		protected TextBox ICP;
		protected TextBox Prefix;
		protected TextBox Token;
		protected CheckBox ServiceDown;
		/// <summary>
		/// OnInit
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInit(EventArgs e)
		{
			//
			// 初始化页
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
			this.Load += new System.EventHandler(Page_Load);
		}
		#endregion
	}
}
