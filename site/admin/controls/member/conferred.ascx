<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Conferred" %>
<%@ Register TagPrefix="dn" Namespace="DalroNia.Provider" Assembly="DalroNia.Provider" %>
<table>
<tr><th>收回</th><th>用户名</th><th>勋章</th><th>说明</th><th>有效期</th></tr>
<asp:Repeater ID="list" runat="server"><ItemTemplate>
<tr><td><dn:Span ID="box" runat="server" /></td><td><dn:Anchor ID="username" runat="server" /></td><td><dn:Span ID="name" runat="server" /></td><td><dn:Span ID="desc" runat="server" /></td><td><dn:Span ID="expirty" runat="server" /></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<asp:Button ID="btn" runat="server" Text="收回选中的勋章" OnClick="Submit" />
