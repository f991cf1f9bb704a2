/*
 * Edits the forum's date format, time format and time zone. Page_Load selects the stored values in
 * the three lists on the first request. Save writes the selections back, parses the time zone as
 * an integer, stores them with Settings.Time.Save and shows a confirmation.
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

	public class Time : BaseControl
	{
		protected DropDownList DateFormat;
		protected RadioButtonList TimeFormat;
		protected DropDownList TimeZone;

		public void Page_Load(object sender, EventArgs e)
		{
			if (!IsPostBack)
			{
				// Each stored value is matched by its string form; a value that matches no item
				// gives index -1, and nothing is selected.
				DateFormat.SelectedIndex = DateFormat.Items.IndexOf(DateFormat.Items.FindByValue(Settings.Time.DateFormat.ToString()));
				TimeFormat.SelectedIndex = TimeFormat.Items.IndexOf(TimeFormat.Items.FindByValue(Settings.Time.TimeFormat.ToString()));
				TimeZone.SelectedIndex = TimeZone.Items.IndexOf(TimeZone.Items.FindByValue(Settings.Time.TimeZone.ToString()));
			}
		}

		public void Save(object sender, EventArgs e)
		{
			Settings.Time.DateFormat = DateFormat.SelectedValue;
			Settings.Time.TimeFormat = TimeFormat.SelectedValue;
			// The date and time formats are stored as the selected strings; only the time zone is
			// parsed, and it throws if the selected value is not an integer.
			Settings.Time.TimeZone = int.Parse(TimeZone.SelectedValue);
			Settings.Time.Save();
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
