<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.CNormalPermission" %>
<asp:TextBox ID="refurl" runat="server" Visible="false" />
<table>
<tr><td>基本权限</td><td><asp:CheckBox ID="AllowAccessForum" runat="server" Text="访问论坛" /> <asp:CheckBox ID="AllowViewUserInfo" runat="server" Text="查看用户资料" /> <asp:CheckBox ID="AllowFade" runat="server" Text="隐身" /> <asp:CheckBox ID="AllowChangeStyle" runat="server" Text="选择风格" /> <asp:CheckBox ID="AllowViewOnlineList" runat="server" Text="查看在线列表" /> <asp:CheckBox ID="AllowViewUserList" runat="server" Text="查看用户列表" /> <asp:CheckBox ID="AllowViewIP" runat="server" Text="查看 IP" /> <asp:CheckBox ID="AllowViewAttachList" runat="server" Text="查看附件列表" /> <asp:CheckBox ID="AllowCustomHonor" runat="server" Text="自定义头衔" /> <asp:CheckBox ID="AllowSendMessage" runat="server" Text="发送短消息" /></td></tr>
<tr><td>搜索用户</td><td><asp:RadioButtonList ID="UserSearch" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow"><asp:ListItem Value="1" Text="按用户名" /><asp:ListItem Value="2" Text="按日期" /></asp:RadioButtonList></td></tr>
<tr><td>头像</td><td><asp:CheckBoxList ID="UserCustomFace" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow"><asp:ListItem Value="1" Text="系统头像" /><asp:ListItem Value="2" Text="上传头像" /><asp:ListItem Value="4" Text="远程头像" /></asp:CheckBoxList></td></tr>
<tr><td>签名</td><td><asp:CheckBoxList ID="UserSignature" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow"><asp:ListItem Value="1" Text="文本" /><asp:ListItem Value="2" Text="论坛代码" /><asp:ListItem Value="4" Text="HTML" /><asp:ListItem Value="8" Text="代码" /></asp:CheckBoxList></td></tr>
<tr><td>签名长度</td><td><asp:TextBox ID="SignatureSize" runat="server" /></td></tr>
<tr><td>短消息长度</td><td><asp:TextBox ID="MessageSize" runat="server" /></td></tr>
<tr><td>收藏夹数量</td><td><asp:TextBox ID="FavouriteCount" runat="server" /></td></tr>
<tr><td>好友数量</td><td><asp:TextBox ID="FriendCount" runat="server" /></td></tr>
<tr><td>版块权限</td><td><asp:CheckBox ID="AllowAccess" runat="server" Text="进入版块" /> <asp:CheckBox ID="AllowNewTopic" runat="server" Text="发表主题" /> <asp:CheckBox ID="AllowNewReply" runat="server" Text="回复" /> <asp:CheckBox ID="AllowNewVote" runat="server" Text="发起投票" /> <asp:CheckBox ID="AllowVote" runat="server" Text="投票" /> <asp:CheckBox ID="AllowViewElite" runat="server" Text="查看精华" /> <asp:CheckBox ID="AllowUpload" runat="server" Text="上传附件" /> <asp:CheckBox ID="AllowImage" runat="server" Text="贴图" /> <asp:CheckBox ID="AllowFlash" runat="server" Text="Flash" /> <asp:CheckBox ID="AllowMedia" runat="server" Text="媒体" /> <asp:CheckBox ID="AllowQuote" runat="server" Text="引用" /> <asp:CheckBox ID="AllowCode" runat="server" Text="代码" /></td></tr>
<tr><td>阅读限制上限</td><td><asp:TextBox ID="LimitRequire" runat="server" /></td></tr>
<tr><td>出售价格上限</td><td><asp:TextBox ID="LimitPrice" runat="server" /></td></tr>
<tr><td>主题长度</td><td><asp:TextBox ID="TopicContentSize" runat="server" /></td></tr>
<tr><td>回复长度</td><td><asp:TextBox ID="ReplyContentSize" runat="server" /></td></tr>
<tr><td>附件类型</td><td><asp:TextBox ID="AttachType" runat="server" /></td></tr>
<tr><td>每日上传大小</td><td><asp:TextBox ID="AttachSizePerDay" runat="server" /></td></tr>
<tr><td>每日上传个数</td><td><asp:TextBox ID="AttachCountPerDay" runat="server" /></td></tr>
</table>
<asp:Button ID="btn" runat="server" Text="保存" OnClick="Save" />
