<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.CreditSetting" %>
<%@ Register TagPrefix="dn" Namespace="DalroNia.Provider" Assembly="DalroNia.Provider" %>
<table>
<tr><th>字段</th><th>名称</th><th>单位</th><th>兑换比率</th><th>启用</th></tr>
<asp:Repeater ID="list" runat="server" EnableViewState="false"><ItemTemplate><tr><td><dn:Span ID="field" runat="server" /></td><td><dn:Span ID="name" runat="server" /></td><td><dn:Span ID="unit" runat="server" /></td><td><dn:Span ID="rate" runat="server" /></td><td><dn:Span ID="enabled" runat="server" /></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<asp:Button ID="btn" runat="server" Text="保存" OnClick="Submit" />
