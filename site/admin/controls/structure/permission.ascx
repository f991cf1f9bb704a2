<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Permission" %>
<%@ Register TagPrefix="dn" Namespace="DalroNia.Provider" Assembly="DalroNia.Provider" %>
<h3>版面许可证：<%= Server.HtmlEncode(boardname ?? "") %></h3>
<p><dn:Anchor ID="permitlist" runat="server" Text="许可证列表" /> | <dn:Anchor ID="addpermit" runat="server" Text="添加许可证" /></p>
<asp:Panel ID="list" runat="server" Visible="false">
<p>访问方式：<asp:RadioButtonList ID="permittype" runat="server" RepeatLayout="Flow" RepeatDirection="Horizontal"><asp:ListItem Value="0" Text="仅许可证持有者可访问" /><asp:ListItem Value="1" Text="按用户组权限访问" /></asp:RadioButtonList></p>
<table>
<tr><th></th><th>用户</th><th>过期时间</th><th>权限</th></tr>
<asp:Repeater ID="userlist" runat="server"><ItemTemplate><tr><td><dn:Span ID="box" runat="server" /></td><td><dn:Span ID="name" runat="server" /></td><td><dn:Span ID="expirty" runat="server" /></td><td><dn:Anchor ID="permission" runat="server" Text="编辑" /></td></tr></ItemTemplate></asp:Repeater>
<tr><th></th><th>用户组</th><th>过期时间</th><th>权限</th></tr>
<asp:Repeater ID="group" runat="server"><ItemTemplate><tr><td><dn:Span ID="box" runat="server" /></td><td><dn:Span ID="name" runat="server" /></td><td><dn:Span ID="expirty" runat="server" /></td><td><dn:Anchor ID="permission" runat="server" Text="编辑" /></td></tr></ItemTemplate></asp:Repeater>
</table>
<asp:Button ID="btn" runat="server" Text="删除选中并保存访问方式" OnClick="Delete" />
</asp:Panel>
<asp:Panel ID="add" runat="server" Visible="false">
<table>
<tr><td>用户名（每行一个）</td><td><asp:TextBox ID="Name" runat="server" TextMode="MultiLine" /></td></tr>
<tr><td>用户组</td><td><asp:CheckBoxList ID="grouplist" runat="server" /></td></tr>
<tr><td>过期时间（留空为永久）</td><td><input type="text" name="expirty" /></td></tr>
</table>
<asp:Button ID="save" runat="server" Text="添加" OnClick="Save" />
</asp:Panel>
