<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Strategy" %>
<%@ Register TagPrefix="dn" Namespace="DalroNia.Provider" Assembly="DalroNia.Provider" %>
<table>
<tr><th>操作</th><asp:Repeater ID="list" runat="server" EnableViewState="false"><ItemTemplate><th><dn:Span ID="name" runat="server" /></th></ItemTemplate></asp:Repeater></tr>
<asp:Repeater ID="list2" runat="server" EnableViewState="false"><ItemTemplate><tr><td><dn:Span ID="Action" runat="server" /></td><td><dn:Span ID="Credit0" runat="server" /></td><td><dn:Span ID="Credit1" runat="server" /></td><td><dn:Span ID="Credit2" runat="server" /></td><td><dn:Span ID="Credit3" runat="server" /></td><td><dn:Span ID="Credit4" runat="server" /></td><td><dn:Span ID="Credit5" runat="server" /></td><td><dn:Span ID="Credit6" runat="server" /></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<asp:Button ID="btn" runat="server" Text="保存" OnClick="Submit" />
