/*
 * Admin control for the service mail account. On the first request it shows Settings.Service's
 * mail address, mail password and SMTP server address in text boxes. Save writes the three values
 * back and persists them with Settings.Service.Save.
 */
namespace DalroNia.Admin
{
	using System;
	using DalroNia.Kernel;
	using DalroNia.Provider;
	using System.Web.UI.WebControls;

	/// <summary>
	/// Service 的摘要说明。
	/// </summary>
	public class Service : BaseControl
	{
		/// <summary>
		/// 页面装载时过程
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void Page_Load(object sender, System.EventArgs e)
		{
			// Only the first request fills the boxes, so posted edits survive until Save reads
			// them.
			if (!IsPostBack) 
			{
				ServiceMail.Text = Settings.Service.ServiceMail;
				PasswordOfServiceMail.Text = Settings.Service.PasswordOfServiceMail;
				SmtpServerAddress.Text = Settings.Service.SmtpServerAddress;
			}
		}

		/// <summary>
		/// 保存用户设置
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void Save(object sender, System.EventArgs e)
		{
			Settings.Service.ServiceMail = ServiceMail.Text;
			Settings.Service.PasswordOfServiceMail = PasswordOfServiceMail.Text;
			Settings.Service.SmtpServerAddress = SmtpServerAddress.Text;
			
			// Persists only after all three values are assigned, then shows the success prompt
			// with a link back to the current URL.
			Settings.Service.Save();
			Prompt("保存修改成功！", null, "返回查看," + Fetch.CurrentUrl);
		}

		#region Web 窗体设计器生成的代码
		protected TextBox ServiceMail;
		protected TextBox PasswordOfServiceMail;
		protected TextBox SmtpServerAddress;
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
