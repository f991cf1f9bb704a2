<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.CBoardPermission" %>
<table>
<tr><td>返回地址</td><td><asp:TextBox ID="refurl" runat="server" /></td></tr>
<tr><td>允许访问</td><td><asp:CheckBox ID="AllowAccess" runat="server" /></td></tr>
<tr><td>阅读权限</td><td><asp:TextBox ID="LimitRequire" runat="server" /></td></tr>
<tr><td>主题最高售价</td><td><asp:TextBox ID="LimitPrice" runat="server" /></td></tr>
<tr><td>允许发表主题</td><td><asp:CheckBox ID="AllowNewTopic" runat="server" /></td></tr>
<tr><td>允许发表回复</td><td><asp:CheckBox ID="AllowNewReply" runat="server" /></td></tr>
<tr><td>允许发起投票</td><td><asp:CheckBox ID="AllowNewVote" runat="server" /></td></tr>
<tr><td>允许参与投票</td><td><asp:CheckBox ID="AllowVote" runat="server" /></td></tr>
<tr><td>允许浏览精华</td><td><asp:CheckBox ID="AllowViewElite" runat="server" /></td></tr>
<tr><td>主题最大字数</td><td><asp:TextBox ID="TopicContentSize" runat="server" /></td></tr>
<tr><td>回复最大字数</td><td><asp:TextBox ID="ReplyContentSize" runat="server" /></td></tr>
<tr><td>允许上传附件</td><td><asp:CheckBox ID="AllowUpload" runat="server" /></td></tr>
<tr><td>附件类型</td><td><asp:TextBox ID="AttachType" runat="server" /></td></tr>
<tr><td>每日附件总大小</td><td><asp:TextBox ID="AttachSizePerDay" runat="server" /></td></tr>
<tr><td>每日附件个数</td><td><asp:TextBox ID="AttachCountPerDay" runat="server" /></td></tr>
<tr><td>允许贴图</td><td><asp:CheckBox ID="AllowImage" runat="server" /></td></tr>
<tr><td>允许Flash</td><td><asp:CheckBox ID="AllowFlash" runat="server" /></td></tr>
<tr><td>允许多媒体</td><td><asp:CheckBox ID="AllowMedia" runat="server" /></td></tr>
<tr><td>允许引用</td><td><asp:CheckBox ID="AllowQuote" runat="server" /></td></tr>
<tr><td>允许代码</td><td><asp:CheckBox ID="AllowCode" runat="server" /></td></tr>
</table>
<asp:Button ID="btn" runat="server" Text="保存" OnClick="Save" />
