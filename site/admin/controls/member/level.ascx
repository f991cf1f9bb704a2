<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Level" %>
<%@ Register TagPrefix="dn" Namespace="DalroNia.Provider" Assembly="DalroNia.Provider" %>
<table>
<tr><th>删除</th><th>等级名称</th><th>发帖数</th><th>星星数</th></tr>
<asp:Repeater ID="list" runat="server"><ItemTemplate>
<tr><td><dn:Span ID="box" runat="server" /></td><td><dn:Span ID="name" runat="server" /></td><td><dn:Span ID="post" runat="server" /></td><td><dn:Span ID="star" runat="server" /></td></tr>
</ItemTemplate></asp:Repeater>
<tr><td>新增</td><td><input type="text" name="newname" /></td><td><input type="text" name="newpost" size="5" /></td><td><input type="text" name="newstar" size="5" /></td></tr>
</table>
<asp:Button ID="btn" runat="server" Text="保存" OnClick="Submit" />
