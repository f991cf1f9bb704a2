/*
 * Admin control for attachment and watermark settings: Page_Load fills the controls from
 * Settings.Attach on the first request, and Save writes them back and persists them with
 * Settings.Attach.Save. Several settings are stored as one "a, b" string. Page_Load splits each
 * into two text boxes and Save rejoins them with ", ", so the pair order must match in both
 * methods. Numeric fields go through int.Parse, and list choices are matched by their item value.
 */
namespace DalroNia.Admin
{
	using System;
	using DalroNia.Kernel;
	using DalroNia.Provider;
	using System.Web.UI.WebControls;

	/// <summary>
	/// Attach 的摘要说明。
	/// </summary>
	public class Attach : BaseControl
	{
		/// <summary>
		/// 页面装载时过程
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void Page_Load(object sender, System.EventArgs e)
		{
			// Only the first request fills the controls, so edits made on postback reach Save
			// unchanged.
			if (!IsPostBack) 
			{
				AttachSaveAt.Text = Settings.Attach.AttachSaveAt.ToString();
				// A stored value that matches no list item leaves the list with no selection,
				// because IndexOf(null) gives -1.
				AttachSaveMode.SelectedIndex = AttachSaveMode.Items.IndexOf(AttachSaveMode.Items.FindByValue(Settings.Attach.AttachSaveMode.ToString()));
				AllowUploadTotalPerDay.Text = Settings.Attach.AllowUploadTotalPerDay.ToString();
				AllowUploadCountPerDay.Text = Settings.Attach.AllowUploadCountPerDay.ToString();
				AllowAttachSize.Text = Settings.Attach.AllowAttachSize.ToString();
				AllowAttachType.Text = Settings.Attach.AllowAttachType;
				ProtectAttachLinks.Checked = Settings.Attach.ProtectAttachLinks;
				EnableAddLogo.Checked = Settings.Attach.EnableAddLogo;
				AddLogoMod.SelectedIndex = AddLogoMod.Items.IndexOf(AddLogoMod.Items.FindByValue(Settings.Attach.AddLogoMod.ToString()));
				LogoPlace.SelectedIndex = LogoPlace.Items.IndexOf(LogoPlace.Items.FindByValue(Settings.Attach.LogoPlace.ToString()));
				KeepPics.Checked = Settings.Attach.KeepPics;
				// The first comma-separated part goes to the H box and the second to the W box;
				// for example, "600, 800" gives H "600" and W "800". A stored string with no comma
				// makes index 1 throw IndexOutOfRangeException.
				KeppPicsSizeH.Text = Settings.Attach.KeppPicsSize.Split(',')[0].Trim();
				KeppPicsSizeW.Text = Settings.Attach.KeppPicsSize.Split(',')[1].Trim();
				AddText.Text = Settings.Attach.AddText;
				// The order here is the reverse of KeppPicsSize: the first part fills the W box
				// and the second fills the H box.
				AddTextInfoW.Text = Settings.Attach.AddTextInfo.Split(',')[0].Trim();
				AddTextInfoH.Text = Settings.Attach.AddTextInfo.Split(',')[1].Trim();
				// AddTextFace is matched by its string value as stored, unlike the numeric lists
				// above, which go through ToString.
				AddTextFace.SelectedIndex = AddTextFace.Items.IndexOf(AddTextFace.Items.FindByValue(Settings.Attach.AddTextFace));
				AddTextSize.Text = Settings.Attach.AddTextSize.ToString();
				AddTextColor.Text = Settings.Attach.AddTextColor;
				LogoPath.Text = Settings.Attach.LogoPath;
				LogoPlace0W.Text = Settings.Attach.LogoPlace0.Split(',')[0].Trim();
				LogoPlace0H.Text = Settings.Attach.LogoPlace0.Split(',')[1].Trim();
				LogoPathW.Text = Settings.Attach.LogoPathW.ToString();
				LogoPathH.Text = Settings.Attach.LogoPathH.ToString();
				MaxUploadImageWidth.Text = Settings.Attach.MaxUploadImageWidth.ToString();
			}
		}

