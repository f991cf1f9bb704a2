/*
 * Edits the forum's display settings: default template, friend links, where and how online users
 * are shown, page sizes, quick post, message delay, title lengths, new-topic hours and the
 * floating user info. On the first request Page_Load copies the values from Settings.Style into
 * the controls. On postback, Save copies them back, stores them with Settings.Style.Save and shows
 * a confirmation that links back to the current URL. OnlineUsersShowAt is a bit mask, and its two
 * check boxes map to bits 2 and 4.
 */
namespace DalroNia.Admin
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;

	using DalroNia;
	using DalroNia.Kernel;
	using DalroNia.Kernel.Entity;
	using DalroNia.Kernel.Handlers;
	using DalroNia.Kernel.DALFactory;

	using DalroNia.Provider;

	public class StyleE : BaseControl
	{
		protected DropDownList DefaultTemplate;
		protected CheckBox ShowFriendLink;
        protected CheckBox EnabledQuickPost;
        protected CheckBox ShowFloatUserInfo;
        protected CheckBoxList OnlineUsersShowAt;
		protected RadioButtonList OnlineUsersShowMode;
		protected TextBox TopicPageSize;
		protected TextBox ReplyPageSize;
		protected TextBox MemberPageSize;
		protected TextBox DelayOfMessageShow;
		protected TextBox MaxLengthOfLastTopicTitleAtIndex;
		protected TextBox MaxLengthOfTopicTitleAtBoard;
		protected TextBox NewTopicLimitHours;

        public void Page_Load(object sender, EventArgs e)
		{
			if (!IsPostBack)
			{
				// The list is cleared, then rebuilt from every configured template, with the
				// current default template marked as selected.
				DefaultTemplate.Items.Clear();
				ListItem item;

				foreach (Template t in TemplateConfig.Instance.Templates)
				{
					item = new ListItem(t.Name, t.Identifier);
					if (t.Identifier == Settings.Style.DefaultTemplate)
						item.Selected = true;
					DefaultTemplate.Items.Add(item);
				}

				ShowFriendLink.Checked = Settings.Style.ShowFriendLink;

				// Loading tests fixed bits 2 and 4, while Save uses the items' Value fields. The
				// stored mask comes back the same only while those values are "2" and "4".
				OnlineUsersShowAt.Items[0].Selected = ((Settings.Style.OnlineUsersShowAt & 2) != 0);
                OnlineUsersShowAt.Items[1].Selected = ((Settings.Style.OnlineUsersShowAt & 4) != 0);

                // If the stored mode matches no item value, SelectedIndex becomes -1 and nothing
                // is selected.
                OnlineUsersShowMode.SelectedIndex = OnlineUsersShowMode.Items.IndexOf(OnlineUsersShowMode.Items.FindByValue(Settings.Style.OnlineUsersShowMode.ToString()));
				TopicPageSize.Text = Settings.Style.TopicPageSize.ToString();
				ReplyPageSize.Text = Settings.Style.ReplyPageSize.ToString();
				MemberPageSize.Text = Settings.Style.MemberPageSize.ToString();

				EnabledQuickPost.Checked = Settings.Style.EnabledQuickPost;
				DelayOfMessageShow.Text = Settings.Style.DelayOfMessageShow.ToString();
				MaxLengthOfLastTopicTitleAtIndex.Text = Settings.Style.MaxLengthOfLastTopicTitleAtIndex.ToString();
				MaxLengthOfTopicTitleAtBoard.Text = Settings.Style.MaxLengthOfTopicTitleAtBoard.ToString();
				NewTopicLimitHours.Text = Settings.Style.NewTopicLimitHours.ToString();
                ShowFloatUserInfo.Checked = Settings.Style.ShowFloatUserInfo;
			}
		}

		public void Save(object sender, EventArgs e)
		{
			Settings.Style.DefaultTemplate = DefaultTemplate.SelectedValue;
			Settings.Style.ShowFriendLink = ShowFriendLink.Checked;
			// The mask is reset to zero and then rebuilt from the boxes. With both boxes checked
			// and values 2 and 4, the result is 2 | 4 = 6.
			Settings.Style.OnlineUsersShowAt = 0;
			Settings.Style.OnlineUsersShowAt |= (OnlineUsersShowAt.Items[0].Selected ? int.Parse(OnlineUsersShowAt.Items[0].Value) : 0);
            Settings.Style.OnlineUsersShowAt |= (OnlineUsersShowAt.Items[1].Selected ? int.Parse(OnlineUsersShowAt.Items[1].Value) : 0);
            // Every int.Parse here throws on empty or non-numeric input, and then
            // Settings.Style.Save is not reached.
            Settings.Style.OnlineUsersShowMode = int.Parse(OnlineUsersShowMode.SelectedValue);
			Settings.Style.TopicPageSize = int.Parse(TopicPageSize.Text);
			Settings.Style.ReplyPageSize = int.Parse(ReplyPageSize.Text);
			Settings.Style.MemberPageSize = int.Parse(MemberPageSize.Text);
			Settings.Style.EnabledQuickPost = EnabledQuickPost.Checked;
			Settings.Style.DelayOfMessageShow = int.Parse(DelayOfMessageShow.Text);
			Settings.Style.MaxLengthOfLastTopicTitleAtIndex = int.Parse(MaxLengthOfLastTopicTitleAtIndex.Text);
			Settings.Style.MaxLengthOfTopicTitleAtBoard = int.Parse(MaxLengthOfTopicTitleAtBoard.Text);
			Settings.Style.NewTopicLimitHours = int.Parse(NewTopicLimitHours.Text);
            Settings.Style.ShowFloatUserInfo = ShowFloatUserInfo.Checked;
			Settings.Style.Save();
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
