<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Groups" %>
<%@ Register TagPrefix="dn" Namespace="DalroNia.Provider" Assembly="DalroNia.Provider" %>
<p><a href="member.aspx?action=groups&amp;operation=list">用户组列表</a> | <a href="member.aspx?action=groups&amp;operation=addgroup">添加用户组</a></p>
<asp:Panel ID="memberlist" runat="server" Visible="false">
<h3>会员组</h3>
<table>
<tr><th>删除</th><th>组名</th><th>最低积分</th><th>星星数</th><th>图标</th><th></th></tr>
<asp:Repeater ID="membergrouplist" runat="server"><ItemTemplate>
<tr><td><dn:Span ID="box" runat="server" /></td><td><dn:Span ID="name" runat="server" /></td><td><dn:Span ID="lowestcredit" runat="server" /></td><td><dn:Span ID="stars" runat="server" /></td><td><dn:Span ID="avatar" runat="server" /></td><td><dn:Anchor ID="permission" runat="server" Text="权限" /></td></tr>
</ItemTemplate></asp:Repeater>
</table>
</asp:Panel>
<asp:Panel ID="managelist" runat="server" Visible="false">
<h3>管理组</h3>
<table>
<tr><th>删除</th><th>组名</th><th>星星数</th><th>图标</th><th></th></tr>
<asp:Repeater ID="managegrouplist" runat="server"><ItemTemplate>
<tr><td><dn:Span ID="box" runat="server" /></td><td><dn:Span ID="name" runat="server" /></td><td><dn:Span ID="stars" runat="server" /></td><td><dn:Span ID="avatar" runat="server" /></td><td><dn:Anchor ID="permission" runat="server" Text="权限" /></td></tr>
</ItemTemplate></asp:Repeater>
</table>
</asp:Panel>
<asp:Panel ID="speciallist" runat="server" Visible="false">
<h3>特殊组</h3>
<table>
<tr><th>删除</th><th>组名</th><th>星星数</th><th>图标</th><th></th></tr>
<asp:Repeater ID="specialgrouplist" runat="server"><ItemTemplate>
<tr><td><dn:Span ID="box" runat="server" /></td><td><dn:Span ID="name" runat="server" /></td><td><dn:Span ID="stars" runat="server" /></td><td><dn:Span ID="avatar" runat="server" /></td><td><dn:Anchor ID="permission" runat="server" Text="权限" /></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<asp:Button ID="btn3" runat="server" Text="保存修改并删除选中的组" OnClick="Delete" />
</asp:Panel>
<asp:Panel ID="addgroup" runat="server" Visible="false">
<table>
<tr><td>组名</td><td><asp:TextBox ID="name" runat="server" /></td></tr>
<tr><td>类型</td><td><select name="grouptype"><option value="3">会员组</option><option value="2">特殊组</option><option value="1">管理组</option></select></td></tr>
<tr><td>最低积分</td><td><asp:TextBox ID="lowestcredit" runat="server" Text="0" /></td></tr>
<tr><td>星星数</td><td><asp:TextBox ID="stars" runat="server" Text="0" /></td></tr>
<tr><td>颜色</td><td><asp:TextBox ID="color" runat="server" /></td></tr>
<tr><td>图标</td><td><asp:TextBox ID="avatar" runat="server" /></td></tr>
</table>
<asp:Button ID="btn" runat="server" Text="添加" OnClick="Add" />
</asp:Panel>
