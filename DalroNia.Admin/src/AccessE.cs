/*
 * Admin control for registration and access settings. On first load it copies each Settings.Access
 * value into a form control or a public string. Save reads them back, parses the numeric ones with
 * int.Parse and persists them with Settings.Access.Save. The controls must be filled only on the
 * first request, because Save runs as a postback event after Load and must see the user's edits.
 * The email body and welcome message travel outside server controls: the stored text goes out
 * through public strings and comes back through Fetch.Post.
 */
namespace DalroNia.Admin
{
	using System;
	using DalroNia.Kernel;
	using DalroNia.Provider;
	using System.Web.UI.WebControls;

	/// <summary>
	/// AccessE 的摘要说明。
	/// </summary>
	public class AccessE : BaseControl
	{
		/// <summary>
		/// 页面装载时过程
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void Page_Load(object sender, System.EventArgs e)
		{
			// Skipped on postback so that stored values do not overwrite what the user typed
			// before Save reads it.
			if (!IsPostBack) 
			{
				EnabledRegistration.Checked = Settings.Access.EnabledRegistration;
				ReserveUsername.Text = Settings.Access.ReserveUsername;
				MaxLengthOfUsername.Text = Settings.Access.MaxLengthOfUsername.ToString();
				MinLengthOfUsername.Text = Settings.Access.MinLengthOfUsername.ToString();
				// Selects the radio item whose value equals the stored number; for example,
				// ActivateMode 2 selects the item with value "2". If no item matches, FindByValue
				// gives null, IndexOf gives -1 and nothing is selected.
				ActivateMode.SelectedIndex = ActivateMode.Items.IndexOf(ActivateMode.Items.FindByValue(Settings.Access.ActivateMode.ToString()));
				EmailSubject.Text = Settings.Access.EmailSubject;
				EmailBodyText = Settings.Access.EmailBody;
				PasswordGetBackMode.SelectedIndex = PasswordGetBackMode.Items.IndexOf(PasswordGetBackMode.Items.FindByValue(Settings.Access.PasswordGetBackMode.ToString()));
				WaitMinutesToPostAfterReg.Text = Settings.Access.WaitMinutesToPostAfterReg.ToString();
				MaxReeditDelayHours.Text = Settings.Access.MaxReeditDelayHours.ToString();
				CreditsForNewRegister.Text = Settings.Access.CreditsForNewRegister.ToString();
				UserTimeOut.Text = Settings.Access.UserTimeOut.ToString();
				VisitSpan.Text = Settings.Access.VisitSpan.ToString();
				PostSpan.Text = Settings.Access.PostSpan.ToString();
				SearchSpan.Text = Settings.Access.SearchSpan.ToString();
				SendWelcomeMessage.Checked = Settings.Access.SendWelcomeMessage;
				WelcomeMessageText = Settings.Access.WelcomeMessage;
			}
		}

		/// <summary>
		/// Set only on first load and left null on postback; Save reads the body from the posted
		/// field EmailBody, not from this field.
		/// </summary>
		public string EmailBodyText;

		public string WelcomeMessageText;
        			
		/// <summary>
		/// 保存用户设置
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void Save(object sender, System.EventArgs e)
		{
			Settings.Access.EnabledRegistration = EnabledRegistration.Checked;
			Settings.Access.ReserveUsername = ReserveUsername.Text;
			// int.Parse throws on empty or non-numeric text, so one bad number ends Save with an
			// exception before Settings.Access.Save is called.
			Settings.Access.MaxLengthOfUsername = int.Parse(MaxLengthOfUsername.Text);
			Settings.Access.MinLengthOfUsername = int.Parse(MinLengthOfUsername.Text);
			Settings.Access.ActivateMode = int.Parse(ActivateMode.SelectedValue);
			Settings.Access.EmailSubject = EmailSubject.Text;
			Settings.Access.EmailBody = Fetch.Post("EmailBody");
			Settings.Access.PasswordGetBackMode = int.Parse(PasswordGetBackMode.SelectedValue);
			Settings.Access.WaitMinutesToPostAfterReg = int.Parse(WaitMinutesToPostAfterReg.Text);
			Settings.Access.MaxReeditDelayHours = int.Parse(MaxReeditDelayHours.Text);
			Settings.Access.CreditsForNewRegister = int.Parse(CreditsForNewRegister.Text);
			Settings.Access.UserTimeOut = int.Parse(UserTimeOut.Text);
			Settings.Access.VisitSpan = int.Parse(VisitSpan.Text);
			Settings.Access.PostSpan = int.Parse(PostSpan.Text);
			Settings.Access.SearchSpan = int.Parse(SearchSpan.Text);
			Settings.Access.SendWelcomeMessage = SendWelcomeMessage.Checked;
			Settings.Access.WelcomeMessage = Fetch.Post("WelcomeMessage");

			// Persists only after every property is assigned; Prompt then reports success and
			// offers a link back to the current URL.
			Settings.Access.Save();
			Prompt("保存修改成功！", null, "返回查看," + Fetch.CurrentUrl);
		}

		#region Web 窗体设计器生成的代码
		protected CheckBox EnabledRegistration;
		protected CheckBox SendWelcomeMessage;
		protected TextBox ReserveUsername;
		protected TextBox MaxLengthOfUsername;
		protected TextBox MinLengthOfUsername;
		protected TextBox EmailSubject;
		protected TextBox WaitMinutesToPostAfterReg;
		protected TextBox MaxReeditDelayHours;
		protected TextBox CreditsForNewRegister;
		protected TextBox UserTimeOut;
		protected TextBox VisitSpan;
		protected TextBox PostSpan;
		protected TextBox SearchSpan;
		protected RadioButtonList ActivateMode;
		protected RadioButtonList PasswordGetBackMode;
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
			// InitializeComponent runs first so that Page_Load is attached to Load before base
			// initialization continues.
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
