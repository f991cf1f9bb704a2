<%@ Control Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Moderator" %>
<%@ Register TagPrefix="dn" Namespace="DalroNia.Provider" Assembly="DalroNia.Provider" %>
<asp:Repeater ID="moderatorlist" runat="server">
<HeaderTemplate><table><tr><th>版主</th><th>版面</th><th>过期时间</th><th>排序</th><th>操作</th></tr></HeaderTemplate>
<ItemTemplate><tr><td><dn:Anchor ID="name" runat="server" /></td><td><dn:Span ID="boardname" runat="server" /></td><td><dn:Span ID="expirty" runat="server" /></td><td><dn:Place ID="order" runat="server" /></td><td><dn:Anchor ID="moderatorpermission" runat="server" Text="权限" /> <dn:Anchor ID="remove" runat="server" Text="撤销" /></td></tr></ItemTemplate>
<FooterTemplate></table></FooterTemplate>
</asp:Repeater>
<asp:Button ID="reorder" runat="server" Text="保存排序" OnClick="ReOrder" />
<h3>任命版主</h3>
<table>
<tr><td>版面</td><td><asp:DropDownList ID="Boards" runat="server" /></td></tr>
<tr><td>用户名（每行一个）</td><td><asp:TextBox ID="Name" runat="server" TextMode="MultiLine" /></td></tr>
<tr><td>过期时间（留空为永久）</td><td><input type="text" name="expirty" /></td></tr>
</table>
<asp:Button ID="btn" runat="server" Text="任命" OnClick="Add" />
