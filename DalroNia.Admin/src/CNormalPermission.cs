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
      id = Text.IsNumeric(nid) ? int.Parse(nid) : 0;
      if(id==0){ Prompt("参数无效！");}

      // 在第一次打开页面时的信息从数据库中读出并显示出来
			if (!IsPostBack)
			{
        string permissions = "";
        NormalPermission nools = null;

        IDataReader dr = conn.ExecuteReader("select Permission from [<@'@>group] where id=" + id);
        if (dr.Read())
        {
          permissions = dr["Permission"].ToString();
        }
        dr.Close();
        
        refurl.Text = Fetch.Referrer;
        if(permissions != "")
          nools = (NormalPermission)Serializer.XmlToObject(typeof(NormalPermission),permissions);
        else
          nools = new NormalPermission();

        AllowAccessForum.Checked = nools.AllowAccessForum;
        AllowViewUserInfo.Checked = nools.AllowViewUserInfo;
        AllowFade.Checked = nools.AllowFade;
        AllowChangeStyle.Checked = nools.AllowChangeStyle;
        AllowViewOnlineList.Checked = nools.AllowViewOnlineList;
        AllowViewUserList.Checked = nools.AllowViewUserList;
        AllowViewIP.Checked = nools.AllowViewIP;
        AllowViewAttachList.Checked = nools.AllowViewAttachList;
        AllowCustomHonor.Checked = nools.AllowCustomHonor;
        AllowSendMessage.Checked = nools.AllowSendMessage;

        UserSearch.Items[0].Selected = ((nools.UserSearch & (int)OperateUserSearch.ByName  ) !=0);        
        UserSearch.Items[1].Selected = ((nools.UserSearch & (int)OperateUserSearch.ByDate ) !=0);

        UserCustomFace.Items[0].Selected = ((nools.UserCustomFace & (int)OperateUserCustomFace.Default ) != 0);
        UserCustomFace.Items[1].Selected = ((nools.UserCustomFace & (int)OperateUserCustomFace.Custom  ) != 0);
        UserCustomFace.Items[2].Selected = ((nools.UserCustomFace & (int)OperateUserCustomFace.Remote  ) != 0);

        UserSignature.Items[0].Selected = ((nools.UserSignature & (int)OperateUserSignature.Text  ) != 0);
        UserSignature.Items[1].Selected = ((nools.UserSignature & (int)OperateUserSignature.Forum ) != 0);
        UserSignature.Items[2].Selected = ((nools.UserSignature & (int)OperateUserSignature.HTML  ) != 0);
        UserSignature.Items[3].Selected = ((nools.UserSignature & (int)OperateUserSignature.Code  ) != 0);

        SignatureSize.Text  = nools.SignatureSize.ToString();
        MessageSize.Text    = nools.MessageSize.ToString();
        FavouriteCount.Text = nools.FavouriteCount.ToString();
        FriendCount.Text    = nools.FriendCount.ToString();

        LimitRequire.Text = nools.LimitRequire.ToString();
        LimitPrice.Text = nools.LimitPrice.ToString();
        TopicContentSize.Text = nools.TopicContentSize.ToString();
        ReplyContentSize.Text = nools.ReplyContentSize.ToString();
        AttachType.Text = nools.AttachType;
        AttachSizePerDay.Text = nools.AttachSizePerDay.ToString();
        AttachCountPerDay.Text = nools.AttachCountPerDay.ToString();

        AllowAccess.Checked = nools.AllowAccess;
        AllowNewVote.Checked = nools.AllowNewVote;
        AllowVote.Checked = nools.AllowVote;
        AllowNewTopic.Checked = nools.AllowNewTopic;
        AllowNewReply.Checked = nools.AllowNewReply;
        AllowViewElite.Checked = nools.AllowViewElite;
        AllowUpload.Checked = nools.AllowUpload;
        AllowImage.Checked = nools.AllowImage;
        AllowFlash.Checked = nools.AllowFlash;
        AllowMedia.Checked = nools.AllowMedia;
        AllowQuote.Checked = nools.AllowQuote;
        AllowCode.Checked = nools.AllowCode;
			}
    }
    
    protected void Save(object sender, EventArgs e)
    {
      NormalPermission nools = new NormalPermission();

      nools.AllowAccessForum = AllowAccessForum.Checked;
      nools.AllowViewUserInfo = AllowViewUserInfo.Checked;
      nools.AllowFade = AllowFade.Checked;
      nools.AllowChangeStyle = AllowChangeStyle.Checked;
      nools.AllowViewOnlineList = AllowViewOnlineList.Checked;
      nools.AllowViewUserList = AllowViewUserList.Checked;
      nools.AllowViewIP = AllowViewIP.Checked;
      nools.AllowViewAttachList = AllowViewAttachList.Checked;
      nools.AllowCustomHonor = AllowCustomHonor.Checked;
      nools.AllowSendMessage = AllowSendMessage.Checked;

      int search = 0;
      search |= UserSearch.Items[0].Selected ? (int)OperateUserSearch.ByName : 0;
      search |= UserSearch.Items[1].Selected ? (int)OperateUserSearch.ByDate : 0;
      nools.UserSearch = search;

      int customface = 0;
      customface |= UserCustomFace.Items[0].Selected ? (int)OperateUserCustomFace.Default : 0;
      customface |= UserCustomFace.Items[1].Selected ? (int)OperateUserCustomFace.Custom : 0;
      customface |= UserCustomFace.Items[2].Selected ? (int)OperateUserCustomFace.Remote : 0;
      nools.UserCustomFace = customface;

      int signature = 0;
      signature |= UserSignature.Items[0].Selected ? (int)OperateUserSignature.Text : 0;
      signature |= UserSignature.Items[1].Selected ? (int)OperateUserSignature.Forum : 0;
      signature |= UserSignature.Items[2].Selected ? (int)OperateUserSignature.HTML : 0;
      signature |= UserSignature.Items[3].Selected ? (int)OperateUserSignature.Code : 0;
      nools.UserSignature = signature;

      nools.SignatureSize = int.Parse(SignatureSize.Text);
      nools.MessageSize   = int.Parse(MessageSize.Text);
      nools.FavouriteCount = int.Parse(FavouriteCount.Text);
      nools.FriendCount = int.Parse(FriendCount.Text);

      nools.LimitRequire = int.Parse(LimitRequire.Text);
      nools.LimitPrice = int.Parse(LimitPrice.Text);
      nools.TopicContentSize = int.Parse(TopicContentSize.Text);
      nools.ReplyContentSize = int.Parse(ReplyContentSize.Text);
      nools.AttachType = AttachType.Text;
      nools.AttachSizePerDay = int.Parse(AttachSizePerDay.Text);
      nools.AttachCountPerDay = int.Parse(AttachCountPerDay.Text);

      nools.AllowAccess = AllowAccess.Checked;
      nools.AllowNewVote = AllowNewVote.Checked;
      nools.AllowVote = AllowVote.Checked;
      nools.AllowNewTopic = AllowNewTopic.Checked;
      nools.AllowNewReply = AllowNewReply.Checked;
      nools.AllowViewElite = AllowViewElite.Checked;
      nools.AllowUpload = AllowUpload.Checked;
      nools.AllowImage = AllowImage.Checked;
      nools.AllowFlash = AllowFlash.Checked;
      nools.AllowMedia = AllowMedia.Checked;
      nools.AllowQuote = AllowQuote.Checked;
      nools.AllowCode = AllowCode.Checked;
      
      conn.ExecuteNonQuery("update [<@'@>group] set [Permission]='" + Text.SqlEncode(Serializer.ObjectToXml(nools)) + "' where id=" + id);

      CacheProvider.Remove("UserGroup");
      Prompt("保存修改成功！", null, "返回查看用户组列表," + refurl.Text , null);
    }
		
		#region Web 窗体设计器生成的代码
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
