<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Deleted" %>
<%@ Register TagPrefix="dn" Namespace="DalroNia.Provider" Assembly="DalroNia.Provider" %>
<table>
<tr><th></th><th>用户名</th><th>性别</th><th>等级</th><th>状态</th><th>发帖</th><th>积分</th><th>最后 IP</th><th>最后访问</th><th>注册时间</th><th></th></tr>
<asp:Repeater ID="list" runat="server"><ItemTemplate>
<tr><td><dn:Span ID="box" runat="server" /></td><td><dn:Anchor ID="name" runat="server" /></td><td><dn:Span ID="sex" runat="server" /></td><td><dn:Span ID="level" runat="server" /></td><td><dn:Span ID="status" runat="server" /></td><td><dn:Span ID="post" runat="server" /></td><td><dn:Span ID="credit" runat="server" /></td><td><dn:Span ID="lastip" runat="server" /></td><td><dn:Span ID="lasttime" runat="server" /></td><td><dn:Span ID="jointime" runat="server" /></td><td><dn:Anchor ID="alter" runat="server" Text="编辑" /></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<select name="option"><option value="restore">恢复选中的用户</option></select> <input type="submit" value="执行" />
<dn:Span ID="result" runat="server" />
<dn:Pager ID="pager" runat="server" />
