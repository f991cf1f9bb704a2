<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Managers" %>
<%@ Register TagPrefix="dn" Namespace="DalroNia.Provider" Assembly="DalroNia.Provider" %>
<table>
<tr><th>删除</th><th>用户名</th><th>有效期至</th><th>积分</th><th>发帖</th><th>加入时间</th><th></th></tr>
<asp:Repeater ID="adminlist" runat="server"><ItemTemplate>
<tr><td><dn:Span ID="box" runat="server" /></td><td><dn:Anchor ID="username" runat="server" /></td><td><dn:Span ID="expirty" runat="server" /></td><td><dn:Span ID="credit" runat="server" /></td><td><dn:Span ID="post" runat="server" /></td><td><dn:Span ID="addtime" runat="server" /></td><td><dn:Anchor ID="permission" runat="server" Text="权限" /></td></tr>
</ItemTemplate></asp:Repeater>
<tr><td>新增</td><td><input type="text" name="newusername" /></td><td><input type="text" name="newexpirty" /></td><td colspan="4">有效期留空为永久</td></tr>
</table>
<asp:Button ID="btn" runat="server" Text="保存" OnClick="add" />
