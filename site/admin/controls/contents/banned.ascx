<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Banned" %>
<%@ Register TagPrefix="dn" Namespace="DalroNia.Provider" Assembly="DalroNia.Provider" %>
<table>
<tr><th>删除</th><th>起始 IP</th><th>结束 IP</th><th>说明</th></tr>
<asp:Repeater ID="list" runat="server"><ItemTemplate>
<tr><td><dn:Span ID="box" runat="server" /></td><td><dn:Span ID="start" runat="server" /></td><td><dn:Span ID="end" runat="server" /></td><td><dn:Span ID="remark" runat="server" /></td></tr>
</ItemTemplate></asp:Repeater>
<tr><td>新增</td><td><input type="text" name="newstart" /></td><td><input type="text" name="newend" /></td><td><input type="text" name="newremark" /></td></tr>
</table>
<asp:Button ID="btn" runat="server" Text="提交" OnClick="Submit" />
