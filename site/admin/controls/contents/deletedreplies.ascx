<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.DeletedReplies" %>
<%@ Register TagPrefix="dn" Namespace="DalroNia.Provider" Assembly="DalroNia.Provider" %>
<p><dn:Span ID="result" runat="server" /></p>
<table>
<tr><th>选择</th><th>内容</th><th>主题</th><th>作者</th><th>发表时间</th></tr>
<asp:Repeater ID="list" runat="server"><ItemTemplate>
<tr><td><dn:Span ID="primarykey" runat="server" /></td><td><dn:Anchor ID="content" runat="server" /></td><td><dn:Span ID="topicid" runat="server" /> <dn:Anchor ID="topic" runat="server" Text="查看" /></td><td><dn:Anchor ID="name" runat="server" /></td><td><dn:Span ID="addtime" runat="server" /></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<dn:Pager ID="pager" runat="server" />
<p><select name="option"><option value="1">还原</option><option value="2">彻底删除</option></select> <input type="submit" value="执行" /></p>
