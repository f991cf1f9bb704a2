<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Medal" %>
<%@ Register TagPrefix="dn" Namespace="DalroNia.Provider" Assembly="DalroNia.Provider" %>
<table>
<tr><th>删除</th><th>勋章名称</th><th>说明</th><th>图标</th><th></th></tr>
<asp:Repeater ID="list" runat="server"><ItemTemplate>
<tr><td><dn:Span ID="box" runat="server" /></td><td><dn:Span ID="name" runat="server" /></td><td><dn:Span ID="desc" runat="server" /></td><td><dn:Span ID="icon" runat="server" /></td><td><dn:Anchor ID="op" runat="server" Text="授予" /></td></tr>
</ItemTemplate></asp:Repeater>
<tr><td>新增</td><td><input type="text" name="newname" /></td><td><input type="text" name="newdesc" size="40" /></td><td><input type="text" name="newicon" size="40" /></td><td></td></tr>
</table>
<asp:Button ID="btn" runat="server" Text="保存" OnClick="Submit" />