		/// <summary>
		/// 保存用户设置
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void Save(object sender, System.EventArgs e)
		{
			Settings.Attach.AttachSaveAt = AttachSaveAt.Text;
			Settings.Attach.AttachSaveMode = int.Parse(AttachSaveMode.SelectedValue);
			Settings.Attach.AllowUploadTotalPerDay = int.Parse(AllowUploadTotalPerDay.Text);
			Settings.Attach.AllowUploadCountPerDay = int.Parse(AllowUploadCountPerDay.Text);
			Settings.Attach.AllowAttachSize = int.Parse(AllowAttachSize.Text);
			Settings.Attach.AllowAttachType = AllowAttachType.Text;
			Settings.Attach.ProtectAttachLinks = ProtectAttachLinks.Checked;
			Settings.Attach.EnableAddLogo = EnableAddLogo.Checked;
			Settings.Attach.AddLogoMod = int.Parse(AddLogoMod.SelectedValue);
			Settings.Attach.LogoPlace = int.Parse(LogoPlace.SelectedValue);
			Settings.Attach.KeepPics = KeepPics.Checked;
			// Rebuilds the pair in the same H-then-W order that Page_Load splits, so "600" and
			// "800" are saved as "600, 800"; Trim on load removes the added space.
			Settings.Attach.KeppPicsSize = KeppPicsSizeH.Text + ", " + KeppPicsSizeW.Text;
			Settings.Attach.AddText = AddText.Text;
			// W comes first here, matching the split order for AddTextInfo in Page_Load.
			Settings.Attach.AddTextInfo = AddTextInfoW.Text + ", " + AddTextInfoH.Text;
			Settings.Attach.AddTextFace = AddTextFace.SelectedValue;
			Settings.Attach.AddTextSize = int.Parse(AddTextSize.Text);
			Settings.Attach.AddTextColor = AddTextColor.Text;
			Settings.Attach.LogoPath = LogoPath.Text;
			// W comes first, matching the split order for LogoPlace0 in Page_Load.
			Settings.Attach.LogoPlace0 = LogoPlace0W.Text + ", " + LogoPlace0H.Text;
			Settings.Attach.LogoPathW = int.Parse(LogoPathW.Text);
			Settings.Attach.LogoPathH = int.Parse(LogoPathH.Text);
			// An empty or non-numeric box in any int.Parse call throws, and Save stops before
			// Settings.Attach.Save runs.
			Settings.Attach.MaxUploadImageWidth = int.Parse(MaxUploadImageWidth.Text);

			Settings.Attach.Save();
			Prompt("保存修改成功！", null, "返回查看," + Fetch.CurrentUrl);
		}

		#region Web 窗体设计器生成的代码
		protected TextBox AttachSaveAt;
		protected TextBox AllowUploadTotalPerDay;
		protected TextBox AllowUploadCountPerDay;
		protected TextBox AllowAttachSize;
		protected TextBox AllowAttachType;
		protected CheckBox ProtectAttachLinks;
		protected CheckBox EnableAddLogo;
		protected RadioButtonList AddLogoMod;
		protected RadioButtonList LogoPlace;
		protected CheckBox KeepPics;
		protected TextBox KeppPicsSizeH;
		protected TextBox KeppPicsSizeW;
		protected TextBox AddText;
		protected TextBox AddTextInfoW;
		protected TextBox AddTextInfoH;
		protected DropDownList AddTextFace;
		protected TextBox AddTextSize;
		protected TextBox AddTextColor;
		protected TextBox LogoPath;
		protected TextBox LogoPlace0W;
		protected TextBox LogoPlace0H;
		protected TextBox LogoPathW;
		protected TextBox LogoPathH;
		protected TextBox MaxUploadImageWidth;
		protected RadioButtonList AttachSaveMode;
		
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
			// InitializeComponent attaches Page_Load to Load before base initialization continues.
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
