<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.CRestrict" %>
<h3>版面限制：<%= Server.HtmlEncode(boardname ?? "") %></h3>
<table>
<tr><td>发表主题所需积分</td><td><asp:TextBox ID="RequireCreditForNewTopic" runat="server" /></td></tr>
<tr><td>发表回复所需积分</td><td><asp:TextBox ID="RequireCreditForNewReply" runat="server" /></td></tr>
<tr><td>发起投票所需积分</td><td><asp:TextBox ID="RequireCreditForNewVote" runat="server" /></td></tr>
<tr><td>引用所需积分</td><td><asp:TextBox ID="RequireCreditForQuote" runat="server" /></td></tr>
<tr><td>参与投票所需积分</td><td><asp:TextBox ID="RequireCreditForVote" runat="server" /></td></tr>
<tr><td>浏览精华所需积分</td><td><asp:TextBox ID="RequireCreditForViewElite" runat="server" /></td></tr>
<tr><td>关闭版面</td><td><asp:CheckBox ID="DisabledBoard" runat="server" /></td></tr>
<tr><td>须登录才能访问</td><td><asp:CheckBox ID="RequireLogin" runat="server" /></td></tr>
<tr><td>禁止发表主题</td><td><asp:CheckBox ID="DisallowNewTopic" runat="server" /></td></tr>
<tr><td>禁止发表回复</td><td><asp:CheckBox ID="DisallowNewReply" runat="server" /></td></tr>
<tr><td>禁止编辑主题</td><td><asp:CheckBox ID="DisallowModifyTopic" runat="server" /></td></tr>
<tr><td>禁止删除主题</td><td><asp:CheckBox ID="DisallowDeleteTopic" runat="server" /></td></tr>
<tr><td>禁止移动主题</td><td><asp:CheckBox ID="DisallowMoveTopic" runat="server" /></td></tr>
</table>
<asp:Button ID="btn" runat="server" Text="保存" OnClick="Save" />
