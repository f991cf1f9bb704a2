/*
 * Shows and saves the permission set of one manager record as an admin form. On the first request,
 * Page_Load reads the XML stored in the record's Permission column and turns it into a
 * ManagePermission object, or uses a new one when the column is empty. It then copies every
 * setting into a matching check box, text box or list item. When the form posts back, Save builds
 * a fresh ManagePermission from those controls and writes it back as XML to the same record. It
 * then clears the cached manager list. Both methods rely on the id field, which Page_Load sets on
 * every request before the Save click handler runs.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data;
using DalroNia.Provider;
using DalroNia.Components;
using DalroNia.Kernel.Entity;
using DalroNia.Kernel;

namespace DalroNia.Admin
{
    /// <summary>
    /// Edits one row of the manager table. The permission set is stored there as XML of a
    /// ManagePermission object.
    /// </summary>
    public class CManagePermission : BaseControl
    {
        /// <summary>
        /// Holds the referrer across postbacks; Save puts its text after the success message so the
        /// prompt can link back.
        /// </summary>
        protected TextBox refurl;
        /// <summary>
        /// The numeric limits round-trip as decimal text: Page_Load writes them with ToString, and
        /// Save reads them back with int.Parse.
        /// </summary>
        protected TextBox SignatureSize;
        protected TextBox MessageSize;
        protected TextBox FavouriteCount;
        protected TextBox FriendCount;
        protected TextBox LimitRequire;
        protected TextBox LimitPrice;
        protected TextBox TopicContentSize;
        protected TextBox ReplyContentSize;
        /// <summary>
        /// Unlike the other text boxes, AttachType is copied as a raw string in both directions,
        /// with no parsing or checking.
        /// </summary>
        protected TextBox AttachType;
        protected TextBox AttachSizePerDay;
        protected TextBox AttachCountPerDay;
        /// <summary>
        /// Each check box maps one-to-one onto a bool property, in the Normal group up to AllowCode
        /// and in the Moderator group from AllowMoveTopics on.
        /// </summary>
        protected CheckBox AllowAccessForum;
        protected CheckBox AllowViewUserInfo;
        protected CheckBox AllowFade;
        protected CheckBox AllowChangeStyle;
        protected CheckBox AllowViewOnlineList;
        protected CheckBox AllowViewUserList;
        protected CheckBox AllowViewIP;
        protected CheckBox AllowViewAttachList;
        protected CheckBox AllowCustomHonor;
        protected CheckBox AllowSendMessage;
        protected CheckBox AllowAccess;
        protected CheckBox AllowNewVote;
        protected CheckBox AllowVote;
        protected CheckBox AllowNewTopic;
        protected CheckBox AllowNewReply;
        protected CheckBox AllowViewElite;
        protected CheckBox AllowUpload;
        protected CheckBox AllowImage;
        protected CheckBox AllowFlash;
        protected CheckBox AllowMedia;
        protected CheckBox AllowQuote;
        protected CheckBox AllowCode;
        protected CheckBox AllowMoveTopics;
        protected CheckBox AllowDeleteTopics;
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
        /// <summary>
        /// As a radio list it posts back at most one selected item, so the mask rebuilt in Save
        /// holds ByName, ByDate or neither.
        /// </summary>
        protected RadioButtonList UserSearch;
        /// <summary>
        /// Check box lists allow any mix of items, so every combination of these bits can be saved.
        /// </summary>
        protected CheckBoxList UserCustomFace;
        protected CheckBoxList UserSignature;
        /// <summary>
        /// Set from the request in every Page_Load, including postbacks, so Save sees the same
        /// record id that was loaded.
        /// </summary>
        private int id;

        /// <summary>
        /// Runs before any postback event handler such as Save, which is why id is already parsed
        /// when Save builds its update.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            string i = Fetch.Get("id");
            // A missing or non-numeric id becomes 0 and shows a prompt. Loading still goes ahead
            // and finds no row, so default permissions are displayed.
            this.id = Text.IsNumeric(i) ? int.Parse(i) : 0;
            if (id == 0)
                Prompt("参数无效！");
            // Filling the controls only on the first request keeps the values the user posted;
            // refilling on postback would overwrite their edits before Save reads them.
            if (!this.IsPostBack)
            {
                string s = "";
                ManagePermission ps = null;
                // The reader is closed before deserializing so the connection is free again for
                // later commands.
                IDataReader reader = conn.ExecuteReader("select Permission from [<@'@>manager] where id=" + id);
                // Only the first row is read; if no row matches, s stays empty and the default
                // object is used.
                if (reader.Read())
                {
                    s = reader["Permission"].ToString();
                }
                reader.Close();
                // The referrer is kept in a server TextBox so it survives the postback. Save later
                // uses it as the link back to the list.
                refurl.Text = Fetch.Referrer;
                // An empty or missing Permission column falls back to a new ManagePermission and
                // its default values.
                if (s != "")
                {
                    // The XML has to match the shape of ManagePermission, since the result is cast
                    // straight to that type.
                    ps = (ManagePermission)Serializer.XmlToObject(typeof(ManagePermission), s);
                }
                else
                {
                    ps = new ManagePermission();
                }

                // The following block copies the Normal group of settings into the form, one
                // control per property.
                AllowAccessForum.Checked = ps.Normal.AllowAccessForum;
                AllowViewUserInfo.Checked = ps.Normal.AllowViewUserInfo;
                AllowFade.Checked = ps.Normal.AllowFade;
                AllowChangeStyle.Checked = ps.Normal.AllowChangeStyle;
                AllowViewOnlineList.Checked = ps.Normal.AllowViewOnlineList;
                AllowViewUserList.Checked = ps.Normal.AllowViewUserList;
                AllowViewIP.Checked = ps.Normal.AllowViewIP;
                AllowViewAttachList.Checked = ps.Normal.AllowViewAttachList;
                AllowCustomHonor.Checked = ps.Normal.AllowCustomHonor;
                AllowSendMessage.Checked = ps.Normal.AllowSendMessage;
                // UserSearch, UserCustomFace and UserSignature are bit masks. Item k of each list
                // maps to bit 2^k, so the list order must match the bit order.
                UserSearch.Items[0].Selected = (ps.Normal.UserSearch & (int)OperateUserSearch.ByName) != 0;
                UserSearch.Items[1].Selected = (ps.Normal.UserSearch & (int)OperateUserSearch.ByDate) != 0;
                UserCustomFace.Items[0].Selected = (ps.Normal.UserCustomFace & (int)OperateUserCustomFace.Default) != 0;
                UserCustomFace.Items[1].Selected = (ps.Normal.UserCustomFace & (int)OperateUserCustomFace.Custom) != 0;
                UserCustomFace.Items[2].Selected = (ps.Normal.UserCustomFace & (int)OperateUserCustomFace.Remote) != 0;
                UserSignature.Items[0].Selected = (ps.Normal.UserSignature & (int)OperateUserSignature.Text) != 0;
                UserSignature.Items[1].Selected = (ps.Normal.UserSignature & (int)OperateUserSignature.Forum) != 0;
                UserSignature.Items[2].Selected = (ps.Normal.UserSignature & (int)OperateUserSignature.HTML) != 0;
                UserSignature.Items[3].Selected = (ps.Normal.UserSignature & (int)OperateUserSignature.Code) != 0;
                // For example, a stored SignatureSize of 200 shows as the text "200", and Save
                // turns it back into 200.
                SignatureSize.Text = (ps.Normal.SignatureSize).ToString();
                MessageSize.Text = (ps.Normal.MessageSize).ToString();
                FavouriteCount.Text = (ps.Normal.FavouriteCount).ToString();
                FriendCount.Text = (ps.Normal.FriendCount).ToString();
                LimitRequire.Text = (ps.Normal.LimitRequire).ToString();
                LimitPrice.Text = (ps.Normal.LimitPrice).ToString();
                TopicContentSize.Text = (ps.Normal.TopicContentSize).ToString();
                ReplyContentSize.Text = (ps.Normal.ReplyContentSize).ToString();
                AttachType.Text = ps.Normal.AttachType;
                AttachSizePerDay.Text = (ps.Normal.AttachSizePerDay).ToString();
                AttachCountPerDay.Text = (ps.Normal.AttachCountPerDay).ToString();
                AllowAccess.Checked = ps.Normal.AllowAccess;
                AllowNewVote.Checked = ps.Normal.AllowNewVote;
                AllowVote.Checked = ps.Normal.AllowVote;
                AllowNewTopic.Checked = ps.Normal.AllowNewTopic;
                AllowNewReply.Checked = ps.Normal.AllowNewReply;
                AllowViewElite.Checked = ps.Normal.AllowViewElite;
                AllowUpload.Checked = ps.Normal.AllowUpload;
                AllowImage.Checked = ps.Normal.AllowImage;
                AllowFlash.Checked = ps.Normal.AllowFlash;
                AllowMedia.Checked = ps.Normal.AllowMedia;
                AllowQuote.Checked = ps.Normal.AllowQuote;
                AllowCode.Checked = ps.Normal.AllowCode;
                // From here on the controls reflect the Moderator group, which Save writes back in
                // the same order.
                AllowMoveTopics.Checked = ps.Moderator.AllowMoveTopics;
                AllowDeleteTopics.Checked = ps.Moderator.AllowDeleteTopics;
                AllowEditTopic.Checked = ps.Moderator.AllowEditTopic;
                AllowEditReply.Checked = ps.Moderator.AllowEditReply;
                AllowLockTopics.Checked = ps.Moderator.AllowLockTopics;
                AllowTopTopics.Checked = ps.Moderator.AllowTopTopics;
                AllowTopAllTopics.Checked = ps.Moderator.AllowTopAllTopics;
                AllowEliteTopics.Checked = ps.Moderator.AllowEliteTopics;
                AllowDecorateTopics.Checked = ps.Moderator.AllowDecorateTopics;
                AllowUnlockTopics.Checked = ps.Moderator.AllowUnlockTopics;
                AllowUntopTopics.Checked = ps.Moderator.AllowUntopTopics;
                AllowUneliteTopics.Checked = ps.Moderator.AllowUneliteTopics;
                AllowUndecorateTopics.Checked = ps.Moderator.AllowUndecorateTopics;
                AllowOperateAdmin.Checked = ps.Moderator.AllowOperateAdmin;
                AllowOperateManager.Checked = ps.Moderator.AllowOperateManager;
            }
        }

        /// <summary>
        /// Builds a completely new permission object from the posted controls, then replaces the
        /// stored XML and clears the cache, in that order.
        /// </summary>
        protected void Save(object sender, EventArgs e)
        {
            // Any ManagePermission property that has no control on this form keeps its constructor
            // default when saved, whatever the record held before.
            ManagePermission ps = new ManagePermission();
            ps.Normal.AllowAccessForum = AllowAccessForum.Checked;
            ps.Normal.AllowViewUserInfo = AllowViewUserInfo.Checked;
            ps.Normal.AllowFade = AllowFade.Checked;
            ps.Normal.AllowChangeStyle = AllowChangeStyle.Checked;
            ps.Normal.AllowViewOnlineList = AllowViewOnlineList.Checked;
            ps.Normal.AllowViewUserList = AllowViewUserList.Checked;
            ps.Normal.AllowViewIP = AllowViewIP.Checked;
            ps.Normal.AllowViewAttachList = AllowViewAttachList.Checked;
            ps.Normal.AllowCustomHonor = AllowCustomHonor.Checked;
            ps.Normal.AllowSendMessage = AllowSendMessage.Checked;
            // Rebuilds the masks from the list items. For example, selecting items 0 and 2 of
            // UserSignature gives 1|4 = 5.
            int i = 0;
            // For example, if only the first UserSearch item is selected, i ends up equal to
            // OperateUserSearch.ByName; with neither selected it stays 0.
            i |= (UserSearch.Items[0].Selected ? (int)OperateUserSearch.ByName : 0);
            i |= (UserSearch.Items[1].Selected ? (int)OperateUserSearch.ByDate : 0);
            ps.Normal.UserSearch = i;
            // i is reset before each mask so that bits from one list never leak into the next.
            i = 0;
            i |= (UserCustomFace.Items[0].Selected ? (int)OperateUserCustomFace.Default : 0);
            i |= (UserCustomFace.Items[1].Selected ? (int)OperateUserCustomFace.Custom : 0);
            i |= (UserCustomFace.Items[2].Selected ? (int)OperateUserCustomFace.Remote : 0);
            ps.Normal.UserCustomFace = i;
            i = 0;
            i |= (UserSignature.Items[0].Selected ? (int)OperateUserSignature.Text : 0);
            i |= (UserSignature.Items[1].Selected ? (int)OperateUserSignature.Forum : 0);
            i |= (UserSignature.Items[2].Selected ? (int)OperateUserSignature.HTML : 0);
            i |= (UserSignature.Items[3].Selected ? (int)OperateUserSignature.Code : 0);
            ps.Normal.UserSignature = i;
            // int.Parse throws on an empty or non-numeric field, so nothing is saved unless every
            // numeric box holds a valid integer.
            ps.Normal.SignatureSize = int.Parse(SignatureSize.Text);
            ps.Normal.MessageSize = int.Parse(MessageSize.Text);
            ps.Normal.FavouriteCount = int.Parse(FavouriteCount.Text);
            ps.Normal.FriendCount = int.Parse(FriendCount.Text);
            ps.Normal.LimitRequire = int.Parse(LimitRequire.Text);
            ps.Normal.LimitPrice = int.Parse(LimitPrice.Text);
            ps.Normal.TopicContentSize = int.Parse(TopicContentSize.Text);
            ps.Normal.ReplyContentSize = int.Parse(ReplyContentSize.Text);
            // Stored exactly as typed, including an empty string.
            ps.Normal.AttachType = AttachType.Text;
            ps.Normal.AttachSizePerDay = int.Parse(AttachSizePerDay.Text);
            ps.Normal.AttachCountPerDay = int.Parse(AttachCountPerDay.Text);
            ps.Normal.AllowAccess = AllowAccess.Checked;
            ps.Normal.AllowNewVote = AllowNewVote.Checked;
            ps.Normal.AllowVote = AllowVote.Checked;
            ps.Normal.AllowNewTopic = AllowNewTopic.Checked;
            ps.Normal.AllowNewReply = AllowNewReply.Checked;
            ps.Normal.AllowViewElite = AllowViewElite.Checked;
            ps.Normal.AllowUpload = AllowUpload.Checked;
            ps.Normal.AllowImage = AllowImage.Checked;
            ps.Normal.AllowFlash = AllowFlash.Checked;
            ps.Normal.AllowMedia = AllowMedia.Checked;
            ps.Normal.AllowQuote = AllowQuote.Checked;
            ps.Normal.AllowCode = AllowCode.Checked;
            ps.Moderator.AllowMoveTopics = AllowMoveTopics.Checked;
            ps.Moderator.AllowDeleteTopics = AllowDeleteTopics.Checked;
            ps.Moderator.AllowEditTopic = AllowEditTopic.Checked;
            ps.Moderator.AllowEditReply = AllowEditReply.Checked;
            ps.Moderator.AllowLockTopics = AllowLockTopics.Checked;
            ps.Moderator.AllowTopTopics = AllowTopTopics.Checked;
            ps.Moderator.AllowTopAllTopics = AllowTopAllTopics.Checked;
            ps.Moderator.AllowEliteTopics = AllowEliteTopics.Checked;
            ps.Moderator.AllowDecorateTopics = AllowDecorateTopics.Checked;
            ps.Moderator.AllowUnlockTopics = AllowUnlockTopics.Checked;
            ps.Moderator.AllowUntopTopics = AllowUntopTopics.Checked;
            ps.Moderator.AllowUneliteTopics = AllowUneliteTopics.Checked;
            ps.Moderator.AllowUndecorateTopics = AllowUndecorateTopics.Checked;
            ps.Moderator.AllowOperateAdmin = AllowOperateAdmin.Checked;
            ps.Moderator.AllowOperateManager = AllowOperateManager.Checked;
            // The whole permission object is serialized and written over the old XML. Every field
            // comes from the form, so none of the stored values carry over.
            conn.ExecuteNonQuery("update [<@'@>manager] set [Permission]='" + Text.SqlEncode(Serializer.ObjectToXml(ps)) + "' where id=" + id);
            // The manager list is cached, so it must be cleared for the new permissions to take
            // effect.
            CacheProvider.Remove("ManagerList");
            // Runs only after the update and cache removal have both completed without throwing.
            Prompt("保存修改成功！", null, "返回查看超级版主列表," + refurl.Text, null, false);



        }
        #region Web 窗体设计器生成的代码
        /// <summary>
        /// InitializeComponent attaches Page_Load to the Load event here, before base.OnInit, so
        /// the handler is in place well before the Load event fires.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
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
