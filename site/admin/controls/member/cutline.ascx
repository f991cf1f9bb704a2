<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Cutline" %>
<%@ Register TagPrefix="dn" Namespace="DalroNia.Provider" Assembly="DalroNia.Provider" %>
<table>
<tr><th>用户组</th><th>图标</th><th>显示于图例</th><th>顺序</th></tr>
<asp:Repeater ID="list" runat="server"><ItemTemplate>
<tr><td><dn:Span ID="name" runat="server" /></td><td><dn:Span ID="avatar" runat="server" /></td><td><dn:Span ID="cutline" runat="server" /></td><td><dn:Span ID="order" runat="server" /></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<asp:Button ID="btn" runat="server" Text="保存" OnClick="Post" />
