<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Links" %>
<%@ Register TagPrefix="dn" Namespace="DalroNia.Provider" Assembly="DalroNia.Provider" %>
<table>
<tr><th>删除</th><th>名称</th><th>图标</th><th></th><th>地址</th><th>排序</th></tr>
<asp:Repeater ID="list" runat="server"><ItemTemplate>
<tr><td><dn:Span ID="box" runat="server" /></td><td><dn:Span ID="text" runat="server" /></td><td><dn:Span ID="logo" runat="server" /></td><td><dn:Img ID="img" runat="server" /></td><td><dn:Span ID="url" runat="server" /></td><td><dn:Span ID="sortid" runat="server" /></td></tr>
</ItemTemplate></asp:Repeater>
<tr><td>新增</td><td><input type="text" name="newtext" /></td><td><input type="text" name="newlogo" /></td><td></td><td><input type="text" name="newurl" /></td><td></td></tr>
</table>
<asp:Button ID="btn" runat="server" Text="提交" OnClick="Submit" />
