/*
 * Lets an administrator view and change one moderator's permission flags, which are stored as
 * serialized XML in the Permission column of that moderator's row. Page_Load parses the row id
 * from the id query value on every request. On the first request it deserializes the stored XML,
 * or uses a default ModeratorPermission when the column is empty, and copies each flag into its
 * checkbox. Save runs on postback after Page_Load has set id. It rebuilds the object from the
 * checkboxes, writes it back as XML, evicts the cached moderator list and prompts with return
 * links.
 */
using System;
using System.Data;
using System.Web.UI.WebControls;
using DalroNia.Kernel;
using DalroNia.Kernel.Entity;
using DalroNia.Provider;

namespace DalroNia.Admin
{
	public class CModeratorPermission : BaseControl
	{
		/// <summary>
		/// Set only on the first request; as a form field it keeps its value across the postback,
		/// so Save still links back to the page the admin came from and not to this page.
		/// </summary>
		protected TextBox refurl;
        protected CheckBox AllowMoveTopics;
        protected CheckBox AllowDeleteTopics;
        protected CheckBox AllowDeleteReplies;
        protected CheckBox AllowEditTopic;
        protected CheckBox AllowEditReply;
        protected CheckBox AllowLockTopics;
        protected CheckBox AllowTopTopics;
        protected CheckBox AllowTopAllTopics;
        protected CheckBox AllowEliteTopics;
        protected CheckBox AllowDecorateTopics;
        protected CheckBox AllowUnlockTopics;
        protected CheckBox AllowUntopTopics;
        protected CheckBox AllowUneliteTopics;
        protected CheckBox AllowUndecorateTopics;
        protected CheckBox AllowOperateAdmin;
        protected CheckBox AllowOperateManager;
        protected CheckBox AllowOperateMedorator;
        /// <summary>
        /// Parsed anew on every request; Save depends on Page_Load having run first in the same
        /// request.
        /// </summary>
        private int id;

		private void Page_Load(object sender, EventArgs e) 
		{
			string moderatorId = Fetch.Get("id");
			// For example, "17" gives 17 and "x" or a missing value gives 0, which is then
			// reported as invalid.
			id = Text.IsNumeric(moderatorId) ? int.Parse(moderatorId) : 0;
			if (id == 0) Prompt("参数无效！");

			if (!IsPostBack) 
			{
				string xml = "";
				ModeratorPermission mp = null;

				IDataReader dr = conn.ExecuteReader("select Permission from [<@'@>moderator] where id=" + id);
				if (dr.Read())
					xml = dr["Permission"].ToString();
				dr.Close();

				refurl.Text = Fetch.Referrer;

				if (xml != "")
					mp = (ModeratorPermission) Serializer.XmlToObject(typeof(ModeratorPermission), xml);
				else 
                    mp = new ModeratorPermission();

                // Each checkbox pairs with the property of the same name, and Save uses the same
                // pairing in reverse, so a new flag needs a line in both places.
                AllowMoveTopics.Checked = mp.AllowMoveTopics;
                AllowDeleteTopics.Checked = mp.AllowDeleteTopics;
                AllowDeleteReplies.Checked = mp.AllowDeleteReplies;
                AllowEditTopic.Checked = mp.AllowEditTopic;
                AllowEditReply.Checked = mp.AllowEditReply;
                AllowLockTopics.Checked = mp.AllowLockTopics;
                AllowTopTopics.Checked = mp.AllowTopTopics;
                AllowTopAllTopics.Checked = mp.AllowTopAllTopics;
                AllowEliteTopics.Checked = mp.AllowEliteTopics;
                AllowDecorateTopics.Checked = mp.AllowDecorateTopics;
                AllowUnlockTopics.Checked = mp.AllowUnlockTopics;
                AllowUntopTopics.Checked = mp.AllowUntopTopics;
                AllowUneliteTopics.Checked = mp.AllowUneliteTopics;
                AllowUndecorateTopics.Checked = mp.AllowUndecorateTopics;
                AllowOperateAdmin.Checked = mp.AllowOperateAdmin;
                AllowOperateManager.Checked = mp.AllowOperateManager;
                AllowOperateMedorator.Checked = mp.AllowOperateMedorator;
			}
		}

		protected void Save(object sender , EventArgs e) 
		{
			// A fresh object is used so every stored flag comes from the posted checkboxes and
			// none from the previous XML.
			ModeratorPermission mp = new ModeratorPermission();

            mp.AllowMoveTopics = AllowMoveTopics.Checked;
            mp.AllowDeleteTopics = AllowDeleteTopics.Checked;
            mp.AllowDeleteReplies = AllowDeleteReplies.Checked;
            mp.AllowEditTopic = AllowEditTopic.Checked;
            mp.AllowEditReply = AllowEditReply.Checked;
            mp.AllowLockTopics = AllowLockTopics.Checked;
            mp.AllowTopTopics = AllowTopTopics.Checked;
            mp.AllowTopAllTopics = AllowTopAllTopics.Checked;
            mp.AllowEliteTopics = AllowEliteTopics.Checked;
            mp.AllowDecorateTopics = AllowDecorateTopics.Checked;
            mp.AllowUnlockTopics = AllowUnlockTopics.Checked;
            mp.AllowUntopTopics = AllowUntopTopics.Checked;
            mp.AllowUneliteTopics = AllowUneliteTopics.Checked;
            mp.AllowUndecorateTopics = AllowUndecorateTopics.Checked;
            mp.AllowOperateAdmin = AllowOperateAdmin.Checked;
            mp.AllowOperateManager = AllowOperateManager.Checked;
            mp.AllowOperateMedorator = AllowOperateMedorator.Checked;

			string xml = Serializer.ObjectToXml(mp); 

			conn.ExecuteNonQuery("update [<@'@>moderator] set [Permission]='" + xml + "' where id=" + id);

			// Dropping the cached moderator list makes later reads pick up the new permissions.
			CacheProvider.Remove("ModeratorList");

            // The link argument pairs a caption with a URL by a comma and separates the two links
            // with '|': one back to refurl, one to the board list.
            Prompt("保存修改成功！", null, "返回查看许可证版主列表," + refurl.Text + "|返回版面列表,structure.aspx?action=board&operation=list", null, false);
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Designer 支持所需的方法 - 不要使用代码编辑器修改
		///		此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(Page_Load);
		}
		#endregion
	}
}
