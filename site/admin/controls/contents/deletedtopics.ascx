<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.DeletedTopics" %>
<%@ Register TagPrefix="dn" Namespace="DalroNia.Provider" Assembly="DalroNia.Provider" %>
<p><dn:Span ID="result" runat="server" /></p>
<table>
<tr><th>选择</th><th>主题</th><th>版面</th><th>作者</th><th>发表时间</th><th>回复</th></tr>
<asp:Repeater ID="list" runat="server"><ItemTemplate>
<tr><td><dn:Span ID="primarykey" runat="server" /></td><td><dn:Anchor ID="title" runat="server" /></td><td><dn:Anchor ID="board" runat="server" /></td><td><dn:Anchor ID="name" runat="server" /></td><td><dn:Span ID="addtime" runat="server" /></td><td><dn:Span ID="replies" runat="server" /></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<dn:Pager ID="pager" runat="server" />
<p><select name="option"><option value="1">还原</option><option value="2">彻底删除</option></select> <input type="submit" value="执行" /></p>
