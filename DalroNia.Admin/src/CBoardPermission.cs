namespace DalroNia.Admin
{
	using System;
	using System.Web.UI.WebControls;
	using System.Data;

	using DalroNia.Provider;
	using DalroNia.Kernel;
	using DalroNia.Kernel.Entity;
	using DalroNia.Kernel.Handlers;

	/// <summary>
	/// Edits the permission record named by the "id" query value, stored as serialized
	/// BoardPermission XML.
	/// </summary>
	public class CBoardPermission : BaseControl
	{
		protected TextBox refurl, LimitRequire, LimitPrice, TopicContentSize, ReplyContentSize, AttachType, AttachSizePerDay, AttachCountPerDay;
		protected CheckBox AllowAccess,AllowUpload,AllowNewVote,AllowVote,AllowNewTopic,AllowNewReply,AllowViewElite,AllowImage,AllowFlash,AllowMedia,AllowQuote,AllowCode;

		private int id;

		private void Page_Load(object sender, EventArgs e)
		{
			string sid = Fetch.Get("id");

			// A non-numeric or missing id becomes 0.
			this.id = Text.IsNumeric(sid) ? int.Parse(sid) : 0;
			if (this.id == 0)
				base.Prompt("参数无效！");

			if (!IsPostBack)
			{
				string p = "";
				int uid = 0;
				int gid = 0;
				BoardPermission pem = null;
				IDataReader reader = conn.ExecuteReader("select uid, groupid, Permission from [<@'@>permit] where id=" + this.id);
				if (reader.Read())
				{
					p = reader["Permission"].ToString();
					gid = (int)reader["groupid"];
					uid = (int)reader["uid"];
				}
				reader.Close();

				// The referrer is kept in a field so the saved prompt can link back to the
				// permission list.
				refurl.Text = Fetch.Referrer;

				// Stored XML comes first; with none, the defaults are the user's group when uid is
				// set, otherwise group gid in the board domain.
				if (p != "")
				{
					pem = (BoardPermission)Serializer.XmlToObject(typeof(BoardPermission) , p);
				}
				else if (uid > 0)
				{
					User user = new User(uid, conn);
					pem = user.Group.Permission;
				}
				else
					pem = UserHandler.GetGroup(gid, GroupDomain.Board, conn).Permission;

				LimitRequire.Text		= pem.LimitRequire.ToString();
				LimitPrice.Text			= pem.LimitPrice.ToString();
				TopicContentSize.Text	= pem.TopicContentSize.ToString();
				ReplyContentSize.Text	= pem.ReplyContentSize.ToString();
				AttachType.Text			= pem.AttachType;
				AttachSizePerDay.Text	= pem.AttachSizePerDay.ToString();
				AttachCountPerDay.Text	= pem.AttachCountPerDay.ToString();

				AllowAccess.Checked		= pem.AllowAccess;
				AllowNewVote.Checked	= pem.AllowNewVote;
				AllowVote.Checked		= pem.AllowVote;
				AllowNewTopic.Checked	= pem.AllowNewTopic;
				AllowNewReply.Checked	= pem.AllowNewReply;
				AllowViewElite.Checked	= pem.AllowViewElite;
				AllowUpload.Checked		= pem.AllowUpload;
				AllowImage.Checked		= pem.AllowImage;
				AllowFlash.Checked		= pem.AllowFlash;
				AllowMedia.Checked		= pem.AllowMedia;
				AllowQuote.Checked		= pem.AllowQuote;
				AllowCode.Checked		= pem.AllowCode;
			}
		}

		protected void Save(object sender, EventArgs e)
		{
			// A new object is built from the form only, so every field comes from what was posted.
			BoardPermission pem = new BoardPermission();
			pem.LimitRequire		= int.Parse(LimitRequire.Text);
			pem.LimitPrice			= int.Parse(LimitPrice.Text);
			pem.TopicContentSize	= int.Parse(TopicContentSize.Text);
			pem.ReplyContentSize	= int.Parse(ReplyContentSize.Text);
			pem.AttachType			= AttachType.Text;
			pem.AttachSizePerDay	= int.Parse(AttachSizePerDay.Text);
			pem.AttachCountPerDay	= int.Parse(AttachCountPerDay.Text);

			pem.AllowAccess			= AllowAccess.Checked;
			pem.AllowNewVote		= AllowNewVote.Checked;
			pem.AllowVote			= AllowVote.Checked;
			pem.AllowNewTopic		= AllowNewTopic.Checked;
			pem.AllowNewReply		= AllowNewReply.Checked;
			pem.AllowViewElite		= AllowViewElite.Checked;
			pem.AllowUpload			= AllowUpload.Checked;
			pem.AllowImage			= AllowImage.Checked;
			pem.AllowFlash			= AllowFlash.Checked;
			pem.AllowMedia			= AllowMedia.Checked;
			pem.AllowQuote			= AllowQuote.Checked;
			pem.AllowCode			= AllowCode.Checked;

			// Single quotes in the XML are doubled so the text stays one SQL string literal.
			conn.ExecuteNonQuery("update [<@'@>Permit] set [Permission]='" + Serializer.ObjectToXml(pem).Replace("'", "''") + "' where id=" + this.id);
			CacheProvider.Remove("$velsarix.providers.fileupload.filepermit");

			base.Prompt("保存修改成功！", null, "返回查看许可证列表," + refurl.Text + "|返回版面列表,structure.aspx?action=board&operation=list", null, false);
		}

		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.Load += new EventHandler(Page_Load);
		}
	}
}
