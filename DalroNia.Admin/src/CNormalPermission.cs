/*
 * Edits the permissions of one user group, named by the groupid query value and stored as
 * serialized NormalPermission XML in that group row's Permission column. On the first request,
 * Page_Load reads the XML, or uses a new NormalPermission when the column is empty, and copies
 * each value into the control with the same name. Bit-flag fields are spread across list items.
 * Save builds a fresh object from the posted controls only, ORs the ticked items back into flag
 * integers, writes the XML to the same row and drops the UserGroup cache. Page_Load sets id on
 * every request, before Save runs in a postback, so both work on the same row.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DalroNia.Provider;
using DalroNia.Kernel;
using DalroNia.Kernel.Entity;

namespace DalroNia.Admin
{
  public class CNormalPermission : BaseControl 
  {
    int id;

    /// <summary>
    /// Holds the referrer from the first request, so Save's prompt can link back to it after the
    /// postback, when the referrer would be this page itself.
    /// </summary>
    protected TextBox refurl;

    protected TextBox SignatureSize;
    protected TextBox MessageSize;
    protected TextBox FavouriteCount;
    protected TextBox FriendCount;

    protected TextBox LimitRequire;
    protected TextBox LimitPrice;
    protected TextBox TopicContentSize;
    protected TextBox ReplyContentSize;
    protected TextBox AttachType;
    protected TextBox AttachSizePerDay;
    protected TextBox AttachCountPerDay;

    protected CheckBox AllowAccessForum;
    protected CheckBox AllowAccess;
    protected CheckBox AllowViewUserInfo;
    protected CheckBox AllowNewVote;
    protected CheckBox AllowFade;
    protected CheckBox AllowVote;
    protected CheckBox AllowNewTopic;
    protected CheckBox AllowChangeStyle;
    protected CheckBox AllowViewElite;
    protected CheckBox AllowViewOnlineList;
    protected CheckBox AllowViewUserList;
    protected CheckBox AllowViewIP;
    protected CheckBox AllowViewAttachList;
    protected CheckBox AllowCustomHonor;
    protected CheckBox AllowSendMessage;
    protected CheckBox AllowNewReply;
    protected CheckBox AllowUpload;
    protected CheckBox AllowImage;
    protected CheckBox AllowFlash;
    protected CheckBox AllowMedia;
    protected CheckBox AllowQuote;
    protected CheckBox AllowCode;

    protected RadioButtonList UserSearch;
    protected CheckBoxList UserCustomFace;
    protected CheckBoxList UserSignature;

    private void Page_Load(object sender, EventArgs e)
    {
      string nid = Fetch.Get("groupid");
      // A missing or non-numeric groupid becomes 0, which triggers the invalid-parameter prompt.
      id = Text.IsNumeric(nid) ? int.Parse(nid) : 0;
      if(id==0){ Prompt("参数无效！");}

      // 在第一次打开页面时的信息从数据库中读出并显示出来
			if (!IsPostBack)
			{
        string permissions = "";
        NormalPermission normalPermission = null;

        // If no row matches, permissions stays empty and the defaults below are used.
        IDataReader dr = conn.ExecuteReader("select Permission from [<@'@>group] where id=" + id);
        if (dr.Read())
        {
          permissions = dr["Permission"].ToString();
        }
        dr.Close();
        
        refurl.Text = Fetch.Referrer;
        // An empty column means no rights were stored yet, so a new NormalPermission supplies the
        // type's default values.
        if(permissions != "")
          normalPermission = (NormalPermission)Serializer.XmlToObject(typeof(NormalPermission),permissions);
        else
          normalPermission = new NormalPermission();

        // Save reads each control back into the property with the same name, so a new property
        // needs a line in both methods.
        AllowAccessForum.Checked = normalPermission.AllowAccessForum;
        AllowViewUserInfo.Checked = normalPermission.AllowViewUserInfo;
        AllowFade.Checked = normalPermission.AllowFade;
        AllowChangeStyle.Checked = normalPermission.AllowChangeStyle;
        AllowViewOnlineList.Checked = normalPermission.AllowViewOnlineList;
        AllowViewUserList.Checked = normalPermission.AllowViewUserList;
        AllowViewIP.Checked = normalPermission.AllowViewIP;
        AllowViewAttachList.Checked = normalPermission.AllowViewAttachList;
        AllowCustomHonor.Checked = normalPermission.AllowCustomHonor;
        AllowSendMessage.Checked = normalPermission.AllowSendMessage;

        // UserSearch, UserCustomFace and UserSignature are bit sets. A list item is selected when
        // its flag's bit is set in the stored integer, so item order must match the flag order
        // used here and in Save.
        UserSearch.Items[0].Selected = ((normalPermission.UserSearch & (int)OperateUserSearch.ByName  ) !=0);        
        UserSearch.Items[1].Selected = ((normalPermission.UserSearch & (int)OperateUserSearch.ByDate ) !=0);

        UserCustomFace.Items[0].Selected = ((normalPermission.UserCustomFace & (int)OperateUserCustomFace.Default ) != 0);
        UserCustomFace.Items[1].Selected = ((normalPermission.UserCustomFace & (int)OperateUserCustomFace.Custom  ) != 0);
        UserCustomFace.Items[2].Selected = ((normalPermission.UserCustomFace & (int)OperateUserCustomFace.Remote  ) != 0);

        UserSignature.Items[0].Selected = ((normalPermission.UserSignature & (int)OperateUserSignature.Text  ) != 0);
        UserSignature.Items[1].Selected = ((normalPermission.UserSignature & (int)OperateUserSignature.Forum ) != 0);
        UserSignature.Items[2].Selected = ((normalPermission.UserSignature & (int)OperateUserSignature.HTML  ) != 0);
        UserSignature.Items[3].Selected = ((normalPermission.UserSignature & (int)OperateUserSignature.Code  ) != 0);

        // Numbers are shown as text, and Save parses them back with int.Parse.
        SignatureSize.Text  = normalPermission.SignatureSize.ToString();
        MessageSize.Text    = normalPermission.MessageSize.ToString();
        FavouriteCount.Text = normalPermission.FavouriteCount.ToString();
        FriendCount.Text    = normalPermission.FriendCount.ToString();

        LimitRequire.Text = normalPermission.LimitRequire.ToString();
        LimitPrice.Text = normalPermission.LimitPrice.ToString();
        TopicContentSize.Text = normalPermission.TopicContentSize.ToString();
        ReplyContentSize.Text = normalPermission.ReplyContentSize.ToString();
        AttachType.Text = normalPermission.AttachType;
        AttachSizePerDay.Text = normalPermission.AttachSizePerDay.ToString();
        AttachCountPerDay.Text = normalPermission.AttachCountPerDay.ToString();

        AllowAccess.Checked = normalPermission.AllowAccess;
        AllowNewVote.Checked = normalPermission.AllowNewVote;
        AllowVote.Checked = normalPermission.AllowVote;
        AllowNewTopic.Checked = normalPermission.AllowNewTopic;
        AllowNewReply.Checked = normalPermission.AllowNewReply;
        AllowViewElite.Checked = normalPermission.AllowViewElite;
        AllowUpload.Checked = normalPermission.AllowUpload;
        AllowImage.Checked = normalPermission.AllowImage;
        AllowFlash.Checked = normalPermission.AllowFlash;
        AllowMedia.Checked = normalPermission.AllowMedia;
        AllowQuote.Checked = normalPermission.AllowQuote;
        AllowCode.Checked = normalPermission.AllowCode;
			}
    }
    
    protected void Save(object sender, EventArgs e)
    {
      // Built from scratch rather than from the stored XML, so a property with no control on the
      // form takes the type's default value.
      NormalPermission normalPermission = new NormalPermission();

      normalPermission.AllowAccessForum = AllowAccessForum.Checked;
      normalPermission.AllowViewUserInfo = AllowViewUserInfo.Checked;
      normalPermission.AllowFade = AllowFade.Checked;
      normalPermission.AllowChangeStyle = AllowChangeStyle.Checked;
      normalPermission.AllowViewOnlineList = AllowViewOnlineList.Checked;
      normalPermission.AllowViewUserList = AllowViewUserList.Checked;
      normalPermission.AllowViewIP = AllowViewIP.Checked;
      normalPermission.AllowViewAttachList = AllowViewAttachList.Checked;
      normalPermission.AllowCustomHonor = AllowCustomHonor.Checked;
      normalPermission.AllowSendMessage = AllowSendMessage.Checked;

      // Each bit set starts at 0 and gains the flag of every selected item, mirroring the tests in
      // Page_Load.
      int search = 0;
      search |= UserSearch.Items[0].Selected ? (int)OperateUserSearch.ByName : 0;
      search |= UserSearch.Items[1].Selected ? (int)OperateUserSearch.ByDate : 0;
      normalPermission.UserSearch = search;

      // For example, with items 0 and 2 ticked, customface becomes Default | Remote. With nothing
      // ticked it stays 0.
      int customface = 0;
      customface |= UserCustomFace.Items[0].Selected ? (int)OperateUserCustomFace.Default : 0;
      customface |= UserCustomFace.Items[1].Selected ? (int)OperateUserCustomFace.Custom : 0;
      customface |= UserCustomFace.Items[2].Selected ? (int)OperateUserCustomFace.Remote : 0;
      normalPermission.UserCustomFace = customface;

      int signature = 0;
      signature |= UserSignature.Items[0].Selected ? (int)OperateUserSignature.Text : 0;
      signature |= UserSignature.Items[1].Selected ? (int)OperateUserSignature.Forum : 0;
      signature |= UserSignature.Items[2].Selected ? (int)OperateUserSignature.HTML : 0;
      signature |= UserSignature.Items[3].Selected ? (int)OperateUserSignature.Code : 0;
      normalPermission.UserSignature = signature;

      // int.Parse throws on empty or non-numeric text before the update below runs, so nothing is
      // written in that case.
      normalPermission.SignatureSize = int.Parse(SignatureSize.Text);
      normalPermission.MessageSize   = int.Parse(MessageSize.Text);
      normalPermission.FavouriteCount = int.Parse(FavouriteCount.Text);
      normalPermission.FriendCount = int.Parse(FriendCount.Text);

      normalPermission.LimitRequire = int.Parse(LimitRequire.Text);
      normalPermission.LimitPrice = int.Parse(LimitPrice.Text);
      normalPermission.TopicContentSize = int.Parse(TopicContentSize.Text);
      normalPermission.ReplyContentSize = int.Parse(ReplyContentSize.Text);
      normalPermission.AttachType = AttachType.Text;
      normalPermission.AttachSizePerDay = int.Parse(AttachSizePerDay.Text);
      normalPermission.AttachCountPerDay = int.Parse(AttachCountPerDay.Text);

      normalPermission.AllowAccess = AllowAccess.Checked;
      normalPermission.AllowNewVote = AllowNewVote.Checked;
      normalPermission.AllowVote = AllowVote.Checked;
      normalPermission.AllowNewTopic = AllowNewTopic.Checked;
      normalPermission.AllowNewReply = AllowNewReply.Checked;
      normalPermission.AllowViewElite = AllowViewElite.Checked;
      normalPermission.AllowUpload = AllowUpload.Checked;
      normalPermission.AllowImage = AllowImage.Checked;
      normalPermission.AllowFlash = AllowFlash.Checked;
      normalPermission.AllowMedia = AllowMedia.Checked;
      normalPermission.AllowQuote = AllowQuote.Checked;
      normalPermission.AllowCode = AllowCode.Checked;
      
      // The serialized XML passes through Text.SqlEncode before it is placed between the quotes of
      // the SQL literal. The row is matched by the id read in Page_Load.
      conn.ExecuteNonQuery("update [<@'@>group] set [Permission]='" + Text.SqlEncode(Serializer.ObjectToXml(normalPermission)) + "' where id=" + id);

      // Drops the cached UserGroup entry so the earlier rights are not served from the cache.
      CacheProvider.Remove("UserGroup");
      // The link is given as "label,url", with the url taken from the referrer saved in refurl.
      Prompt("保存修改成功！", null, "返回查看用户组列表," + refurl.Text , null);
    }
		
		#region Web 窗体设计器生成的代码
		/// <summary>
		/// Attaches Page_Load to the Load event. Without it the form would never be filled.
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
      this.Load += new System.EventHandler(Page_Load);
		}
		#endregion
  }
}
