/*
 * Edits the settings for the verification code image: which character sets are enabled, size,
 * font, style and impurity. EnabledCode is stored as a bit mask whose five bits (1, 2, 4, 8, 16)
 * map to the five check boxes. Page_Load loads the stored values into the controls on the first
 * request. Save rebuilds the mask, parses the numeric fields, persists them with
 * Settings.Verifier.Save and shows a confirmation.
 */
namespace DalroNia.Admin
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;

	using DalroNia;
	using DalroNia.Kernel;
	using DalroNia.Provider;

	public class Verifier : BaseControl
	{
		protected CheckBoxList	EnabledCode;
		protected TextBox		Width;
		protected TextBox		Height;
		protected TextBox		FontSize;
		protected TextBox		Impurity;
		protected DropDownList	FontFamily;
		protected CheckBox		Bold;
		protected CheckBox		Italic;


		public void Page_Load(object sender, EventArgs e)
		{
			if (!IsPostBack)
			{
				// Item n is checked when bit 2 to the power n is set. For example, mask 5 (binary
				// 101) checks items 0 and 2.
				EnabledCode.Items[0].Selected = (Settings.Verifier.EnabledCode & 1) != 0;
				EnabledCode.Items[1].Selected = (Settings.Verifier.EnabledCode & 2) != 0;
				EnabledCode.Items[2].Selected = (Settings.Verifier.EnabledCode & 4) != 0;
				EnabledCode.Items[3].Selected = (Settings.Verifier.EnabledCode & 8) != 0;
				EnabledCode.Items[4].Selected = (Settings.Verifier.EnabledCode & 16) != 0;

				Width.Text = Settings.Verifier.Width.ToString();
				Height.Text = Settings.Verifier.Height.ToString();
				FontFamily.SelectedIndex = FontFamily.Items.IndexOf(FontFamily.Items.FindByValue(Settings.Verifier.FontFamily.ToString()));
				FontSize.Text = Settings.Verifier.FontSize.ToString();
				Bold.Checked = Settings.Verifier.Bold;
				Italic.Checked = Settings.Verifier.Italic;
				Impurity.Text = Settings.Verifier.Impurity.ToString();
			}
		}

		public void Save(object sender, EventArgs e)
		{
			// The mask is built by OR-ing in the Value of each checked item. For example, items 0
			// and 2 checked with values 1 and 4 give 5. A round trip with Page_Load holds only
			// while the item values equal the bits it tests.
			int code = 0;
			code |= EnabledCode.Items[0].Selected ? int.Parse(EnabledCode.Items[0].Value) : 0;
			code |= EnabledCode.Items[1].Selected ? int.Parse(EnabledCode.Items[1].Value) : 0;
			code |= EnabledCode.Items[2].Selected ? int.Parse(EnabledCode.Items[2].Value) : 0;
			code |= EnabledCode.Items[3].Selected ? int.Parse(EnabledCode.Items[3].Value) : 0;
			code |= EnabledCode.Items[4].Selected ? int.Parse(EnabledCode.Items[4].Value) : 0;
			Settings.Verifier.EnabledCode = code;

			// Width, height, font size and impurity are parsed with int.Parse, which throws on
			// non-numeric text before Settings.Verifier.Save runs.
			Settings.Verifier.Width = int.Parse(Width.Text);
			Settings.Verifier.Height = int.Parse(Height.Text);
			Settings.Verifier.FontFamily = FontFamily.SelectedValue;
			Settings.Verifier.FontSize = int.Parse(FontSize.Text);
			Settings.Verifier.Bold = Bold.Checked;
			Settings.Verifier.Italic = Italic.Checked;
			Settings.Verifier.Impurity = int.Parse(Impurity.Text);

			Settings.Verifier.Save();
			Prompt("保存修改成功！" , null , "返回查看," + Fetch.CurrentUrl , null , false);
		}

		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{
			Load += new EventHandler(Page_Load);
		}
	}
}
